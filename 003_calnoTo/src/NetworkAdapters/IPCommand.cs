using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Net;


namespace _calnoTo.NetworkAdapters
{
	/// <summary>
	/// Builds one netsh command for a single adapter from the chosen enumIPCommands value, then
	/// runs it with IssueCommand. The adapter is named by AdapterName in the command text and by
	/// AdapterId in the registry path.
	/// </summary>
	public class IPCommand
	{
		private string					m_AdapterName		= null;
		private System.Guid				m_AdapterId			= System.Guid.Empty;
		private bool					m_IPDhcpEnable		= false;
		private IPAddress				m_IPAddress			= IPAddress.Parse( "0.0.0.0" );
		private IPAddress				m_Subnet			= IPAddress.Parse( "0.0.0.0" );
		private IPAddress				m_Gateway			= IPAddress.Parse( "0.0.0.0" );
		private bool					m_DnsDhcpEnable		= false;
		private IPAddress				m_DnsServer			= IPAddress.Parse( "0.0.0.0" );
		private bool					m_WinDhcpEnable		= false;
		private IPAddress				m_WinServer			= IPAddress.Parse( "0.0.0.0" );
		
		private enumIPCommands			m_Command			= enumIPCommands.UNKNOWN;
		private string					m_CommandArguments	= "";
		private string					m_CommandOutput		= "";


		// Default Constructor
		public IPCommand()
		{
			m_Command	= enumIPCommands.UNKNOWN;
		}
		public IPCommand( enumIPCommands _Command )
		{
			m_Command = _Command;
		}



		public string AdapterName
		{
			get{ return m_AdapterName; }
			set{ m_AdapterName = value; }
		}

		public System.Guid AdapterId
		{
			get{ return m_AdapterId; }
			set{ m_AdapterId = value; }
		}

		public bool IPDhcpEnable
		{
			get{ return m_IPDhcpEnable; }
			set{ m_IPDhcpEnable = value; }
		}
		
		public IPAddress IPAddress
		{
			get{ return m_IPAddress; }
			set{ m_IPAddress = value; }
		}
		
		public IPAddress Subnet
		{
			get{ return m_Subnet; }
			set{ m_Subnet = value; }
		}

		public IPAddress Gateway
		{
			get{ return m_Gateway; }
			set{ m_Gateway = value; }
		}

		public bool DnsDhcpEnable
		{
			get{ return m_DnsDhcpEnable; }
			set{ m_DnsDhcpEnable = value; }
		}
		
		public IPAddress DnsServer
		{
			get{ return m_DnsServer; }
			set{ m_DnsServer = value; }
		}
		
		public bool WinDhcpEnable
		{
			get{ return m_WinDhcpEnable; }
			set{ m_WinDhcpEnable = value; }
		}
		
		public IPAddress WinServer
		{
			get{ return m_WinServer; }
			set{ m_WinServer = value; }
		}


		// Adapter name with quotes stripped so it cannot break out of its quoted netsh argument
		private string m_QuotableAdapterName
		{
			get{ return ( m_AdapterName == null ) ? null : m_AdapterName.Replace( "\"" , "" ); }
		}


		public string  Arg_IPDhcpEnable //---------------------------------------
		{
			get{
				string temp = "";
				temp = String.Format( " interface ip set address \"{0}\" source=dhcp" , m_QuotableAdapterName );
				//Add Gateway
				if( ! m_Gateway.Equals( IPAddress.Parse("0.0.0.0") ) )
				{
					temp += String.Format( " gateway={0} gwmetric=256" , m_Gateway.ToString() );
				}
				return temp;
			}
		} // END string  Arg_IPDhcpEnable -----------------------


		public string  Arg_IPStaticSettings //---------------------------------------
		{
			get{
				string temp = "";
				// When no address is set this returns an empty string, so PrepareArgument stores
				// empty arguments for IP_STATIC_SETTINGS.
				if( ! m_IPAddress.Equals( IPAddress.Parse("0.0.0.0") ) )
				{
					temp += String.Format( " interface ip set address \"{0}\" static {1}" , m_QuotableAdapterName , m_IPAddress.ToString() );
					if( ! m_Subnet.Equals( IPAddress.Parse("0.0.0.0") ) )
					{
						temp += String.Format( " {0}" , m_Subnet.ToString() );
						if( ! m_Gateway.Equals( IPAddress.Parse("0.0.0.0") ) )
						{
							temp += String.Format( " {0} gwmetric=256" , m_Gateway.ToString() );
						}
					}
					temp += " store=persistent";
				}
				return temp;
			}
		} // END string  Arg_IPStaticSettings -----------------------


		public string  Arg_GatewayAdd //---------------------------------------
		{
			get{
				string temp = "";
				temp = String.Format( " interface ip add address \"{0}\" gateway={1} gwmetric=256" , m_QuotableAdapterName , m_Gateway.ToString() );
				return temp;
			}
		} // END string Arg_GatewayAdd -----------------------


		public string  Arg_GatewaysRemoveAll //------------------------------------
		{
			get{
				string temp = "";
				temp = String.Format( " interface ip delete address \"{0}\" addr=0.0.0.0 gateway=all" , m_QuotableAdapterName );
				return temp;
			}
		} // END string Arg_GatewaysRemoveAll -----------------------

		public string  Arg_DnsSource //---------------------------------------
		{
			get{
				string temp = "";
				if( m_DnsDhcpEnable == true )
				{
					temp += String.Format( " interface ip set dns \"{0}\" source=dhcp validate=no" , m_QuotableAdapterName );
				}
				else
				{
					// The static branch sets address=none, which empties the server list. Servers
					// are then added one per command with DNS_ADD.
					temp += String.Format( " interface ip set dns \"{0}\" source=static address=none register=both validate=no" , m_QuotableAdapterName );
				}
				
				return temp;
			}
		} // END string Arg_DnsSource -----------------------

		public string Arg_DnsServerAdd	//---------------------------------------
		{
			get{
				string temp = "";
				temp = String.Format( " interface ip add dns \"{0}\" addr={1} validate=no" , m_QuotableAdapterName , m_DnsServer.ToString() );
				return temp;
			}
		} // END string Arg_DnsServerAdd -----------------------

		public string Arg_DnsServersRemoveAll // --------------------------------
		{
			get{
				string temp = "";
				temp = String.Format( " interface ip delete dns \"{0}\" addr=all validate=no" , m_QuotableAdapterName );
				return temp;
			}
		} // END string Arg_DnsServersRemoveAll -----------------------


		public string Arg_WinSource	//---------------------------------------
		{
			get{
				string temp = "";
				if( m_WinDhcpEnable == true )
				{
					temp += String.Format( " interface ip set wins \"{0}\" source=dhcp" , m_QuotableAdapterName );
				}
				else
				{
					// Same pattern as DNS: the static source starts with no servers, and each one
					// is added separately with WIN_ADD.
					temp += String.Format(" interface ip set wins \"{0}\" source=static addr=none" , m_QuotableAdapterName );
				}
				
				return temp;
			}
		} // END string Arg_WinSource -----------------------

		public string Arg_WinServerAdd //---------------------------------------
		{
			get{
				string temp = "";
				temp = String.Format( " interface ip add wins \"{0}\" addr={1}" , m_QuotableAdapterName , m_WinServer.ToString() );
				return temp;
			}
		} // END string Arg_WinServerAdd -----------------------

		public string Arg_WinServersRemoveAll
		{
			get{
				string temp = "";
				temp = String.Format( " interface ip delete wins \"{0}\" addr=all" , m_QuotableAdapterName );
				return temp;
			}
		}


		public enumIPCommands Command
		{
			get{ return m_Command; }
			set{ m_Command = value; }
		}

		public string CommandArguments
		{
			get{ return m_CommandArguments; }
		}

		public string CommandOutput
		{
			get{ return m_CommandOutput; }
		}




		// Start For IP Config -----------------------------
		// Returns true if successful execution otherwise false
		public bool IssueCommand()
		{
			// The result starts false and stays false unless the registry step and the wait both
			// succeed.
			bool			m_Success							= false;
			Process			ipconfig_cmd						= new Process();


			// Create the process arguments 

			PrepareArgument();



			// First, change registry, returns true if successful and
			// need to change registry first just to set it like it really is.
			// I was having issues where writing to the registry after the command
			// complete that the registry change was case a Registry Monitor to
			// think the settings were set wrong. so I decided to write the 
			// registry before the ip command execution.

			m_Success = m_RegistryPreUpdate();
		
			// netsh runs only when the registry step returned true. Otherwise CommandOutput
			// carries a fixed message so callers can still show a reason.
			if( m_Success == true )
			{
				// Prepare process name and configuration
				ipconfig_cmd.StartInfo.FileName					= "netsh.exe";	// run netsh.exe
				ipconfig_cmd.StartInfo.UseShellExecute			= false;		// Required to redefine StandardOutput
				ipconfig_cmd.StartInfo.CreateNoWindow			= true;			// Do not show console window
				ipconfig_cmd.StartInfo.RedirectStandardOutput	= true;			// Required to redefine StandardOutput
				ipconfig_cmd.StartInfo.Arguments				= m_CommandArguments;	// set the parameter
				// Start the process
				ipconfig_cmd.Start();
				// assign standard output reference (for getting result)
				m_Success = ipconfig_cmd.WaitForExit(3000);
				if( ! m_Success ) { try { ipconfig_cmd.Kill(); } catch( Exception ) { } }
				// Output is read only after the wait returns. If the 3000 ms wait times out, the
				// success flag is already false, whatever the output says.
				m_CommandOutput = ipconfig_cmd.StandardOutput.ReadToEnd();

				
				// if the \n return followed by a character then there is an error.
				// even though the return message starts with Ok it is a minimal test
				// and not completely reliable.
				if ( ! m_CommandOutput.TrimStart().StartsWith("Ok" ))
				{
					// Output that does not start with "Ok" counts as a failure only if it holds a
					// letter or digit. Whitespace-only output such as "\r\n" keeps the result of
					// the wait.
					char[] chars = m_CommandOutput.ToCharArray();
					foreach( char c in chars )
					{
						if( Char.IsLetterOrDigit(c) == true )
						{
							m_Success = false;
							break;
						}
					}
				}

			}
			else
			{
				m_CommandOutput = "Registry changes failed";
			}

			return m_Success;

		}//---  End of method IssueCommand                       


		public void PrepareArgument()
		{
			// UNKNOWN, and any value not listed here, leaves m_CommandArguments as it was: the
			// initial empty string or the arguments of an earlier command.
			switch ( m_Command )
			{
			case enumIPCommands.IP_DHCP_ENABLE:
				{
					m_CommandArguments = Arg_IPDhcpEnable;
					break;
				}

			case enumIPCommands.IP_STATIC_SETTINGS:
				{
					m_CommandArguments = Arg_IPStaticSettings;
					break;
				}

			case enumIPCommands.GATEWAY_ADD:
				{
					m_CommandArguments = Arg_GatewayAdd;
					break;
				}

			case enumIPCommands.GATEWAY_REMOVE_ALL:
				{
					m_CommandArguments = Arg_GatewaysRemoveAll;
					break;
				}

			case enumIPCommands.DNS_SOURCE:
				{
					m_CommandArguments = Arg_DnsSource;
					break;
				}

			case enumIPCommands.DNS_ADD:  
				{
					m_CommandArguments = Arg_DnsServerAdd;
					break;
				}

			case enumIPCommands.DNS_REMOVE_ALL:
				{
					m_CommandArguments = Arg_DnsServersRemoveAll;
					break;
				}

			case enumIPCommands.WIN_SOURCE:
				{
					m_CommandArguments = Arg_WinSource;
					break;
				}

			case enumIPCommands.WIN_ADD:
				{
					m_CommandArguments = Arg_WinServerAdd;
					break;
				}

			case enumIPCommands.WIN_REMOVE_ALL:
				{
					m_CommandArguments = Arg_WinServersRemoveAll;
					break;
				}
			}
		}//---  End of method PrepareArgument

		private bool m_RegistryPreUpdate()
		{
			bool			m_Success							= true;

			// Only IP_DHCP_ENABLE touches the registry. Every other command passes straight
			// through with true.
			switch ( m_Command )
			{
			case enumIPCommands.IP_DHCP_ENABLE:
				{
					m_Success = m_Reg_Pre_IPDhcpEnable();
					break;
				}

			}


			return m_Success;

		}//---  End of method m_RegistryPreUpdate                       


		private bool m_Reg_Pre_IPDhcpEnable() // ------------------------------------------------
		{
			bool		m_Success	= false;

			// Any exception while opening or writing the key is caught, so the method returns
			// false and the netsh step is skipped.
			try
			{
				// Set the Key Path
				String AdapterRegPath = String.Format("SYSTEM\\CurrentControlSet\\services\\Tcpip\\Parameters\\Interfaces\\{{{0}}}" , 
					m_AdapterId.ToString() ); 

				// Open the key to read and write, if returned true
				RegistryKey regKey = Registry.LocalMachine.OpenSubKey( AdapterRegPath, true );
				// A missing interface key gives null, not an exception. This also returns false.
				// The path wraps the GUID in braces: the doubled braces in the format string
				// become one literal brace on each side.
				if( regKey != null )
				{
					// Set the Registry EnableDHCP flag
					regKey.SetValue( "EnableDHCP", 1 );
					  
					// commit the changes and close the registry entry
					regKey.Flush();
					// Flush commits the value before the key is closed, so it is written before
					// netsh starts.
					regKey.Close();
					
					m_Success = true;
				}
			}
			catch(Exception)
			{
			}

			return m_Success;

		}//---  End of method m_Reg_Pre_IPDhcpEnable                       


	} // END CLASS -------------------------------------------------------------------

}
