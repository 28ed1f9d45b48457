// Stand-in for the sessions of the Unified Automation OPC UA SDK, which no registry serves: the types
// and events the project subscribes to. The stand-in serves no network, so no client connects and
// nothing creates a session or raises these events.
using System;

namespace UnifiedAutomation.UaServer
{
    public delegate void SessionEventHandler(Session session, SessionEventReason reason);

    public delegate void ImpersonateEventHandler(Session session, ImpersonateEventArgs args);

    public enum SessionEventReason
    {
        Created,
        Activated,
        Closing
    }

    public class ImpersonateEventArgs : EventArgs
    {
    }

    public class SessionManager
    {
        public event SessionEventHandler SessionCreated;
        public event SessionEventHandler SessionActivated;
        public event SessionEventHandler SessionClosing;
        public event ImpersonateEventHandler ImpersonateUser;
    }

    public class Session
    {
        public object DiagnosticsLock { get; } = new object();
        public SessionDiagnosticsObjectModel SessionDiagnostics { get; } = new SessionDiagnosticsObjectModel();
    }

    public class SessionDiagnosticsObjectModel
    {
        public SessionDiagnosticsDataType SessionDiagnostics { get; } = new SessionDiagnosticsDataType();
    }

    public class SessionDiagnosticsDataType
    {
        public string SessionName { get; set; }
        public DateTime ClientConnectionTime { get; set; }
    }
}
