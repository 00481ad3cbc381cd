/*
 * Registers the monitoring service with the service control manager at install time: it runs as
 * LocalSystem, starts automatically and at once, and has a failure-recovery policy. After the
 * service is registered, Install edits the configuration file of the executable named in the
 * registry. It writes AUTO_FIND_SERVER and, when auto-discovery is off, SERVER_ADDRESS from the
 * installer's command-line parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;

using Microsoft.Win32;
using System.ComponentModel;

namespace LyncAddOnDemon
{
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
        const string LYNCADDON_REG_MAIN_KEY = @"HKEY_LOCAL_MACHINE\Software\Dratavia\RealPresence CSS\LyncAddOn";
        const string LYNCADDON_REG_LOCATION_KEY = "AppLocation";

        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstallerEx serviceInstaller1;

		public ProjectInstaller()
		{
			InitializeComponent();
		}

        /// <summary>
        /// The base installer registers the service first; the edit that follows is best-effort.
        /// Any failure, including a missing setting key (the indexer returns null), is swallowed,
        /// so installation still succeeds.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            try
            {
                // AppLocation holds the executable path whose .config file is opened.
                string fileName = (string)Registry.GetValue(LYNCADDON_REG_MAIN_KEY, LYNCADDON_REG_LOCATION_KEY, "");
                if (string.IsNullOrEmpty(fileName))
                    return;

                System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(fileName);
                if (configuration == null)
                    return;

                string autoFindParameter = Context.Parameters["AutoFind"];
                // Any AutoFind value other than "false" (in any case), or none, turns on
                // auto-discovery.
                // Server is written only when auto-discovery is off.
                bool autoFind = !(autoFindParameter != null && autoFindParameter.ToLower() == "false");
                configuration.AppSettings.Settings["AUTO_FIND_SERVER"].Value = autoFind.ToString();
                if (!autoFind)
                {
                    string serverAddress = Context.Parameters["Server"];
                    configuration.AppSettings.Settings["SERVER_ADDRESS"].Value = serverAddress;
                }
                // Minimal mode writes back only the changed settings.
                configuration.Save(System.Configuration.ConfigurationSaveMode.Minimal);
            }
            catch (Exception)
            {
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName must equal DemonService's. Failure actions apply in order: the first failure
        /// restarts the service after 60 s, and the second and later ones do nothing.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstallerEx();

            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.ServiceName = "Dratavia RealPresence Content Addon for Lync Service";
            this.serviceInstaller1.Description = "Dratavia RealPresence Content Addon for Lync Service.";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // set the reset fail count to 4 days
            this.serviceInstaller1.FailCountResetTime = 345600; // 4 days
            this.serviceInstaller1.FailRebootMsg = "Whitney Houston! We have a problem";
            // restart service after 60000 milliseconds(60 seconds) if it fails first time.
            this.serviceInstaller1.FailureActions.Add(
                new FailureAction(RecoverAction.Restart, 60000));
            // do nothing after second service failure
            this.serviceInstaller1.FailureActions.Add(
                new FailureAction(RecoverAction.None, 30000));
            // do nothing after subsequent service failures
            this.serviceInstaller1.FailureActions.Add(
                new FailureAction(RecoverAction.None, 30000));
            this.serviceInstaller1.StartOnInstall = true;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					   this.serviceProcessInstaller1,
																					   this.serviceInstaller1});
        }
	}
}
