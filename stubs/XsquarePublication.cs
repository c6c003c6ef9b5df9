// Stand-in for the publication library, which can't be had here: keeps and logs the reporting settings.
using System;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;

namespace XsquarePublication
{
    public interface INotificationSender
    {
        int RecommendedFrequency { get; set; }
        void Configure(Uri reportingUri);
    }

    public class NotificationSender : INotificationSender
    {
        private readonly ILogger _log = LoggerHelper.LoggerFactory.GetLogger(typeof(NotificationSender));
        private Uri _reportingUri;
        private int _recommendedFrequency;

        public int RecommendedFrequency
        {
            get { return _recommendedFrequency; }
            set
            {
                _recommendedFrequency = value;
                _log.LogInfo("Reporting frequency " + value);
            }
        }

        public void Configure(Uri reportingUri)
        {
            _reportingUri = reportingUri;
            _log.LogInfo("Reporting to " + _reportingUri);
        }
    }
}
