using System.ServiceProcess;

namespace BriveTec
{
    /// <summary>
    /// Program class
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            var ServicesToRun = new ServiceBase[]
                                    {
                                        new Facilate() 
                                    };
            // Blocks until all listed services stop; the process must be started by the Service
            // Control Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
