/*
 * Hosts SqlServerService over WCF as a Windows service: OnStart creates and opens a ServiceHost
 * for that type, OnStop closes and drops it, and Main hands one instance to ServiceBase.Run for
 * the service control manager to drive.
 */
using System.ServiceModel;
using System.ServiceProcess;

namespace DBTFWinServiceSqlServer
{
    /// <summary>
    /// The Windows service: hosts SqlServerService while it runs.
    /// </summary>
    public class DBTFWinService : ServiceBase
    {
        private ServiceHost host;

        public DBTFWinService()
        {
            ServiceName = "DBTFWinServiceSqlServer";
        }

        protected override void OnStart(string[] args)
        {
            host = new ServiceHost(typeof(SqlServerService));
            host.Open();
        }

        protected override void OnStop()
        {
            if (host != null)
                host.Close();
            host = null;
        }

        static void Main()
        {
            ServiceBase.Run(new DBTFWinService());
        }
    }
}
