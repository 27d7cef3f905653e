/*
 * Loads router profiles from Routers.xml into an XmlTree and lists their model names, then changes
 * a router's wireless channel and SSID with HTTP requests described by that model's profile.
 * ChangeWifiChannel stores the target in fields and starts a BackgroundWorker. On the worker
 * thread, m_ChangeWifiChannel runs four steps in order: credentials, an optional session request,
 * the form post, and an optional reboot post followed by a wait. When the worker ends,
 * OnWifiChannelChanged is raised with a return code and any exception message. The constructor
 * also turns on lenient HTTP header parsing for the whole process through reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Net;
using System.Threading;

using XmlTreeLib;

namespace WirelessRouterLib
{
    /// <summary>
    /// Handles one change at a time. ChangeWifiChannel fills the fields below before the worker
    /// starts, and the worker reads them on its thread, so a new call is refused while IsBusy.
    /// </summary>
    public class RouterLib
    {
        /// <summary>
        /// Raised from RunWorkerCompleted, so under a UI SynchronizationContext it runs on the
        /// thread that called ChangeWifiChannel. It is skipped when nobody has subscribed.
        /// </summary>
        public event ChangeWifiChannelEventHandler OnWifiChannelChanged;

        private BackgroundWorker m_BackgroundWorkerChangeWifiChannel = new BackgroundWorker();
        
        /// <summary>
        /// Created anew at the start of each change and disposed at its end.
        /// </summary>
        private WebClient m_WebClient;
        private int m_NewChannel;
        private string m_NewSSID = "";

        private string m_RouterModel = "";
        private string m_RouterAddress = "";
        private XmlTree m_RouterXmlTree;
        private List<String> m_RouterList;
        private string m_XmlPath = "";
        private bool m_ProfilesLoaded;

        /// <summary>
        /// Written on the worker thread when a change fails and read by the completion handler. It
        /// is reset to null before each start, so a success reports null.
        /// </summary>
        private string m_ChangeExceptionString;

        public RouterLib()
        {
            try
            {
                // The profile file is looked up in the process's current working directory, not
                // beside the assembly, so the result depends on where the program was started.
                if (m_LoadRouterProfiles(Directory.GetCurrentDirectory(), "Routers.xml") == 0)
                    m_ProfilesLoaded = true;
                else
                    m_ProfilesLoaded = false;

                // These handlers are attached once, here; attaching them again would run each
                // change and raise the event twice.
                m_BackgroundWorkerChangeWifiChannel.DoWork += new DoWorkEventHandler(m_BackgroundWorkerChangeWifiChannel_DoWork);
                m_BackgroundWorkerChangeWifiChannel.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_BackgroundWorkerChangeWifiChannel_RunWorkerCompleted);

                // Its bool result is ignored; if it fails, default header parsing stays in place.
                m_SetAllowUnsafeHeaderParsing20();

            }
            catch (Exception ex)
            {
                // Errors are traced and swallowed, so construction never throws, but the object
                // may be left only partly set up.
                string ExceptionString = string.Format("RouterLib Constructor() Exception = {0}", ex.Message);
                Trace.WriteLine(ExceptionString);
            }
        }

        /// <summary>
        /// Gives the model names in Routers.xml order, as a new array on each call; each name can
        /// be passed as RouterModel to ChangeWifiChannel.
        /// </summary>
        public string[] AvailableRouters
        {
            get { return m_RouterList.ToArray(); }
        }

        /// <summary>
        /// Returns true only when a change was started; the outcome arrives later through
        /// OnWifiChannelChanged.
        /// </summary>
        public bool ChangeWifiChannel(string RouterModel, string RouterAddress, int NewChannel, string NewSSID)
        {
            bool RetCode = false;
            string ExceptionString = "";

            try
            {
                // Both of these are null when the profile file failed to open, so in that case,
                // as while a change is still running, nothing is started and false is returned.
                if ((m_RouterXmlTree != null) && (m_RouterList != null) && !m_BackgroundWorkerChangeWifiChannel.IsBusy)
                {
                    m_ChangeExceptionString = null;
                    // An Address given for the model in Routers.xml stands for the one the caller worked out.
                    string SetAddress = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + RouterModel), "Address");
                    m_RouterAddress = "http://" + ((SetAddress != "") ? SetAddress : RouterAddress);
                    m_NewChannel = NewChannel;
                    m_NewSSID = NewSSID;
                    m_RouterModel = RouterModel;

                    // The worker runs m_ChangeWifiChannel, which reads the fields set above, so
                    // they must be written before this call.
                    m_BackgroundWorkerChangeWifiChannel.RunWorkerAsync();

                    RetCode = true;
                }
            }

            catch (Exception ex)
            {
                ExceptionString = string.Format("ChangeWifiChannel() Exception = {0}", ex.Message);
                Trace.WriteLine(ExceptionString);
            }

            return RetCode;

        }
        /// <summary>
        /// Returns 0 on success and -1 when an exception was caught. The tree and the list are
        /// built only while they are still null, so a later call reuses them even if it passes
        /// another path.
        /// </summary>
        private int m_LoadRouterProfiles(string _XmlConfigPath, string _XmlConfigFile)
        {
            int RetCode = 0;
            string ExceptionString = "";

            try
            {
                m_XmlPath = Path.Combine(_XmlConfigPath, _XmlConfigFile);

                if (m_RouterXmlTree == null)
                {
                    m_RouterXmlTree = new XmlTree();
                    m_RouterXmlTree.OpenFile(m_XmlPath);
                }

                if (m_RouterList == null)
                {
                    m_RouterList = new List<String>();

                    string RouterNodeName = "";
                    short RouterNodeType = 0;
                    short RouterSubNodes = 0;
                    string RouterValueString = "";

                    // Enumerates the child nodes of RouterTypes by index, starting at 0, until
                    // EnumNodes returns nonzero. Only the names are kept; type, subnode count and
                    // value are discarded.
                    for (uint RouterNodeRef = 0; m_RouterXmlTree.EnumNodes("RouterTypes", RouterNodeRef, ref RouterNodeName, ref RouterNodeType, ref RouterSubNodes, ref RouterValueString) == 0; RouterNodeRef++)
                    {
                        m_RouterList.Add(RouterNodeName);
                    }
                }
            }

            catch (Exception ex)
            {
                RetCode = -1;
                ExceptionString = string.Format("LoadRouterProfiles() Exception = {0}", ex.Message);
                Trace.WriteLine(ExceptionString);
            }

            return RetCode;

        }

        private void m_BackgroundWorkerChangeWifiChannel_DoWork(object sender, DoWorkEventArgs e)
        {
            // The int returned by m_ChangeWifiChannel becomes e.Result. That method catches
            // exceptions raised inside its steps and returns -1 for them.
            e.Result = (object)m_ChangeWifiChannel();
        }

        private void m_BackgroundWorkerChangeWifiChannel_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (OnWifiChannelChanged != null)
            {
                // The cast unboxes the int stored in DoWork.
                OnWifiChannelChanged(new EventArgsChangeWifiChannel((int)e.Result, m_ChangeExceptionString));
            }
        }
        /// <summary>
        /// Runs on the worker thread and walks states 1 to 4 in a fixed order, each reading its
        /// part of the profile under \RouterTypes\&lt;model&gt;. Any exception stops the walk,
        /// records its message and returns -1; otherwise the result is 0. The order matters:
        /// credentials must be on the WebClient before the session request, and the session id must
        /// be known before the form post.
        /// </summary>
        private int m_ChangeWifiChannel()
        {
            int RetCode = 0;
            string ExceptionString = "";

            bool NeedsSessionId = false;
            string SessionId = "";

            m_WebClient = new System.Net.WebClient();

            try
            {
                bool Finished = false;
                int FinishState = 1;

                do
                {

                    switch (FinishState)
                    {
                        case 1:         // Credentials needed?
                            // Only Authentication Type 0 sets credentials; a required
                            // authentication of another type leaves the client without them.
                            if (((int)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Authentication"), "Required") == 1) &&
                                ((int)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Authentication"), "Type") == 0))
                            {
                                string uName = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Authentication"), "UserName");
                                string passWd = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Authentication"), "Password");

                                m_WebClient.Credentials = new System.Net.NetworkCredential(uName, passWd);
                            }
                            break;

                        case 2:         // Session Id needed?

                            if ((int)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Session"), "Required") == 1)
                            {
                                string SessionUri = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Session"), "SessionUri");

                                if ((int)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Session"), "Type") == 0)
                                {
                                    // For Type 0, only the request is made; the response body is
                                    // not read.
                                    StreamReader SessionReader = new StreamReader(m_WebClient.OpenRead(m_RouterAddress + @"/" + SessionUri));
                                    SessionReader.Close();
                                }
                                else
                                {
                                    NeedsSessionId = true;

                                    StreamReader SessionReader = new StreamReader(m_WebClient.OpenRead(m_RouterAddress + @"/" + SessionUri));
                                    string getString = SessionReader.ReadToEnd();
                                    SessionReader.Close();

                                    string SearchString = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Session"), "SearchString");
                                    int SessionIdLen = (int)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\Session"), "SessionIdLength");

                                    // Example: a SearchString of "sid=", a SessionIdLength of 8
                                    // and a page containing "sid=ABCD1234&" give "ABCD1234". If
                                    // the search string is absent, SessionId stays empty. If fewer
                                    // than SessionIdLength characters follow it, Substring throws
                                    // and the change returns -1.
                                    if (getString.Contains(SearchString))
                                        SessionId = getString.Substring((getString.IndexOf(SearchString) + SearchString.Length), SessionIdLen);
                                }
                            }
                            break;

                        case 3:         // Channel and Station Name change

                            string uriString = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\FormPost"), "Uri");
                            string uriPostString = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\FormPost"), "UriPostString");

                            // The placeholders are replaced as literal text; the SSID is URL
                            // encoded, as a form field.
                            uriPostString = uriPostString.Replace("*2.4CHANNEL*", m_NewChannel.ToString());
                            // Example: with "ch=*2.4CHANNEL*&ssid=*2.4NAME*", channel 6 and SSID
                            // "My Net", the body becomes "ch=6&ssid=My%20Net".
                            uriPostString = uriPostString.Replace("*2.4NAME*", Uri.EscapeDataString(m_NewSSID));

                            // *SESSIONID* is filled in only for a session Type other than 0;
                            // otherwise the marker stays in the URI as it is.
                            if (NeedsSessionId && uriString.Contains("*SESSIONID*"))
                                uriString = uriString.Replace("*SESSIONID*", SessionId);

                            // On .NET Framework, Encoding.Default is the system's ANSI code page;
                            // the escaped SSID is plain ASCII either way.
                            byte[] PostDataArray = Encoding.Default.GetBytes(uriPostString);

                            // UploadData blocks until the router answers. An HTTP error status
                            // raises a WebException, which ends the walk with -1.
                            m_WebClient.UploadData(m_RouterAddress + @"/" + uriString, "POST", PostDataArray);
                            
                            break;

                        case 4:     // Reboot Router?
                            if ((int)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\RebootPost"), "Required") == 1)
                            {
                                string rPostUriString = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\RebootPost"), "Uri");
                                string rPostString = (string)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\RebootPost"), "UriPostString");
                                int rTimerSeconds = (int)m_RouterXmlTree.GetVariant((@"\RouterTypes\" + m_RouterModel + @"\RebootPost"), "Timer");

                                byte[] rPostDataArray = Encoding.Default.GetBytes(rPostString);

                                // The reboot post is started without waiting for its reply. The
                                // worker then sleeps for Timer seconds, so the completion event
                                // fires only after that delay.
                                m_WebClient.UploadDataAsync(new Uri(m_RouterAddress + @"/" + rPostUriString), "POST", rPostDataArray);

                                Thread.Sleep(TimeSpan.FromSeconds(rTimerSeconds));
                            }

                            // State 4 ends the loop whether or not a reboot was configured.
                            Finished = true;
                            break;
                    }

                    FinishState++;

                } while (!Finished); 

                RetCode = 0;
            }

            catch (Exception ex)
            {
                RetCode = -1;
                m_ChangeExceptionString = ex.Message;
                ExceptionString = string.Format("m_ChangeWifiChannel() Exception = {0}", ex.Message);
                Trace.WriteLine(ExceptionString);
            }

            // Reached after a success and after a caught exception.
            m_WebClient.Dispose();

            return RetCode;
        }
        /// <summary>
        /// Sets the private useUnsafeHeaderParsing field on the framework's internal settings
        /// instance, which is the value the useUnsafeHeaderParsing configuration entry controls.
        /// This lets WebClient accept router responses whose headers break strict HTTP rules, and
        /// it affects every request in the process. Returns true only when the field was found and
        /// set; on a runtime without these internal types it returns false and changes nothing.
        /// </summary>
        private static bool m_SetAllowUnsafeHeaderParsing20()
        {
            //Get the assembly that contains the internal class
            Assembly aNetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (aNetAssembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created allready the property will create it for us.
                    object anInstance = aSettingsType.InvokeMember("Section",
                        BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        //Locate the private bool field that tells the framework if unsafe header parsing is allowed
                        FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Carries the result of one change: RetCode is 0 on success or -1 on failure, and Exception
    /// holds the caught exception's message, or null on success.
    /// </summary>
    public class EventArgsChangeWifiChannel : EventArgs
    {
        private int m_RetCode;
        private string m_Exception = "";

        /// <summary>
        /// Internal, so only this assembly creates these.
        /// </summary>
        internal EventArgsChangeWifiChannel(int _RetCode, string _Exception)
        {
            m_RetCode = _RetCode;
            m_Exception = _Exception;
        }

        public int RetCode { get { return m_RetCode; } }
        public string Exception { get { return m_Exception; } }
    }
    /// <summary>
    /// The handler receives only the event arguments, with no sender.
    /// </summary>
    public delegate void ChangeWifiChannelEventHandler(EventArgsChangeWifiChannel e);
}
