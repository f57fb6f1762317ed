/*
 * Checks through the shared "Site" fixture that unknown paths, one and two segments deep, both
 * render the page titled as unavailable.
 */
using System.Net;
using RelatorioIntegracao.Tests.Relatorios;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    [Collection("Site")]
    public class ErrorControllerTests
    {
        private readonly Site site;

        public ErrorControllerTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void AnUnknownAddressShowsTheNotFoundView()
        {
            Assert.Contains("<title>Relatório indisponível</title>", site.Get("NaoExiste"));
            Assert.Contains("<title>Relatório indisponível</title>", site.Get("Visitas/NaoExiste"));
        }
    }
}
