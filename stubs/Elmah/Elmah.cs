// Stand-in for ELMAH (Elmah.dll), which no package registry here serves.
// Only what Infraestrutura.ElmahLog.Logger calls: ErrorSignal.FromCurrentContext().Raise(ex),
// ErrorLog.GetDefault(context).Log(new Error(ex)). The log is kept by the site in App_Data/elmah.log.
using System;
using System.IO;
using System.Web;

namespace Elmah
{
    public class Error
    {
        public Error(Exception e)
        {
            Exception = e;
            Type = e.GetType().FullName;
            Message = e.Message;
            Detail = e.ToString();
            Time = DateTime.Now;
        }

        public Exception Exception { get; private set; }
        public string Type { get; private set; }
        public string Message { get; private set; }
        public string Detail { get; private set; }
        public DateTime Time { get; private set; }
    }

    public class ErrorLog
    {
        private static readonly object Trava = new object();

        /// <summary>
        /// Ignores the context and configuration and gives a new file log each call, unlike ELMAH,
        /// which returns the errorLog configured for the application.
        /// </summary>
        public static ErrorLog GetDefault(HttpContext context)
        {
            return new ErrorLog();
        }

        public string Log(Error error)
        {
            var id = Guid.NewGuid().ToString();
            var pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            lock (Trava)
            {
                Directory.CreateDirectory(pasta);
                File.AppendAllText(Path.Combine(pasta, "elmah.log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}{4}{5}{4}", error.Time, id, error.Type, error.Message, Environment.NewLine, error.Detail));
            }
            return id;
        }
    }

    public class ErrorSignal
    {
        private readonly HttpContext context;

        private ErrorSignal(HttpContext context)
        {
            this.context = context;
        }

        public static ErrorSignal FromCurrentContext()
        {
            return new ErrorSignal(HttpContext.Current);
        }

        /// <summary>
        /// Writes straight to the log; ELMAH's Raise instead fires the Raised event that its
        /// registered modules handle.
        /// </summary>
        public void Raise(Exception e)
        {
            ErrorLog.GetDefault(context).Log(new Error(e));
        }
    }
}
