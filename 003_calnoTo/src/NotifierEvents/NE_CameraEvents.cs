using System;
using ManagedVariant;
using _calnoTo;
using _calnoTo.Camera;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.NotifierEvents
{
	
	/// <summary>Base notifier event that camera events inherit from</summary>
	public class NE_CameraEvent : ByteArrayBase
	{
		/// <summary>
		/// Both ids default to Guid.Empty for the parameterless constructor used before decoding
		/// from bytes.
		/// </summary>
		protected Guid m_EngineId = Guid.Empty;
		protected Guid m_CameraId = Guid.Empty;

		public NE_CameraEvent() : base() 
		{ }
		
		public NE_CameraEvent(Guid _EngineId, Guid _CameraId)
		{
			m_EngineId = _EngineId;
			m_CameraId = _CameraId;
		}
		
		/// <summary>Camera's engine id</summary>
		public Guid EngineId
		{ get{return m_EngineId;} }
		
		/// <summary>Camera's id</summary>
		public Guid CameraId
		{ get{return m_CameraId;} }
		
		/// <summary>Write notifier event into variant array...
		/// Called by notifier event classes in their ToByteArray methods.</summary>
		protected override void m_ToVariant(ref ManagedVariant.Variant _vArray)
		{
			// The base fields go first, so the engine id lands at index 1 and the camera id at
			// index 2, and subclass fields start at index 3.
			base.m_ToVariant(ref _vArray);
			
			// add GUIDS
			_vArray.ArrayAddField(m_EngineId.ToString());
			// Ids are written as strings and parsed back with new Guid when read.
			_vArray.ArrayAddField(m_CameraId.ToString());
		}
		/// <summary>Read notifier event from variant array...
		/// Called by notifier event classes in their FromByteArray methods.</summary>
		protected override bool m_FromVariant(ref ManagedVariant.Variant _vArray)
		{
			bool bRtnVal = false;
			// The base check is assumed to confirm the byte array id; the ids are only read if it
			// passes.
			bRtnVal = base.m_FromVariant(ref _vArray);
			if (bRtnVal)
			{
				// take out GUIDS
				string strEng = (string) _vArray.GetField(1);
				// Indexes 1 and 2 follow the base field at index 0, matching the write order in
				// m_ToVariant.
				string strCam = (string) _vArray.GetField(2);
				
				// convert back to GUIDs
				m_EngineId = new Guid(strEng);
				// new Guid throws FormatException on a malformed string, before any subclass field
				// is read.
				m_CameraId = new Guid(strCam);
			}
			else
			{
				// Throws rather than returning false, so subclass else branches that throw the
				// same error are reached only if this method is overridden.
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
			return bRtnVal;
		} 
	}
	
	
	/// <summary>Notifier Event containing information about remote lens devices</summary>
	public class NE_RemoteLensStatus : NE_CameraEvent
	{
		private enumRemoteLensDeviceStatus m_LensStatus;
		public NE_RemoteLensStatus(Guid _EngineId, Guid _CameraId, enumRemoteLensDeviceStatus _LensStatus)
		: base(_EngineId, _CameraId)
		{
			// Byte array id 150 tags this event type and is set before base serialisation writes
			// or checks it.
			this.m_ByteArrayId = 150;
			m_LensStatus = _LensStatus;
		}
		
		public NE_RemoteLensStatus(byte[] _Data)
		{
			// The id must be set before m_FromByteArray so the base check compares against this
			// class's id.
			this.m_ByteArrayId = 150;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Camera's remote lens devices status</summary>
		public enumRemoteLensDeviceStatus LensStatus
		{
			get{return m_LensStatus;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Remote Lens Status");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField((int)m_LensStatus);
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				// Index 3 is the first field after the three header fields.
				m_LensStatus = (enumRemoteLensDeviceStatus)((int)vArray.GetField(3));
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}

	
	/// <summary>Notifier Event containing information about remote lens device motors</summary>
	public class NE_RemoteLensMotorStatus : NE_CameraEvent
	{
		private enumRemoteLensMotor m_Motor;
		private enumRemoteLensMotorStatus m_MotorStatus;
		public NE_RemoteLensMotorStatus(Guid _EngineId, Guid _CameraId, enumRemoteLensMotor _Motor, enumRemoteLensMotorStatus _MotorStatus)
		: base(_EngineId, _CameraId)
		{
			// Id 101 tags this event; each event class in this file has its own id.
			this.m_ByteArrayId = 101;
			m_Motor = _Motor;
			m_MotorStatus = _MotorStatus;
		}
		
		public NE_RemoteLensMotorStatus(byte[] _Data)
		{
			this.m_ByteArrayId = 101;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Reports on a specific remote lens device's motor</summary>
		public enumRemoteLensMotor Motor
		{
			get{return m_Motor;}
		}
		
		/// <summary>Reports a remote lens devices' specific motor status</summary>
		public enumRemoteLensMotorStatus MotorStatus
		{
			get{return m_MotorStatus;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Remote Lens Motor Status");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField((int)m_Motor);
			vArray.ArrayAddField((int)m_MotorStatus);
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_Motor = (enumRemoteLensMotor)((int)vArray.GetField(3));
				// Motor at index 3 and status at index 4, in the same order as ToByteArray.
				m_MotorStatus = (enumRemoteLensMotorStatus)((int)vArray.GetField(4));
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}
	
	/// <summary>Notifier Event containing information about remote lens device motor's position information</summary>
	public class NE_RemoteLensMotorPosition : NE_CameraEvent
	{
		private enumRemoteLensMotor m_Motor;
		private int m_MotorMin;
		private int m_MotorMax;
		private int m_MotorCurrent;
		
		public NE_RemoteLensMotorPosition(Guid _EngineId, Guid _CameraId, enumRemoteLensMotor _Motor,
		int _MotorMin, int _MotorMax, int _MotorCurrent)
		: base(_EngineId, _CameraId)
		{
			// Id 151 tags the motor position event.
			this.m_ByteArrayId = 151;
			m_Motor = _Motor;
			m_MotorMin = _MotorMin;
			m_MotorMax = _MotorMax;
			m_MotorCurrent = _MotorCurrent;
		}
		
		public NE_RemoteLensMotorPosition(byte[] _Data)
		{
			this.m_ByteArrayId = 151;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Reports on a specific remote lens device's motor</summary>
		public enumRemoteLensMotor Motor
		{
			get{return m_Motor;}
		}
		
		/// <summary>Reports a remote lens devices' specific motor minimum position</summary>
		public int MotorMin
		{
			get{return m_MotorMin;}
		}
		
		/// <summary>Reports a remote lens devices' specific motor maximum position</summary>
		public int MotorMax
		{
			get{return m_MotorMax;}
		}
		
		/// <summary>Reports a remote lens devices' specific motor current position</summary>
		public int MotorCurrent
		{
			get{return m_MotorCurrent;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			// Shares its ToString text with the motor status event, so the text alone does not
			// tell the two apart.
			return ("NotifierEvent: Remote Lens Motor Status");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField((int)m_Motor);
			// Min, max and current are sent as plain ints in that order; nothing checks that
			// current lies between min and max.
			vArray.ArrayAddField(m_MotorMin);
			vArray.ArrayAddField(m_MotorMax);
			vArray.ArrayAddField(m_MotorCurrent);
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_Motor = (enumRemoteLensMotor)((int)vArray.GetField(3));
				m_MotorMin = (int)vArray.GetField(4);
				m_MotorMax = (int)vArray.GetField(5);
				m_MotorCurrent = (int)vArray.GetField(6);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}
	
	
	/// <summary>Notifier Event containing information about a change in shutter rate</summary>
	public class NE_ShutterRateChange : NE_CameraEvent
	{
		private int m_ShutterRate;
		public NE_ShutterRateChange(Guid _EngineId, Guid _CameraId, int _ShutterRate)
		: base(_EngineId, _CameraId)
		{
			// Id 102 for a shutter rate change; 103 and 104 follow for the minimum shutter rate
			// and the fixed frame rate.
			this.m_ByteArrayId = 102;
			m_ShutterRate = _ShutterRate;
		} 
		public NE_ShutterRateChange(byte[] _Data)
		{
			this.m_ByteArrayId = 102;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Camera's shutter rate</summary>
		public int ShutterRate
		{
			get{return m_ShutterRate;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Shutter Rate Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField(m_ShutterRate);			
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_ShutterRate = (int)vArray.GetField(3);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}
	
	
	/// <summary>Notifier Event containing information about a change in the minimum camera shutter rate</summary>
	public class NE_ShutterRateMinChange : NE_CameraEvent
	{
		private int m_ShutterRateMin;
		public NE_ShutterRateMinChange(Guid _EngineId, Guid _CameraId, int _ShutterRateMin)
		: base (_EngineId, _CameraId)
		{
			this.m_ByteArrayId = 103;
			m_ShutterRateMin = _ShutterRateMin;
		}
		public NE_ShutterRateMinChange(byte[] _Data)
		{
			this.m_ByteArrayId = 103;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Camera's current minimum shutter rate</summary>
		public int ShutterRateMin
		{
			get{return m_ShutterRateMin;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Shutter Rate Min Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField(m_ShutterRateMin);			
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_ShutterRateMin = (int)vArray.GetField(3);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}
	
	
	/// <summary>Notifier Event containing information about a change in camera's fixed frame rate</summary>
	public class NE_FixedFrameRateChange : NE_CameraEvent
	{
		private int m_FixedFrameRate;
		public NE_FixedFrameRateChange(Guid _EngineId, Guid _CameraId, int _FixedFrameRate)
		: base(_EngineId, _CameraId)
		{
			this.m_ByteArrayId = 104;
			m_FixedFrameRate = _FixedFrameRate;
		}
		public NE_FixedFrameRateChange(byte[] _Data)
		{
			this.m_ByteArrayId = 104;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Camera's fixed frame rate</summary>
		public int FixedFrameRate
		{
			get{return m_FixedFrameRate;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Fixed Frame Rate Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField(m_FixedFrameRate);			
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_FixedFrameRate = (int)vArray.GetField(3);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}

	
	/// <summary>Notifier Event containing information about a change in camera's gain</summary>
	public class NE_GainChange : NE_CameraEvent
	{
		private double m_Gain;
		public NE_GainChange(Guid _EngineId, Guid _CameraId, double _Gain)
		: base(_EngineId, _CameraId)
		{
			// Id 105 tags the gain event.
			this.m_ByteArrayId = 105;
			m_Gain = _Gain;
		}
		public NE_GainChange(byte[] _Data)
		{
			this.m_ByteArrayId = 105;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Camera's gain</summary>
		public double Gain
		{
			get{return m_Gain;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			// This text is the same as the fixed frame rate event's, so logs cannot tell the two
			// apart by ToString.
			return ("NotifierEvent: Fixed Frame Rate Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			// Gain is stored as a double and must be read back as a double.
			vArray.ArrayAddField(m_Gain);			
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				// The unboxing cast needs the stored value to be a double; any other numeric type
				// throws InvalidCastException.
				m_Gain = (double)((double)vArray.GetField(3));
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}
	
	
	/// <summary>Notifier Event containing information about a change in the camera's quality setting</summary>
	public class NE_ImageQualityChange : NE_CameraEvent
	{
		private int m_ImageQuality;
		public NE_ImageQualityChange(Guid _EngineId, Guid _CameraId, int _ImageQuality)
		: base(_EngineId, _CameraId)
		{
			this.m_ByteArrayId = 106;
			m_ImageQuality = _ImageQuality;
		}
		public NE_ImageQualityChange(byte[] _Data)
		{
			this.m_ByteArrayId = 106;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Camera's quality setting</summary>
		public int ImageQuality
		{
			get{return m_ImageQuality;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Image Quality Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField(m_ImageQuality);			
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_ImageQuality = (int)vArray.GetField(3);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}
	
	
	/// <summary>Notifier Event containing the approximate buffer duration of the camera</summary>
	public class NE_ApproxBufferDurationChange : NE_CameraEvent
	{
		private uint m_ApproxBufferDuration;
		public NE_ApproxBufferDurationChange(Guid _EngineId, Guid _CameraId, uint _ApproxBufferDuration)
		: base(_EngineId, _CameraId)
		{
			// Id 107 tags this event; the duration is unsigned and must be read back as uint.
			this.m_ByteArrayId = 107;
			m_ApproxBufferDuration = _ApproxBufferDuration;
		}
		public NE_ApproxBufferDurationChange(byte[] _Data)
		{
			this.m_ByteArrayId = 107;
			this.m_FromByteArray(_Data);
		}
		
		/// <summary>Camera's approximate buffer duration</summary>
		public uint ApproxBufferDuration
		{
			get{return m_ApproxBufferDuration;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Approx Buffer Duration Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField(m_ApproxBufferDuration);			
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_ApproxBufferDuration = (uint)vArray.GetField(3);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}


	/// <summary>Notifier Event containing information about a change in the camera region of interest</summary>
	public class NE_RegionOfInterestChange : NE_CameraEvent
	{
		private int m_Width;
		private int m_Height;
		private int m_OffsetX;
		private int m_OffsetY;
		public NE_RegionOfInterestChange(Guid _EngineId, Guid _CameraId, int _Width, int _Height, int _OffsetX, int _OffsetY)
		: base(_EngineId, _CameraId)
		{
			// Id 113 tags the region of interest change event.
			this.m_ByteArrayId = 113;
			m_Width = _Width;
			m_Height = _Height;
			m_OffsetX = _OffsetX;
			m_OffsetY = _OffsetY;
		}
		public NE_RegionOfInterestChange(byte[] _Data)
		{
			this.m_ByteArrayId = 113;
			this.m_FromByteArray(_Data);
		}

		/// <summary> Region Of Interest Width </summary>
		public int Width
		{
			get{return m_Width;}
		}
		
		/// <summary> Region Of Interest Height </summary>
		public int Height
		{
			get{return m_Height;}
		}
		
		/// <summary> Region Of Interest Offet X </summary>
		public int OffsetX
		{
			get{return m_OffsetX;}
		}
		
		/// <summary> Region Of Interest Offet Y </summary>
		public int OffsetY
		{
			get{return m_OffsetY;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Region Of Interest Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			// Width, height, offset X and offset Y go to indexes 3 to 6 in that order.
			vArray.ArrayAddField(m_Width);			
			vArray.ArrayAddField(m_Height);			
			vArray.ArrayAddField(m_OffsetX);			
			vArray.ArrayAddField(m_OffsetY);			
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_Width = (int)vArray.GetField(3);
				m_Height = (int)vArray.GetField(4);
				m_OffsetX = (int)vArray.GetField(5);
				m_OffsetY = (int)vArray.GetField(6);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}	
	
	/// <summary>Notifier Event containing information about the maximum achievable frame rate that can be achieved 
	/// by the camera based on the Region Of Interest</summary>
	public class NE_RegionOfInterestEstimate : NE_CameraEvent
	{
		/// <summary>
		/// Same four region fields as the change event, plus the estimated frame rate at index 7.
		/// </summary>
		private int m_Width;
		private int m_Height;
		private int m_OffsetX;
		private int m_OffsetY;
		private int m_FrameRate;
		public NE_RegionOfInterestEstimate(Guid _EngineId, Guid _CameraId, int _Width, int _Height, int _OffsetX, int _OffsetY, int _FrameRate)
		: base(_EngineId, _CameraId)
		{
			// Id 137 keeps this estimate apart from the region change event, although both return
			// the same ToString text.
			this.m_ByteArrayId = 137;
			m_Width = _Width;
			m_Height = _Height;
			m_OffsetX = _OffsetX;
			m_OffsetY = _OffsetY;
			m_FrameRate = _FrameRate;
		}
		public NE_RegionOfInterestEstimate(byte[] _Data)
		{
			this.m_ByteArrayId = 137;
			this.m_FromByteArray(_Data);
		}

		/// <summary> Region Of Interest Width </summary>
		public int Width
		{
			get{return m_Width;}
		}
		
		/// <summary> Region Of Interest Height </summary>
		public int Height
		{
			get{return m_Height;}
		}
		
		/// <summary> Region Of Interest Offet X </summary>
		public int OffsetX
		{
			get{return m_OffsetX;}
		}
		
		/// <summary> Region Of Interest Offet Y </summary>
		public int OffsetY
		{
			get{return m_OffsetY;}
		}
		
		/// <summary> Maximum frame rate that can be acheived based on the ROI </summary>
		public int FrameRate
		{
			get{return m_FrameRate;}
		}
		
		/// <summary>Writes ToString debug information..</summary>
		public override string ToString()
		{
			return ("NotifierEvent: Region Of Interest Change");
		}
		
		/// <summary>Converts object instance to byte representation.</summary>
		public override byte[] ToByteArray()
		{
			Variant vArray = new Variant();
			
			// write to variant array
			base.m_ToVariant(ref vArray);
			vArray.ArrayAddField(m_Width);			
			vArray.ArrayAddField(m_Height);			
			vArray.ArrayAddField(m_OffsetX);			
			vArray.ArrayAddField(m_OffsetY);
			vArray.ArrayAddField(m_FrameRate);
			
			return vArray.ToByteArray();
		}
		
		/// <summary>Constructs this instance from bye array data.</summary>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vArray = new Variant();
			
			// load into variant
			vArray.FromByteArrayEx(_Data);
			
			// fill in from variant array
			if (this.m_FromVariant(ref vArray))
			{
				m_Width = (int)vArray.GetField(3);
				m_Height = (int)vArray.GetField(4);
				m_OffsetX = (int)vArray.GetField(5);
				m_OffsetY = (int)vArray.GetField(6);
				// The frame rate is read last, at index 7, after the four region fields.
				m_FrameRate = (int)vArray.GetField(7);
			}
			else
			{
				throw (new ArgumentException("Byte array is not compatible with this class"));
			}
		}
	}	
}
