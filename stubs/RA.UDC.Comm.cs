// Stand-in for the controller communication library (RA.UDC.Comm): a connection that answers requests from memory instead of a device.
using System;
using System.Collections.Generic;
using RA.UDC.Utilities.Message;

namespace RA.UDC.Comm
{
    // Requests are recorded in SentMessages and answered by Responder; without a responder
    // (no device behind the connection) the response carries a failure status.
    public class CommConnection
    {
        public const byte NoResponseStatus = 0xFF;

        public string ConnectionPath { get; set; }

        public Func<CipMessage, OnlineResponseMessage> Responder { get; set; }

        public List<CipMessage> SentMessages { get; } = new List<CipMessage>();

        // Configuration target name the device reports (IXL object); null when unknown.
        public string IXLConfigurationTargetName { get; set; }

        public OnlineResponseMessage SendSynchronous(CipMessage request)
        {
            this.SentMessages.Add(request);
            OnlineResponseMessage response = this.Responder?.Invoke(request);
            return response ?? new OnlineResponseMessage(new ResponseResult(NoResponseStatus, "No response from " + this.ConnectionPath), null);
        }
    }

    public static class CommsUcmmIXLObjectMessaging
    {
        public static string GetIXLConfigurationTargetName(CommConnection comm)
        {
            return comm?.IXLConfigurationTargetName;
        }
    }
}
