// Stands in for the part of System.ServiceProcess (ServiceController, ServiceControllerStatus and
// TimeoutException) that the tray monitor and the uninstaller call; Mono does not implement
// ServiceController. The service manager here is mono-service, and a service's state is read the
// way ServiceManager reads it (its key's ImagePath, mono-service's lock file). mono-service catches
// SIGTERM only once the service's OnStart has returned, so until then the service is StartPending.
using System.Diagnostics;
using System.IO;
using System.Threading;
using ServiceTools;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController
    {
        private const long SIGTERM_MASK = 1L << 14;
        private readonly string m_name;

        public ServiceController(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Read anew on every call.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                int pid = ServiceManager.servicePid(installedImage());
                if (pid == 0)
                    return ServiceControllerStatus.Stopped;
                try
                {
                    foreach (string line in File.ReadAllLines("/proc/" + pid + "/status"))
                        if (line.StartsWith("SigCgt:"))
                            return (Convert.ToInt64(line.Substring(7).Trim(), 16) & SIGTERM_MASK) != 0 ?
                                ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
                }
                catch (IOException)
                {
                    // The process ended while it was read.
                }
                return ServiceControllerStatus.Stopped;
            }
        }

        public bool CanStop
        {
            get { return Status == ServiceControllerStatus.Running; }
        }

        /// <summary>
        /// Runs the service's exe under mono-service from its folder, with this process's
        /// environment less DISPLAY, and returns without waiting for it.
        /// </summary>
        public void Start()
        {
            string exe = installedImage();
            string monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + monoService + "\" \"-d:" + Path.GetDirectoryName(exe) + "\" \"" + Path.GetFileName(exe) + "\"")
            {
                UseShellExecute = false
            };
            // A service has no desktop.
            info.EnvironmentVariables.Remove("DISPLAY");
            Process.Start(info).Dispose();
        }

        public void Stop()
        {
            ServiceManager.sendStop(m_name);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Service " + m_name + " did not reach " + desiredStatus + " in time.");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Nothing is kept between calls to Status, so there is nothing to refresh.
        /// </summary>
        public void Refresh()
        {
        }

        private string installedImage()
        {
            string exe = ServiceManager.imagePath(m_name);
            if (exe == null)
                throw new InvalidOperationException("Service " + m_name + " was not found.");
            return exe;
        }
    }
}
