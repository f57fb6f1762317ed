using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // The site as run/start.sh starts it (fastcgi-mono-server4 behind nginx), for the jobs that need a request:
    // the PDF and Excel exports write under the web root through HttpContext.
    public class Site : IDisposable
    {
        // the port of the site's own address (Web.config's URL_APLICACAO), which the exports name in the files they write
        // (IndicadoresProdutividadeMes prints its icons from there); a site started there by run/start.sh gives way
        public static readonly int Porta = int.Parse(Environment.GetEnvironmentVariable("TEST_SITE_PORT") ?? "8080");
        public readonly string Raiz;

        public Site()
        {
            // Walks up from the test binaries to the directory holding run/start.sh. If no
            // ancestor has it, pasta becomes null and the loop throws.
            var pasta = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(pasta.FullName, "run", "start.sh")))
                pasta = pasta.Parent;
            Raiz = pasta.FullName;
            Firebird.MapLinkServer.Iniciar();   // the tests' MapLink holds its port, the one run/start.sh would start gives way
            // With no argument, start.sh starts the site. Dispose passes "stop".
            Executar("");
        }

        public string WebRoot { get { return Path.Combine(Raiz, "004_RelatorioIntegracao"); } }

        public string Get(string caminho)
        {
            // UTF-8 so the accented text of the pages decodes as written.
            using (var cliente = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return cliente.DownloadString("http://127.0.0.1:" + Porta + "/" + caminho.TrimStart('/'));
        }

        // The text of the PDF an export action wrote under the site (the action answers its address), as pdftotext reads it.
        public string TextoDoPdf(string exportacao, string opcoes = "")
        {
            var url = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(Get(exportacao));
            // Resolving against a base accepts both relative and absolute addresses. The unescaped
            // path then names the file on disk under the web root.
            var arquivo = Path.Combine(WebRoot, Uri.UnescapeDataString(new Uri(new Uri("http://127.0.0.1/"), url).AbsolutePath).TrimStart('/'));
            // The "-" argument makes pdftotext write the text to standard output.
            return Process.Start(new ProcessStartInfo("pdftotext", opcoes + " \"" + arquivo + "\" -") { UseShellExecute = false, RedirectStandardOutput = true })
                .StandardOutput.ReadToEnd();
        }

        public void Dispose()
        {
            Executar("stop");
        }

        private void Executar(string argumento)
        {
            var info = new ProcessStartInfo("bash", "run/start.sh " + argumento) { WorkingDirectory = Raiz, UseShellExecute = false };
            // start.sh receives the port through PORT, so the site listens where Get sends its
            // requests.
            info.EnvironmentVariables["PORT"] = Porta.ToString();
            using (var processo = Process.Start(info))
            {
                processo.WaitForExit();
                // A failed start or stop fails the whole collection's fixture.
                Assert.Equal(0, processo.ExitCode);
            }
        }
    }

    /// <summary>
    /// Test classes in the "Site" collection share one Site. It is started once before their tests
    /// and stopped after the last one.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
