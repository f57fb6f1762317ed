// Stand-in for SharpRaven (the Sentry client), which no package registry here serves; Sentry is an outside
// server that this machine does not reach. Only what Infraestrutura.ElmahLog.Logger calls. An event is never
// sent: with no DSN (the SentryConfiguration setting) the failure goes to ErrorOnCapture, as the client does.
using System;

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}

namespace SharpRaven
{
    using SharpRaven.Data;

    public class RavenClient
    {
        private readonly Uri dsn;

        public RavenClient(string dsn, object jsonPacketFactory, object sentryRequestFactory, object sentryUserFactory)
        {
            Uri uri;
            this.dsn = Uri.TryCreate(dsn ?? "", UriKind.Absolute, out uri) ? uri : null;
        }

        public Action<Exception> ErrorOnCapture { get; set; }

        public string Capture(SentryEvent @event)
        {
            if (dsn == null)
            {
                if (ErrorOnCapture != null)
                    ErrorOnCapture(new InvalidOperationException("Sentry DSN not configured", @event.Exception));
                return null;
            }
            return Guid.NewGuid().ToString("N");
        }
    }
}
