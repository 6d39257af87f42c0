/*
 * Stand-in for BELSAVELUpdateLib, which asks the maker's update server for a newer version. Here
 * the newest version of each product is named on this machine, in the file UpdateChecker.txt
 * beside the program, one "product version" per line (for example "SmtpRelay 2.0.28"). With no
 * file or no line for the product there is no update.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BELSAVELUpdateLib
{
    public static class UpdateChecker
    {
        public static Task<(string, Version, bool)> CheckForNewVersionAsync(int major, int minor, int build, string product)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateChecker.txt");
            Version current = new Version(major, minor, build);
            Version newest = current;
            if (File.Exists(file))
            {
                string line = File.ReadAllLines(file).Select(l => l.Split(' ')).Where(p => p.Length == 2 && p[0] == product).Select(p => p[1]).FirstOrDefault();
                if (line != null)
                {
                    newest = Version.Parse(line);
                }
            }
            return Task.FromResult((product, newest, newest > current));
        }
    }
}
