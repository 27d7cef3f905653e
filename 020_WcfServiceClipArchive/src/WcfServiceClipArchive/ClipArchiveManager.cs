/*
 * Keeps a process-wide registry of ClipArchive objects keyed by their Guid Id, reached through a
 * lazily created singleton. Archives enter the registry by being added or set as the default. They
 * can be looked up by their own Id, or by asking each archive whether it holds a given clip Id.
 * Lookups return null instead of throwing, and Dispose disposes every registered archive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WcfServiceClipArchive
{
    public class ClipArchiveManager : IDisposable
    {
        #region Singleton Object

        /// <summary>
        /// Marked volatile so a thread that reads it outside the lock sees a fully constructed
        /// instance.
        /// </summary>
        static volatile ClipArchiveManager m_Instance = null;
        static object m_InstanceLock = new object();
        
        #endregion Singleton Object

        #region m_ClipArchiveDefault

        ClipArchive m_ClipArchiveDefault = null;
        /// <summary>
        /// The add paths skip an Id that is already present, so the first archive registered under
        /// an Id is the one kept.
        /// </summary>
        Dictionary<System.Guid, ClipArchive> m_ClipArchiveDictionary = null;

        #endregion m_ClipArchiveDefault

        public ClipArchiveManager()
        {
            m_ClipArchiveDictionary = new Dictionary<System.Guid, ClipArchive>();
        }

        public void Dispose()
        {
            String StrTrace;

            // Any exception, including one thrown by an archive's Dispose, ends the loop and is
            // only written to the trace. It is not rethrown.
            try
            {
                Trace.WriteLine("ClipArchiveManager(Singleton)::Dispose() enter");

                //
                // For Each
                //
                foreach (ClipArchive _ClipArchive in m_ClipArchiveDictionary.Values)
                {
                    _ClipArchive.Dispose();
                }

                Trace.WriteLine("ClipArchiveManager(Singleton)::Dispose() leave");
            }
            catch(Exception _e)
            {
                StrTrace = String.Format("ClipArchiveManager(Singleton)::Dispose() catch (Exception) = {0}", _e.Message);
                Trace.WriteLine(StrTrace);
            }
        }

        static public ClipArchiveManager Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists.
                // The inner check stops two threads that both saw null from each creating an
                // instance.
                if (m_Instance == null)
                {
                    lock (m_InstanceLock)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new ClipArchiveManager();
                        }
                    }
                }

                return m_Instance;
            }
        }

        public ClipArchive ClipArchiveDefault
        {
            get { return m_ClipArchiveDefault; }
            // The value must be non-null because its Id is read. If another archive is already
            // registered under that Id, the registry keeps the earlier object while the default
            // points at the new one.
            set
            {
                m_ClipArchiveDefault = value;

                if (m_ClipArchiveDictionary.ContainsKey(m_ClipArchiveDefault.Id) == false)
                {
                    m_ClipArchiveDictionary[m_ClipArchiveDefault.Id] = m_ClipArchiveDefault;
                }
            }
        }

        /// <summary>
        /// Does nothing when the Id is already registered, so an existing entry is never replaced.
        /// </summary>
        internal void i_ClipArchiveAdd(ClipArchive _ClipArchive)
        {
            if (m_ClipArchiveDictionary.ContainsKey(_ClipArchive.Id) == false)
            {
                m_ClipArchiveDictionary[_ClipArchive.Id] = _ClipArchive;
            }
        }

        /// <summary>
        /// Removing an Id that is not registered is a no-op.
        /// </summary>
        internal void i_ClipArchiveRemove(System.Guid _ClipArchiveId)
        {
            if (m_ClipArchiveDictionary.ContainsKey(_ClipArchiveId) == true)
            {
                m_ClipArchiveDictionary.Remove(_ClipArchiveId);
            }
        }


        /// <summary>
        /// Returns null for an unknown Id. The empty catch also turns any exception raised during
        /// the lookup into null.
        /// </summary>
        internal ClipArchive i_ClipArchiveGet(System.Guid _Id)
        {
            ClipArchive _ClipArchiveRc = null;

            try
            {
                if (m_ClipArchiveDictionary.ContainsKey(_Id) == true)
                {
                    _ClipArchiveRc = m_ClipArchiveDictionary[_Id];
                }
            }
            catch(Exception)
            {
            }

            return _ClipArchiveRc;
        }

        /// <summary>
        /// Scans archives in dictionary enumeration order and returns the first whose
        /// i_DoesClipExist reports the clip. Returns null when none match or an exception occurs.
        /// </summary>
        internal ClipArchive i_ClipArchiveFromClipId(System.Guid _Id)
        {
            try
            {
                foreach (ClipArchive _ClipArchive in m_ClipArchiveDictionary.Values)
                {
                    if (_ClipArchive.i_DoesClipExist(_Id) == true)
                    {
                        return _ClipArchive;
                    }
                }
            }
            catch(Exception)
            {
            }

            return null;
        }
    }
}
