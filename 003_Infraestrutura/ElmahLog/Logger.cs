/*
 * Routes errors, information and warnings to logging back ends through static synchronized
 * methods, which the ILogger instance methods forward to. Error sends an exception to Sentry and
 * ELMAH, falling back to the Windows event log when either throws. Info filters by two static
 * flags, then InfoLog stores the text in ELMAH as a marker exception, with the same fallback.
 * Warning writes straight to the event log.
 */
using System;
using System.Configuration;
using System.Data.Entity.Validation;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web;
using Elmah;
using Infraestrutura.Enumeradores;
using SharpRaven;
using SharpRaven.Data;

namespace Infraestrutura.ElmahLog
{
    public class Logger : ILogger
    {
        /// <summary>
        /// On a static method this locks on the Logger type, so every synchronized method here runs
        /// one call at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Error(Exception exception)
        {
            try
            {
                var ravenDsnHttp = ConfigurationManager.AppSettings["SentryConfiguration"];
                // A client is built from the SentryConfiguration setting on each call; a failed
                // capture is raised to ELMAH instead.
                var sentryClient = new RavenClient(ravenDsnHttp,null,null,null)
                {
                    ErrorOnCapture = sentryException => ErrorSignal.FromCurrentContext().Raise(sentryException)
                };
                sentryClient.Capture(new SentryEvent(exception));
                // Any throw here or above sends the original exception to the event log, even if
                // Sentry already captured it.
                ErrorSignal.FromCurrentContext().Raise(exception);
               
            }
            catch (Exception)
            {
                if (exception != null)
                {
                    // With no Source the entry uses Rastreamento.Coleta, registered under the
                    // Erros log on first use.
                    var source = string.IsNullOrEmpty(exception.Source) ? "Rastreamento.Coleta" : exception.Source;

                    var logName = "Erros";
                    if (!EventLog.SourceExists(source))
                        EventLog.CreateEventSource(source, logName);

                    // The inner exception gets a second entry, which repeats the outer stack
                    // trace.
                    EventLog.WriteEntry(source, exception.Message + "/n" + exception.StackTrace,
                        EventLogEntryType.Error);

                    if (exception.InnerException != null)
                        EventLog.WriteEntry(source, exception.InnerException?.ToString() + "/n" + exception.StackTrace,
                            EventLogEntryType.Error);

                    // Entity Framework validation failures add one entry per property error,
                    // naming the property, its message and the entity's result.
                    var ex = exception as DbEntityValidationException;
                    if (ex != null)
                    {
                        foreach (
                            var entityValidationErrors in
                                ex.EntityValidationErrors)
                        {
                            foreach (var validationError in entityValidationErrors.ValidationErrors)
                            {
                                var mensagem = string.Format("Classe: {0} /n, Erro: {1}, Item: {2}",
                                    validationError.PropertyName, validationError.ErrorMessage, entityValidationErrors);

                                EventLog.WriteEntry(source, mensagem, EventLogEntryType.Error);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Both flags default to false, so Info writes nothing until one is set.
        /// </summary>
        public static bool LogarInfoEventos { get; set; }

        public static bool LogarInfoGeral { get; set; }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Info(string informacao, TipoInfoLogger info)
        {
            // Example: Geral with LogarInfoGeral true reaches InfoLog; Eventos with
            // LogarInfoEventos false is dropped.
            if (info.Equals(TipoInfoLogger.Eventos) && LogarInfoEventos)
            {
                InfoLog(informacao, info);
            }
            else if (info.Equals(TipoInfoLogger.Geral) && LogarInfoGeral)
            {
                InfoLog(informacao, info);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void InfoLog(string informacao, TipoInfoLogger info)
        {
            ErrorLog errorLog = null;
            try
            {
                // ELMAH only stores errors, so the text is wrapped in a marker exception whose
                // type tells the two kinds apart.
                errorLog = ErrorLog.GetDefault(HttpContext.Current);

                if (info.Equals(TipoInfoLogger.Eventos))
                {
                    var infoEventos = new InfoEventosException(informacao);

                    errorLog.Log(new Error(infoEventos));
                }
                else if (info.Equals(TipoInfoLogger.Geral))
                {
                    var infoGeral = new InfoGeralException(informacao);

                    errorLog.Log(new Error(infoGeral));
                }
            }
            catch (Exception)
            {

                // Any failure writes the text as Information under the fixed Rastreamento.Coleta
                // source.
                var source = "Rastreamento.Coleta";
                var logName = "Erros";
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, logName);

                EventLog.WriteEntry(source, informacao, EventLogEntryType.Information);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Warning(string informacao, string source = null)
        {
            // message holds the event source name; unlike Error, failures here are not caught.
            var message = string.IsNullOrEmpty(source) ? "Rastreamento.Coleta" : source;
            var logName = "Erros";
            if (!EventLog.SourceExists(message))
                EventLog.CreateEventSource(message, logName);

            EventLog.WriteEntry(message, informacao, EventLogEntryType.Warning);
        }

        public void LogError(Exception exception)
        {
            Error(exception);
        }

        public void LogInfo(string informacao, Enum info)
        {
            // The cast throws InvalidCastException when info is not a TipoInfoLogger.
            Info(informacao, (TipoInfoLogger)info);
        }

        public void LogWarning(string informacao, string source = null)
        {
            Warning(informacao, source);
        }

        /// <summary>
        /// Calls InfoLog directly, bypassing the LogarInfo flags.
        /// </summary>
        public void LoginfoLog(string informacao, Enum info)
        {
            InfoLog(informacao, (TipoInfoLogger)info);
        }
    }
}
