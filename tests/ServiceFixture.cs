using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Installs a copy of bin/ in a folder of its own, the way the README does, and runs the
    /// service from it under mono-service, with its own registry, event log and OPC client port.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const int OpcPort = 47001;
        public readonly string Root = Path.Combine(Path.GetTempPath(), "zalnolio-" + Guid.NewGuid().ToString("N"));
        public string InstallDir { get { return Path.Combine(Root, "inst"); } }
        private Process m_service;

        public static string RepoDir
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "RalreToOPC.slnx")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public ServiceFixture()
        {
            // The monitor and the uninstaller read the service's key in this process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Install();
        }

        /// <summary>
        /// Installs and registers the service as the README does (again after an uninstall), and
        /// starts it.
        /// </summary>
        public void Install()
        {
            CopyDirectory(Path.Combine(RepoDir, "bin"), InstallDir);
            Run("mono", "InstallUtil.exe \"RalreTo OPC Server.exe\" name=ZalnoLio description=Radios directory=" + InstallDir + " components=0");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\ZalnoLio", "ImagePath", "\"" + Path.Combine(InstallDir, "RalreTo OPC Server.exe") + "\"");
            StartService();
        }

        public ProcessStartInfo Info(string file, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = InstallDir };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "eventlog");
            info.EnvironmentVariables["WTOPCSVR_PORT"] = OpcPort.ToString();
            // A service has no desktop.
            info.EnvironmentVariables.Remove("DISPLAY");
            return info;
        }

        public void Run(string file, string args)
        {
            using (Process p = Process.Start(Info(file, args)))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void StartService()
        {
            // mono-service's own lock file, which the service's controllers read; one left by a
            // killed run would keep the service from starting.
            File.Delete("/tmp/RalreTo OPC Server.exe.lock");
            m_service = Process.Start(Info("mono", "/usr/lib/mono/4.5/mono-service.exe -d:" + InstallDir + " \"RalreTo OPC Server.exe\""));
            for (int i = 0; i < 300 && !Listening(8252); ++i)
                Thread.Sleep(100);
        }

        public void StopService()
        {
            Process.Start("kill", m_service.Id.ToString()).WaitForExit();
            if (!m_service.WaitForExit(15000))
                m_service.Kill();
            for (int i = 0; i < 100 && Listening(8252); ++i)
                Thread.Sleep(100);
        }

        public static bool Listening(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            StopService();
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
