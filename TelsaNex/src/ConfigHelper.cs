/*
 * Central static source of the service's fixed names, version and file-system locations, most
 * derived from DIRECTORY under the common application-data folder. Its path properties rebuild
 * their strings on each read, and none of the folders they name is created here.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TelsaNex
{
	public static class ConfigHelper
	{
	
		public static string VERSION { get; }="2.0.27";
		public static string SERVICE_NAME = "BELSAVELSmtpEmailRelayService";
		public static string DIRECTORY { get; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+"\\telrotro\\SmtpEmailService";
		public static string INSTALLDIR { get; } = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\telrotro\\TalroTia";

		public static string CONFIG
		{
			get
			{
				return DIRECTORY + "\\.config";
			}
		}

		public static string SERVICE_EXE = "SmtpEmailService.exe";
		public static string[] ApplicationPaths
		{
			get
			{
				
				List<string> files = new List<string>();
				// Directory.GetFiles throws if DIRECTORY does not exist; matching tests the full
				// path against either of two substrings.
				foreach (var item in Directory.GetFiles(DIRECTORY ))
				{
					if (item.Contains("AzureAplication")||item.Contains("AzureApplication"))
						files.Add(item);
				}
				return files.ToArray();
			}
		}
		public static string CACHEFILE
		{
			get
			{
				return DIRECTORY + "\\.msalcache.bin3";
			}
		}
		
		public static string GetLogFileName(DateTime dateTime)
		{
			// One file per day inside LOGPATH, e.g. day 7 of month 1 gives log.07.01.yyyy.txt with
			// the four-digit year.
			return Path.Combine(ConfigHelper.LOGPATH, "log." + dateTime.ToString(@"dd.MM.yyyy") + ".txt" );

		}
		public static string LOGPATH
		{
			get
			{
				return DIRECTORY + "\\logs";
			}
		}

		public static string CreateJobId()
		{
			// Time of day only, e.g. 14:05:09.123 gives 140509123, so ids repeat from one day to
			// the next.
			return DateTime.Now.ToString("HHmmssfff");
		}
		public  static string JOBIDSTR = "JobId:<{0}> ";

		public static string ERRDIR
		{
			get
			{
				return DIRECTORY + "\\err";
			}
		}

		public static string GetBuffPath(string fileName)
		{
			return Path.Combine(SENDDIR, fileName);
		}

		public static string SENDDIR
		{
			get
			{
				return DIRECTORY + "\\send";
			}
		}

		
	}
	
}
