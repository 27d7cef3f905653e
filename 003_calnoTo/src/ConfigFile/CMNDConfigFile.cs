/*
 * Defines request and reply messages for config-file commands such as open, close, save, value set
 * and get, child count and node enumeration, and converts each one to and from a byte array
 * through a Variant used as an ordered field list. Every class has a value constructor for the
 * sending side and a byte-array constructor for the receiving side. Both constructors set
 * m_ByteArrayId first. The byte path then calls m_FromByteArray, which throws ArgumentException
 * when field 0 of the data differs from that id. ToByteArray and m_FromByteArray must list fields
 * in the same order, because fields are read back only by index. The Open reply carries a Guid
 * key; the later requests carry a Guid key as text in field 1 and parse it back with new Guid.
 */
using System;
using _calnoTo;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;
using System.IO;

namespace _calnoTo.ConfigFile
{

	//=======================================================================
	//	Command : Open
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_Open : ByteArrayBase
	{
		// Class Data ===========================
		private string	m_FullFileName		= null;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_Open( string _FullFileName )
		{
			// The sending side stamps the Open command id here. ToByteArray writes it as field 0,
			// and a receiver's m_FromByteArray compares against it.
			m_ByteArrayId	= (int)enumConfigFileCommands.Open;
			// The path is stored exactly as given, with no null or format check, and that string
			// becomes field 1 on the wire.
			m_FullFileName	= _FullFileName;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_Open( byte[] _Data )
		{
			// This must be assigned before m_FromByteArray runs, because that method compares the
			// decoded field 0 with m_ByteArrayId. If the two lines were swapped, the check would
			// run against whatever value the field held before this line.
			m_ByteArrayId	= (int)enumConfigFileCommands.Open;
			// On an id mismatch m_FromByteArray throws, so the constructor fails and no
			// half-filled request is returned to the caller.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		/// <summary>
		/// On the byte path this holds whatever string was decoded from field 1, not a validated
		/// path.
		/// </summary>
		public string	FullFileName{ get { return m_FullFileName; } }

		// Overrides ===========================
		public override string ToString()
		{
			// The text is fixed and excludes the file name, so two Open requests look identical in
			// any output built from ToString.
			return ( "Config File Cmnd Request: Open" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			// Each ArrayAddField call appends the next index, so the call order below is the wire
			// layout: [0] command id, [1] full file name.
			Variant var = new Variant();

			var.ArrayAddField( (int)m_ByteArrayId );
			var.ArrayAddField( (string)m_FullFileName );

			// The returned array is whatever Variant produces for the whole field list, and the
			// matching byte-array constructor expects exactly that format.
			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			// Fields are decoded once here; the GetField calls below then read them by position.
			var.FromByteArray( _Data );

			// Field 0 is read before anything else, so data from another command is rejected
			// before any member is overwritten.
			Int32 Id = (Int32)var.GetField( 0 );
			// For example, bytes from CMND_CONFIG_FILE_REQ_Close carry the Close id in field 0,
			// fail this test and raise ArgumentException.
			if( Id == m_ByteArrayId )
			{
				// Index 1 mirrors the second ArrayAddField in ToByteArray; if either side changes,
				// the other must change with it.
				m_FullFileName = (string)var.GetField( 1 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_OPEN


	//=======================================================================
	//	Command : Open
	//	Reply Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REPLY_Open : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid		m_Key		= System.Guid.NewGuid();

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REPLY_Open( System.Guid _Key )
		{
			// The reply uses the same Open id as the request, so field 0 alone cannot tell an Open
			// request from an Open reply.
			m_ByteArrayId	= (int)enumConfigFileCommands.Open;
			// The NewGuid initializer is replaced here and in m_FromByteArray, so no instance
			// returned by a constructor keeps a random key.
			m_Key			= _Key;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REPLY_Open( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.Open;
			// Passing Open request bytes here passes the id check, but field 1 then holds a path,
			// and new Guid on that text throws FormatException.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int			CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid	Key			{ get { return m_Key; } }

		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Reply: Open" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField( (int)m_ByteArrayId );
			// The Guid travels as its string form (32 hex digits in hyphenated groups), not as 16
			// raw bytes, so the receiver must parse it back.
			var.ArrayAddField( (string)m_Key.ToString() );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id = (Int32)var.GetField( 0 );
			// The layout is [0] Open id, [1] key text.
			if( Id == m_ByteArrayId )
			{
				string temp_key = (string) var.GetField( 1 );
				// new Guid accepts the hyphenated form written by ToByteArray; it throws
				// FormatException for malformed text and ArgumentNullException for null.
				m_Key = new Guid( temp_key );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REPLY_OPEN




	//=======================================================================
	//	Command : Close
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_Close : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid		m_Key		= System.Guid.NewGuid();

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_Close( System.Guid _Key )
		{
			// Close has the same two-field layout as the Open reply, [id, key text]. Only the id
			// in field 0 separates the two.
			m_ByteArrayId	= (int)enumConfigFileCommands.Close;
			// The key is taken as given; nothing here checks that it came from an Open reply.
			m_Key			= _Key;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_Close( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.Close;
			// A Close id mismatch throws ArgumentException before m_Key is touched, so the
			// initializer's random Guid is never exposed.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int			CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid	Key			{ get { return m_Key; } }


		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Request: Close" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField( (int)m_ByteArrayId );
			// The key is serialized as text, as in the Open reply, so both sides agree on the
			// string Guid format.
			var.ArrayAddField( (string)m_Key.ToString() );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id = (Int32)var.GetField( 0 );
			// For example, Open reply bytes fail here because their field 0 holds the Open id, not
			// the Close id.
			if( Id == m_ByteArrayId )
			{
				string temp_key = (string) var.GetField( 1 );
				// A bad key string raises FormatException from the Guid constructor rather than
				// the ArgumentException used for id mismatches.
				m_Key = new Guid( temp_key );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_CLOSE




	//=======================================================================
	//	Command : Save
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_Save : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid					m_Key		= System.Guid.NewGuid();
		/// <summary>
		/// The initial value Yes never survives construction, because both constructors overwrite
		/// m_Flush.
		/// </summary>
		private enumConfigFileSaveFlush		m_Flush		= enumConfigFileSaveFlush.Yes;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_Save( System.Guid _Key , enumConfigFileSaveFlush _Flush )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.Save;
			m_Key			= _Key;
			// The flush choice is kept as the enum value and only turned into an int when
			// ToByteArray runs.
			m_Flush			= _Flush;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_Save( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.Save;
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int							CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid					Key			{ get { return m_Key; } }
		public enumConfigFileSaveFlush		Flush		{ get { return m_Flush; } }
		
		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Request: Save" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField( (int)m_ByteArrayId );
			var.ArrayAddField( (string)m_Key.ToString() );
			// The enum goes out as its underlying int in field 2, giving the layout [id, key text,
			// flush].
			var.ArrayAddField( (int)m_Flush );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id = (Int32)var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				string temp_key = (string) var.GetField( 1 );
				m_Key			= new Guid( temp_key );
				// Casting the int back to the enum does not check that the number is a defined
				// member. A value such as 7 would produce an enumConfigFileSaveFlush holding 7.
				m_Flush			= (enumConfigFileSaveFlush)(int)var.GetField( 2 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_Save




	//=======================================================================
	//	Command : ValueSet
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_ValueSet : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid		m_Key		= System.Guid.NewGuid();
		private string			m_XmlPath	= null;
		private string			m_XmlTag	= null;
		/// <summary>
		/// The value is a Variant itself, so a single field can carry whatever type Variant
		/// supports.
		/// </summary>
		private Variant			m_vValue	= null;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_ValueSet( System.Guid _Key , string _XmlPath , string _XmlTag , Variant _vValue )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueSet;
			m_Key			= _Key;
			m_XmlPath		= _XmlPath;
			m_XmlTag		= _XmlTag;
			// The Variant reference is stored, not copied here, so later changes the caller makes
			// to the same object are visible before ToByteArray is called.
			m_vValue		= _vValue;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_ValueSet( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueSet;
			// A ValueSet reply class does not appear among these classes; only the request is
			// encoded and decoded.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid	Key			{ get { return m_Key; } }
		public string	XmlPath		{ get { return m_XmlPath; } }
		public string	XmlTag		{ get { return m_XmlTag; } }
		public Variant	Value		{ get { return m_vValue; } }

		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Request: Value Set" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			var.ArrayAddField(	(string)	m_Key.ToString() );
			var.ArrayAddField(	(string)	m_XmlPath );
			var.ArrayAddField(	(string)	m_XmlTag );
			// The value Variant is nested as one field, so the layout is [id, key text, path, tag,
			// value] with exactly five entries.
			var.ArrayAddField(	(Variant)	m_vValue );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id		= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				string temp_key	= (string)	var.GetField( 1 );
				m_Key			= new Guid( temp_key );
				// Path and tag are read as plain strings at indices 2 and 3; nothing checks that
				// they are non-empty.
				m_XmlPath		= (string)	var.GetField( 2 );
				m_XmlTag		= (string)	var.GetField( 3 );
				// Index 4 yields the nested Variant written by ToByteArray and is cast straight
				// back to Variant.
				m_vValue		= (Variant)	var.GetField( 4 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_ValueSet





	//=======================================================================
	//	Command : ValueGet
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_ValueGet : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid		m_Key		= System.Guid.NewGuid();
		private string			m_XmlPath	= null;
		private string			m_XmlTag	= null;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_ValueGet( System.Guid _Key , string _XmlPath , string _XmlTag )
		{
			// The layout built by ToByteArray is [id, key text, path, tag]. It matches the first
			// four fields of the ValueGetEx request.
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			m_Key			= _Key;
			m_XmlPath		= _XmlPath;
			m_XmlTag		= _XmlTag;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_ValueGet( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			// The ValueGet id is also used by the ValueGetEx request and reply classes, so this id
			// check accepts their byte arrays too.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid	Key			{ get { return m_Key; } }
		public string	XmlPath		{ get { return m_XmlPath; } }
		public string	XmlTag		{ get { return m_XmlTag; } }

		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Request: Value Get" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			var.ArrayAddField(	(string)	m_Key.ToString() );
			var.ArrayAddField(	(string)	m_XmlPath );
			// With no value field, a ValueGet request is one field shorter than a ValueSet
			// request.
			var.ArrayAddField(	(string)	m_XmlTag );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id			= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				string temp_key	= (string)	var.GetField( 1 );
				m_Key			= new Guid( temp_key );
				m_XmlPath		= (string)	var.GetField( 2 );
				// Only indices 0 to 3 are read, so a longer field list with the same id is
				// accepted and its extra fields are ignored.
				m_XmlTag		= (string)	var.GetField( 3 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_ValueGet



	//=======================================================================
	//	Command : ValueGet
	//	Reply Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REPLY_ValueGet : ByteArrayBase
	{
		// Class Data ===========================
		private Variant			m_vValue	= null;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REPLY_ValueGet( Variant _vValue )
		{
			// The reply holds only the value, with no key, path or tag, so matching it to its
			// request depends on how the caller pairs messages.
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			m_vValue		= _vValue;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REPLY_ValueGet( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			// The reply shares the ValueGet id with its request. The request's field 1 is key text
			// rather than a Variant, so the cast at index 1 in m_FromByteArray depends on what
			// Variant returns for that field.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public Variant	Value		{ get { return m_vValue; } }

		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Reply: Value Get" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			// The layout is [id, value], the same as the ValueGetEx reply, so bytes from either
			// reply class pass the other's id check.
			var.ArrayAddField(	(Variant)	m_vValue );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id		= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				// The Variant at index 1 becomes the reply value directly, with no type check on
				// what it contains.
				m_vValue	= (Variant)	var.GetField( 1 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REPLY_ValueGet




	//=======================================================================
	//	Command : ValueGetEx
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_ValueGetEx : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid		m_Key		= System.Guid.NewGuid();
		private string			m_XmlPath	= null;
		private string			m_XmlTag	= null;
		/// <summary>
		/// The empty Variant from this initializer is replaced in both constructors, so it is never
		/// sent.
		/// </summary>
		private Variant			m_DefaultValue	= new Variant();

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_ValueGetEx( System.Guid _Key , 
												string _XmlPath , 
												string _XmlTag ,
												Variant _DefaultValue )
		{
			// This class stamps the ValueGet id rather than a separate ValueGetEx id, so the
			// receiver cannot tell it from a plain ValueGet request by field 0 alone.
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			m_Key			= _Key;
			m_XmlPath		= _XmlPath;
			m_XmlTag		= _XmlTag;
			m_DefaultValue	= _DefaultValue;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_ValueGetEx( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			// If plain ValueGet request bytes are passed here, the id check passes, and the later
			// read of index 4 asks for a fifth field those bytes do not contain.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid	Key			{ get { return m_Key; } }
		public string	XmlPath		{ get { return m_XmlPath; } }
		public string	XmlTag		{ get { return m_XmlTag; } }
		public Variant	DefaultValue		{ get { return m_DefaultValue; } }

		// Overrides ===========================
		public override string ToString()
		{
			// The text is the same as the plain ValueGet request, so ToString output does not
			// distinguish the two forms either.
			return ( "Config File Cmnd Request: Value Get" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			var.ArrayAddField(	(string)	m_Key.ToString() );
			var.ArrayAddField(	(string)	m_XmlPath );
			var.ArrayAddField(	(string)	m_XmlTag );
			// The default Variant is appended as a fifth field after the four ValueGet fields:
			// [id, key text, path, tag, default].
			var.ArrayAddField(	(Variant)	m_DefaultValue );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id			= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				string temp_key	= (string)	var.GetField( 1 );
				m_Key			= new Guid( temp_key );
				m_XmlPath		= (string)	var.GetField( 2 );
				m_XmlTag		= (string)	var.GetField( 3 );
				// Index 4 is the only difference from the ValueGet request decode; it restores the
				// default value sent by the requester.
				m_DefaultValue	= (Variant)	var.GetField( 4 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_ValueGetEx



	//=======================================================================
	//	Command : ValueGetEx
	//	Reply Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REPLY_ValueGetEx : ByteArrayBase
	{
		// Class Data ===========================
		private Variant			m_vValue	= null;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REPLY_ValueGetEx( Variant _vValue )
		{
			// This reply also uses the ValueGet id, and its layout [id, value] is identical to
			// CMND_CONFIG_FILE_REPLY_ValueGet, so the two are interchangeable on the wire.
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			m_vValue		= _vValue;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REPLY_ValueGetEx( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.ValueGet;
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public Variant	Value		{ get { return m_vValue; } }

		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Reply: Value Get" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			var.ArrayAddField(	(Variant)	m_vValue );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id		= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				// Field 1 is the value chosen by the responder, which may be the default from the
				// request; this class cannot tell which.
				m_vValue	= (Variant)	var.GetField( 1 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REPLY_ValueGetEx



	//=======================================================================
	//	Command : NodeChildCount
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_NodeChildCount : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid		m_Key		= System.Guid.NewGuid();
		private string			m_XmlPath	= null;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_NodeChildCount( System.Guid _Key , string _XmlPath )
		{
			// The layout is [id, key text, path], with no tag, so the request addresses a node by
			// path alone.
			m_ByteArrayId	= (int)enumConfigFileCommands.NodeChildCount;
			m_Key			= _Key;
			// The path is stored unchecked; a null path is passed straight to ArrayAddField when
			// serialized.
			m_XmlPath		= _XmlPath;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_NodeChildCount( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.NodeChildCount;
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid	Key			{ get { return m_Key; } }
		public string	XmlPath		{ get { return m_XmlPath; } }

		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Request: Node Child Count" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			var.ArrayAddField(	(string)	m_Key.ToString() );
			var.ArrayAddField(	(string)	m_XmlPath );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id			= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				string temp_key	= (string)	var.GetField( 1 );
				m_Key			= new Guid( temp_key );
				// Index 2 holds the path; reading index 3 would go past the fields ToByteArray
				// writes for this command.
				m_XmlPath		= (string)	var.GetField( 2 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_NodeChildCount



	//=======================================================================
	//	Command : NodeChildCount
	//	Reply Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REPLY_NodeChildCount : ByteArrayBase
	{
		// Class Data ===========================
		private int			m_Count	= 0;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REPLY_NodeChildCount( int _Count )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.NodeChildCount;
			// The count is stored as given with no range check, so a negative number is encoded
			// and decoded unchanged.
			m_Count			= _Count;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REPLY_NodeChildCount( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.NodeChildCount;
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public int		Count		{ get { return m_Count; } }


		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Reply: Node Child Count" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			// The count goes out as a plain int in field 1, giving the layout [id, count].
			var.ArrayAddField(	(int)		m_Count );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id		= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				// The cast to int mirrors the int written at index 1; it returns the count exactly
				// as encoded.
				m_Count	= (int)	var.GetField( 1 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REPLY_NodeChildCount







	//=======================================================================
	//	Command : EnumNodes
	//	Request Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REQ_EnumNodes : ByteArrayBase
	{
		// Class Data ===========================
		private System.Guid		m_Key		= System.Guid.NewGuid();
		private string			m_XmlPath	= null;
		/// <summary>
		/// The index starts at 0 but is overwritten by both constructors.
		/// </summary>
		private int				m_Index		= 0;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REQ_EnumNodes( System.Guid _Key , string _XmlPath , int _Index )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.EnumNodes;
			m_Key			= _Key;
			m_XmlPath		= _XmlPath;
			// The index is not range-checked, so a negative or too-large value reaches the
			// receiver unchanged.
			m_Index			= _Index;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REQ_EnumNodes( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.EnumNodes;
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }
		public System.Guid	Key			{ get { return m_Key; } }
		public string	XmlPath		{ get { return m_XmlPath; } }
		public int		Index		{ get { return m_Index; } }

		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Request: Enum Nodes" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			var.ArrayAddField(	(string)	m_Key.ToString() );
			var.ArrayAddField(	(string)	m_XmlPath );
			// The index is the fourth field, giving the layout [id, key text, path, index].
			var.ArrayAddField(	(int)		m_Index );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id			= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				string temp_key	= (string)	var.GetField( 1 );
				m_Key			= new Guid( temp_key );
				m_XmlPath		= (string)	var.GetField( 2 );
				// Index 3 restores the int written last by ToByteArray.
				m_Index			= (int)		var.GetField( 3 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REQ_EnumNodes



	//=======================================================================
	//	Command : EnumNodes
	//	Reply Version
	//=======================================================================
	public class CMND_CONFIG_FILE_REPLY_EnumNodes : ByteArrayBase
	{
		// Class Data ===========================
		private string		m_XmlTag		= null;
		private int			m_NodeType		= 0;
		private int			m_DataType		= 0;
		/// <summary>
		/// Unlike the ValueGet replies, this reply carries the node value as a string rather than a
		/// Variant.
		/// </summary>
		private string		m_Value			= null;

		// Constructor ===========================
		// Set Command data
		public CMND_CONFIG_FILE_REPLY_EnumNodes( string _XmlTag , int _NodeType , int _DataType , string _Value )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.EnumNodes;
			m_XmlTag		= _XmlTag;
			m_NodeType		= _NodeType;
			m_DataType		= _DataType;
			// NodeType and DataType are plain ints whose meaning is not defined by this class;
			// they are copied through unchanged.
			m_Value			= _Value;
		}

		// Constructor ===========================
		// Set Command data from byte array
		public CMND_CONFIG_FILE_REPLY_EnumNodes( byte[] _Data )
		{
			m_ByteArrayId	= (int)enumConfigFileCommands.EnumNodes;
			// The reply shares the EnumNodes id with its request, so the id check accepts request
			// bytes too. Their field 1 then holds key text read as the tag, and field 2 holds the
			// path text where an int is expected.
			m_FromByteArray( _Data );
		}

		// Properties ===========================
		public int		CommandId	{ get { return m_ByteArrayId; } }

		public string	XmlTag		{ get { return m_XmlTag; } }
		public int		NodeType		{ get { return m_NodeType; } }
		public int		DataType	{ get { return m_DataType; } }
		public string	Value		{ get { return m_Value; } }


		// Overrides ===========================
		public override string ToString()
		{
			return ( "Config File Cmnd Reply: Enum Node" );
		}

		// Return byte array
		public override Byte[] ToByteArray()
		{
			Variant var = new Variant();

			var.ArrayAddField(	(int)		m_ByteArrayId );
			var.ArrayAddField(	(string)	m_XmlTag );
			var.ArrayAddField(	(int)		m_NodeType );
			var.ArrayAddField(	(int)		m_DataType );
			// The layout is [id, tag, node type, data type, value], five fields in this exact
			// order.
			var.ArrayAddField(	(string)	m_Value );

			return( var.ToByteArray() );
		}

		// Create class from Byte array
		protected override void m_FromByteArray( Byte[] _Data )
		{
			Variant var = new Variant();
			var.FromByteArray( _Data );

			Int32 Id			= (Int32)	var.GetField( 0 );
			if( Id == m_ByteArrayId )
			{
				m_XmlTag	= (string)	var.GetField( 1 );
				// Indices 2 and 3 are cast to int to match the ints written by ToByteArray;
				// swapping those two writes would silently swap node type and data type.
				m_NodeType	= (int)	var.GetField( 2 );
				m_DataType	= (int)	var.GetField( 3 );
				// The value comes back as the same string that was sent, so any typed meaning must
				// be recovered from DataType by the caller.
				m_Value		= (string)	var.GetField( 4 );
			}
			else
				throw new ArgumentException( "Byte array is not compatible with this class");
		}

	} // End of class CMND_CONFIG_FILE_REPLY_EnumNodes



} // End of namespace _calnoTo.ConfigFile
