/*
 * Registers the service to start automatically under LocalSystem and adds handling around
 * installation. Installing over an existing service counts as an update: a .update marker file is
 * created in the data directory, and the old service is stopped and removed. After installation
 * the service is started. Uninstall reads the marker to decide whether to keep the data directory
 * for an update or run AppRemover and delete it for a removal. Failures are shown in message
 * boxes, and installation continues.
 */
using System;
using System.Management;
using TelsaNex;

namespace ValbeLix
{
	using System.Collections;
	using System.ComponentModel;
	using System.Configuration.Install;
	using System.ServiceProcess;
   
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

        public override void Install(IDictionary stateSaver)
        {
            try
            {
                if (ServiceManager.IsServiceInstalled())
                {
                    // Creating the marker before the old service is removed lets Uninstall tell an
                    // update from a full removal.
                    System.IO.File.Create(ConfigHelper.DIRECTORY + "\\.update").Close();
                    if (ServiceManager.IsServiceRunning()) ServiceManager.StopService();
                    ServiceManager.UnInstallService();
                }                
            }
            catch(Exception ex)
            {
                // Gathers the whole inner-exception chain into one message box, each inner message
                // starting on a new line after a carriage return.
                string exMessage = ex.Message;
                Exception iex = ex;
                while(iex.InnerException != null)
                {
                    iex = iex.InnerException;
                    exMessage += "\rInner: " + iex.Message;
                }

                System.Windows.Forms.MessageBox.Show( exMessage);
            }
            // Runs even when the cleanup above failed, so the new service is still registered.
            base.Install(stateSaver);
        }
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            try
            {
                // Starts the service only if registration succeeded. The finally block makes sure
                // base.OnAfterInstall always runs.
                if (ServiceManager.IsServiceInstalled())
                {
                    ServiceManager.StartService();
                }
            }
            catch (Exception ioe)
            {
                System.Windows.Forms.MessageBox.Show("Fehler beim Versuch den Dienst zu starten. " + ioe.Message);
            }
            finally
            {
                base.OnAfterInstall(savedState);
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }
        protected override void OnCommitting(IDictionary savedState)
        {
            base.OnCommitting(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                if (ServiceManager.IsServiceInstalled() && ServiceManager.IsServiceRunning())
                {
                    ServiceManager.StopService();
                }
            }
            catch (Exception ioe)
            {
                System.Windows.Forms.MessageBox.Show("Fehler beim versuch Service zu deinstallieren. " + ioe.Message);
            }
            try
            {
                // There are three cases. A removal with registered application paths runs
                // AppRemover, waits for it to exit, and then deletes the directory. An update only
                // deletes the marker and keeps the data. A removal without paths just deletes the
                // directory.
                if (!IsUpdate() && ConfigHelper.ApplicationPaths.Length > 0)
                {
                    System.Diagnostics.Process.Start(ConfigHelper.INSTALLDIR + "\\AppRemover.exe").WaitForExit();
                    DeleteDir();
                }
                else if(IsUpdate())
                {
                    // Removing the marker makes the next uninstall without a new install count as
                    // a full removal.
                    System.IO.File.Delete(ConfigHelper.DIRECTORY + "\\.update");
                }
                else
                {
                    DeleteDir();
                }
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Fehler beim versuch den Appremover zu starten. " + ex.Message);
            }

            base.Uninstall(savedState);
        }
        
        private void DeleteDir()
        {
            try
            {
                if (System.IO.Directory.Exists(ConfigHelper.DIRECTORY))
                {
                    System.IO.Directory.Delete(ConfigHelper.DIRECTORY, true);
                 }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The update state lives only in the marker file, so it survives from the install step to
        /// the uninstall step of the same run.
        /// </summary>
        private bool IsUpdate()
        {
            return System.IO.File.Exists(ConfigHelper.DIRECTORY + "\\.update");
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null) components.Dispose();
			}
			
			base.Dispose( disposing );
		}
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Smtp-Server der E-Mails weiterleitet via GraphAPI";
            this.serviceInstaller1.DisplayName = "BELSAVEL-SmtpEmailRelayService";
            this.serviceInstaller1.ServiceName = "BELSAVELSmtpEmailRelayService";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }
	}
}
