/*
 * Builds a LocalComputer on the Settings folder beside the executable and turns on networking. It
 * then either looks up the one engine named on the command line or starts broadcast discovery.
 * Every engine found goes through OnEngine, which connects it and prints its cameras. The main
 * thread blocks on one ManualResetEvent until it is set, then disposes the LocalComputer.
 */
using System;
using System.IO;
using System.Threading;
using _calnoTo.DiscoveryMessages;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using _torleLin;

namespace Start
{
    /// <summary>
    /// Starts the client: LocalComputer with the shipped settings (it self-hosts the local services),
    /// networking and engine discovery, or one engine found by name or address. Engines and their
    /// cameras are reported as they come. Runs until standard input closes or Ctrl+C.
    /// Usage: Start.exe [engine-name-or-address [nettcp-port http-port]]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings");
            LocalComputer local = new LocalComputer(settings, "MTCConfig.xml", false);
            // The handler is attached before networking and discovery are enabled, so engines
            // reported as soon as they start still reach OnEngine.
            local.OnEngineNewHandler += (s, e) => OnEngine(e.NewEngine);
            local.NetworkingEnable();
            if (args.Length > 0)
            {
                Engine engine = new Engine();
                // Both ports are read only when three arguments are given. With two, such as
                // "Start.exe cam1 9000", the 9000 is ignored and 8000 and 8001 are used. A port
                // that is not a number makes int.Parse throw.
                int netTcpPort = args.Length > 2 ? int.Parse(args[1]) : 8000;
                int httpPort = args.Length > 2 ? int.Parse(args[2]) : 8001;
                if (local.EngineFindMessage(enumWcfConnectionType.NetTcp, args[0], netTcpPort, httpPort, ref engine))
                    OnEngine(engine);
                else
                    Console.WriteLine("Engine {0} not found", args[0]);
            }
            else
            {
                local.EngineDiscoverEnable(enumWcfConnectionType.NetTcp, enumDiscoverBroadcast.Enable);
            }
            Console.WriteLine("Running; close standard input or press Ctrl+C to stop");

            ManualResetEvent stop = new ManualResetEvent(false);
            // Setting e.Cancel keeps Ctrl+C from ending the process, so the code after WaitOne
            // still runs and disposes the LocalComputer.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            // ReadLine returns null only at end of input. The thread is a background one, so it
            // does not keep the process alive once Main returns.
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            local.Dispose();
        }

        static void OnEngine(Engine _Engine)
        {
            Console.WriteLine("Engine {0} ({1})", _Engine.DisplayName, _Engine.Id);
            // Subscribed before Connect, so cameras the engine announces later are printed in the
            // same form as the listed ones.
            _Engine.OnNewCameraHandler += (s, e) => Console.WriteLine("Camera {0} on engine {1}", e.CameraId, e.EngineId);
            // Starts as Failure, so the failure message shows something even if Connect leaves rc
            // unchanged.
            enumRetCodes rc = enumRetCodes.Failure;
            if (_Engine.Connect(ref rc))
                foreach (Guid cameraId in _Engine.GetCameraIds())
                    Console.WriteLine("Camera {0} on engine {1}", cameraId, _Engine.Id);
            else
                Console.WriteLine("Engine {0} did not connect: {1}", _Engine.DisplayName, rc);
        }
    }
}
