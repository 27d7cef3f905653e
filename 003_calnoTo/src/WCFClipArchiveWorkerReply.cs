/*
 * Reply messages from the clip archive service, each carrying one value: an id, a display or
 * computer name, a port number, or an init flag. Every class uses the same two-field layout,
 * command id then value, so the id in field 0 is what tells them apart. The byte-array
 * constructors set the expected id first and let m_FromByteArray throw ArgumentException on a
 * mismatch, so a payload meant for another reply is rejected rather than misread. The Guid and the
 * bool travel as strings, and ports travel as ints.
 */
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo
{
    namespace ClipArchive
    {
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Reply Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _ID_GET_. */
        public class CMND_CLIP_ARCHIVE_REPLY_IdGet : ByteArrayBase
        {
            /// <summary>
            /// Guid.Empty remains only on the value constructor path when the caller passes it. On
            /// the byte-array path it is replaced or the constructor throws.
            /// </summary>
            Guid m_Id = Guid.Empty;
            public CMND_CLIP_ARCHIVE_REPLY_IdGet(Guid _Id)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.IdGet;
                m_Id = _Id;
            }
            /// <summary>
            /// Sets the expected id before parsing. Errors, including a wrong id or malformed Guid
            /// text, propagate to the caller.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REPLY_IdGet(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.IdGet;
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public Guid Id
            {
                get { return (m_Id); }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Id Get");
            }
            /// <summary>
            /// Two fields: command id and the Guid as text, which new Guid(string) can parse back.
            /// </summary>
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                V.ArrayAddField(m_Id.ToString());

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Parses the text from field 1. Malformed text throws FormatException out of
                    // the constructor.
                    string s = ((string)V.GetField(1));
                    m_Id = new Guid(s);
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Reply Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _DISPLAY_NAME_GET_. */
        public class CMND_CLIP_ARCHIVE_REPLY_DisplayNameGet : ByteArrayBase
        {
            string m_DisplayName;
            /// <summary>
            /// Stores the name as given. It is sent as a string field with no conversion.
            /// </summary>
            public CMND_CLIP_ARCHIVE_REPLY_DisplayNameGet(string _DisplayName)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.DisplayNameGet;
                m_DisplayName = _DisplayName;
            }
            public CMND_CLIP_ARCHIVE_REPLY_DisplayNameGet(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.DisplayNameGet;
                // A mismatched id throws ArgumentException, so a computer-name reply with the same
                // layout is not accepted here.
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public string DisplayName
            {
                 get { return (m_DisplayName); }
            }
            public override string ToString()
            {
                return ("Camera Cmnd Reply: Display Name Get" );
            }
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                // Command id, then the display name string.
                V.ArrayAddField(m_DisplayName);

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Reads field 1 as a string. A value of another type there makes the cast
                    // throw.
                    m_DisplayName = ((string)V.GetField(1));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Reply Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _COMPUTER_NAME_GET_. */
        public class CMND_CLIP_ARCHIVE_REPLY_ComputerNameGet : ByteArrayBase
        {
            /// <summary>
            /// Same layout as DisplayNameGet; only the command id distinguishes the two.
            /// </summary>
            string m_ComputerName;
            public CMND_CLIP_ARCHIVE_REPLY_ComputerNameGet(string _ComputerName)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ComputerNameGet;
                m_ComputerName = _ComputerName;
            }
            public CMND_CLIP_ARCHIVE_REPLY_ComputerNameGet(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ComputerNameGet;
                // Sets the ComputerNameGet id first so m_FromByteArray can reject bytes built for
                // other replies.
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public string ComputerName
            {
                get { return (m_ComputerName); }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Computer Name Get");
            }
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                // Command id, then the computer name string.
                V.ArrayAddField(m_ComputerName);

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Field 1 holds the name exactly as ToByteArray wrote it.
                    m_ComputerName = ((string)V.GetField(1));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Reply Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _NET_TCP_PORT_GET_. */
        public class CMND_CLIP_ARCHIVE_REPLY_NetTcpPortGet : ByteArrayBase
        {
            /// <summary>
            /// Port sent as an int field, with no range check on either side.
            /// </summary>
            int m_NetTcpPort;
            public CMND_CLIP_ARCHIVE_REPLY_NetTcpPortGet(int _NetTcpPort)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.NetTcpPortGet;
                m_NetTcpPort = _NetTcpPort;
            }
            public CMND_CLIP_ARCHIVE_REPLY_NetTcpPortGet(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.NetTcpPortGet;
                // Parse errors and id mismatches propagate to the caller.
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public int NetTcpPort
            {
                get { return (m_NetTcpPort); }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: NetTcp Port Get");
            }
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                // Written with the int overload, so m_FromByteArray reads it back with an int
                // cast.
                V.ArrayAddField(m_NetTcpPort);

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Reads the port from field 1. HttpPortGet uses the same layout, so the id
                    // check above is what keeps the two apart.
                    m_NetTcpPort = ((int)V.GetField(1));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CMND_ Reply Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the command _HTTP_PORT_GET_. */
        public class CMND_CLIP_ARCHIVE_REPLY_HttpPortGet : ByteArrayBase
        {
            /// <summary>
            /// Same int payload as NetTcpPortGet, under a different command id.
            /// </summary>
            int m_HttpPort;
            public CMND_CLIP_ARCHIVE_REPLY_HttpPortGet(int _HttpPort)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.HttpPortGet;
                m_HttpPort = _HttpPort;
            }
            public CMND_CLIP_ARCHIVE_REPLY_HttpPortGet(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.HttpPortGet;
                // The id set here is what m_FromByteArray compares field 0 against.
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public int HttpPort
            {
                get { return (m_HttpPort); }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Http Port Get");
            }
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                // Command id, then the port as an int.
                V.ArrayAddField(m_HttpPort);

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Reads the int written at field 1.
                    m_HttpPort = ((int)V.GetField(1));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
        //~~~~~~~~~~~~~~~~~~~~ CLIP_ARCHIVE_ Reply Class ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        /** @brief CClipArchive service Command Class for the clips init complete reply. */
        public class CMND_CLIP_ARCHIVE_REPLY_ClipsInitComplete : ByteArrayBase
        {
            /// <summary>
            /// The flag is carried as text rather than as a native bool field.
            /// </summary>
            bool m_ClipsInitComplete;
            public CMND_CLIP_ARCHIVE_REPLY_ClipsInitComplete(bool _ClipsInitComplete)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipsInitComplete;
                m_ClipsInitComplete = _ClipsInitComplete;
            }
            public CMND_CLIP_ARCHIVE_REPLY_ClipsInitComplete(Byte[] _Data)
            {
                m_ByteArrayId = (int)enumClipArchiveCommands.ClipsInitComplete;
                // Parses the flag text. An id mismatch or unrecognised text throws.
                m_FromByteArray(_Data);
            }
            public int CommandId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            public bool ClipsInitComplete
            {
                get { return (m_ClipsInitComplete); }
            }
            public override string ToString()
            {
                return ("Clip Archive Cmnd Reply: Id Get");
            }
            public override byte[] ToByteArray()
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.ArrayAddField(m_ByteArrayId);
                // bool.ToString yields "True" or "False", which Convert.ToBoolean parses back.
                V.ArrayAddField(m_ClipsInitComplete.ToString());

                return (V.ToByteArray());
            }
            protected override void m_FromByteArray(Byte[] _Data)
            {
                ManagedVariant.Variant V = new ManagedVariant.Variant();

                V.FromByteArray(_Data);
                int id = (int)V.GetField(0);
                if (id == m_ByteArrayId)
                {
                    // Convert.ToBoolean(string) accepts "True" and "False" in any letter case and
                    // returns false for null. Any other text throws FormatException out of the
                    // constructor.
                    m_ClipsInitComplete = Convert.ToBoolean((string)V.GetField(1));
                }
                else
                {
                    throw new ArgumentException("Byte array is not compatible with this class");
                }
            }
        }
    }
}
