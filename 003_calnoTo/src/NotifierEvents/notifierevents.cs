using System;
using System.Collections.Generic;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.NetworkAdapters;
using _calnoTo.ClipArchive;

namespace _calnoTo.NotifierEvents
{
    /// <summary>
    /// Export Clips Zip File Add Status event
    /// </summary>
    public class NE_ExportClipsZipFileAddStatus : ByteArrayBase
    {
        private enumExportClipStatus m_Status;
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ClipArchiveId">Id of the Clip Archive.</param>
        /// <param name="_Key">Unique id for the export clips engine.</param>
        /// <param name="_ClipId">Id of the clip being added</param>
        /// <param name="_Status">Status of the "AddClipToZipFile" NetworkFunction() call</param>
        public NE_ExportClipsZipFileAddStatus(Guid ClipArchiveId, Guid _Key, Guid _ClipId, enumExportClipStatus _Status)
        {
            // This id, 115, identifies this event on the wire. Both constructors must set the same
            // value, and no other event class in this file uses it.
            m_ByteArrayId = 115;
            this.m_ClipArchiveId = ClipArchiveId;
            this.m_Key = _Key;
            this.m_ClipId = _ClipId;
            this.m_Status = _Status;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_ExportClipsZipFileAddStatus(byte[] _Data)
        {
            m_ByteArrayId = 115;
            m_FromByteArray(_Data);
        }

        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Clip Archive.
        /// </summary>
        public Guid ClipArchiveId
        {
            get
            {
                return m_ClipArchiveId;
            }
        }

        /// <summary>
        /// Unique id for the export clips engine.
        /// </summary>
        public Guid Key
        {
            get
            {
                return m_Key;
            }
        }

        /// <summary>
        /// Id of the clip being added
        /// </summary>
        public Guid ClipId
        {
            get
            {
                return m_ClipId;
            }
        }

        /// <summary>
        /// Status of the "AddClipToZipFile" NetworkFunction() call
        /// </summary>
        public enumExportClipStatus Status
        {
            get
            {
                return m_Status;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary> 
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Export Clips Zip File Add Status");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            // Builds the wire form: id, archive, key, clip, status. Guids go as their ToString
            // text, and the status goes as an int.
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_ClipArchiveId.ToString());
            vByteArray.ArrayAddField(m_Key.ToString());
            vByteArray.ArrayAddField(m_ClipId.ToString());
            vByteArray.ArrayAddField((int)m_Status);
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;
            string strClipArchiveId;
            string strKey;
            string strClipId;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();            
            // The byte constructor sets m_ByteArrayId before calling this method. Without that,
            // the check below would compare against the wrong value and reject valid data.
            vByteArray.FromByteArray(_Data);
            // Field 0 is always the event id, and it is compared with the id set by the
            // constructor. A buffer built by any other event class is rejected here, before any
            // other field is read.
            iByteArrayId = (int)vByteArray.GetField(0);
            if (iByteArrayId == m_ByteArrayId)
            {                
                // These indices must match the order in which ToByteArray adds fields: 1 archive,
                // 2 key, 3 clip, 4 status. Moving a field on one side only breaks every reader of
                // this event.
                strClipArchiveId = (string)vByteArray.GetField(1);
                strKey = (string)vByteArray.GetField(2);
                strClipId = (string)vByteArray.GetField(3);
                // The status is sent as an int and cast back to the enum as is, so the enum's
                // numeric values form part of the wire format.
                this.m_Status = (enumExportClipStatus)(int)vByteArray.GetField(4);

                // The Guids are sent as strings. new Guid(string) throws on a null or malformed
                // string, and the exception passes to the caller of the byte constructor. The
                // status field above has already been set by then.
                this.m_ClipArchiveId = new Guid(strClipArchiveId);
                this.m_Key = new Guid(strKey);
                this.m_ClipId = new Guid(strClipId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Export Clips Zip File Add Percentage Event class
    /// </summary>
    public class NE_ExportClipsZipFileAddPercent : ByteArrayBase
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private Guid m_ClipId = Guid.Empty;
        private long m_BytesTransferred;
        private long m_TotalBytesToTransfer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ClipArchiveId">Id of the Clip Archive.</param>
        /// <param name="_Key">Unique id for the export clips engine.</param>
        /// <param name="_ClipId">Id of the clip being added</param>
        /// <param name="_BytesTransferred">Number of bytes transferred while writing to Zip File</param>
        /// <param name="_TotalBytesToTransfer">Number of bytes to transfer.</param>
        public NE_ExportClipsZipFileAddPercent(Guid ClipArchiveId, Guid _Key, Guid _ClipId, long _BytesTransferred, long _TotalBytesToTransfer)
        {
            // Id 134 marks this event on the wire. It must be the same in both constructors.
            m_ByteArrayId = 134;
            this.m_ClipArchiveId = ClipArchiveId;
            this.m_Key = _Key;
            this.m_ClipId = _ClipId;
            this.m_BytesTransferred = _BytesTransferred;
            this.m_TotalBytesToTransfer = _TotalBytesToTransfer;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_ExportClipsZipFileAddPercent(byte[] _Data)
        {
            m_ByteArrayId = 134;
            m_FromByteArray(_Data);
        }

        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Clip Archive.
        /// </summary>
        public Guid ClipArchiveId
        {
            get
            {
                return m_ClipArchiveId;
            }
        }

        /// <summary>
        /// Unique id for the export clips engine.
        /// </summary>
        public Guid Key
        {
            get
            {
                return m_Key;
            }
        }
        
        /// <summary>
        /// Id of the clip being added
        /// </summary>
        public Guid ClipId
        {
            get
            {
                return m_ClipId;
            }
        }

        /// <summary>
        /// Total Bytes Transferred while writing to zip file
        /// </summary>
        public long BytesTransferred
        {
            get
            {
                return m_BytesTransferred;
            }
        }

        /// <summary>
        /// Number of bytes to transfer
        /// </summary>
        public long TotalBytesToTransfer
        {
            get
            {
                return m_TotalBytesToTransfer;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary> 
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Export Clips Zip File Add Percent");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_ClipArchiveId.ToString());
            vByteArray.ArrayAddField(m_Key.ToString());
            vByteArray.ArrayAddField(m_ClipId.ToString());
            vByteArray.ArrayAddField(m_BytesTransferred);
            vByteArray.ArrayAddField(m_TotalBytesToTransfer);
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;
            string strClipArchiveId;
            string strKey;
            string strClipId;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            vByteArray.FromByteArray(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            // Field order on the wire is id, archive, key, clip, bytes transferred, total bytes.
            // This must stay the same as in ToByteArray.
            if (iByteArrayId == m_ByteArrayId)
            {
                strClipArchiveId = (string)vByteArray.GetField(1);
                strKey = (string)vByteArray.GetField(2);
                strClipId = (string)vByteArray.GetField(3);
                // These two fields are written as long, so they are read back as long. Both sides
                // must keep the same type for fields 4 and 5.
                m_BytesTransferred = (long)vByteArray.GetField(4);
                m_TotalBytesToTransfer = (long)vByteArray.GetField(5);

                this.m_ClipArchiveId = new Guid(strClipArchiveId);
                this.m_Key = new Guid(strKey);
                this.m_ClipId = new Guid(strClipId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Export Clips Zip File Copy Status Event class
    /// </summary>
    public class NE_ExportClipsZipFileCopyStatus : ByteArrayBase
    {
        private enumExportClipStatus m_Status;
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ClipArchiveId">Id of the Clip Archive.</param>
        /// <param name="_Key">Unique id for the export clips engine.</param>
        /// <param name="_Status">Status of the "CopyZipFileToStream()" NetworkFunction() call</param>
        public NE_ExportClipsZipFileCopyStatus(Guid ClipArchiveId, Guid _Key, enumExportClipStatus _Status)
        {
            // Id 116 marks this event on the wire.
            m_ByteArrayId = 116;
            this.m_ClipArchiveId = ClipArchiveId;
            this.m_Key = _Key;
            this.m_Status = _Status;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_ExportClipsZipFileCopyStatus(byte[] _Data)
        {
            m_ByteArrayId = 116;
            m_FromByteArray(_Data);
        }

        /// <summary>
        /// Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Clip Archive.
        /// </summary>
        public Guid ClipArchiveId
        {
            get
            {
                return m_ClipArchiveId;
            }
        }

        /// <summary>
        /// Unique id for the export clips engine.
        /// </summary>
        public Guid Key
        {
            get
            {
                return m_Key;
            }
        }

        /// <summary>
        /// Status of the "CopyZipFileToStream()" NetworkFunction() call
        /// </summary>
        public enumExportClipStatus Status
        {
            get
            {
                return m_Status;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary> 
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Export Clips Zip File Copy Status");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_ClipArchiveId.ToString());
            vByteArray.ArrayAddField(m_Key.ToString());
            vByteArray.ArrayAddField((int)m_Status);
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;
            string strClipArchiveId;
            string strKey;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            vByteArray.FromByteArray(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            if (iByteArrayId == m_ByteArrayId)
            {
                strClipArchiveId = (string)vByteArray.GetField(1);
                strKey = (string)vByteArray.GetField(2);
                // Here the status is field 3, not field 4, because this event has no clip id. The
                // index must follow this class's own ToByteArray.
                this.m_Status = (enumExportClipStatus)(int)vByteArray.GetField(3);

                this.m_ClipArchiveId = new Guid(strClipArchiveId);
                this.m_Key = new Guid(strKey);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Export Clips Zip File Copy Percentage Event class
    /// </summary>
    public class NE_ExportClipsZipFileCopyPercent : ByteArrayBase
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_Key = Guid.Empty;
        private int m_Percentage;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ClipArchiveId">Id of the Clip Archive.</param>
        /// <param name="_Key">Unique id for the export clips engine.</param>
        /// <param name="_Percentage">Percentage of the zip file copied</param>
        public NE_ExportClipsZipFileCopyPercent(Guid ClipArchiveId, Guid _Key, int _Percentage)
        {
            // Id 117 marks this event on the wire.
            m_ByteArrayId = 117;
            this.m_ClipArchiveId = ClipArchiveId;
            this.m_Key = _Key;
            this.m_Percentage = _Percentage;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_ExportClipsZipFileCopyPercent(byte[] _Data)
        {
            m_ByteArrayId = 117;
            m_FromByteArray(_Data);
        }


        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Clip Archive.
        /// </summary>
        public Guid ClipArchiveId
        {
            get
            {
                return m_ClipArchiveId;
            }
        }

        /// <summary>
        /// Unique id for the export clips engine.
        /// </summary>
        public Guid Key
        {
            get
            {
                return m_Key;
            }
        }

        /// <summary>
        /// Percentage of the zip file copied
        /// </summary>
        public int Percentage
        {
            get
            {
                return m_Percentage;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary> 
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Export Clips Zip File Copy Percent");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_ClipArchiveId.ToString());
            vByteArray.ArrayAddField(m_Key.ToString());
            vByteArray.ArrayAddField(m_Percentage);
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;
            string strClipArchiveId;
            string strKey;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            vByteArray.FromByteArray(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            if (iByteArrayId == m_ByteArrayId)
            {
                strClipArchiveId = (string)vByteArray.GetField(1);
                strKey = (string)vByteArray.GetField(2);
                // Field 3 holds the percentage as written. Its range is whatever the sender
                // supplies, because no limit is applied here.
                m_Percentage = (int)vByteArray.GetField(3);

                m_ClipArchiveId = new Guid(strClipArchiveId);
                m_Key = new Guid(strKey);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Event for when a Clip Archive has finished initialising its clips
    /// </summary>
    public class NE_ClipArchiveClipsInitComplete : ByteArrayBase
    {
        private Guid m_ClipArchiveId = Guid.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_ClipArchiveId">Id of the Clip Archive.</param>
        public NE_ClipArchiveClipsInitComplete(Guid _ClipArchiveId)
        {
            // Id 143 marks this event on the wire.
            m_ByteArrayId = 143;
            this.m_ClipArchiveId = _ClipArchiveId;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_ClipArchiveClipsInitComplete(byte[] _Data)
        {
            m_ByteArrayId = 143;
            m_FromByteArray(_Data);
        }


        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Clip Archive.
        /// </summary>
        public Guid ClipArchiveId
        {
            get
            {
                return m_ClipArchiveId;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary>
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Clip Archive Clips Init Complete");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_ClipArchiveId.ToString());
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;
            string strClipArchiveId;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            // This class and the disk-space event decode with FromByteArrayEx, while the others
            // use FromByteArray. The reader must stay paired with whatever ToByteArray produces.
            vByteArray.FromByteArrayEx(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            if (iByteArrayId == m_ByteArrayId)
            {
                strClipArchiveId = (string)vByteArray.GetField(1);
                m_ClipArchiveId = new Guid(strClipArchiveId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Event for when a Clip Archive Disk Space Usage Changes
    /// </summary>
    public class NE_ClipArchiveDiskSpaceChange : ByteArrayBase
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private ulong m_DiskSpaceLimit;
        private ulong m_DiskSpaceUsed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_ClipArchiveId">Id of the Clip Archive that sent this event</param>
        /// <param name="_DiskSpaceLimit">The disk space limit set for a clip archive</param>
        /// <param name="_DiskSpaceUsed">The amount of disk space the clip archive has used</param>
        public NE_ClipArchiveDiskSpaceChange(Guid _ClipArchiveId, ulong _DiskSpaceLimit, ulong _DiskSpaceUsed)
        {
            // Id 119 marks this event on the wire.
            m_ByteArrayId = 119;
            this.m_ClipArchiveId = _ClipArchiveId;
            this.m_DiskSpaceLimit = _DiskSpaceLimit;
            this.m_DiskSpaceUsed = _DiskSpaceUsed;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_ClipArchiveDiskSpaceChange(byte[] _Data)
        {
            m_ByteArrayId = 119;
            m_FromByteArray(_Data);
        }


        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Clip Archive.
        /// </summary>
        public Guid ClipArchiveId
        {
            get
            {
                return m_ClipArchiveId;
            }
        }

        /// <summary>
        /// The Disk Space Limit for the Clip Archive
        /// </summary>
        public ulong DiskSpaceLimit
        {
            get
            {
                return m_DiskSpaceLimit;
            }
        }

        /// <summary>
        /// The Clip Archive disk space used
        /// </summary>
        public ulong DiskSpaceUsed
        {
            get
            {
                return m_DiskSpaceUsed;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary>
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Clip Archive Disk Space Change");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_ClipArchiveId.ToString());
            vByteArray.ArrayAddField(m_DiskSpaceLimit);
            vByteArray.ArrayAddField(m_DiskSpaceUsed);
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;
            string strClipArchiveId;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            vByteArray.FromByteArrayEx(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            // Field order is id, archive, limit, used. The archive Guid is parsed last, so a
            // malformed id throws only after the sizes are already set.
            if (iByteArrayId == m_ByteArrayId)
            {
                strClipArchiveId = (string)vByteArray.GetField(1);
                // Fields 2 and 3 are written as ulong and read back as ulong. For example, a limit
                // of 1000 and 400 used leaves 600 free. A receiver subtracting used from limit
                // gets a wrapped huge value if used ever exceeds limit, because ulong subtraction
                // does not go negative.
                m_DiskSpaceLimit = (ulong)vByteArray.GetField(2);
                m_DiskSpaceUsed = (ulong)vByteArray.GetField(3);
                m_ClipArchiveId = new Guid(strClipArchiveId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Class for notifying a client the folders for a ClipArchive changed.
    /// </summary>
    public class NE_ClipArchiveFoldersChange : ByteArrayBase
    {
        private Guid m_ClipArchiveId = Guid.Empty;
        private string m_Folders = string.Empty;
        private Guid m_ClientId = Guid.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_ClipArchiveId">Clip Archive Id that sent this notification.</param>
        /// <param name="_Folders">Folder names for a Clip Archive.</param>
        /// <param name="_ClientId">Id of the client that is now connected to this Clip Archive.</param>
        public NE_ClipArchiveFoldersChange(Guid _ClipArchiveId, string _Folders, Guid _ClientId)
        {
            // Id 138 marks this event on the wire.
            m_ByteArrayId = 138;
            this.m_ClipArchiveId = _ClipArchiveId;
            this.m_Folders = _Folders;
            this.m_ClientId = _ClientId;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_ClipArchiveFoldersChange(byte[] _Data)
        {
            m_ByteArrayId = 138;
            m_FromByteArray(_Data);
        }


        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Clip Archive.
        /// </summary>
        public Guid ClipArchiveId
        {
            get
            {
                return m_ClipArchiveId;
            }
        }

        /// <summary>
        /// The Folders for a Clip Archive.
        /// </summary>
        public string Folders
        {
            get
            {
                return m_Folders;
            }
        }

        /// <summary>
        /// Returns the Client ID that has requested this notification.
        /// </summary>
        public Guid ClientId
        {
            get
            {
                return m_ClientId;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary>
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Clip Archive Folders Change");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_ClipArchiveId.ToString());
            vByteArray.ArrayAddField(m_Folders);
            vByteArray.ArrayAddField(m_ClientId.ToString());
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            vByteArray.FromByteArray(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            if (iByteArrayId == m_ByteArrayId)
            {
                // Field order is id, archive, folders, client. The folders string is taken as
                // sent, without parsing.
                m_ClipArchiveId = new Guid((string)vByteArray.GetField(1));
                m_Folders = (string)vByteArray.GetField(2);
                m_ClientId = new Guid((string)vByteArray.GetField(3));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Event for when a Clip Archive Engine Clip connections changed
    /// </summary>
    public class NE_EngineConnectionsChange : ByteArrayBase
    {
        private Guid m_EngineId = Guid.Empty;
        private int m_Connections;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_EngineId">Id of the Engine.</param>
        /// <param name="_Connections">Number of connections to a engine</param>
        public NE_EngineConnectionsChange(Guid _EngineId, int _Connections)
        {
            // Id 121 marks this event on the wire.
            m_ByteArrayId = 121;
            this.m_EngineId = _EngineId;
            this.m_Connections = _Connections;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_EngineConnectionsChange(byte[] _Data)
        {
            m_ByteArrayId = 121;
            m_FromByteArray(_Data);
        }


        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Engine.
        /// </summary>
        public Guid EngineId
        {
            get
            {
                return m_EngineId;
            }
        }

        /// <summary>
        /// Number of connections to the engine
        /// </summary>
        public int Connections
        {
            get
            {
                return m_Connections;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary>
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Engine Connections Change");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_EngineId.ToString());
            vByteArray.ArrayAddField(m_Connections);
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            vByteArray.FromByteArray(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            if (iByteArrayId == m_ByteArrayId)
            {
                m_EngineId = new Guid((string)vByteArray.GetField(1));
                m_Connections = (int)vByteArray.GetField(2);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Event for when a Network Adapters Signal Quality Changes
    /// </summary>
    public class NE_NetworkAdapterSignalQualityChange : ByteArrayBase
    {
        private Guid m_EngineId = Guid.Empty;
        private Guid m_NetworkAdapterId = Guid.Empty;
        private int m_SignalQuality;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_EngineId">Id of the Engine.</param>
        /// <param name="_NetworkAdapterId">Id of the Network Adapter</param>
        /// <param name="_SignalQuality">Signal Quality of the connected Network Adapter</param>
        public NE_NetworkAdapterSignalQualityChange(Guid _EngineId, Guid _NetworkAdapterId, int _SignalQuality)
        {
            // Id 122 marks this event on the wire.
            m_ByteArrayId = 122;
            this.m_EngineId = _EngineId;
            this.m_NetworkAdapterId = _NetworkAdapterId;
            this.m_SignalQuality = _SignalQuality;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_NetworkAdapterSignalQualityChange(byte[] _Data)
        {
            m_ByteArrayId = 122;
            m_FromByteArray(_Data);
        }


        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Engine.
        /// </summary>
        public Guid EngineId
        {
            get
            {
                return m_EngineId;
            }
        }

        /// <summary>
        /// The Network Adapter Id.
        /// </summary>
        public Guid NetworkAdapterId
        {
            get
            {
                return m_NetworkAdapterId;
            }
        }

        /// <summary>
        /// The network adapters signal quality
        /// </summary>
        public int SignalQuality
        {
            get
            {
                return m_SignalQuality;
            }
        }

        /// <summary>
        /// This function returns the string representation 
        /// of the class.
        /// </summary>
        /// <returns>string representing the class</returns>
        public override string ToString()
        {
            return ("NotifierEvent: Network Adapter Signal Quality Change");
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_EngineId.ToString());
            vByteArray.ArrayAddField(m_NetworkAdapterId.ToString());
            vByteArray.ArrayAddField(m_SignalQuality);
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;

            // attempt to convert the byte array to the class;
            // throw an exception if any problem is encountered
            vByteArray = new Variant();
            vByteArray.FromByteArray(_Data);
            iByteArrayId = (int)vByteArray.GetField(0);
            if (iByteArrayId == m_ByteArrayId)
            {
                // Field order is id, engine, adapter, quality.
                m_EngineId = new Guid((string)vByteArray.GetField(1));
                m_NetworkAdapterId = new Guid((string)vByteArray.GetField(2));
                m_SignalQuality = (int)vByteArray.GetField(3);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }
    }

    /// <summary>
    /// Wireless Network Adapter Access Points
    /// </summary>
    public class NE_WirelessAccessPoints : ByteArrayBase
    {
        private Guid m_EngineId = Guid.Empty;
        private Guid m_NetworkAdapterId = Guid.Empty;
        private Variant m_vWirelessAccessPointsInfo; // Variant array of WirelessAccessPointInfo

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_EngineId">Id of the Engine.</param>
        /// <param name="_NetworkAdapterId">Id of the Network Adapter</param>
        public NE_WirelessAccessPoints(Guid _EngineId, Guid _NetworkAdapterId)
        {
            // Id 123 marks this event on the wire.
            m_ByteArrayId = 123;
            this.m_EngineId = _EngineId;
            this.m_NetworkAdapterId = _NetworkAdapterId;
            this.m_vWirelessAccessPointsInfo = new Variant();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_WirelessAccessPoints(byte[] _Data)
        {
            m_ByteArrayId = 123;
            // The list is created before decoding. If the incoming data has no list field, or
            // decoding fails, Count and the list still refer to an empty Variant instead of null.
            this.m_vWirelessAccessPointsInfo = new Variant();
            m_FromByteArray(_Data);
        }


        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Engine Id.
        /// </summary>
        public Guid EngineId
        {
            get
            {
                return m_EngineId;
            }
        }

        /// <summary>
        /// Network Adapter Id.
        /// </summary>
        public Guid NetworkAdapterId
        {
            get
            {
                return m_NetworkAdapterId;
            }
        }

        /// <summary>
        /// Number of Wireless Access Points
        /// </summary>
        public int Count
        {
            get
            {
                // The null check keeps Count at 0 if the list field was never set. Both
                // constructors assign it, so the value is normally the Variant's row count.
                int iCount = 0;
                if (m_vWirelessAccessPointsInfo != null)
                {
                    iCount = m_vWirelessAccessPointsInfo.GetNumRows();
                }
                return iCount;
            }
        }

        /// <summary>
        /// Add a Wireless Access Point Info to the List
        /// </summary>
        /// <param name="_WirelessAccessPointInfo">WirelessAccessPointInfo object</param>
        public void AddWirelessAccessPointInfo(WirelessAccessPointInfo _WirelessAccessPointInfo)
        {
            string macAddress, connected, checkedAsHidden, securityEnabled;
            uint authentication, wirelessConnectionType, wirelessEncryption;

            // Booleans and the MAC address are stored as text. Bool.ToString gives "True" or
            // "False", which Convert.ToBoolean reads back. PhysicalAddress.ToString gives bare hex
            // digits, which PhysicalAddress.Parse accepts. Enums are stored as uint.
            macAddress = _WirelessAccessPointInfo.MacAddress.ToString();
            connected = _WirelessAccessPointInfo.IsConnected.ToString();
            checkedAsHidden = _WirelessAccessPointInfo.HasProfile.ToString();
            securityEnabled = _WirelessAccessPointInfo.SecurityEnabled.ToString();
            authentication = (uint)_WirelessAccessPointInfo.Authentication;
            wirelessConnectionType = (uint)_WirelessAccessPointInfo.ConnectionType;
            wirelessEncryption = (uint)_WirelessAccessPointInfo.Encryption;

            // Create a variant array one row at a time
            m_vWirelessAccessPointsInfo.ArrayAddRow(new object[] { _WirelessAccessPointInfo.SSID, _WirelessAccessPointInfo.Channel, _WirelessAccessPointInfo.SignalQuality,
                                                                macAddress, connected, 
                                                                _WirelessAccessPointInfo.ProfileName, authentication, wirelessConnectionType,
                                                                wirelessEncryption, checkedAsHidden, _WirelessAccessPointInfo.IsHidden.ToString(),
                                                                _WirelessAccessPointInfo.RSSI, securityEnabled,
                                                                _WirelessAccessPointInfo.ChannelChangeAllow.ToString()});
        }

        /// <summary>
        /// Get the WAP from the List
        /// </summary>
        /// <param name="_Index">index from 0 to Count - 1</param>
        /// <returns>WirelessAccessPointInfo</returns>
        public WirelessAccessPointInfo GetWirelessAccessPointInfo(int _Index)
        {
            // Rebuilds one access point from row _Index. Every column is converted back to the
            // type it was stored as, so a row with different column types makes the casts throw.
            WirelessAccessPointInfo oWirelessAccessPointInfo = new WirelessAccessPointInfo();

            // Get each field from the array from the specific row
            oWirelessAccessPointInfo.SSID = (string)m_vWirelessAccessPointsInfo.GetField(0, _Index);
            // The casts back to uint and int expect the stored values to have been added with
            // those types.
            oWirelessAccessPointInfo.Channel = (uint)m_vWirelessAccessPointsInfo.GetField(1, _Index);
            oWirelessAccessPointInfo.SignalQuality = (uint)m_vWirelessAccessPointsInfo.GetField(2, _Index);
            oWirelessAccessPointInfo.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse((string)m_vWirelessAccessPointsInfo.GetField(3, _Index));
            oWirelessAccessPointInfo.IsConnected = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(4, _Index));
            oWirelessAccessPointInfo.ProfileName = (string)m_vWirelessAccessPointsInfo.GetField(5, _Index);
            oWirelessAccessPointInfo.Authentication = (WirelessAuthentication)(uint)m_vWirelessAccessPointsInfo.GetField(6, _Index);
            oWirelessAccessPointInfo.ConnectionType = (WirelessConnectionType)(uint)m_vWirelessAccessPointsInfo.GetField(7, _Index);
            oWirelessAccessPointInfo.Encryption = (WirelessEncryption)(uint)m_vWirelessAccessPointsInfo.GetField(8, _Index);
            oWirelessAccessPointInfo.HasProfile = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(9, _Index));
            oWirelessAccessPointInfo.IsHidden = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(10, _Index));
            oWirelessAccessPointInfo.RSSI = (int)m_vWirelessAccessPointsInfo.GetField(11, _Index);
            oWirelessAccessPointInfo.SecurityEnabled = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(12, _Index));
            oWirelessAccessPointInfo.ChannelChangeAllow = Convert.ToBoolean((string)m_vWirelessAccessPointsInfo.GetField(13, _Index));
            return oWirelessAccessPointInfo;
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_EngineId.ToString());
            vByteArray.ArrayAddField(m_NetworkAdapterId.ToString());
            // An empty list adds no fourth field. The reader uses the field count to tell whether
            // a list was sent.
            if (!m_vWirelessAccessPointsInfo.IsEmpty())
            {
                vByteArray.ArrayAddField(m_vWirelessAccessPointsInfo);
            }
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;

            // Every failure is caught and written to the trace output, including the id mismatch
            // thrown below. The byte constructor therefore never throws. It can return an object
            // whose Guids are still Guid.Empty or only partly set.
            try
            {
                // attempt to convert the byte array to the class;
                // throw an exception if any problem is encountered
                vByteArray = new Variant();
                vByteArray.FromByteArray(_Data);
                iByteArrayId = (int)vByteArray.GetField(0);
                if (iByteArrayId == m_ByteArrayId)
                {
                    m_EngineId = new Guid((string)vByteArray.GetField(1));
                    m_NetworkAdapterId = new Guid((string)vByteArray.GetField(2));
                
                    // Only when a fourth field exists is the list replaced. Otherwise the empty
                    // Variant set in the constructor stays, and Count returns 0.
                    if (vByteArray.GetNumFields() == 4)
                    {
                        m_vWirelessAccessPointsInfo = (Variant)vByteArray.GetField(3);                    
                    }
                }
                else
                {
                    throw new System.ArgumentException("Byte array is not compatible with this class");
                }
            }
            catch (Exception ex)
            {
                String s = String.Format("NE_WirelessAccessPointsGet():m_FromByteArray() Exception = {0}", ex.Message);
                System.Diagnostics.Trace.WriteLine(s);
            }
        }
    }

    /// <summary>
    /// Event for when a Wireless Network connection changes.  Missing entries (along with not connected) mean disconnected.
    /// </summary>
    public class NE_WirelessConnectionChanged : ByteArrayBase
    {
        private Guid m_EngineId = Guid.Empty;
        private Guid m_NetworkAdapterId = Guid.Empty;
        private WirelessAccessPointInfo m_WirelessAccessPointInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_EngineId">Id of the Engine.</param>
        /// <param name="_NetworkAdapterId">Id of the Network Adapter</param>
        /// <param name="_WirelessAccessPointInfo">Wireless Access Point Info associated with the adapter.</param>
        public NE_WirelessConnectionChanged(Guid _EngineId, Guid _NetworkAdapterId, WirelessAccessPointInfo _WirelessAccessPointInfo)
        {
            // Id 124 marks this event on the wire.
            m_ByteArrayId = 124;
            this.m_EngineId = _EngineId;
            this.m_NetworkAdapterId = _NetworkAdapterId;
            this.m_WirelessAccessPointInfo = _WirelessAccessPointInfo;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_Data">byte array that the contents are set to.</param>
        public NE_WirelessConnectionChanged(byte[] _Data)
        {
            m_ByteArrayId = 124;
            m_FromByteArray(_Data);
        }

        /// <summary>
        /// Notifier Event Id
        /// </summary>
        public int EventId
        {
            get
            {
                return m_ByteArrayId;
            }
        }

        /// <summary>
        /// Id of the Engine.
        /// </summary>
        public Guid EngineId
        {
            get
            {
                return m_EngineId;
            }
        }

        /// <summary>
        /// The Network Adapter Id.
        /// </summary>
        public Guid NetworkAdapterId
        {
            get
            {
                return m_NetworkAdapterId;
            }
        }

        /// <summary>
        /// The Wireless Access Point Info.
        /// </summary>
        public WirelessAccessPointInfo AccessPointInfo
        {
            get
            {
                return m_WirelessAccessPointInfo;
            }
        }

        /// <summary>
        /// This function returns a byte array representing the class.
        /// </summary>
        /// <returns>ByteArray or empty byte array if invalid class id or error</returns>
        public override byte[] ToByteArray()
        {
            // Every value of the access point is read here, so m_WirelessAccessPointInfo must not
            // be null. A byte-built instance whose decoding failed before the info was created
            // fails at this point.
            Variant vByteArray = new Variant();
            vByteArray.ArrayAddField(m_ByteArrayId);
            vByteArray.ArrayAddField(m_EngineId.ToString());
            vByteArray.ArrayAddField(m_NetworkAdapterId.ToString());
            // Fields 3 to 15 flatten the access point in the same order as a row of
            // NE_WirelessAccessPoints, without the channel-change-allowed column. m_FromByteArray
            // reads exactly these indices.
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.SSID);
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.Channel);
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.SignalQuality);
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.MacAddress.ToString());
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.IsConnected.ToString());
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.ProfileName);
            vByteArray.ArrayAddField((uint)m_WirelessAccessPointInfo.Authentication);
            vByteArray.ArrayAddField((uint)m_WirelessAccessPointInfo.ConnectionType);
            vByteArray.ArrayAddField((uint)m_WirelessAccessPointInfo.Encryption);
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.HasProfile.ToString());
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.IsHidden.ToString());
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.RSSI);
            vByteArray.ArrayAddField(m_WirelessAccessPointInfo.SecurityEnabled.ToString());
            return vByteArray.ToByteArray();
        }

        /// <summary>
        /// This function converts a byte array to the class
        /// </summary>
        /// <param name="_Data">the byte array to convert to the class</param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vByteArray;
            int iByteArrayId;

            // As in the access point list, errors are traced rather than thrown. If decoding stops
            // before the info object is created, AccessPointInfo stays null.
            try
            {
                // attempt to convert the byte array to the class;
                // throw an exception if any problem is encountered
                vByteArray = new Variant();
                vByteArray.FromByteArray(_Data);
                iByteArrayId = (int)vByteArray.GetField(0);
                if (iByteArrayId == m_ByteArrayId)
                {
                    m_EngineId = new Guid((string)vByteArray.GetField(1));
                    m_NetworkAdapterId = new Guid((string)vByteArray.GetField(2));
                    // A new info object is created for each decode, so nothing from any earlier
                    // value is reused.
                    m_WirelessAccessPointInfo = new WirelessAccessPointInfo();
                    m_WirelessAccessPointInfo.SSID = (string)vByteArray.GetField(3);
                    m_WirelessAccessPointInfo.Channel = (uint)vByteArray.GetField(4);
                    m_WirelessAccessPointInfo.SignalQuality = (uint)vByteArray.GetField(5);
                    m_WirelessAccessPointInfo.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse((string)vByteArray.GetField(6));
                    m_WirelessAccessPointInfo.IsConnected = Convert.ToBoolean((string)vByteArray.GetField(7));
                    m_WirelessAccessPointInfo.ProfileName = (string)vByteArray.GetField(8);
                    m_WirelessAccessPointInfo.Authentication = (WirelessAuthentication)(uint)vByteArray.GetField(9);
                    m_WirelessAccessPointInfo.ConnectionType = (WirelessConnectionType)(uint)vByteArray.GetField(10);
                    m_WirelessAccessPointInfo.Encryption = (WirelessEncryption)(uint)vByteArray.GetField(11);
                    m_WirelessAccessPointInfo.HasProfile = Convert.ToBoolean((string)vByteArray.GetField(12));
                    m_WirelessAccessPointInfo.IsHidden = Convert.ToBoolean((string)vByteArray.GetField(13));
                    m_WirelessAccessPointInfo.RSSI = (int)vByteArray.GetField(14);
                    m_WirelessAccessPointInfo.SecurityEnabled = Convert.ToBoolean((string)vByteArray.GetField(15));
                }
                else
                {
                    throw new System.ArgumentException("Byte array is not compatible with this class");
                }
            }
            catch (Exception ex)
            {
                String s = String.Format("NE_WirelessConnectionChange():m_FromByteArray() Exception = {0}", ex.Message);
                System.Diagnostics.Trace.WriteLine(s);
            }
        }
    }
}
