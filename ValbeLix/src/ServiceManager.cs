/*
 * Controls, from outside, the Windows service named by ConfigHelper.SERVICE_NAME. It reports
 * whether the service is installed or running, checks for administrator rights, and starts, stops,
 * restarts, installs and uninstalls the service. Starting, installing and uninstalling block while
 * polling until the wanted state is reached or the retries run out. A background watcher polls
 * once per second and raises ServiceStatusChanged when the installed or running state differs from
 * the last one seen. All state is static and shared by the whole process.
 */
using TelsaNex;
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
namespace ValbeLix
{
    public static class ServiceManager
    {
        #region members
        /// <summary>
        /// Null means not checked yet; it is filled by the first IsRunningAsAdministrator call.
        /// </summary>
        private static bool? m_IsRunningAsAdmin = null;

        /// <summary>
        /// Raised from the watcher's background task with a null sender.
        /// </summary>
        public static EventHandler ServiceStatusChanged;
        private static Task m_ServiceStatusWatcher;
        /// <summary>
        /// Null until the first poll, so the first poll always counts as a change and raises the
        /// event once.
        /// </summary>
        private static bool? m_LastInstalledStatus = null;
        /// <summary>
        /// Stays null until a poll finds the service installed with no change in its installed
        /// state.
        /// </summary>
        private static bool? m_LastRunningStatus = null;

        #endregion members

        /// <summary>
        /// StartServiceStatusWatcher
        /// </summary>
        public static void StartServiceStatusWatcher()
        {
            // The loop has no exit, so the task lasts for the life of the process. The running
            // state is read only on a pass where the installed state did not change and the
            // service is installed. For example, after an install followed by a start, one pass
            // reports the install and a later pass reports Running.
            m_ServiceStatusWatcher = Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    bool hasChanged = false;
                    bool isInstalled = IsServiceInstalled();
                    if (m_LastInstalledStatus != isInstalled)
                    {
                        m_LastInstalledStatus = isInstalled;
                        hasChanged = true;
                    }
                    if (!hasChanged && m_LastInstalledStatus == true)
                    {
                        bool isRunning = IsServiceRunning();
                        if (m_LastRunningStatus != isRunning)
                        {
                            m_LastRunningStatus = isRunning;
                            hasChanged = true;
                        }
                    }
                    if (hasChanged)
                    {
                        ServiceStatusChanged?.Invoke(null, new EventArgs());
                    }
                }
            });
        }

        /// <summary>
        /// Gets the services is running.
        /// </summary>
        /// <returns></returns>
        public static bool IsServiceRunning()
        {
            // Each of the three caught exceptions yields false, so callers cannot tell a missing
            // service from an access failure.
            try
            {
                using (ServiceController serviceController = new ServiceController(ConfigHelper.SERVICE_NAME))
                {
                    return serviceController.Status == ServiceControllerStatus.Running;
                }
            }
            catch (InvalidOperationException)
            {
                return false; // Service Not exists or system cannot find the service
            }
            catch (ArgumentException)
            {
                return false; // Invalid Service Name
            }
            catch (Win32Exception)
            {
                return false; // Cannot Open or Access Service ->
            }
        }
        /// <summary>
        /// Gets the services is installed.
        /// </summary>
        /// <returns></returns>
        public static bool IsServiceInstalled()
        {
            try
            {
                // The name is compared with ==, which is ordinal and case-sensitive, against every
                // installed service.
                var services = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == ConfigHelper.SERVICE_NAME);
                return services != null;
            }
            catch (InvalidOperationException)
            {
                return false; // Service Not exists or system cannot find the service
            }
            catch (ArgumentException)
            {
                return false; // Invalid Service Name
            }
            catch (Win32Exception)
            {
                return false; // Cannot Open or Access Service ->
            }
        }

        /// <summary>
        /// Determines whether this instance is running as administrator.
        /// </summary>
        /// <returns></returns>
        public static bool IsRunningAsAdministrator()
        {
            // The result is cached, so a later change of privileges within the process is not
            // seen.
            if (m_IsRunningAsAdmin == null)
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                m_IsRunningAsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return m_IsRunningAsAdmin.Value;
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        public static void StartService()
        {
            using (ServiceController serviceController = new ServiceController(ConfigHelper.SERVICE_NAME))
            {
                serviceController.Start();
                // The loop polls with one-second waits. With i starting at 20 and the timeout
                // raised only once i drops below 0, the method gives up after 22 waits, about 22
                // seconds. Reaching Stopped at any point throws at once.
                int i = 20;
                var timeout = TimeSpan.FromSeconds(1);
                while (true)
                {
                    try
                    {
                        // WaitForStatus throws when the one-second wait expires; that is swallowed
                        // so the status checks below decide what happens next.
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                    catch { }
                    if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        throw new Exception("Service could not be started or was stopped due to an error!");
                    }
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        break;
                    }
                    if (i < 0)
                    {
                        throw new Exception("Service did not start in time!");
                    }
                    i--;
                }
            }
        }
        /// <summary>
        /// Stops the service.
        /// </summary>
        public static void StopService()
        {
            using (ServiceController serviceController = new ServiceController(ConfigHelper.SERVICE_NAME))
            {
                serviceController.Stop();
                var timeout = TimeSpan.FromSeconds(30);
                // Throws if the service has not reached Stopped within 30 seconds.
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
        }

        /// <summary>
        /// Restarts the service.
        /// </summary>
        public static void RestartService()
        {
            using (ServiceController serviceController = new ServiceController(ConfigHelper.SERVICE_NAME))
            {
                // Waiting for Stopped before calling Start keeps Start from running against a
                // service that is still shutting down. Each phase waits up to 30 seconds and
                // throws on timeout.
                serviceController.Stop();
                var timeout = TimeSpan.FromSeconds(30);

                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                // Restart the service
                serviceController.Start();
                timeout = TimeSpan.FromSeconds(30);

                serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
        }

        /// <summary>
        /// Installs the service.
        /// </summary>
        public static void InstallService()
        {
            // Runs the installer on the service executable in this application's base directory,
            // then polls every 2 seconds until the service is listed. With i starting at 10, it
            // gives up quietly after at most 11 sleeps, about 22 seconds.
            string path = AppDomain.CurrentDomain.BaseDirectory;
            string serviceFile = ConfigHelper.SERVICE_EXE;

            ManagedInstallerClass.InstallHelper(new string[] { Path.Combine(path, serviceFile) });

            int i = 10;
            while (!IsServiceInstalled())
            {
                if( i < 0 ){break;}
                i--;
                System.Threading.Thread.Sleep(2000);
            }
        }
        /// <summary>
        /// Uns the install service.
        /// </summary>
        public static void UnInstallService()
        {
            // The service's registered PathName is read through WMI, because the installer's /u
            // switch needs the path of the executable.
            System.Management.ManagementObjectSearcher wmiService;
            wmiService = new System.Management.ManagementObjectSearcher(@"SELECT * FROM Win32_Service ");

            using (wmiService)
            using (System.Management.ManagementObjectCollection services = wmiService.Get())
            foreach (System.Management.ManagementObject service in services)
            {
                var name = service["Name"] as string;
                if (name.CompareTo(ConfigHelper.SERVICE_NAME) == 0)
                {
                    var path = service["PathName"] as string;
                    // The two Substring calls drop the first and the last character, which turns a
                    // quoted path such as "C:\svc\x.exe" into C:\svc\x.exe.
                    path = path.Substring(1);
                    path = path.Substring(0, path.Length - 1);
                    ManagedInstallerClass.InstallHelper(new string[] { "/u", path });
                }
            }

            // Same wait as in InstallService: it ends once the service is no longer listed or
            // after about 22 seconds.
            int i = 10;
            while( IsServiceInstalled() )
            {
                if( i < 0 ){ break; }
                i--;
                System.Threading.Thread.Sleep(2000);
            }
        }
    }
}
