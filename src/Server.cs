using System;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging;
using ProjectBase.Tools.Logging.BitFactory;
using ProjectBase.Tools.Logging.Wrapper;
using ProjectBase.Utils;
using ProjectBase.WCF;
using ProjectBase.WCF.Behavior;

namespace Fta.ServiceProtocol
{
    /// <summary>
    /// Technical service host managing the creation and the life cycles of the web service.
    /// </summary>
    public class Server<T> : ServerBase<T> where T : class
    {
        private static readonly ILogger Log = LoggerHelper.LoggerFactory.GetLogger(typeof(Server<T>));
        private static readonly ILogger LogSoap = LoggerHelper.LoggerFactory.GetLogger(typeof(T));

        /// <summary>
        /// Keeps the opening Password tag, with any namespace prefix and attributes, and masks its
        /// text up to the next '&lt;'. For example, &lt;a:Password x="1"&gt;abc&lt;/a:Password&gt;
        /// becomes &lt;a:Password x="1"&gt;***&lt;/a:Password&gt;.
        /// </summary>
        private static readonly Regex SecretElement = new Regex(@"(<(?:[\w\-]+:)?Password\b[^>]*>)[^<]*", RegexOptions.IgnoreCase);

        private Server(T service)
            : base(new BitFactoryLoggerAdapter(Log), service)
        {
        }

        /// <summary>
        /// Create a web service associated throw the type T service.
        /// This is the entry point of the technical service code.
        /// </summary>
        /// <param name="service">The service instance</param>
        /// <param name="culture">Culture use for error translations</param>
        /// <returns></returns>
        public static Server<T> CreateServer(T service, CultureInfo culture)
        {
            var server = new Server<T>(service);

            DispatchMessageInspector inspector = new DispatchMessageInspector();
            inspector.AfterReceiveRequestEvent += server.messageInspector_AfterReceiveRequestEvent;
            inspector.BeforeSendReplyEvent += server.messageInspector_BeforeSendReplyEvent;
            // Added as a service behavior so requests and replies on every endpoint pass through
            // the inspector.
            server.Host.Description.Behaviors.Add(inspector);

            foreach (ServiceEndpoint endpoint in server.Host.Description.Endpoints)
            {
                // Each endpoint gets the culture used to translate error messages.
                endpoint.Behaviors.Add(new CultureInitializerBehavior(culture));                
            }

            return server;
        }

        private static string MaskSecrets(string text)
        {
            return text == null ? null : SecretElement.Replace(text, "$1***");
        }

        private void messageInspector_BeforeSendReplyEvent(object sender, EventArgs<Message> e)
        {
            // Replies without a message are not logged.
            if (e.Args != null)
            {
                LogSoap.LogInfo(Environment.NewLine + MaskSecrets(e.Args.ToString()));
            }
        }

        public event EventHandler<Message> JobRecieved;
        private void messageInspector_AfterReceiveRequestEvent(object sender, EventArgs<Message> e)
        {
            // If the Action is null, this is server internal call.
            if (e.Args.Headers.Action == null)
                return;

            // Log only serious request
            if (e.Args.Headers.Action.Contains("IsAlive")
                || e.Args.Headers.Action.Contains("RegisterScan")
                || e.Args.Headers.Action.Contains("Authenticate"))
                return;

            // Copied to a local so an unsubscribe between the null check and the call cannot cause
            // a null reference.
            EventHandler<Message> handler = JobRecieved;
            if (handler != null)
                handler(this, e.Args);
            
            LogSoap.LogInfo(Environment.NewLine + MaskSecrets(e.Args.ToString()));
        }

        /// <summary>
        /// Get the active service instance.
        /// </summary>
        public T Service
        {
            get { return base.Service; }
        }
    }
}
