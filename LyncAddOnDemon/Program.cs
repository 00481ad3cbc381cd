using System.ServiceProcess;

namespace LyncAddOnDemon
{
    static class Program
    {
        /// <summary>
        /// The service manager (or mono-service) starts the service through this entry point.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new DemonService());
        }
    }
}
