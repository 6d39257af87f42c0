/*
 * Watches the service's log folder and calls ReloadLog whenever a log file there is written.
 */
using System.IO;
using TelsaNex;

namespace TalroTia
{
    public delegate void ReloadLog();

    public class ServiceProtocol
    {
        private readonly FileSystemWatcher _watcher;

        public ReloadLog ReloadLog { get; set; }

        public ServiceProtocol()
        {
            // The watcher needs the folder, and the service may not have made it yet.
            Directory.CreateDirectory(ConfigHelper.LOGPATH);
            // The path is written with backslashes; Mono's watcher only sees it in the system's own form.
            _watcher = new FileSystemWatcher(ConfigHelper.LOGPATH.Replace('\\', Path.DirectorySeparatorChar));
            _watcher.Changed += (sender, e) => ReloadLog?.Invoke();
            _watcher.Created += (sender, e) => ReloadLog?.Invoke();
            _watcher.EnableRaisingEvents = true;
        }
    }
}
