/*
 * Shared test helpers for the programs' fixed data folder and the service's SMTP port. xUnit
 * builds one DataFolder for the collection of that name: it moves an existing folder aside first
 * and moves it back in Dispose. Each test rebuilds the folder with Reset. The assembly attribute
 * turns off parallel runs, so no two tests use the folder at once. WaitFor is the polling loop the
 * tests use to wait for files, log lines and sockets, and SmtpTalk drives one client conversation
 * line by line.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using TelsaNex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The programs use one fixed data folder: each test starts it anew, and the run puts back
    /// whatever was there before.
    /// </summary>
    public class DataFolder : IDisposable
    {
        static readonly string Backup = ConfigHelper.DIRECTORY + ".testbackup";

        public DataFolder()
        {
            // An existing backup is never overwritten. If one is already there, the current folder
            // stays and the next Reset deletes it.
            if (Directory.Exists(ConfigHelper.DIRECTORY) && !Directory.Exists(Backup))
            {
                Directory.Move(ConfigHelper.DIRECTORY, Backup);
            }
        }

        public static string Outbox => Path.Combine(ConfigHelper.DIRECTORY, "outbox");

        public static void Reset(string configJson, int applications = 1)
        {
            // Deleting the whole folder drops the outbox, the logs and the buffered mail of the
            // previous test.
            if (Directory.Exists(ConfigHelper.DIRECTORY))
            {
                Directory.Delete(ConfigHelper.DIRECTORY, true);
            }
            Directory.CreateDirectory(ConfigHelper.SENDDIR);
            Directory.CreateDirectory(ConfigHelper.ERRDIR);
            Directory.CreateDirectory(ConfigHelper.LOGPATH);
            File.WriteAllText(ConfigHelper.CONFIG, configJson);
            for (int i = 0; i < applications; i++)
            {
                // Application i gets ClientId app-i, which the service tests read back from the
                // outbox.
                File.WriteAllText(Path.Combine(ConfigHelper.DIRECTORY, $"AzureApplication{i}.json"),
                    $"{{\"ClientId\":\"app-{i}\",\"TenantId\":\"organizations\",\"ClientSecret\":\"secret\",\"DisplayName\":\"Test\"}}");
            }
        }

        /// <summary>Waits up to 20 seconds for the outbox to hold a file whose text holds all the parts.</summary>
        public static string WaitForOutbox(params string[] parts)
        {
            // Before the first send the outbox may not exist, and the probe returns null to keep
            // waiting.
            return WaitFor(() => Directory.Exists(Outbox)
                ? Directory.GetFiles(Outbox).Select(File.ReadAllText).FirstOrDefault(t => parts.All(t.Contains))
                : null);
        }

        public static T WaitFor<T>(Func<T> probe) where T : class
        {
            // 200 tries 100 ms apart give about 20 seconds, plus the time the probes themselves
            // take. A null result means "not yet", so only reference types fit.
            for (int i = 0; i < 200; i++)
            {
                T result = probe();
                if (result != null)
                {
                    return result;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public void Dispose()
        {
            // Runs once after the last test of the collection.
            if (Directory.Exists(ConfigHelper.DIRECTORY))
            {
                Directory.Delete(ConfigHelper.DIRECTORY, true);
            }
            if (Directory.Exists(Backup))
            {
                Directory.Move(Backup, ConfigHelper.DIRECTORY);
            }
        }
    }

    [CollectionDefinition("data folder")]
    public class DataFolderCollection : ICollectionFixture<DataFolder>
    {
    }

    /// <summary>One SMTP conversation, line by line.</summary>
    class SmtpTalk : IDisposable
    {
        readonly TcpClient client;
        readonly StreamReader reader;
        public string Greeting { get; }

        /// <summary>Connects as soon as the service listens: it opens its port on a task of its own, shortly after OnDebug returns.</summary>
        public static TcpClient Connect(int port)
        {
            return DataFolder.WaitFor(() =>
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException)
                {
                    // Refused while the port is not open yet, so WaitFor tries again 100 ms later.
                    return null;
                }
            });
        }

        public SmtpTalk(int port)
        {
            client = Connect(port);
            // A read waiting longer than 10 seconds throws instead of hanging the test.
            client.ReceiveTimeout = 10000;
            reader = new StreamReader(client.GetStream());
            Greeting = reader.ReadLine();
        }

        public string Send(string text)
        {
            // Each text gets one CRLF, so a DATA body with its own CRLFs and a closing . goes out
            // in one write. Only the first reply line is read.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text + "\r\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
            return reader.ReadLine();
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
