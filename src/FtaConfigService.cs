/*
 * A single shared WCF service instance that lets one orchestrator host claim it at a time.
 * Configure and Release run one at a time on the instance. An empty _orchestrator means the
 * service is unclaimed. Configure sets the notification sender's SOAP address and optional
 * frequency, and a successful Configure or Release raises NewXsquareHost with the current host.
 * Calls from another host while it is claimed end in a FaultException carrying a StatusType.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Advise.Jobs;
using Torbetor;
using Fta.Errors;
using Fta.Jobs;
using Fta.Services.Interfaces;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;
using XsquarePublication;

namespace Fta.ServiceProtocol
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
	public class FtaConfigService : IFtaConfigService
	{
	    private readonly string _sessionId;
	    private string _orchestrator;
        private bool _running;
        private readonly INotificationSender _notifications;

        public event ConfigEventHandler NewXsquareHost;
        
        private readonly ILogger _log = LoggerHelper.LoggerFactory.GetLogger(typeof(FtaConfigService));

        public FtaConfigService(INotificationSender notifications, string sessionId)
		{
		    _sessionId = sessionId;
            _orchestrator = "";
            _running = true;
            _notifications = notifications;
		}

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Configure(ConfigureRequest request)
        {
            // The fault is thrown before the claim is overwritten. For example, if "A" holds the
            // claim, "B" is rejected and "A" may configure again.
            if (_orchestrator != request.AdviseHostName && _orchestrator != "")
                TorbetorStatusToFault(new TorbetorStatus(XStatusCode.FtaOcuppied));

            _orchestrator = request.AdviseHostName;

            // configure publication
            _notifications.Configure(new Uri(request.ReportingSoapUri));
            // When no frequency is specified, the sender keeps whatever frequency it already had.
            if (request.ReportingFrequencySpecified)
                _notifications.RecommendedFrequency = request.ReportingFrequency;

            OnHostChanged();
        }
        
        public string GetCurrentSessionId()	
		{
		    return _sessionId;
		}

     
        public bool IsAlive()
		{
		    return _running;
		}

        [MethodImpl(MethodImplOptions.Synchronized)]
		public void Release(string adviseHostName)
        {
            // Only the owner can release. While unclaimed, any name passes and the event still
            // fires.
            if (_orchestrator != adviseHostName && _orchestrator != "")
                TorbetorStatusToFault(new TorbetorStatus(XStatusCode.FtaOcuppied));

            _orchestrator = "";

            OnHostChanged();
		}
        
		public void Stop()
		{
            // Clears only the flag read by IsAlive. Configure and Release keep working.
            _running = false;
		}

        private void OnHostChanged()
        {
            // Handlers receive the host that now holds the claim, which is empty after a release.
            if (NewXsquareHost != null)
                NewXsquareHost(this, new HostEventArgs() { HostName = _orchestrator });
        }
        
        /// <summary>
        /// Always throws, so callers never continue past it. The fault is marked non-retryable and
        /// carries the extra info appended to the tips.
        /// </summary>
        private void TorbetorStatusToFault(TorbetorStatus e)
        {
            _log.LogError(e.ToString());

            StatusType status = new StatusType()
            {
                internalCode = ((int)e.InternalCode).ToString(),
                Brief = e.Brief,
                Long = e.Long,
                Tips = e.Tips + " " + e.ExtraInfo,
                mediaRelated = false,
                mediaUsable = false,
                retryable = false
            };
            throw new FaultException<StatusType>(status);
        }
	}
}
