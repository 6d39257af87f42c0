/*
 * Stand-in for the maker's AppRemover.exe, which the service's uninstall runs to remove the relay's
 * app registrations from Azure AD (a sign-in service, not rebuilt here). It removes them the way the
 * registration stand-in does, through AzureAppRegistrationService over the application files in the
 * data folder, and tells on the console which applications it removed.
 */
using System;
using BELSAVELGraphService;
using TelsaNex;

namespace AppRemover
{
    internal static class Program
    {
        private static void Main()
        {
            string[] paths = ConfigHelper.ApplicationPaths;
            bool[] removed = new AzureAppRegistrationService(paths, "BELSAVEL-SmtpEmailRelayService", "organizations").DeleteAppinAzuerAsync(null).Result;
            for (int i = 0; i < paths.Length; i++)
            {
                Console.WriteLine($"AppRemover: {paths[i]} {(removed[i] ? "removed" : "could not be removed")}.");
            }
        }
    }
}
