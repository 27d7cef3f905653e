// Stands in for the camera engine device's upgrade services (IServiceUpgradeNetTcp, -WsHttp and
// IServiceUpgradePostEvent as 018's clients declare them): a file is created, transferred in
// chunks, closed and executed on the device, and the process is reported to every subscriber with
// 017's upgrade events (started, status, complete): through the duplex callback over NetTcp, from
// I_GetEvents over WsHttp. The running upgrade reports its own steps through the post event service.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using ManagedVariant;
using UpgradeSharedLib;
using WcfConnectionLib.ServiceUpgradeNetTcp;
using WcfConnectionLib.ServiceUpgradePostEvent;
using WcfConnectionLib.ServiceUpgradeWsHttp;

namespace EngineStandIn
{
    /// <summary>The device's upgrade state: open files and subscribers.</summary>
    internal static class Upgrades
    {
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<Guid, FileStream> s_Files = new Dictionary<Guid, FileStream>();
        private static readonly List<Action<int, byte[]>> s_Subscribers = new List<Action<int, byte[]>>();

        public static void Subscribe(Action<int, byte[]> _Subscriber)
        {
            lock (s_Lock) s_Subscribers.Add(_Subscriber);
        }

        public static void Unsubscribe(Action<int, byte[]> _Subscriber)
        {
            lock (s_Lock) s_Subscribers.Remove(_Subscriber);
        }

        public static void Post(enumUpgradeEventIDs _Id, object _Event)
        {
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, _Event);
                data = stream.ToArray();
            }
            List<Action<int, byte[]>> subscribers;
            lock (s_Lock) subscribers = new List<Action<int, byte[]>>(s_Subscribers);
            foreach (Action<int, byte[]> subscriber in subscribers)
            {
                try
                {
                    subscriber((int)_Id, data);
                }
                catch (Exception)
                {
                    Unsubscribe(subscriber);
                }
            }
        }

        public static Guid FileCreate(string _Path, string _Name)
        {
            Directory.CreateDirectory(_Path);
            // The file is created, and overwritten if it already exists, on this machine's own
            // disk under the path the client names, with any missing folders created. The device
            // would store it on the camera engine instead.
            FileStream file = new FileStream(Path.Combine(_Path, _Name), FileMode.Create, FileAccess.Write);
            Guid key = Guid.NewGuid();
            lock (s_Lock) s_Files[key] = file;
            return key;
        }

        public static int FileWrite(Guid _Key, byte[] _Data)
        {
            FileStream file;
            lock (s_Lock)
                if (!s_Files.TryGetValue(_Key, out file))
                    return (int)enumRetCodes.Failure;
            file.Write(_Data, 0, _Data.Length);
            return (int)enumRetCodes.Success;
        }

        public static int FileClose(Guid _Key, bool _Delete)
        {
            FileStream file;
            lock (s_Lock)
            {
                if (!s_Files.TryGetValue(_Key, out file))
                    return (int)enumRetCodes.Failure;
                s_Files.Remove(_Key);
            }
            file.Close();
            if (_Delete)
                File.Delete(file.Name);
            return (int)enumRetCodes.Success;
        }

        /// <summary>Starts the file as a process; when monitored, its end (or the timeout) is reported.</summary>
        public static int Execute(string _Path, string _Name, string _Args, bool _Monitor, int _MonitorTimeout, ref int _RetCode)
        {
            string file = Path.Combine(_Path, _Name);
            // A file written by the transfer is not yet executable on a Unix device.
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
            // The transferred file runs as a process on this machine, with its folder as the
            // working directory, rather than on a camera engine. Its process id is what the client
            // gets back.
            Process process = Process.Start(new ProcessStartInfo(file, _Args) { UseShellExecute = false, WorkingDirectory = _Path });
            Post(enumUpgradeEventIDs.ID_ProcessStarted, new UpgradeEventProcessStarted { Id = process.Id, Name = _Name });
            if (_Monitor)
                MonitorProcess(process, _MonitorTimeout);
            _RetCode = (int)enumRetCodes.Success;
            return process.Id;
        }

        public static void MonitorProcess(Process _Process, int _TimeoutMs)
        {
            Thread thread = new Thread(() =>
            {
                bool exited = _Process.WaitForExit(_TimeoutMs <= 0 ? -1 : _TimeoutMs);
                if (!exited)
                    _Process.Kill();
                int status = exited && _Process.ExitCode == 0 ? (int)enumProcessComplete.Success : (int)enumProcessComplete.Failure;
                Post(enumUpgradeEventIDs.ID_ProcessComplete, new UpgradeEventProcessComplete { Id = _Process.Id, Status = status });
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServiceUpgrade : IServiceUpgradeNetTcp, IServiceUpgradeWsHttp
    {
        private Action<int, byte[]> m_Subscriber;
        private readonly Variant m_Events = new Variant();

        public int I_ConnectionStatus()
        {
            return 0;
        }

        public void I_Subscribe()
        {
            if (m_Subscriber != null)
                return;
            OperationContext context = OperationContext.Current;
            if (context.EndpointDispatcher.ContractName == "IServiceUpgradeNetTcp")
                m_Subscriber = context.GetCallbackChannel<IServiceUpgradeNetTcpCallback>().I_OnEventPosted;
            else
                m_Subscriber = (id, data) => { lock (m_Events) m_Events.ArrayAddField(new Variant(new object[] { id, data })); };
            Upgrades.Subscribe(m_Subscriber);
            EventHandler ended = (s, e) => I_Unsubscribe();
            context.Channel.Closed += ended;
            context.Channel.Faulted += ended;
        }

        public void I_Unsubscribe()
        {
            if (m_Subscriber != null)
                Upgrades.Unsubscribe(m_Subscriber);
            m_Subscriber = null;
        }

        public byte[] I_GetEvents()
        {
            lock (m_Events)
            {
                if (m_Events.IsEmpty())
                    return null;
                byte[] events = m_Events.ToByteArray();
                m_Events.Clear();
                return events;
            }
        }

        public Guid I_CreateFile(string _FilePath, string _FileName, ref int _RetCode)
        {
            try
            {
                Guid key = Upgrades.FileCreate(_FilePath, _FileName);
                _RetCode = (int)enumRetCodes.Success;
                return key;
            }
            catch (Exception)
            {
                _RetCode = (int)enumRetCodes.Failure;
                return Guid.Empty;
            }
        }

        public void I_TransferFile(Guid _Key, byte[] _FileData, ref int _RetCode)
        {
            _RetCode = Upgrades.FileWrite(_Key, _FileData);
        }

        public void I_CloseFile(Guid _Key, ref int _RetCode)
        {
            _RetCode = Upgrades.FileClose(_Key, false);
        }

        public void I_AbortFile(Guid _Key, ref int _RetCode)
        {
            _RetCode = Upgrades.FileClose(_Key, true);
        }

        public int I_ExecuteFile(string _FilePath, string _FileName, string _CmndLineParam, bool _bMonitor, int _MonitorTimeout, ref int _RetCode)
        {
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                return Upgrades.Execute(_FilePath, _FileName, _CmndLineParam, _bMonitor, _MonitorTimeout, ref _RetCode);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void I_RebootEngine()
        {
            EngineDevice.Instance.Reboot();
        }
    }

    /// <summary>The device-local service a running upgrade reports to.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServiceUpgradePostEvent : IServiceUpgradePostEvent
    {
        public int I_ConnectionStatus()
        {
            return 0;
        }

        public void I_ProcessMonitor(int _Id, int _TimeoutSec, ref int _RetCode)
        {
            try
            {
                Upgrades.MonitorProcess(Process.GetProcessById(_Id), _TimeoutSec * 1000);
                _RetCode = (int)enumRetCodes.Success;
            }
            catch (Exception)
            {
                _RetCode = (int)enumRetCodes.Failure;
            }
        }

        public void I_ProcessStatus(int _Id, string _Step, string _Status, int _Progress, ref int _RetCode)
        {
            Upgrades.Post(enumUpgradeEventIDs.ID_ProcessStatus, new UpgradeEventProcessStatus { Id = _Id, Step = _Step, Status = _Status, Progress = _Progress });
            _RetCode = (int)enumRetCodes.Success;
        }
    }
}
