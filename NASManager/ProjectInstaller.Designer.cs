namespace NASManager
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.spiNASManager = new System.ServiceProcess.ServiceProcessInstaller();
            this.siNASManager = new System.ServiceProcess.ServiceInstaller();
            // 
            // spiNASManager
            // 
            this.spiNASManager.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.spiNASManager.Password = null;
            this.spiNASManager.Username = null;
            // 
            // siNASManager
            // 
            this.siNASManager.Description = "Manages NAS Service(s) to perform many different tasks for Microsoft Dynamics NAV" +
    ".";
            this.siNASManager.DisplayName = "NAS Manager";
            this.siNASManager.ServiceName = "NASManager";
            this.siNASManager.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.spiNASManager,
            this.siNASManager});

        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller spiNASManager;
        private System.ServiceProcess.ServiceInstaller siNASManager;

    }
}
