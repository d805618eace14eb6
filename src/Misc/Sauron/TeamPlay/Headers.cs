/*
 * Read-only response header values. The constructor stores successful as IncludesRequestResult and
 * internalMessage as ActionID.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    public struct Headers
    {
        public Headers(bool dataChanged, bool successful, string internalMessage, DateTime responseTime)
        {
            this.IncludesRequestResult = successful;
            this.ActionID = internalMessage;
            this.ResponseTime = responseTime;
        }

        public bool IncludesRequestResult { get; private set; }

        public string ActionID { get; private set; }

        public DateTime ResponseTime { get; private set; }
    }
}
