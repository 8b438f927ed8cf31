// Stands in for the ServiceTools service-control helper (a wrapper over the Windows service control
// manager) that the uninstaller calls. Here the service manager is mono-service: a service is
// installed while its key HKLM\SYSTEM\CurrentControlSet\services\<name> holds ImagePath (the quoted
// exe path), and it runs while the lock file mono-service keeps for that exe by default
// (/tmp/<exe file name>.lock, holding the pid) names a live process that has that exe loaded.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace ServiceTools
{
    public enum ServiceState
    {
        NotFound,
        Stopped,
        Running
    }

    public static class ServiceManager
    {
        private const string SERVICES_KEY = "SYSTEM\\CurrentControlSet\\services\\";
        private const int SIGTERM = 15;

        [DllImport("libc")]
        private static extern int kill(int pid, int sig);

        public static ServiceState GetServiceStatus(string serviceName)
        {
            string exe = imagePath(serviceName);
            if (exe == null)
                return ServiceState.NotFound;
            return servicePid(exe) != 0 ? ServiceState.Running : ServiceState.Stopped;
        }

        /// <summary>
        /// Sends the stop signal mono-service handles (SIGTERM) and waits up to 30 seconds for the
        /// service process to end.
        /// </summary>
        public static void StopService(string serviceName)
        {
            string exe = sendStop(serviceName);
            for (int i = 0; servicePid(exe) != 0; i++)
            {
                if (i == 300)
                    throw new TimeoutException("Service " + serviceName + " did not stop.");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sends SIGTERM to the service's process, if it runs, and returns the service's exe path.
        /// </summary>
        internal static string sendStop(string serviceName)
        {
            string exe = imagePath(serviceName);
            if (exe == null)
                throw new InvalidOperationException("Service " + serviceName + " is not installed.");
            int pid = servicePid(exe);
            if (pid != 0)
                kill(pid, SIGTERM);
            return exe;
        }

        /// <summary>
        /// Deletes the service's key, as the service manager does when a service is deleted.
        /// </summary>
        public static void Uninstall(string serviceName)
        {
                        Registry.LocalMachine.DeleteSubKeyTree(SERVICES_KEY + serviceName);
        }

        internal static string imagePath(string serviceName)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SERVICES_KEY + serviceName);
            object value = key == null ? null : key.GetValue("ImagePath");
            return value == null ? null : value.ToString().Trim('"');
        }

        internal static int servicePid(string exe)
        {
            try
            {
                int pid = int.Parse(File.ReadAllText("/tmp/" + Path.GetFileName(exe) + ".lock").Trim());
                return File.ReadAllText("/proc/" + pid + "/maps").Contains(exe) ? pid : 0;
            }
            catch (Exception)
            {
                // No lock file, or its process is gone.
                return 0;
            }
        }
    }
}
