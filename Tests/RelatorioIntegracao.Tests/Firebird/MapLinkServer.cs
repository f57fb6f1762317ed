using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RelatorioIntegracao.Tests.Firebird
{
    // The MapLink stand-in (stubs/MapLink) at MAPLINK_SOCKET_SERVER:MAPLINK_SOCKET_PORT of App.config, where the geocode helpers
    // look for it: the one run/start.sh starts (port 9321) when it answers there, else MapLink.exe (copied beside the tests by
    // the project reference) started on that port once for the test run. (The port cannot be moved for the
    // helpers: under Mono, WebConfigurationManager.AppSettings is a new read-only copy of the config file at every call.)
    public class MapLinkServer : IDisposable
    {
        /// <summary>
        /// Static, so fixtures of several classes built at once take turns; a later one finds the
        /// server answering and returns.
        /// </summary>
        static readonly object Trava = new object();
        /// <summary>
        /// Stays null when a server that was already running answered.
        /// </summary>
        static Process processo;

        public MapLinkServer()
        {
            Iniciar();
        }

        // One server for the whole run (the report tests of several classes and the site's tests run at once), stopped
        // when the run ends.
        public static void Iniciar()
        {
            lock (Trava)
            {
                var host = ConfigurationManager.AppSettings["MAPLINK_SOCKET_SERVER"];
                var porta = int.Parse(ConfigurationManager.AppSettings["MAPLINK_SOCKET_PORT"]);
                // A server already listening on the port is reused rather than starting a second
                // one there.
                if (Responde(host, porta)) return;

                // (the test assembly itself runs from a shadow copy: MapLink.exe and enderecos.csv are in the AppDomain's base folder)
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapLink.exe");
                // The path is quoted so a folder with spaces still reaches mono as one argument.
                processo = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + porta) { UseShellExecute = false, RedirectStandardOutput = true });
                // Redirected output is drained by an empty handler so the child never blocks on a
                // full pipe.
                processo.OutputDataReceived += (s, e) => { };
                processo.BeginOutputReadLine();
                // Killed only when the test AppDomain unloads; Dispose leaves it running for the
                // other classes.
                AppDomain.CurrentDomain.DomainUnload += (s, e) => { if (!processo.HasExited) processo.Kill(); };
                // Up to 100 tries 100 ms apart, about 10 seconds.
                for (int i = 0; i < 100 && !Responde(host, porta); i++) Thread.Sleep(100);
                if (!Responde(host, porta)) throw new InvalidOperationException("the MapLink stand-in did not answer on " + host + ":" + porta);
            }
        }

        // Speaks the protocol once (a waypoint in Praça da Sé): true if a MapLink server answers there.
        static bool Responde(string host, int porta)
        {
            try
            {
                using (var client = new TcpClient(host, porta))
                {
                    var stream = client.GetStream();
                    var wp = "-23.55,-46.63";
                    // "End", two fields padded to 16 characters, the payload length in five
                    // digits, then the payload: here "-23.55,-46.63" is 13 characters, so "00013".
                    var pedido = Encoding.ASCII.GetBytes("End" + "Teste".PadRight(16) + "1".PadRight(16) + wp.Length.ToString("00000") + wp);
                    stream.Write(pedido, 0, pedido.Length);
                    // A read waiting longer than 2 s throws and counts as no answer.
                    stream.ReadTimeout = 2000;
                    var resposta = new byte[256];
                    // Only the first read, up to 256 bytes, is checked for the "End{" reply.
                    return Encoding.ASCII.GetString(resposta, 0, stream.Read(resposta, 0, 256)).StartsWith("End{");
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Nothing to stop here: the process lives for the whole run.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
