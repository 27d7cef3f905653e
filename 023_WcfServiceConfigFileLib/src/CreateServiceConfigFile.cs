/*
 * Hosts a WCF service for the IServiceConfigFile contract on a dedicated worker thread, so the
 * caller's thread stays free. Open builds the events and starts the thread, which opens the host
 * on a local named-pipe endpoint and initializes the ConfigFile instance. The caller can
 * optionally block until that attempt finishes and get its status. Close, also reached through
 * Dispose, signals the Exit event and joins the thread, which closes the host and disposes the
 * ConfigFile. The host, status and ConfigFile fields are written on the worker thread and read by
 * the caller only after the open event is set.
 */
using System;
using System.Threading;
using System.ServiceModel;
using WcfServiceConfigFile;
using MicrosoftWorkAround;
using _calnoTo;

namespace WcfServiceConfigFileLib
{
    public class CreateServiceConfigFile : IDisposable
    {
        /// <summary>
        /// Values double as indexes into the wait-handle array and as WaitAny results, and
        /// NumEvents sizes that array, so new events must go before it. Exit is index 0, so WaitAny
        /// reports it first when both events are signaled.
        /// </summary>
        internal enum enumThreadHostServiceEvents
        {
            Exit,
            Start,
            NumEvents
        }

        private bool m_AllowNamedPipes = false;
        private ServiceHost m_HostService;                      // THE IServiceConfigFile service host
        private ConfigFile m_ConfigFile;
        private Thread m_HostServiceThread;                 // The IServiceConfigFile service host thread to keep the main thread free
        private AutoResetEvent[] m_HostServiceWO;           // Exit / Start Event to exit the Host Service
        private ManualResetEvent m_HostOpenEvent;           // Event that is signaled when the Host Service is open
        private ReturnCodes.enumRetCodes m_OpenStatus;      // Return status of the open service during host open/close

        /// <summary>
        /// Only enables named pipes; no thread or host exists until Open is called.
        /// </summary>
        public CreateServiceConfigFile()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("CreateServiceConfigFile::CreateServiceConfigFile() called");
                m_AllowNamedPipes = true;
            }
            catch (Exception e)
            {
                string msg = string.Format("CreateServiceConfigFile::CreateServiceConfigFile() Exception = {0}", e.Message);
                System.Diagnostics.Trace.WriteLine(msg);
            }
        }

        /// <summary>
        /// Any exception from Close is traced rather than thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("CreateServiceConfigFile::Dispose() enter");
                this.Close();
                System.Diagnostics.Trace.WriteLine("CreateServiceConfigFile::Dispose() leave");
            }
            catch (Exception e)
            {
                string msg = string.Format("CreateServiceConfigFile::Dispose() Exception = {0}", e.Message);
                System.Diagnostics.Trace.WriteLine(msg);
            }
        }

        public bool AllowNamedPipes
        {
            get
            {
                return m_AllowNamedPipes;
            }
        }

        /// <summary>
        /// When _bSynchrounous is false this returns Success at once, whatever the background open
        /// later reports. When true it waits on m_HostOpenEvent and returns the status the worker
        /// thread set.
        /// </summary>
        public ReturnCodes.enumRetCodes Open(bool _bSynchrounous)
        {
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Success;

            m_HostServiceCreate();

            if (_bSynchrounous)
            {
                m_HostOpenEvent.WaitOne();
                retCode = m_OpenStatus;
            }

            return retCode;
        }

        public void Close()
        {
            System.Diagnostics.Trace.WriteLine("CreateServiceConfigFile::Close() enter");
            m_HostServiceRelease();
            System.Diagnostics.Trace.WriteLine("CreateServiceConfigFile::Close() leave");
        }

        /// <summary>
        /// Runs on the worker thread until Exit is signaled; each Start signal makes one open
        /// attempt.
        /// </summary>
        private void t_HostService()
        {
            bool bExit = false;
            int eventCode = 0;

            while (!bExit)
            {
                eventCode = WaitHandle.WaitAny(this.m_HostServiceWO);
                switch (eventCode)
                {
                    case (int)enumThreadHostServiceEvents.Start:
                        // Exceptions are swallowed here; m_HostServiceOpen already records failure
                        // and sets the open event.
                        try
                        {
                            m_HostServiceOpen();
                        }
                        catch (Exception)
                        { }
                        break;
                    case (int)enumThreadHostServiceEvents.Exit:
                        m_HostServiceClose(); // close the active service
                        bExit = true;
                        break;
                }
            }
        }

        protected void m_HostServiceCreate()
        {
            // Manual-reset, so once set it stays set and any number of synchronous waits return.
            m_HostOpenEvent = new ManualResetEvent(false);

            m_HostServiceWO = new AutoResetEvent[(int)enumThreadHostServiceEvents.NumEvents];
            m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit] = new AutoResetEvent(false);
            // Created already signaled, so the thread's first WaitAny returns Start and opens the
            // host without an extra Set. Being auto-reset, it then clears, so the open runs once.
            m_HostServiceWO[(int)enumThreadHostServiceEvents.Start] = new AutoResetEvent(true);

            m_HostServiceThread = new Thread(new ThreadStart(this.t_HostService));
            m_HostServiceThread.Start();
        }

        protected void m_HostServiceRelease()
        {
            try
            {
                // Skips the signal and join when Open was never called or the thread has already
                // exited.
                if ((m_HostServiceThread != null) && (m_HostServiceThread.IsAlive))
                {
                    m_HostServiceWO[(int)enumThreadHostServiceEvents.Exit].Set();
                    // Blocks until the worker has closed the host and disposed the ConfigFile.
                    m_HostServiceThread.Join();
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("CreateServiceConfigFile::m_HostServiceRelease() Exception = {0}", e.Message);
                System.Diagnostics.Trace.WriteLine(msg);
            }
        }
 
        protected void m_HostServiceOpen()
        {
            // Preset to Failure so an exception at any later step leaves Failure as the reported
            // status.
            this.m_OpenStatus = ReturnCodes.enumRetCodes.Failure;

            try
            {
                if (m_AllowNamedPipes)
                {
                    m_HostService = new ServiceHost(typeof(ServiceConfigFile));
                    NetNamedPipeBinding netNamedPipeBinding = new NetNamedPipeBinding();
                    netNamedPipeBinding.Security.Mode = NetNamedPipeSecurityMode.None;
                    // Sends and receives on this endpoint time out after 5 seconds.
                    netNamedPipeBinding.SendTimeout = TimeSpan.FromSeconds(5);
                    netNamedPipeBinding.ReceiveTimeout = TimeSpan.FromSeconds(5);
                    string servicePipe = "net.pipe://localhost/ServiceConfigFile";
                    m_HostService.AddServiceEndpoint(typeof(IServiceConfigFile), MonoWcfWorkaround.Binding(netNamedPipeBinding), MonoWcfWorkaround.Address(servicePipe));
                }

                m_HostService.Open();

                // Runs only after the host opened without throwing; an Initialize failure still
                // leaves the status at Failure.
                m_ConfigFile = ConfigFile.Instance;
                m_ConfigFile.g_Initialize();

                m_OpenStatus = ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception e)
            {
                string msg = string.Format("CreateServiceConfigFile::m_HostServiceOpen() catch (Exception e)\n{0}", e.ToString());
                System.Diagnostics.Trace.WriteLine(msg);
            }

            // Set after success and failure alike, so a synchronous Open always wakes once the
            // attempt ends.
            m_HostOpenEvent.Set();
        }

        /// <summary>
        /// Called on the worker thread when Exit is signaled.
        /// </summary>
        protected void m_HostServiceClose()
        {
            if (m_HostService != null)
            {
                // Close IServiceConfigFile
                try
                {
                    m_HostService.Close();
                }
                catch (Exception e)
                {
                    string msg = string.Format("CreateServiceConfigFile::m_HostServiceClose() Exception = {0}", e.Message);
                    System.Diagnostics.Trace.WriteLine(msg);
                    // A Close that throws is followed by Abort so the host is torn down anyway.
                    m_HostService.Abort();
                }
            }
            // Runs even when the host close failed, so the ConfigFile is disposed on every exit
            // path once it was obtained.
            if (m_ConfigFile != null)
            {
                m_ConfigFile.Dispose();
            }
        }
    }
}
