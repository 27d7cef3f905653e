/*
 * Request messages for a clip archive service, each a ByteArrayBase subclass that flattens its
 * values into a ManagedVariant field list and rebuilds them from one. Each class has two
 * constructors: one takes the values and stamps m_ByteArrayId with its enumClipArchiveCommands
 * member, and the other stamps the same id and then parses a byte array whose field 0 must match
 * it. ToByteArray writes the id first and then the payload in a fixed order, and m_FromByteArray
 * reads that payload back by position, so the two methods must always change together. Guids and
 * the IP address travel as strings, and enums travel as ints.
 */
using System;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using _calnoTo.ByteArrayBaseClass;
namespace _calnoTo
{
    namespace ClipArchive
    {
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Request Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief Client request command to Clip Archive to make a clip. */
        public class CMND_CLIP_ARCHIVE_REQ_MakeClip : ByteArrayBase
        {
            /// <summary>
            /// Payload of the make-clip request. After the byte-array constructor, any field not
            /// reached before a parse error keeps its default: null for strings and the address,
            /// Guid.Empty for Guids, and zero for numbers and enums.
            /// </summary>
            Clip.enumClipImageSource m_SrcImageType;
            Guid m_SrcId;
            string m_SrcComputer;
            IPAddress m_SrcIPAddress;
            WcfConnection.enumWcfConnectionType m_SrcConnectionType; 
            int m_SrcHttpPort;
            int m_SrcNetTcpPort;
            int m_SrcSendTimeout;
            Clip.enumClipType m_Type;
            /// <summary>
            /// The three times are longs written with the long overload, so m_FromByteArray must
            /// read them back with a long cast. Nothing here checks that begin comes before end or
            /// where the marker falls.
            /// </summary>
            long m_BeginTime;
            long m_EndTime;
            long m_MarkerTime;
            enumMakeClipFlags m_Flags;
            string m_OriginalLocation;
            string m_Comment;
            Guid m_GroupId;
            string m_GroupComment;
            Guid m_FolderId;

            /// <summary>
            /// Stores every argument as given, with no checks. m_SrcIPAddress must be non-null by
            /// the time ToByteArray runs, because that method calls its ToString.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_MakeClip(Clip.enumClipImageSource _SrcImageType, Guid _SrcId, string _SrcComputer, IPAddress _SrcIPAddress, WcfConnection.enumWcfConnectionType _SrcConnectionType, int _SrcHttpPort, int _SrcNetTcpPort, int _SrcSendTimeout, Clip.enumClipType _Type, long _BeginTime, long _EndTime, long _MarkerTime, enumMakeClipFlags _Flags, string _OriginalLocation, string _Comment, Guid _GroupId, string _GroupComment, Guid _FolderId)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.MakeClip;
                m_SrcImageType = _SrcImageType;
                m_SrcId = _SrcId;
                m_SrcComputer = _SrcComputer;
                m_SrcIPAddress = _SrcIPAddress;
                m_SrcConnectionType = _SrcConnectionType;
                m_SrcHttpPort = _SrcHttpPort;
                m_SrcNetTcpPort = _SrcNetTcpPort;
                m_SrcSendTimeout = _SrcSendTimeout;
                m_Type = _Type;
                m_BeginTime = _BeginTime;
                m_EndTime = _EndTime;
                m_MarkerTime = _MarkerTime;
                m_Flags = _Flags;
                m_OriginalLocation = _OriginalLocation;
                m_Comment = _Comment;
                m_GroupId = _GroupId;
                m_GroupComment = _GroupComment;
                m_FolderId = _FolderId;
            }
            /// <summary>
            /// The id is set before parsing because m_FromByteArray compares field 0 against it.
            /// Unlike the other classes in this file, this constructor never passes a parse failure
            /// to the caller (see m_FromByteArray).
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_MakeClip(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.MakeClip;
                m_FromByteArray(_Data);
            }
            /// <summary>
            /// Returns the same value as the inherited EventId.
            /// </summary>
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public Clip.enumClipImageSource _SrcImageType
            {
                get { return m_SrcImageType; }
            }
            public Guid SrcId
            {
                get { return m_SrcId; }
            }
            public string SrcComputer
            {
                get { return m_SrcComputer; }
            }
            public IPAddress SrcIPAddress
            {
                get { return m_SrcIPAddress; }
            }
            public WcfConnection.enumWcfConnectionType SrcConnectionType
            {
                get { return m_SrcConnectionType; }
            }
            public int SrcHttpPort
            {
                get { return m_SrcHttpPort; }
            }
            public int SrcNetTcpPort
            {
                get { return m_SrcNetTcpPort; }
            }
            public int SrcSendTimeout
            {
                get { return m_SrcSendTimeout; }
            }
            public Clip.enumClipType Type
            {
                get { return m_Type; }
            }
            public long BeginTime
            {
                get { return m_BeginTime; }
            }
            public long EndTime
            {
                get { return m_EndTime; }
            }
            public long MarkerTime
            {
                get { return m_MarkerTime; }
            }
            public enumMakeClipFlags Flags
            {
                get { return m_Flags; }
            }
            public string OriginalLocation
            {
                get { return m_OriginalLocation; }
            }
            public string Comment
            {
                get { return m_Comment; }
            }
            public Guid GroupId
            {
                get { return m_GroupId; }
            }
            public string GroupComment
            {
                get { return m_GroupComment; }
            }
            public Guid FolderId
            {
                get { return m_FolderId; }
            }
            public override string ToString()
            {
                return "Clip Archive Cmnd Request: Make Clip";
            }
            /// <summary>
            /// Writes 19 fields: the command id at index 0, then the payload at indices 1 to 18, in
            /// exactly the order m_FromByteArray reads them.
            /// </summary>
            public override byte[] ToByteArray()
            {
                string s;
                ManagedVariant.Variant V = new ManagedVariant.Variant();
                try
                {
                    V.ArrayAddField(m_ByteArrayId); // Needed for parsing class from byte array
                    V.ArrayAddField((int)m_SrcImageType);
                    V.ArrayAddField(m_SrcId.ToString());
                    V.ArrayAddField(m_SrcComputer);
                    V.ArrayAddField(m_SrcIPAddress.ToString());
                    V.ArrayAddField((int)m_SrcConnectionType);
                    V.ArrayAddField(m_SrcHttpPort);
                    V.ArrayAddField(m_SrcNetTcpPort);
                    V.ArrayAddField(m_SrcSendTimeout);
                    V.ArrayAddField((int)m_Type);
                    V.ArrayAddField(m_BeginTime);
                    V.ArrayAddField(m_EndTime);
                    V.ArrayAddField(m_MarkerTime);
                    V.ArrayAddField((int)m_Flags);
                    V.ArrayAddField(m_OriginalLocation);
                    V.ArrayAddField(m_Comment);
                    V.ArrayAddField(m_GroupId.ToString());
                    V.ArrayAddField(m_GroupComment);
                    V.ArrayAddField(m_FolderId.ToString());

                }
                catch (Exception Ex)
                {
                    // If adding a field throws, for example because m_SrcIPAddress is null, the
                    // exception is only traced. The fields added before it are still serialized
                    // below, so the result can hold fewer than 19 fields.
                    s = string.Format("CMND_CLIP_ARCHIVE_REQ_MakeClip().ToByteArray() _EXCEPTION = {0}", Ex.Message);
                    Trace.WriteLine(s);
                }
                 return (V.ToByteArray());
            }
            /// <summary>
            /// Restores the payload by fixed index: enums are read as ints and cast, Guids and the
            /// address are parsed from their text, and the times are read as longs.
            /// </summary>
            protected override void m_FromByteArray(Byte[] _Data)
            {
                string s;
                try
                {
                    ManagedVariant.Variant V = new ManagedVariant.Variant();
                    V.FromByteArray(_Data);
                    int id = (int)V.GetField(0);
                    // Field 0 must equal the make-clip id. This stops the payload of another
                    // command, whose fields sit at different indices, from being misread.
                    if (id == m_ByteArrayId)
                    {
                        m_SrcImageType = (Clip.enumClipImageSource)(int)V.GetField(1);
                        // new Guid(string) and IPAddress.Parse throw FormatException on malformed
                        // text. That exception lands in the handler below.
                        m_SrcId= new Guid((string)V.GetField(2));
                        m_SrcComputer = ((string)V.GetField(3));
                        m_SrcIPAddress = IPAddress.Parse((string)V.GetField(4));
                        m_SrcConnectionType = (WcfConnection.enumWcfConnectionType)(int)V.GetField(5);
                        m_SrcHttpPort =(int)V.GetField(6);
                        m_SrcNetTcpPort = (int)V.GetField(7);
                        m_SrcSendTimeout = (int)V.GetField(8);
                        m_Type = (Clip.enumClipType)(int)V.GetField(9);
                        m_BeginTime = (long)V.GetField(10);
                        m_EndTime = (long)V.GetField(11);
                        m_MarkerTime = (long)V.GetField(12);
                        m_Flags = (enumMakeClipFlags)(int)V.GetField(13);
                        m_OriginalLocation = (string)V.GetField(14);
                        m_Comment = (string)V.GetField(15);
                        m_GroupId =new Guid((string)V.GetField(16));
                        m_GroupComment = (string)V.GetField(17);
                        m_FolderId = new Guid((string)V.GetField(18));
                    }
                    else
                    {
                        // This ArgumentException is caught by the handler in the same method, so a
                        // mismatched id is only traced and every payload field keeps its default.
                        throw new ArgumentException("Byte array is not compatible with this class");
                    }
                }
                catch (Exception Ex)
                {
                    // A parse error stops at the failing index. Fields assigned before it keep
                    // their parsed values, later ones keep defaults, and the constructor returns
                    // normally, so callers cannot tell a failed parse from a good one.
                    s = string.Format("CMND_CLIP_ARCHIVE_REQ_MakeClip().m_FromByteArray() _EXCEPTION = {0}", Ex.Message);
                    Trace.WriteLine(s);
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Request Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _CLIP_COMMENT_CHANGE_. */
        public class CMND_CLIP_ARCHIVE_REQ_ClipCommentChange : ByteArrayBase
        {
            /// <summary>
            /// These initializers run for both constructors. On the byte-array path they are
            /// overwritten when parsing succeeds.
            /// </summary>
            Guid m_ClipId = Guid.Empty;
            string m_ClipComment = "";
            /// <summary>
            /// Stores the clip id and comment without validation.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_ClipCommentChange(Guid _ClipId, string _ClipComment)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipCommentChange;
                m_ClipId = _ClipId;
                m_ClipComment = _ClipComment;
            }
            /// <summary>
            /// Unlike MakeClip, this constructor lets parse errors reach the caller. An id mismatch
            /// throws ArgumentException, and bad Guid text throws from new Guid.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_ClipCommentChange(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipCommentChange;
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public Guid ClipId
            {
                get { return m_ClipId; }
            }
            public string ClipComment
            {
                get { return m_ClipComment; }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Clip Comment Change");
            }
            /// <summary>
            /// Three fields: command id, clip Guid as text, then the comment.
            /// </summary>
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                V.ArrayAddField(m_ClipId.ToString());
                V.ArrayAddField(m_ClipComment);

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // The comment is assigned before the Guid text is parsed. If parsing throws,
                    // the exception leaves the constructor, so no half-filled object reaches the
                    // caller.
                    string s = ((string)V.GetField(1));
                    m_ClipComment = ((string)V.GetField(2));
                    m_ClipId = new Guid(s);
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Request Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _CLIP_GROUP_COMMENT_CHANGE_. */
        public class CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange : ByteArrayBase
        {
            /// <summary>
            /// Same three-field layout as ClipCommentChange. Only the command id in field 0 tells
            /// the two payloads apart.
            /// </summary>
            Guid m_ClipId = Guid.Empty;
            string m_ClipGroupComment = "";
            public CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange(Guid _ClipId, string _ClipGroupComment)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipGroupCommentChange;
                m_ClipId = _ClipId;
                m_ClipGroupComment = _ClipGroupComment;
            }
            /// <summary>
            /// Parse errors propagate: a mismatched id throws ArgumentException, and malformed Guid
            /// text throws from new Guid.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipGroupCommentChange;
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public Guid ClipId
            {
                get { return m_ClipId; }
            }
            public string ClipGroupComment
            {
                get { return m_ClipGroupComment; }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Clip Comment Change");
            }
            /// <summary>
            /// Writes the command id, the clip Guid as text, then the group comment.
            /// </summary>
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                V.ArrayAddField(m_ClipId.ToString());
                V.ArrayAddField(m_ClipGroupComment);

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // The Guid is parsed last, after the group comment is stored. Any exception
                    // still aborts the constructor.
                    string s = ((string)V.GetField(1));
                    m_ClipGroupComment = ((string)V.GetField(2));
                    m_ClipId = new Guid(s);
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Request Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _CLIP_MOVE_. */
        public class CMND_CLIP_ARCHIVE_REQ_ClipMove : ByteArrayBase
        {
            /// <summary>
            /// Holds a private copy of the caller's array. The ClipIDs property hands out this
            /// array itself, so a caller that edits it changes what ToByteArray sends.
            /// </summary>
            Guid[] m_ClipIDs;
            Guid m_ClipFolderId = Guid.Empty;
            /// <summary>
            /// Array.Copy decouples the request from later edits to the caller's array. A null
            /// array throws NullReferenceException at .Length, while an empty array is accepted.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_ClipMove(Guid[] _ClipIDs, Guid _ClipFolderId)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipMove;
                m_ClipIDs = new Guid[_ClipIDs.Length];
                Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
                m_ClipFolderId = _ClipFolderId;
            }
            public CMND_CLIP_ARCHIVE_REQ_ClipMove(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipMove;
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public Guid[] ClipIDs
            {
                get { return m_ClipIDs; }
            }
            public Guid ClipFolderId
            {
                get { return m_ClipFolderId; }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Clip Comment Change");
            }
            /// <summary>
            /// Layout is command id, folder id, then one field per clip id. The folder goes before
            /// the variable-length list so the reader can treat everything from index 2 on as clip
            /// ids; two clips give four fields.
            /// </summary>
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                V.ArrayAddField(m_ClipFolderId.ToString());
                for (int i = 0; i < m_ClipIDs.Length; i++)
                    V.ArrayAddField(m_ClipIDs[i].ToString());

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    m_ClipFolderId = new Guid((string)V.GetField(1));
                    // The clip count is the total field count minus the two fixed fields. For
                    // example, 5 fields give n = 3, read from indices 2, 3 and 4. A payload with
                    // only the id and folder gives an empty array.
                    int n = V.GetNumFields() - 2;
                    m_ClipIDs = new Guid[n];
                    for (int i = 0; i < n; i++)
                        m_ClipIDs[i] = new Guid((string)V.GetField(i + 2));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Request Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _CLIP_COPY_. */
        public class CMND_CLIP_ARCHIVE_REQ_ClipCopy : ByteArrayBase
        {
            /// <summary>
            /// The source is kept as a string, not a Guid, and is sent unparsed.
            /// </summary>
            string m_ClipSource;
            Guid m_ClipFolderId = Guid.Empty;
            Guid m_ClipGroupId = Guid.Empty;
            /// <summary>
            /// Stores the source, target folder and group id as given.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_ClipCopy(string _ClipSource, Guid _ClipFolderId, Guid _ClipGroupId)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipCopy;
                m_ClipSource = _ClipSource;
                m_ClipFolderId = _ClipFolderId;
                m_ClipGroupId = _ClipGroupId;
            }
            public CMND_CLIP_ARCHIVE_REQ_ClipCopy(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipCopy;
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public string ClipSource
            {
                get { return m_ClipSource; }
            }
            public Guid ClipFolderId
            {
                get { return m_ClipFolderId; }
            }
            public Guid ClipGroupId
            {
                get { return m_ClipGroupId; }
            }

            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Clip Copy");
            }
            /// <summary>
            /// Four fields: command id, source string, folder Guid text, then group Guid text.
            /// </summary>
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                V.ArrayAddField(m_ClipSource);
                V.ArrayAddField(m_ClipFolderId.ToString());
                V.ArrayAddField(m_ClipGroupId.ToString());

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Reads the source directly; the two Guids are parsed from text and throw on
                    // malformed input, which aborts the constructor.
                    m_ClipSource = (string)V.GetField(1);
                    m_ClipFolderId = new Guid((string)V.GetField(2));
                    m_ClipGroupId = new Guid((string)V.GetField(3));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Request Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _CLIP_DELETE_. */
        public class CMND_CLIP_ARCHIVE_REQ_ClipDelete : ByteArrayBase
        {
            /// <summary>
            /// Private copy of the ids to delete. The property returns this same array.
            /// </summary>
            Guid[] m_ClipIDs;
            /// <summary>
            /// Copies the caller's ids so later changes to that array have no effect. A null
            /// argument throws at .Length.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_ClipDelete(Guid[] _ClipIDs)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipDelete;
                m_ClipIDs = new Guid[_ClipIDs.Length];
                Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
            }
            public CMND_CLIP_ARCHIVE_REQ_ClipDelete(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipDelete;
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public Guid[] ClipIDs
            {
                get { return m_ClipIDs; }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Clip Delete");
            }
            /// <summary>
            /// Command id, then one field per clip id. An empty list serializes as the id alone.
            /// </summary>
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                for (int i = 0; i < m_ClipIDs.Length; i++)
                    V.ArrayAddField(m_ClipIDs[i].ToString());

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Every field after the id is a clip id, so n is the field count minus one.
                    // For example, 3 fields give ids at indices 1 and 2, and a lone id field gives
                    // an empty array.
                    int n = V.GetNumFields() - 1;
                    m_ClipIDs = new Guid[n];
                    for(int i =0; i< n; i++)
                        m_ClipIDs[i] = new Guid((string)V.GetField(i+1));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Request Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for a clip folder id update. */
        public class CMND_CLIP_ARCHIVE_REQ_ClipFolderIdUpdate : ByteArrayBase
        {
            /// <summary>
            /// Same list-of-ids payload as ClipDelete. Only field 0 differs, so the id check is all
            /// that keeps either class from parsing the other's bytes.
            /// </summary>
            Guid[] m_ClipIDs;
            /// <summary>
            /// Copies the ids so the request does not share the caller's array. A null argument
            /// throws at .Length.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REQ_ClipFolderIdUpdate(Guid[] _ClipIDs)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipFolderIdUpdate;
                m_ClipIDs = new Guid[_ClipIDs.Length];
                Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
            }
            public CMND_CLIP_ARCHIVE_REQ_ClipFolderIdUpdate(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipFolderIdUpdate;
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public Guid[] ClipIDs
            {
                get { return m_ClipIDs; }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Req: Clip Folder Id Update");
            }
            /// <summary>
            /// Command id followed by each clip Guid as text, in array order.
            /// </summary>
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                for (int i = 0; i < m_ClipIDs.Length; i++)
                    V.ArrayAddField(m_ClipIDs[i].ToString());

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // n is the field count minus the leading id. Each remaining field is parsed as
                    // a Guid, so one malformed entry aborts the whole constructor.
                    int n = V.GetNumFields() - 1;
                    m_ClipIDs = new Guid[n];
                    for (int i = 0; i < n; i++)
                        m_ClipIDs[i] = new Guid((string)V.GetField(i + 1));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
    }
}
