using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MicrosoftWorkAround;
using WcfServiceClipArchiveLib;
using WcfServiceConfigFileLib;
using WcfServiceNotifierLib;
using _calnoTo.ReturnCodes;

namespace CloudViewServer
{
    /// <summary>
    /// Starts the cloud view server: the hosts that 002's CloudView reaches, in one process, with the
    /// settings of its folder (cloud view enabled; database, upload, share and mail pickup folders):
    /// settings, notifier, post event and dynamic notifier, clip archive, clip, clip create, cloud view
    /// and cloud view share. Runs until standard input closes or Ctrl+C.
    /// Usage: CloudViewServer.exe [settings folder holding MTCConfig.xml and Folders.xml]
    /// </summary>
    public class Server : IDisposable
    {
        public const string SettingsFileName = "MTCConfig.xml";

        // The server's own loopback ports for its named-pipe services on Unix, apart from a client's
        // (8700) on the same host.
        private const int NamedPipesPortBase = 9700;

        private readonly CreateServiceConfigFile m_ConfigFile = new CreateServiceConfigFile();
        private readonly List<Action> m_Close = new List<Action>();

        public readonly int NetTcpPort;

        public Server(string _SettingsPath)
        {
            try
            {
                m_Open("ConfigFile", m_ConfigFile.Open(true), m_ConfigFile.Close);
                CreateServiceNotifier notifier = new CreateServiceNotifier(_SettingsPath, SettingsFileName);
                m_Open("Notifier", notifier.Open(true), notifier.Close);
                CreateServiceNotifierPostEvent postEvent = new CreateServiceNotifierPostEvent();
                m_Open("NotifierPostEvent", postEvent.Open(true), postEvent.Close);
                CreateServiceNotifierDynamic dynamic = new CreateServiceNotifierDynamic();
                m_Open("NotifierDynamic", dynamic.Open(true), dynamic.Close);
                CreateServiceClipArchive clipArchive = new CreateServiceClipArchive(_SettingsPath, SettingsFileName);
                m_Open("ClipArchive", clipArchive.Open(true), clipArchive.Close);
                CreateServiceClip clip = new CreateServiceClip(_SettingsPath, SettingsFileName);
                m_Open("Clip", clip.Open(true), clip.Close);
                CreateServiceClipCreate clipCreate = new CreateServiceClipCreate(_SettingsPath, SettingsFileName);
                m_Open("ClipCreate", clipCreate.Open(true), clipCreate.Close);
                CreateServiceCloudView cloudView = new CreateServiceCloudView(_SettingsPath, SettingsFileName);
                m_Open("CloudView", cloudView.Open(true), cloudView.Close);
                CreateServiceCloudViewShare cloudViewShare = new CreateServiceCloudViewShare(_SettingsPath, SettingsFileName);
                m_Open("CloudViewShare", cloudViewShare.Open(true), cloudViewShare.Close);
                NetTcpPort = cloudView.NetTcpPort;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Closes the hosts in the reverse order, the settings service last.</summary>
        public void Dispose()
        {
            foreach (Action close in m_Close)
                close();
            m_Close.Clear();
        }

        private void m_Open(string _Name, enumRetCodes _RetCode, Action _Close)
        {
            m_Close.Insert(0, _Close);
            if (_RetCode != enumRetCodes.Success)
                throw new InvalidOperationException(string.Format("the {0} service did not open ({1})", _Name, _RetCode));
        }

        private static int Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings");
            MonoWcfWorkaround.NamedPipesPortBase = NamedPipesPortBase;
            Server server;
            try
            {
                server = new Server(settingsPath);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("CloudViewServer: {0}", e.Message);
                return 1;
            }
            Console.WriteLine("CloudViewServer: NetTcpPort {0}; ready; close standard input or press Ctrl+C to stop", server.NetTcpPort);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            server.Dispose();
            return 0;
        }
    }
}
