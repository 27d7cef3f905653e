/*
 * Defines the camera command requests and replies, each of which converts a few typed values into
 * a byte array and back through a Variant field list. Every class writes its own numeric id as
 * field 0, then its payload fields in a fixed order, and reads them back by the same indices, so a
 * class's ToByteArray and m_FromByteArray must change together. The value constructor fixes the id
 * and stores the arguments. The byte array constructor fixes the id first and then parses,
 * throwing ArgumentException when field 0 carries another id. Ids run from 3 to 18, and no two
 * classes share one.
 */
namespace _calnoTo.Camera
{
    using System;
    using _calnoTo.ByteArrayBaseClass;
    using ManagedVariant;

    /// <summary>
    /// Reply carrying one lens motor and its minimum, maximum and current positions, tagged with id
    /// 5.
    /// </summary>
    public class CMND_CAMERA_REPLY_RemoteLensMotorPositionGet : ByteArrayBase
    {
        #region Constructors

        /// <summary>
        /// Stores the values as given; nothing checks that _MotorCurrent lies between _MotorMin and
        /// _MotorMax.
        /// </summary>
        public CMND_CAMERA_REPLY_RemoteLensMotorPositionGet(enumRemoteLensMotor _Motor, int _MotorMin, int _MotorMax,
                                                            int _MotorCurrent)
        {
            // The id is set here so that ToByteArray writes the right tag; no other class in this
            // namespace uses 5.
            this.m_ByteArrayId = 5;

            m_Motor = _Motor;
            m_MotorMin = _MotorMin;
            m_MotorMax = _MotorMax;
            m_MotorCurrent = _MotorCurrent;
        }

        public CMND_CAMERA_REPLY_RemoteLensMotorPositionGet(byte[] _Data)
        {
            // This must be set before m_FromByteArray runs, because the parse compares field 0
            // against this value.
            m_ByteArrayId = 5;

            // Either fills all four fields from _Data or throws, so the caller never receives a
            // half-read instance.
            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private enumRemoteLensMotor m_Motor;

        private int m_MotorMin;

        private int m_MotorMax;

        private int m_MotorCurrent;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the tag that ToByteArray writes as field 0, which is 5 for this class.
        /// </summary>
        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public enumRemoteLensMotor Motor
        {
            get { return m_Motor; }
        }

        public int MotorMin
        {
            get { return m_MotorMin; }
        }

        public int MotorMax
        {
            get { return m_MotorMax; }
        }

        public int MotorCurrent
        {
            get { return m_MotorCurrent; }
        }

        #endregion

        #region Object Override Methods

        /// <summary>
        /// Returns a fixed label, not the field values.
        /// </summary>
        public override string ToString()
        {
            return "Camera Cmnd Reply: Remote Lens Get";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Builds the fields in the order id, motor, min, max, current. A motor whose enum value is
        /// 2, with range 0 to 1000 and position 350, gives [5, 2, 0, 1000, 350].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            // The enum is sent as its int value, so the receiver must use the same enum numbering.
            variant.ArrayAddField((int) m_Motor);

            variant.ArrayAddField(m_MotorMin);

            variant.ArrayAddField(m_MotorMax);

            variant.ArrayAddField(m_MotorCurrent);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Reads the fields back by fixed index, mirroring ToByteArray: index 1 is the motor and
        /// indices 2 to 4 are the positions.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Stops another message's bytes from being parsed as this one: any tag other than 5
            // raises ArgumentException before a payload field is read.
            if (_bid == this.m_ByteArrayId)
            {
                // Casting an int to an enum does not check that it is a defined member, so an
                // unknown motor number passes through unchanged.
                m_Motor = (enumRemoteLensMotor)((int)var.GetField(1));

                m_MotorMin = (int) var.GetField(2);

                m_MotorMax = (int) var.GetField(3);

                m_MotorCurrent = (int) var.GetField(4);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply describing the remote lens: manufacturer, model number, three version strings and
    /// whether motor positions are supported, tagged with id 3.
    /// </summary>
    public class CMND_CAMERA_REPLY_RemoteLensInfoGet : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REPLY_RemoteLensInfoGet(enumRemoteLensManufacturer _Manufacturer, int _Model,
                                                   string _HardwareVersion, string _FirmwareVersion,
                                                   string _SoftwareVersion, bool _SupportsMotorPosition)
        {
            // Tag 3 comes before the payload in every serialized copy of this reply.
            this.m_ByteArrayId = 3;

            m_Manufacturer = _Manufacturer;
            m_Model = _Model;
            m_HardwareVersion = _HardwareVersion;
            m_FirmwareVersion = _FirmwareVersion;
            m_SoftwareVersion = _SoftwareVersion;
            m_SupportsMotorPosition = _SupportsMotorPosition;
        }

        /// <summary>
        /// Parses _Data with the id already set to 3, so only a lens info reply is accepted.
        /// </summary>
        public CMND_CAMERA_REPLY_RemoteLensInfoGet(byte[] _Data)
        {
            m_ByteArrayId = 3;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// These initial values are replaced by both constructors whenever construction completes.
        /// </summary>
        private enumRemoteLensManufacturer m_Manufacturer = enumRemoteLensManufacturer.Undefined;

        private int m_Model = -1;

        private string m_HardwareVersion = string.Empty;

        private string m_FirmwareVersion = string.Empty;

        private string m_SoftwareVersion = string.Empty;

        /// <summary>
        /// It has no explicit initializer, so it starts false until a constructor assigns it.
        /// </summary>
        private bool m_SupportsMotorPosition;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public enumRemoteLensManufacturer Manufacturer
        {
            get { return m_Manufacturer; }
        }

        public int Model
        {
            get { return m_Model; }
        }

        public string HardwareVersion
        {
            get { return m_HardwareVersion; }
        }

        public string FirmwareVersion
        {
            get { return m_FirmwareVersion; }
        }

        public string SoftwareVersion
        {
            get { return m_SoftwareVersion; }
        }

        public bool SupportsMotorPosition
        {
            get { return m_SupportsMotorPosition; }
        }

        #endregion

        #region Object Override Methods

        /// <summary>
        /// Returns a fixed label, not the field values.
        /// </summary>
        public override string ToString()
        {
            return "Camera Cmnd Reply: Remote Lens Get";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes seven fields: the id, the manufacturer as an int, the model, the hardware,
        /// firmware and software version strings, and the flag as text.
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField((int) m_Manufacturer);

            variant.ArrayAddField(m_Model);

            variant.ArrayAddField(m_HardwareVersion);

            variant.ArrayAddField(m_FirmwareVersion);

            variant.ArrayAddField(m_SoftwareVersion);

            // The bool is sent as its ToString text, "True" or "False", and m_FromByteArray
            // converts it back with Convert.ToBoolean. Changing one side without the other breaks
            // the round trip.
            variant.ArrayAddField(m_SupportsMotorPosition.ToString());

            return variant.ToByteArray();
        }

        /// <summary>
        /// Mirror of ToByteArray using indices 1 to 6 in the same order.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Only tag 3 is accepted; any other id throws before a field is read.
            if (_bid == this.m_ByteArrayId)
            {
                // The manufacturer value is not checked against the defined enum members.
                m_Manufacturer = (enumRemoteLensManufacturer) (int) var.GetField(1);

                m_Model = (int) var.GetField(2);

                m_HardwareVersion = (string) var.GetField(3);

                m_FirmwareVersion = (string) var.GetField(4);

                m_SoftwareVersion = (string) var.GetField(5);

                // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
                // FormatException for other text, so field 6 must hold one of those words.
                m_SupportsMotorPosition = Convert.ToBoolean(((string) var.GetField(6)));
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Request to move a lens motor, carrying the motor, speed, direction and a diagnostic dump
    /// choice, all as enum values, tagged with id 4.
    /// </summary>
    public class CMND_CAMERA_REQ_RemoteLensAdjustment : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REQ_RemoteLensAdjustment(enumRemoteLensMotor _Motor, enumRemoteLensSpeed _Speed,
                                                    enumRemoteLensDirection _Direction, enumRemoteLensDump _DiagDump)
        {
            // Tag 4; the lens info and motor position replies use 3 and 5.
            this.m_ByteArrayId = 4;

            m_Motor = _Motor;
            m_Speed = _Speed;
            m_Direction = _Direction;
            m_DiagDump = _DiagDump;
        }

        /// <summary>
        /// Parses _Data with the id already set to 4; data with any other tag throws.
        /// </summary>
        public CMND_CAMERA_REQ_RemoteLensAdjustment(byte[] _Data)
        {
            m_ByteArrayId = 4;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private enumRemoteLensMotor m_Motor;
        private enumRemoteLensSpeed m_Speed;
        private enumRemoteLensDirection m_Direction;
        private enumRemoteLensDump m_DiagDump;
        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public enumRemoteLensMotor Motor
        {
            get { return m_Motor; }
        }

        public enumRemoteLensSpeed Speed
        {
            get { return m_Speed; }
        }
        public enumRemoteLensDirection Direction
        {
            get { return m_Direction; }
        }
        public enumRemoteLensDump DiagDump
        {
            get { return m_DiagDump; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd: Remote Lens Adjustment";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Each enum is cast to int before it is added, so the message is five ints: [4, motor,
        /// speed, direction, dump].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField((int) m_Motor);

            variant.ArrayAddField((int) m_Speed);

            variant.ArrayAddField((int) m_Direction);

            variant.ArrayAddField((int) m_DiagDump);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Reads the four enums back from indices 1 to 4, in the order ToByteArray wrote them.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Rejects data tagged with any id but 4 by throwing ArgumentException.
            if (_bid == this.m_ByteArrayId)
            {
                // None of the four casts checks its range; an int outside the defined members
                // becomes an enum value with no name.
                m_Motor = (enumRemoteLensMotor) (int) var.GetField(1);
                m_Speed = (enumRemoteLensSpeed) (int) var.GetField(2);
                m_Direction = (enumRemoteLensDirection) (int) var.GetField(3);

                m_DiagDump = (enumRemoteLensDump) (int) var.GetField(4);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply holding a variable-length list of shutter rates, tagged with id 6. The list length is
    /// not sent; it is recovered from the field count.
    /// </summary>
    public class CMND_CAMERA_REPLY_ShutterRatesGet : ByteArrayBase
    {
        #region Constructors

        /// <summary>
        /// A null array throws at the Length read. An empty array is accepted and yields a message
        /// carrying only the id.
        /// </summary>
        public CMND_CAMERA_REPLY_ShutterRatesGet(int[] _ShutterRates)
        {
            m_ByteArrayId = 6;

            // Copies the argument into a new array, so later changes to the caller's array do not
            // alter this message.
            m_ShutterRates = new int[_ShutterRates.Length];

            Array.Copy(_ShutterRates, m_ShutterRates, _ShutterRates.Length);
        }

        /// <summary>
        /// Parses _Data with the id already set to 6; the array is sized from the data, not from
        /// any argument.
        /// </summary>
        public CMND_CAMERA_REPLY_ShutterRatesGet(byte[] _Data)
        {
            m_ByteArrayId = 6;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int[] m_ShutterRates;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int[] ShutterRates
        {
            get { return m_ShutterRates; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: Shutter Rates";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Appends one field per rate after the id, so rates {10, 20, 30} give [6, 10, 20, 30].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            for (var i = 0; i < m_ShutterRates.Length; i++)
                variant.ArrayAddField(m_ShutterRates[i]);

            return variant.ToByteArray();
        }

        /// <summary>
        /// The length comes from the field count, not from a stored count, so every field after the
        /// id is taken as a rate.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            if (_bid == this.m_ByteArrayId)
            {
                // Subtracts the id field. For four fields such as [6, 10, 20, 30], _len is 3; a
                // message holding only the id gives an empty array.
                var _len = var.GetNumFields() - 1;

                m_ShutterRates = new int[_len];

                // Reads start at index 1 because index 0 holds the tag.
                for (var i = 0; i < _len; i++)
                    m_ShutterRates[i] = (int) var.GetField(i + 1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply with a minimum shutter rate and the current one, tagged with id 7.
    /// </summary>
    public class CMND_CAMERA_REPLY_ShutterRateGet : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REPLY_ShutterRateGet(int _ShutterRateMin, int _ShutterRate)
        {
            m_ByteArrayId = 7;

            m_ShutterRateMin = _ShutterRateMin;
            m_ShutterRate = _ShutterRate;
        }

        /// <summary>
        /// Parses _Data with the id already set to 7.
        /// </summary>
        public CMND_CAMERA_REPLY_ShutterRateGet(byte[] _Data)
        {
            m_ByteArrayId = 7;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int m_ShutterRateMin;

        private int m_ShutterRate;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int ShutterRateMin
        {
            get { return m_ShutterRateMin; }
        }

        public int ShutterRate
        {
            get { return m_ShutterRate; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: Shutter Rate Get";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes [7, min, current]. m_FromByteArray reads the minimum from index 1 and the current
        /// rate from index 2, so swapping these two lines here alone would swap the values on
        /// receipt.
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_ShutterRateMin);
            variant.ArrayAddField(m_ShutterRate);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Mirror of ToByteArray: index 1 is the minimum and index 2 the current rate.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Only tag 7 is accepted; a mismatch raises ArgumentException.
            if (_bid == this.m_ByteArrayId)
            {
                m_ShutterRateMin = (int) var.GetField(1);
                m_ShutterRate = (int) var.GetField(2);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Request to set the shutter rate to one int value, tagged with id 8.
    /// </summary>
    public class CMND_CAMERA_REQ_ShutterRateChange : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REQ_ShutterRateChange(int _ShutterRate)
        {
            m_ByteArrayId = 8;

            // The value is stored without a range check; a bound such as ShutterRateMin from the
            // id 7 reply is not consulted.
            m_ShutterRate = _ShutterRate;
        }

        public CMND_CAMERA_REQ_ShutterRateChange(byte[] _Data)
        {
            m_ByteArrayId = 8;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int m_ShutterRate;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int ShutterRate
        {
            get { return m_ShutterRate; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd: Shutter Rate Change";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes two fields: [8, rate].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);
            variant.ArrayAddField(m_ShutterRate);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Reads the single rate from index 1 once the tag has matched.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Any tag other than 8 throws.
            if (_bid == this.m_ByteArrayId)
            {
                m_ShutterRate = (int) var.GetField(1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply listing fixed frame rates with the same variable-length layout as the shutter rates
    /// reply, tagged with id 9.
    /// </summary>
    public class CMND_CAMERA_REPLY_FixedFrameRatesGet : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REPLY_FixedFrameRatesGet(int[] _FixedFrameRates)
        {
            m_ByteArrayId = 9;

            // Copied into a new array, as in the shutter rates reply. A null argument throws at
            // Length, and an empty one yields a message holding only the id.
            m_FixedFrameRates = new int[_FixedFrameRates.Length];

            Array.Copy(_FixedFrameRates, m_FixedFrameRates, _FixedFrameRates.Length);
        }

        public CMND_CAMERA_REPLY_FixedFrameRatesGet(byte[] _Data)
        {
            m_ByteArrayId = 9;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int[] m_FixedFrameRates;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int[] FixedFrameRates
        {
            get { return m_FixedFrameRates; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: Fixed Frame Rates";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes one field per rate after the tag, so {25, 50} gives [9, 25, 50].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            for (var i = 0; i < m_FixedFrameRates.Length; i++)
                variant.ArrayAddField(m_FixedFrameRates[i]);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Rebuilds the array from however many fields follow the tag.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            if (_bid == this.m_ByteArrayId)
            {
                // Field count minus the tag: three fields give two rates, and a lone tag gives an
                // empty array.
                var _len = var.GetNumFields() - 1;

                m_FixedFrameRates = new int[_len];

                for (var i = 0; i < _len; i++)
                    m_FixedFrameRates[i] = (int) var.GetField(i + 1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply with the current fixed frame rate, tagged with id 10.
    /// </summary>
    public class CMND_CAMERA_REPLY_FixedFrameRateGet : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REPLY_FixedFrameRateGet(int _FixedFrameRate)
        {
            m_ByteArrayId = 10;

            m_FixedFrameRate = _FixedFrameRate;
        }

        public CMND_CAMERA_REPLY_FixedFrameRateGet(byte[] _Data)
        {
            m_ByteArrayId = 10;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int m_FixedFrameRate;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int FixedFrameRate
        {
            get { return m_FixedFrameRate; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: Fixed Frame Rate Get";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes two fields: [10, rate].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_FixedFrameRate);

            return variant.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Only tag 10 is accepted.
            if (_bid == this.m_ByteArrayId)
            {
                m_FixedFrameRate = (int) var.GetField(1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Request to set the fixed frame rate, tagged with id 11. It has the same layout as the id 10
    /// reply, so only the tag tells them apart.
    /// </summary>
    public class CMND_CAMERA_REQ_FixedFrameRateChange : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REQ_FixedFrameRateChange(int _FixedFrameRate)
        {
            m_ByteArrayId = 11;

            m_FixedFrameRate = _FixedFrameRate;
        }

        public CMND_CAMERA_REQ_FixedFrameRateChange(byte[] _Data)
        {
            // This id must differ from 10, or this request and the id 10 reply would accept each
            // other's bytes, since both read one int at index 1.
            m_ByteArrayId = 11;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int m_FixedFrameRate;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int FixedFrameRate
        {
            get { return m_FixedFrameRate; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd: Fixed Frame Rate Change";
        }

        #endregion

        #region ByteArrayBase Override Method

        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_FixedFrameRate);

            return variant.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Rejects the id 10 reply's bytes even though their shape matches.
            if (_bid == this.m_ByteArrayId)
            {
                m_FixedFrameRate = (int) var.GetField(1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply with the gain limits, step and current value as doubles, tagged with id 12.
    /// </summary>
    public class CMND_CAMERA_REPLY_GainGet : ByteArrayBase
    {
        #region Constructors

        /// <summary>
        /// Stores the values as given; nothing checks that _Gain lies within [_GainMin, _GainMax]
        /// or that _GainInc is positive.
        /// </summary>
        public CMND_CAMERA_REPLY_GainGet(double _GainMin, double _GainMax, double _GainInc, double _Gain)
        {
            m_ByteArrayId = 12;

            m_GainMin = _GainMin;
            m_GainMax = _GainMax;
            m_GainInc = _GainInc;
            m_Gain = _Gain;
        }

        public CMND_CAMERA_REPLY_GainGet(byte[] _Data)
        {
            m_ByteArrayId = 12;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private double m_GainMin;

        private double m_GainMax;

        private double m_GainInc;

        private double m_Gain;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public double GainMin
        {
            get { return m_GainMin; }
        }

        public double GainMax
        {
            get { return m_GainMax; }
        }

        public double GainInc
        {
            get { return m_GainInc; }
        }

        public double Gain
        {
            get { return m_Gain; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: Gain Get";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes five fields: [12, min, max, inc, gain], the last four as doubles.
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_GainMin);
            variant.ArrayAddField(m_GainMax);
            variant.ArrayAddField(m_GainInc);
            variant.ArrayAddField(m_Gain);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Mirror of ToByteArray, reading indices 1 to 4.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            if (_bid == this.m_ByteArrayId)
            {
                // Read as doubles; the order minimum, maximum, increment, current must match
                // ToByteArray.
                m_GainMin = (double) var.GetField(1);
                m_GainMax = (double) var.GetField(2);
                m_GainInc = (double) var.GetField(3);
                m_Gain = (double) var.GetField(4);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Request to set the gain to one double, tagged with id 13.
    /// </summary>
    public class CMND_CAMERA_REQ_GainChange : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REQ_GainChange(double _Gain)
        {
            m_ByteArrayId = 13;

            m_Gain = _Gain;
        }

        public CMND_CAMERA_REQ_GainChange(byte[] _Data)
        {
            m_ByteArrayId = 13;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private double m_Gain;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public double Gain
        {
            get { return m_Gain; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd: Gain Change";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes [13, gain] with the gain as a double, which is what the read at index 1 expects.
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_Gain);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Reads the single gain value from index 1 once the tag has matched.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Only tag 13 is accepted.
            if (_bid == this.m_ByteArrayId)
            {
                m_Gain = (double) var.GetField(1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply with the image quality minimum, maximum, step and current value as ints, tagged with
    /// id 14. It has the same shape as the gain reply but uses ints.
    /// </summary>
    public class CMND_CAMERA_REPLY_ImageQualityGet : ByteArrayBase
    {
        #region Constructors

        /// <summary>
        /// Stores the values as given, with no check that _ImageQuality lies within the minimum and
        /// maximum.
        /// </summary>
        public CMND_CAMERA_REPLY_ImageQualityGet(int _ImageQualityMin, int _ImageQualityMax, int _ImageQualityInc,
                                                 int _ImageQuality)
        {
            m_ByteArrayId = 14;

            m_ImageQualityMin = _ImageQualityMin;
            m_ImageQualityMax = _ImageQualityMax;
            m_ImageQualityInc = _ImageQualityInc;
            m_ImageQuality = _ImageQuality;
        }

        public CMND_CAMERA_REPLY_ImageQualityGet(byte[] _Data)
        {
            m_ByteArrayId = 14;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int m_ImageQualityMin;

        private int m_ImageQualityMax;

        private int m_ImageQualityInc;

        private int m_ImageQuality;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int ImageQualityMin
        {
            get { return m_ImageQualityMin; }
        }

        public int ImageQualityMax
        {
            get { return m_ImageQualityMax; }
        }

        public int ImageQualityInc
        {
            get { return m_ImageQualityInc; }
        }

        public int ImageQuality
        {
            get { return m_ImageQuality; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: ImageQuality Get";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes [14, min, max, inc, quality].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_ImageQualityMin);
            variant.ArrayAddField(m_ImageQualityMax);
            variant.ArrayAddField(m_ImageQualityInc);
            variant.ArrayAddField(m_ImageQuality);

            return variant.ToByteArray();
        }

        /// <summary>
        /// Mirror of ToByteArray, reading indices 1 to 4 as ints.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Only tag 14 is accepted, so a gain reply (id 12) of the same length is refused here.
            if (_bid == this.m_ByteArrayId)
            {
                m_ImageQualityMin = (int) var.GetField(1);
                m_ImageQualityMax = (int) var.GetField(2);
                m_ImageQualityInc = (int) var.GetField(3);
                m_ImageQuality = (int) var.GetField(4);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Request to set the image quality to one int, tagged with id 15.
    /// </summary>
    public class CMND_CAMERA_REQ_ImageQualityChange : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REQ_ImageQualityChange(int _ImageQuality)
        {
            m_ByteArrayId = 15;

            m_ImageQuality = _ImageQuality;
        }

        public CMND_CAMERA_REQ_ImageQualityChange(byte[] _Data)
        {
            m_ByteArrayId = 15;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int m_ImageQuality;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int ImageQuality
        {
            get { return m_ImageQuality; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd: ImageQuality Change";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes two fields: [15, quality].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_ImageQuality);

            return variant.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Only tag 15 is accepted.
            if (_bid == this.m_ByteArrayId)
            {
                m_ImageQuality = (int) var.GetField(1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Reply with an approximate buffer duration as an unsigned int, tagged with id 16.
    /// </summary>
    public class CMND_CAMERA_REPLY_ApproxBufferDurationGet : ByteArrayBase
    {
        #region Constructors

        public CMND_CAMERA_REPLY_ApproxBufferDurationGet(uint _ApproxBufferDuration)
        {
            m_ByteArrayId = 16;

            m_ApproxBufferDuration = _ApproxBufferDuration;
        }

        public CMND_CAMERA_REPLY_ApproxBufferDurationGet(byte[] _Data)
        {
            m_ByteArrayId = 16;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private uint m_ApproxBufferDuration;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public uint ApproxBufferDuration
        {
            get { return m_ApproxBufferDuration; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Reply: Approx Buffer Duration Get";
        }

        #endregion

        #region ByteArrayBase Override Method

        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            // Added as a uint, the type m_FromByteArray casts back to at index 1.
            variant.ArrayAddField(m_ApproxBufferDuration);

            return variant.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            if (_bid == this.m_ByteArrayId)
            {
                // The uint cast must match the type written at index 1.
                m_ApproxBufferDuration = (uint) var.GetField(1);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Request to make a clip from three long times and two Guids, tagged with id 17.
    /// </summary>
    public class CMND_CAMERA_REQ_MakeClip : ByteArrayBase
    {
        #region Constructors

        /// <summary>
        /// Nothing checks the order of _BeginTime, _EndTime and _MarkerTime.
        /// </summary>
        public CMND_CAMERA_REQ_MakeClip(long _BeginTime, long _EndTime, long _MarkerTime, Guid _GroupId, Guid _FolderId)
        {
            m_ByteArrayId = 17;

            m_BeginTime = _BeginTime;
            m_EndTime = _EndTime;
            m_MarkerTime = _MarkerTime;

            m_GroupId = _GroupId;

            m_FolderId = _FolderId;
        }

        public CMND_CAMERA_REQ_MakeClip(byte[] _Data)
        {
            m_ByteArrayId = 17;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private long m_BeginTime;

        private long m_EndTime;

        private long m_MarkerTime;

        private Guid m_GroupId;

        private Guid m_FolderId;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the same tag as the Id properties of the other classes, under a different name.
        /// </summary>
        public int CommandId
        {
            get { return m_ByteArrayId; }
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

        public Guid GroupId
        {
            get { return m_GroupId; }
        }

        public Guid FolderId
        {
            get { return m_FolderId; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd Request: Make Clip";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes six fields: [17, begin, end, marker, group text, folder text]. The times are sent
        /// as longs and each Guid as its string form.
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_BeginTime);
            variant.ArrayAddField(m_EndTime);
            variant.ArrayAddField(m_MarkerTime);

            // Guid.ToString gives the hyphenated 32-digit form, which new Guid(string) in
            // m_FromByteArray parses back to an equal value.
            variant.ArrayAddField(m_GroupId.ToString());

            variant.ArrayAddField(m_FolderId.ToString());

            return variant.ToByteArray();
        }

        /// <summary>
        /// Reads the times from indices 1 to 3 and the two Guid strings from indices 4 and 5.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            if (_bid == this.m_ByteArrayId)
            {
                m_BeginTime = (long) var.GetField(1);
                m_EndTime = (long) var.GetField(2);
                m_MarkerTime = (long) var.GetField(3);

                // new Guid(string) throws FormatException if field 4 is not a recognised Guid
                // format.
                m_GroupId = new Guid((string) var.GetField(4));

                m_FolderId = new Guid((string) var.GetField(5));
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }

    /// <summary>
    /// Request to change the region of interest: width, height and the X and Y offsets, tagged with
    /// id 18.
    /// </summary>
    public class CMND_CAMERA_REQ_RegionOfInterestChange : ByteArrayBase
    {
        #region Constructors

        /// <summary>
        /// Nothing checks the sign of any value or whether the region fits within any size.
        /// </summary>
        public CMND_CAMERA_REQ_RegionOfInterestChange(int _Width, int _Height, int _OffsetX, int _OffsetY)
        {
            m_ByteArrayId = 18;

            m_Width = _Width;
            m_Height = _Height;

            m_OffsetX = _OffsetX;
            m_OffsetY = _OffsetY;
        }

        public CMND_CAMERA_REQ_RegionOfInterestChange(byte[] _Data)
        {
            m_ByteArrayId = 18;

            this.m_FromByteArray(_Data);
        }

        #endregion

        #region Private Members

        private int m_Width;

        private int m_Height;

        private int m_OffsetX;

        private int m_OffsetY;

        #endregion

        #region Public Properties

        public int Id
        {
            get { return m_ByteArrayId; }
        }

        public int Width
        {
            get { return m_Width; }
        }

        public int Height
        {
            get { return m_Height; }
        }

        public int OffsetX
        {
            get { return m_OffsetX; }
        }

        public int OffsetY
        {
            get { return m_OffsetY; }
        }

        #endregion

        #region Object Override Methods

        public override string ToString()
        {
            return "Camera Cmnd: Region Of Interest Change";
        }

        #endregion

        #region ByteArrayBase Override Method

        /// <summary>
        /// Writes [18, width, height, offsetX, offsetY].
        /// </summary>
        public override byte[] ToByteArray()
        {
            var variant = new Variant();

            variant.ArrayAddField(m_ByteArrayId);

            variant.ArrayAddField(m_Width);
            variant.ArrayAddField(m_Height);

            variant.ArrayAddField(m_OffsetX);
            variant.ArrayAddField(m_OffsetY);

            return variant.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            var var = new Variant();

            var.FromByteArray(_Data);

            var _bid = (int) var.GetField(0);

            // Only tag 18 is accepted; the reads at indices 1 to 4 mirror the write order.
            if (_bid == this.m_ByteArrayId)
            {
                m_Width = (int) var.GetField(1);
                m_Height = (int) var.GetField(2);

                m_OffsetX = (int) var.GetField(3);
                m_OffsetY = (int) var.GetField(4);
            }
            else
                throw new ArgumentException("Byte array is not compatible with this class");
        }

        #endregion
    }
}
