/*
 * Stand-in for the maker's updater ITBUpdater.exe, which downloads and installs a new version.
 * Called as "ITBUpdater <product> <major> <minor> <build>", it reports which product and version it
 * was asked to update, on the console and in ITBUpdater.log in the current directory.
 */
using System;
using System.IO;

namespace ITBUpdater
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string report = $"ITBUpdater: update of {args[0]} from version {string.Join(".", args, 1, args.Length - 1)} requested.";
            Console.WriteLine(report);
            File.AppendAllText("ITBUpdater.log", report + Environment.NewLine);
        }
    }
}
