/*
 * Base for TeamPlay objects: binds each to the session given at construction, fixed afterwards,
 * and keeps a LastUpdate time that only this assembly sets.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    public abstract class SessionObject
    {
        protected SessionObject(TeamPlaySession session)
        {
            this.Session = session;
        }

        public TeamPlaySession Session { get; private set; }

        public DateTime LastUpdate { get; internal set; }
    }
}
