/*
 * Runs the config file service host in-process, connects a client to it, and checks that a copy of
 * the shipped settings is read, changed, saved and read again, both through the service and
 * straight from disk. ShippedSettings also lets the engine end-to-end host find the shipped
 * settings files.
 */
using System;
using System.IO;
using _calnoTo.ConfigFile;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using ManagedVariant;
using WcfConnectionLib.ConnectService;
using WcfServiceConfigFileLib;
using XmlTreeLib;
using Xunit;

namespace Tests
{
    public class ConfigFileServiceTests
    {
        // The shipped settings, next to the solution.
        public static string ShippedSettings(string _FileName, string _Part = "")
        {
            // Walks up from the test binaries' folder until it reaches the folder holding the
            // solution file. _Part names an optional subfolder below it, and an empty _Part adds
            // nothing to the path.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "CameraSystem.sln"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, _Part, "Settings", _FileName);
        }

        [Fact]
        public void ShippedSettingsAreReadChangedAndSavedToDisk()
        {
            // Works on a temporary copy, so saving never changes the shipped file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.Copy(ShippedSettings("MTCConfig.xml"), file);
            CreateServiceConfigFile host = new CreateServiceConfigFile();
            try
            {
                Assert.Equal(enumRetCodes.Success, host.Open(true));
                ConnectServiceConfigFile cfg = new ConnectServiceConfigFile();
                Assert.Equal(enumWcfConnectionStatus.Connected, cfg.Connect());
                Guid key = Guid.Empty;
                // Open returns, through key, the handle that every later call on this file takes.
                Assert.Equal((int)enumRetCodes.Success, cfg.Open(file, ref key));
                int rc = -1;
                Assert.Equal(8000, (int)cfg.GetValue(key, @"\Network", "NetTcpPort", ref rc));
                Assert.Equal((int)enumRetCodes.Success, rc);
                Assert.Equal("/tmp/CameraSystem/ClipArchive", (string)cfg.GetValue(key, @"\ClipArchive", "Path", ref rc));
                Assert.Equal(1073741824UL, (ulong)cfg.GetValue(key, @"\ClipArchive", "FileSizeLimit", ref rc));

                Assert.Equal((int)enumRetCodes.Success, cfg.SetValue(key, @"\Network", "NetTcpPort", new Variant(9000)));
                // Saves with flush and closes. XmlTree then reads the file directly to show that
                // the save reached disk.
                Assert.Equal((int)enumRetCodes.Success, cfg.Save(key, enumConfigFileSaveFlush.Yes));
                Assert.Equal((int)enumRetCodes.Success, cfg.Close(key));
                XmlTree onDisk = new XmlTree();
                Assert.Equal((int)enumRetCodes.Success, onDisk.OpenFile(file));
                Assert.Equal(9000, (int)onDisk.GetVariant(@"\Network", "NetTcpPort"));
                Assert.Equal((int)enumRetCodes.Success, cfg.Open(file, ref key));
                Assert.Equal(9000, (int)cfg.GetValue(key, @"\Network", "NetTcpPort", ref rc));

                cfg.GetValue(key, @"\Network", "NoSuchKey", ref rc);
                Assert.Equal((int)enumRetCodes.Failure, rc);
                Guid missing = Guid.Empty;
                // Opening a file that does not exist fails.
                Assert.Equal((int)enumRetCodes.Failure, cfg.Open(Path.Combine(Path.GetTempPath(), "no-such-settings.xml"), ref missing));
                cfg.Close(key);
                cfg.Dispose();
            }
            finally
            {
                // The host is closed and the copy is deleted even when an assertion fails.
                host.Close();
                File.Delete(file);
            }
        }
    }
}
