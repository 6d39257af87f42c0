/*
 * Wraps file operations in one process-wide lock, so copying, deleting, writing and listing
 * through these helpers never overlap between threads.
 */
using System.IO;

namespace ValbeLix
{
    static class IOHelper
    {
        /// <summary>
        /// One lock serves every method and every path, so operations on unrelated files still wait
        /// for each other.
        /// </summary>
        static readonly object fileLock = new object();

        public static void Delete(string path)
        {
            lock (fileLock)
            {
                File.Delete(path);
            }
        }
        public static void Copy(string source, string dest, bool overwrite)
        {
            lock (fileLock)
            {
                File.Copy(source,dest,overwrite);
            }
        }
        public static void WriteAllText(string path, string message)
        {
            lock (fileLock)
            {
                File.WriteAllText(path, message);
            }
        }
        public static void WriteAllBytes(string path, byte[] arr)
        {
            lock (fileLock)
            {
                File.WriteAllBytes(path, arr);
            }
        }
        public static string[] GetFiles(string path)
        {
            lock (fileLock)
            {
                return Directory.GetFiles(path);
            }
        }
    }
}
