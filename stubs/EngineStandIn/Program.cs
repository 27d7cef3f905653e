// Stands in for the camera engine device: the program that runs on it. It hosts the project's own
// services with the device's settings, as the device does (settings, notifier, post event, clip
// archive, clip, clip create), and the parts the device has and the repository lacks: the engine,
// camera and upgrade services and the UDP discovery responder. It runs until its standard input
// closes or Ctrl+C, then closes everything.
using System;
using System.IO;
using System.Threading;
using MicrosoftWorkAround;
using WcfServiceConfigFileLib;
using WcfServiceNotifierLib;
using WcfServiceClipArchiveLib;
using _calnoTo.ReturnCodes;

namespace EngineStandIn
{
    internal static class Program
    {
        internal const string SettingsFileName = "MTCConfig.xml";

        // The engine's own loopback ports for its named-pipe services on Unix, apart from the
        // client's (8700), so that both can run on one host as well.
        private const int NamedPipesPortBase = 11700;

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: EngineStandIn.exe <settings folder holding MTCConfig.xml and Folders.xml>");
                return 2;
            }
            string settingsPath = Path.GetFullPath(args[0]);
            MonoWcfWorkaround.NamedPipesPortBase = NamedPipesPortBase;

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Thread stdin = new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); });
            stdin.IsBackground = true;
            stdin.Start();

            CreateServiceConfigFile configFile = new CreateServiceConfigFile();
            CreateServiceNotifier notifier = null;
            CreateServiceNotifierPostEvent notifierPostEvent = null;
            CreateServiceClipArchive clipArchive = null;
            CreateServiceClip clip = null;
            CreateServiceClipCreate clipCreate = null;
            EngineHosts hosts = null;
            Discovery discovery = null;
            int exitCode = 1;
            try
            {
                m_Open("ConfigFile", configFile.Open(true));
                EngineDevice.ArchiveFolderCreate(settingsPath, SettingsFileName);
                notifier = m_Open("Notifier", () => new CreateServiceNotifier(settingsPath, SettingsFileName), h => h.Open(true));
                notifierPostEvent = m_Open("NotifierPostEvent", () => new CreateServiceNotifierPostEvent(), h => h.Open(true));
                clipArchive = m_Open("ClipArchive", () => new CreateServiceClipArchive(settingsPath, SettingsFileName), h => h.Open(true));
                clip = m_Open("Clip", () => new CreateServiceClip(settingsPath, SettingsFileName), h => h.Open(true));
                clipCreate = m_Open("ClipCreate", () => new CreateServiceClipCreate(settingsPath, SettingsFileName), h => h.Open(true));

                EngineDevice.Instance.Initialize(settingsPath, SettingsFileName);
                hosts = new EngineHosts(EngineDevice.Instance);
                hosts.Open();
                discovery = new Discovery(EngineDevice.Instance);
                discovery.Start();

                Console.WriteLine("EngineStandIn: engine {0} \"{1}\" on {2}, NetTcpPort {3}, HttpPort {4}, {5} camera(s); ready",
                    EngineDevice.Instance.Id, EngineDevice.Instance.DisplayName, EngineDevice.Instance.ComputerName,
                    EngineDevice.Instance.NetTcpPort, EngineDevice.Instance.HttpPort, EngineDevice.Instance.Cameras.Count);
                stop.WaitOne();
                exitCode = 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("EngineStandIn: {0}", e.Message);
            }

            Console.WriteLine("EngineStandIn: closing");
            if (discovery != null) discovery.Stop();
            if (hosts != null) hosts.Close();
            EngineDevice.Instance.Close();
            if (clipCreate != null) clipCreate.Close();
            if (clip != null) clip.Close();
            if (clipArchive != null) clipArchive.Close();
            if (notifierPostEvent != null) notifierPostEvent.Close();
            if (notifier != null) notifier.Close();
            configFile.Close();
            Console.WriteLine("EngineStandIn: closed");
            return exitCode;
        }

        // A host reads its settings when it is created; on Mono the first calls into the freshly
        // opened services can be slow enough to make that fail, so a host that does not open is
        // created again, up to three times.
        private static T m_Open<T>(string _Name, Func<T> _Create, Func<T, enumRetCodes> _Open) where T : IDisposable
        {
            for (int attempt = 1; ; attempt++)
            {
                T host = _Create();
                enumRetCodes rc = _Open(host);
                if (rc == enumRetCodes.Success || attempt == 3)
                {
                    m_Open(_Name, rc);
                    return host;
                }
                host.Dispose();
                Console.WriteLine("EngineStandIn: the {0} service did not open ({1}); trying again", _Name, rc);
            }
        }

        private static void m_Open(string _Name, enumRetCodes _RetCode)
        {
            if (_RetCode != enumRetCodes.Success)
                throw new InvalidOperationException(string.Format("the {0} service did not open ({1})", _Name, _RetCode));
        }
    }
}
