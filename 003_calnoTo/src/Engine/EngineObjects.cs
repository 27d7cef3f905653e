/*
 * Defines engine command messages that serialize to and from byte arrays through a ManagedVariant
 * field list. Field 0 holds the command id and later fields hold the payload in a fixed order. The
 * byte-array constructor sets the id before m_FromByteArray checks it, and a mismatch throws
 * ArgumentException. Payloads include a WLAN reason code with its text, a variable list of camera
 * Guids, a long time stamp, a buffer size kept as text, and three GPIO event integers that one
 * class reports and another changes.
 */
using _calnoTo.NetworkAdapters;
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.Engine
{
    #region Command Reply: 33

    /// <summary>
    /// Reply with command id 33 carrying a WlanReasonCode value together with a text form of it,
    /// sent as three fields.
    /// </summary>
    public class CMND_ENGINE_REPLY_WlanReasonCode : ByteArrayBase
    {
        #region private members

        private WlanReasonCode m_WlanReasonCode;
        private string m_sWlanReasonCode;

        #endregion

        #region constructors

        public CMND_ENGINE_REPLY_WlanReasonCode(WlanReasonCode _WlanReasonCode, string _sWlanReasonCode)
        {
            m_ByteArrayId = 33;
            m_WlanReasonCode = _WlanReasonCode;
            m_sWlanReasonCode = _sWlanReasonCode;
        }

        public CMND_ENGINE_REPLY_WlanReasonCode(byte[] _Data)
        {
            m_ByteArrayId = 33;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public WlanReasonCode WlanReasonCode { get { return m_WlanReasonCode; } }
        public string WlanReasonCodeAsString { get { return m_sWlanReasonCode; } }

        #endregion

        #region public methods

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            // The enum is written as its uint value, and the read side casts field 1 to uint
            // before converting back. Both ends must therefore agree on the numbers behind
            // WlanReasonCode.
            var.ArrayAddField((uint)m_WlanReasonCode);
            // The text is sent as given and is not derived from the enum here, so it matches the
            // code only if the caller passes matching values.
            var.ArrayAddField(m_sWlanReasonCode);

            return var.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                m_WlanReasonCode = (WlanReasonCode)(uint)var.GetField(1);
                m_sWlanReasonCode = (string)var.GetField(2);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 34

    /// <summary>
    /// Reply with command id 34 carrying a variable-length list of camera Guids, one string field
    /// per id after the command id.
    /// </summary>
    public class CMND_ENGINE_REPLY_CameraIDsGet: ByteArrayBase
    {
        #region private members

        private Guid[] m_CameraIDs;

        #endregion

        #region constructors

        public CMND_ENGINE_REPLY_CameraIDsGet(Guid[] _CameraIDs)
        {
            m_ByteArrayId = 34;
            // The caller's array is kept by reference, so changes made to it afterwards show up
            // through CameraIDs and in later ToByteArray output.
            m_CameraIDs = _CameraIDs;
        }

        public CMND_ENGINE_REPLY_CameraIDsGet(byte[] _Data)
        {
            m_ByteArrayId = 34;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid[] CameraIDs { get { return m_CameraIDs; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Engine Cmnd Request: Camera IDs Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);

            // No count is written; the reader derives it from the number of fields.
            for (int i=0; i< m_CameraIDs.Length;i++)
            {
                var.ArrayAddField(m_CameraIDs[i].ToString());
            }

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // The command id takes field 0, so two camera ids give three fields and an array
                // of 2. A message with only the id gives an empty array.
                int iArrayLength = var.GetNumFields() - 1;
                m_CameraIDs = new Guid[iArrayLength];
                for (int i = 0; i< iArrayLength;i++)
                {
                    // new Guid throws FormatException on text that is not a Guid, which aborts the
                    // whole decode.
                    m_CameraIDs[i] = new Guid((string)var.GetField(i + 1));
                }

                
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 37

    /// <summary>
    /// Reply with command id 37 carrying a single long time stamp after the id.
    /// </summary>
    public class CMND_ENGINE_REPLY_InitializedTimeGet : ByteArrayBase
    {
        #region private members

        private long m_TimeStamp;

        #endregion

        #region constructors

        public CMND_ENGINE_REPLY_InitializedTimeGet(long _TimeStamp)
        {
            m_ByteArrayId = 37;
            m_TimeStamp = _TimeStamp;
        }

        public CMND_ENGINE_REPLY_InitializedTimeGet(byte[] _Data)
        {
            m_ByteArrayId = 37;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public long TimeStamp { get { return m_TimeStamp;} }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: NetTcp Port Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_TimeStamp);

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // Field 1 is read with a long cast to match the long written by ToByteArray.
                m_TimeStamp = (long)var.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 38

    /// <summary>
    /// Reply with command id 38 whose buffer size travels as text rather than a number, so any
    /// numeric use needs parsing by the receiver.
    /// </summary>
    public class CMND_ENGINE_REPLY_BufferSizeGet : ByteArrayBase
    {
        #region private members

        private string m_BufferSize = string.Empty;

        #endregion

        #region constructors

        public CMND_ENGINE_REPLY_BufferSizeGet(string _BufferSize)
        {
            m_ByteArrayId = 38;
            m_BufferSize = _BufferSize;
        }

        public CMND_ENGINE_REPLY_BufferSizeGet(byte[] _Data)
        {
            m_ByteArrayId = 38;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public string BufferSize { get { return m_BufferSize; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Clip Archive Cmnd Reply: Id Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_BufferSize);

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                m_BufferSize = (string)var.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 39

    /// <summary>
    /// Reply with command id 39 reporting three GPIO event integers. This class exposes the command
    /// id as Id rather than CommandId.
    /// </summary>
    public class CMND_ENGINE_REPLY_GPIOEventGet : ByteArrayBase
    {
        #region private members

        private int m_GpioOffsetEvent;
        private int m_GpioPreEvent;
        private int m_GpioPostEvent;

        #endregion

        #region constructors

        public CMND_ENGINE_REPLY_GPIOEventGet(int _GpioPreEvent, int _GpioPostEvent, int _GpioOffsetEvent)
        {
            m_ByteArrayId = 39;
            m_GpioPreEvent = _GpioPreEvent;
            m_GpioPostEvent = _GpioPostEvent;
            m_GpioOffsetEvent = _GpioOffsetEvent;
        }

        public CMND_ENGINE_REPLY_GPIOEventGet(byte[] _Data)
        {
            m_ByteArrayId = 39;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int Id { get { return m_ByteArrayId; } }
        public int GpioPreEvent { get { return m_GpioPreEvent; } }
        public int GpioPostEvent { get { return m_GpioPostEvent; } }
        public int GpioOffsetEvent { get { return m_GpioOffsetEvent; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: GPIO Event Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            // The order pre, post, offset must match m_FromByteArray; swapping lines on one side
            // silently swaps the values on the other.
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_GpioPreEvent);
            var.ArrayAddField(m_GpioPostEvent);
            var.ArrayAddField(m_GpioOffsetEvent);

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // Fields 1 to 3 are read in the order ToByteArray wrote them, each with an int
                // cast.
                m_GpioPreEvent = (int)var.GetField(1);
                m_GpioPostEvent = (int)var.GetField(2);
                m_GpioOffsetEvent = (int)var.GetField(3);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Request: 40

    /// <summary>
    /// Request with command id 40 setting the three GPIO event integers, using the same four-field
    /// layout as the id 39 reply. Only the leading id distinguishes the two.
    /// </summary>
    public class CMND_ENGINE_REQ_GPIOEventChange : ByteArrayBase
    {
        #region private members

        private int m_GpioPreEvent;
        private int m_GpioPostEvent;
        private int m_GpioOffsetEvent;

        #endregion

        #region constructors

        public CMND_ENGINE_REQ_GPIOEventChange(int _GpioPreEvent, int _GpioPostEvent, int _GpioOffsetEvent)
        {
            m_ByteArrayId = 40;
            m_GpioPreEvent = _GpioPreEvent;
            m_GpioPostEvent = _GpioPostEvent;
            m_GpioOffsetEvent = _GpioOffsetEvent;
        }

        public CMND_ENGINE_REQ_GPIOEventChange(byte[] _Data)
        {
            m_ByteArrayId = 40;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int Id { get { return m_ByteArrayId; } }
        public int GpioPreEvent { get { return m_GpioPreEvent; } }
        public int GpioPostEvent { get { return m_GpioPostEvent; } }
        public int GpioOffsetEvent { get { return m_GpioOffsetEvent; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Camera Cmnd: GPIO Event Change";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            // Same field order as the reply: pre, post, then offset.
            var.ArrayAddField(m_GpioPreEvent);
            var.ArrayAddField(m_GpioPostEvent);
            var.ArrayAddField(m_GpioOffsetEvent);
            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // Reads the values back in the written order; data carrying id 39 is rejected
                // before this point by the id check.
                m_GpioPreEvent = (int)var.GetField(1);
                m_GpioPostEvent = (int)var.GetField(2);
                m_GpioOffsetEvent = (int)var.GetField(3);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion
}
