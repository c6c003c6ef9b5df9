// Stand-in for the publication library, which can't be had here: logs the reporting settings.
using System;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;

namespace XsquarePublication
{
    public interface INotificationSender
    {
        int RecommendedFrequency { set; }
        void Configure(Uri reportingUri);
    }

    public class NotificationSender : INotificationSender
    {
        private readonly ILogger _log = LoggerHelper.LoggerFactory.GetLogger(typeof(NotificationSender));

        public int RecommendedFrequency
        {
            set { _log.LogInfo("Reporting frequency " + value); }
        }

        public void Configure(Uri reportingUri)
        {
            _log.LogInfo("Reporting to " + reportingUri);
        }
    }
}
