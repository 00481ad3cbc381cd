using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using LyncAddOnDemon;
using Microsoft.Win32;
using Xunit;

namespace LyncAddOn.Tests
{
    /// <summary>
    /// Runs the service's monitor as ServiceBase drives it, against a stand-in chat client
    /// process named lync and a stand-in add-on (a copy of bash that records its pid) in a
    /// temporary add-on folder.
    /// </summary>
    public class DemonServiceTests : IDisposable
    {
        const string RegKey = @"Software\Dratavia\RealPresence CSS\LyncAddOn";
        static readonly string[] RegValues = { "Folder", "AddonTimeout", "AppLocation" };

        class TestDemonService : DemonService
        {
            public void RunOnStart() { OnStart(new string[0]); }
            public void RunOnStop() { OnStop(); }
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "demon-" + Guid.NewGuid().ToString("N"));
        private readonly string _ranFile;
        private readonly object[] _savedValues;
        private Process _lync;
        private TestDemonService _service;

        public DemonServiceTests()
        {
            Directory.CreateDirectory(_dir);
            _ranFile = Path.Combine(_dir, "ran.txt");
            _savedValues = RegValues.Select(name => Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + RegKey, name, null)).ToArray();
            foreach (string name in RegValues)
                SetRegistry(name, null);

            File.Copy("/bin/bash", Path.Combine(_dir, "LyncAddOn2013.exe"));
            string script = Path.Combine(_dir, "addon.sh");
            File.WriteAllText(script, "echo $$ >> '" + _ranFile + "'\nwhile true; do sleep 1; done\n");
            Environment.SetEnvironmentVariable("BASH_ENV", script);
        }

        public void Dispose()
        {
            if (_service != null)
            {
                _service.RunOnStop();
                // Lets a tick already under way finish before its processes are ended.
                Thread.Sleep(3500);
            }
            if (_lync != null && !_lync.HasExited)
                _lync.Kill();
            foreach (Process proc in Process.GetProcessesByName("LyncAddOn2013"))
                proc.Kill();
            for (int i = 0; i < RegValues.Length; i++)
                SetRegistry(RegValues[i], _savedValues[i]);
            Environment.SetEnvironmentVariable("BASH_ENV", null);
            Directory.Delete(_dir, true);
        }

        private static void SetRegistry(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegKey))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        private void StartClient()
        {
            string lync = Path.Combine(_dir, "lync");
            File.Copy("/bin/sleep", lync);
            _lync = Process.Start(lync, "120");
        }

        private void StartService()
        {
            _service = new TestDemonService();
            _service.RunOnStart();
        }

        private string[] AddonRuns(int count, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            string[] runs = new string[0];
            while (DateTime.Now < end)
            {
                if (File.Exists(_ranFile))
                    runs = File.ReadAllLines(_ranFile);
                if (runs.Length >= count)
                    break;
                Thread.Sleep(200);
            }
            return runs;
        }

        [Fact]
        public void StartsTheAddOnWhenTheClientRuns()
        {
            SetRegistry("Folder", _dir + "/");
            StartClient();

            StartService();

            Assert.Single(AddonRuns(1, 8));
        }

        [Fact]
        public void KillsAndRestartsAnAddOnWithoutHeartbeat()
        {
            SetRegistry("Folder", _dir + "/");
            SetRegistry("AddonTimeout", "1");
            StartClient();

            StartService();

            string[] runs = AddonRuns(2, 16);
            Assert.Equal(2, runs.Length);
            Assert.True(Process.GetProcessesByName("LyncAddOn2013").All(p => p.Id != int.Parse(runs[0])));
        }

        [Fact]
        public void StartsNothingWithoutTheClient()
        {
            SetRegistry("Folder", _dir + "/");

            StartService();

            Assert.Empty(AddonRuns(1, 7));
        }

        [Fact]
        public void KeepsTickingWhileTheFolderIsUnset()
        {
            StartClient();
            StartService();

            Assert.Empty(AddonRuns(1, 7));
            SetRegistry("Folder", _dir + "/");
            Assert.Single(AddonRuns(1, 8));
        }

        private ProjectInstaller NewInstaller()
        {
            ProjectInstaller installer = new ProjectInstaller();
            installer.Context = new InstallContext(null, new[] { "AutoFind=false", "Server=https://css.example.test/css" });
            return installer;
        }

        [Fact]
        public void InstallWritesTheServerSettingsIntoTheAddOnConfig()
        {
            string exe = Path.Combine(_dir, "LyncAddOn.exe");
            File.WriteAllText(exe, "");
            File.WriteAllText(exe + ".config",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"AUTO_FIND_SERVER\" value=\"true\" /><add key=\"SERVER_ADDRESS\" value=\"\" />" +
                "</appSettings></configuration>");
            SetRegistry("AppLocation", exe);

            NewInstaller().Install(new Hashtable());

            string config = File.ReadAllText(exe + ".config");
            Assert.Contains("key=\"AUTO_FIND_SERVER\" value=\"False\"", config);
            Assert.Contains("key=\"SERVER_ADDRESS\" value=\"https://css.example.test/css\"", config);
        }

        [Fact]
        public void InstallLeavesConfigAloneWithoutAppLocation()
        {
            string config = Path.Combine(_dir, "LyncAddOn.exe.config");
            File.WriteAllText(config, "<configuration />");

            NewInstaller().Install(new Hashtable());

            Assert.Equal("<configuration />", File.ReadAllText(config));
        }
    }
}
