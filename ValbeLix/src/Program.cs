/*
 * Entry point that passes one SmtpEmailService instance to the Windows service control manager.
 */
using System.ServiceProcess;

namespace ValbeLix
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new ServiceBase[]
            {
                new SmtpEmailService()
            });
        }


    }
}
