// Stand-in for the ProjectBase WCF library, which can't be had here: host base and behaviors.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using ProjectBase.Logging;
using ProjectBase.Utils;

namespace ProjectBase.Utils
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T args)
        {
            Args = args;
        }

        public T Args { get; private set; }
    }
}

namespace ProjectBase.WCF
{
    public class ServerBase<T> where T : class
    {
        private readonly ILogger _log;

        public ServerBase(ILogger log, T service)
        {
            _log = log;
            Service = service;
            Host = new ServiceHost(service);
        }

        public ServiceHost Host { get; private set; }

        public T Service { get; private set; }

        public void Open()
        {
            Host.Open();
            _log.LogInfo("Opened " + Addresses());
        }

        public void Close()
        {
            Host.Close();
            _log.LogInfo("Closed " + Addresses());
        }

        private string Addresses()
        {
            return string.Join(", ", Host.Description.Endpoints.Select(endpoint => endpoint.Address));
        }
    }
}

namespace ProjectBase.WCF.Behavior
{
    public class DispatchMessageInspector : IServiceBehavior, IDispatchMessageInspector
    {
        public event EventHandler<EventArgs<Message>> AfterReceiveRequestEvent;
        public event EventHandler<EventArgs<Message>> BeforeSendReplyEvent;

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher channel in host.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpoint in channel.Endpoints)
                    endpoint.DispatchRuntime.MessageInspectors.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext context)
        {
            Raise(AfterReceiveRequestEvent, ref request);
            return null;
        }

        public void BeforeSendReply(ref Message reply, object state)
        {
            Raise(BeforeSendReplyEvent, ref reply);
        }

        private void Raise(EventHandler<EventArgs<Message>> handler, ref Message message)
        {
            if (handler == null || message == null)
                return;
            MessageBuffer buffer = message.CreateBufferedCopy(int.MaxValue);
            message = buffer.CreateMessage();
            handler(this, new EventArgs<Message>(buffer.CreateMessage()));
        }
    }

    public class CultureInitializerBehavior : IEndpointBehavior, ICallContextInitializer
    {
        private readonly CultureInfo _culture;

        public CultureInitializerBehavior(CultureInfo culture)
        {
            _culture = culture;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher)
        {
            foreach (DispatchOperation operation in dispatcher.DispatchRuntime.Operations)
                operation.CallContextInitializers.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime runtime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public object BeforeInvoke(InstanceContext context, IClientChannel channel, Message message)
        {
            CultureInfo[] saved = { Thread.CurrentThread.CurrentCulture, Thread.CurrentThread.CurrentUICulture };
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _culture;
            return saved;
        }

        public void AfterInvoke(object state)
        {
            CultureInfo[] saved = (CultureInfo[])state;
            Thread.CurrentThread.CurrentCulture = saved[0];
            Thread.CurrentThread.CurrentUICulture = saved[1];
        }
    }
}
