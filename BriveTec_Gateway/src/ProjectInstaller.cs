/*
 * Registers the gateway as an automatically started Windows service that runs as LocalSystem and
 * depends on RPCSS. Once the install transaction commits, it creates the event log sources and
 * starts the service.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BriveTec
{
    /// <summary>
    /// ProjectInstaller class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        #region Declarations

        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        #endregion

        #region Implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// To initialize the components.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceInstaller1 = new ServiceInstaller();

            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;

            serviceInstaller1.ServiceName = "SM2 Gateway";
            serviceInstaller1.ServicesDependedOn = new[] {"RPCSS"};
            serviceInstaller1.StartType = ServiceStartMode.Automatic;
            serviceInstaller1.Committed += serviceInstaller1_Committed;

            Installers.AddRange(new Installer[]
                                    {
                                        serviceProcessInstaller1,
                                        serviceInstaller1
                                    });
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event raised when the service installation is committed.
        /// Tries to start the service.
        /// </summary>
        /// <param name="sender">the object that raises the event</param>
        /// <param name="e">event parameters</param>
        private void serviceInstaller1_Committed(object sender, InstallEventArgs e)
        {
            // A failure to create the event log sources is swallowed, so it cannot stop the
            // service from being started.
            try
            {
                EventLogger.CreateAllSources();
            }
            catch
            {
            }

            try
            {
                // This name must match the ServiceName set in Facilate ("SM2 Gateway"), or the
                // controller will address a different or missing service.
                using (var sc = new ServiceController(serviceInstaller1.ServiceName))
                {
                    sc.Start();
                    // If the service is not Running within 30 seconds, this throws a timeout
                    // exception, which the catch below logs.
                    sc.WaitForStatus(ServiceControllerStatus.Running, System.TimeSpan.FromSeconds(30));
                    sc.Close();
                }
            }
            catch (System.Exception ex)
            {
                EventLogger.WriteException(serviceInstaller1.ServiceName, ex);
                // Rethrowing makes the commit step fail, so the installer reports that the service
                // could not start.
                throw;
            }
        }

        #endregion
    }
}
