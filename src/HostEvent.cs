/*
 * Event data and delegate that carry the new host name to host-change subscribers.
 */
using System;

namespace Fta.ServiceProtocol
{
    public class HostEventArgs : EventArgs
    {
        public string HostName;
    }

    public delegate void ConfigEventHandler(object sender, HostEventArgs e);
}
