/*
 * Hosts the agent's two services, config and jobs. Main opens both, polls the config service until
 * it reports itself dead, then closes them in reverse order.
 */
using System;
using System.Globalization;
using System.Threading;
using Fta.Core;
using XsquarePublication;

namespace Fta.ServiceProtocol
{
    public static class Program
    {
        public static void Main()
        {
            Server<FtaConfigService> configServer;
            Server<FtaJobService> jobServer;
            CreateServers(out configServer, out jobServer);
            configServer.Open();
            jobServer.Open();
            // The config service's Stop is what ends this loop; the tests expect IsAlive to turn
            // false after it.
            while (configServer.Service.IsAlive())
                Thread.Sleep(500);
            jobServer.Close();
            configServer.Close();
        }

        // Jobs run only while an orchestrator holds the agent.
        public static void CreateServers(out Server<FtaConfigService> configServer, out Server<FtaJobService> jobServer)
        {
            FtaConfigService configService = new FtaConfigService(new NotificationSender(), Guid.NewGuid().ToString());
            FtaJobService jobService = new FtaJobService(new JobHandler(), new LicenseManager());
            // The config service's host changes drive the job service: an empty host name disables
            // jobs, any other enables them. The tests call CreateServers too, so they run this
            // same wiring.
            configService.NewXsquareHost += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.HostName))
                    jobService.DisableJobs();
                else
                    jobService.EnableJobs();
            };
            configServer = Server<FtaConfigService>.CreateServer(configService, CultureInfo.CurrentCulture);
            jobServer = Server<FtaJobService>.CreateServer(jobService, CultureInfo.CurrentCulture);
        }
    }
}
