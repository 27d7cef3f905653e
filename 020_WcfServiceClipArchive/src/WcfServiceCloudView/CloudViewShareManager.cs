/*
 * Keeps one process-wide registry of CloudViewShare objects keyed by share id, created on first
 * use of Instance. Shares are added, looked up and removed while holding a lock on the dictionary.
 * Adding an id that is already present keeps the first object. Dispose empties the registry first
 * and then disposes each share it held, so no share is left registered afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WcfServiceCloudView
{
    // +------------------------------------------------------------------+
    // | CloudViewShareManager (Singleton): the shares open in this process |
    // +------------------------------------------------------------------+
    public class CloudViewShareManager : IDisposable
    {
        /// <summary>
        /// volatile lets the first null check outside the lock see a fully built instance. The
        /// second check inside the lock stops two threads from each creating one.
        /// </summary>
        private static volatile CloudViewShareManager m_Instance = null;
        private static object m_InstanceLock = new object();

        private Dictionary<Guid, CloudViewShare> m_ShareDictionary = new Dictionary<Guid, CloudViewShare>();
        private bool m_DiagnosticsEnabled = false;
        private Double m_DiagId = 0.0;

        public static CloudViewShareManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_InstanceLock)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new CloudViewShareManager();
                        }
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>Root folder of the share folders (setting \CloudView SharePath).</summary>
        public string Path { get; set; }

        /// <summary>Folder the invitation e-mails are written to (setting \CloudView MailPickupDirectory).</summary>
        public string MailPickupDirectory { get; set; }

        public bool DiagEnable { get { return m_DiagnosticsEnabled; } }
        public Double DiagId { get { return m_DiagId; } }

        internal void i_ShareAdd(CloudViewShare _Share)
        {
            lock (m_ShareDictionary)
            {
                // A second share with the same id is silently ignored; the caller is not told that
                // its object was not stored.
                if (!m_ShareDictionary.ContainsKey(_Share.Id))
                {
                    m_ShareDictionary[_Share.Id] = _Share;
                }
            }
        }

        internal CloudViewShare i_ShareGet(Guid _ShareId)
        {
            CloudViewShare share = null;
            lock (m_ShareDictionary)
            {
                // Gives null for an id that is not registered.
                m_ShareDictionary.TryGetValue(_ShareId, out share);
            }
            return share;
        }

        internal void i_ShareRelease(Guid _ShareId)
        {
            lock (m_ShareDictionary)
            {
                // Only unregisters the share. It does not dispose it, and an unknown id does
                // nothing.
                m_ShareDictionary.Remove(_ShareId);
            }
        }

        public void Dispose()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("CloudViewShareManager(Singleton)::Dispose() enter");
                CloudViewShare[] shares;
                lock (m_ShareDictionary)
                {
                    // The shares are copied and cleared while holding the lock, then disposed
                    // outside it, so lookups on other threads don't wait on a share's Dispose.
                    shares = m_ShareDictionary.Values.ToArray();
                    m_ShareDictionary.Clear();
                }
                foreach (CloudViewShare share in shares)
                {
                    // An exception from one share's Dispose ends this loop and is only traced by
                    // the catch below; the shares after it are already unregistered.
                    share.Dispose();
                }
                System.Diagnostics.Trace.WriteLine("CloudViewShareManager(Singleton)::Dispose() leave");
            }
            catch (Exception eX)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("CloudViewShareManager(Singleton)::Dispose() catch (Exception) = {0}", eX.Message));
            }
        }
    }
}
