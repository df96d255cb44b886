/*
 * Installer that InstallHelper finds through RunInstaller to register the NASManager service.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace NASManager
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
