/*
 * Checks the production map report on the shared Coletas data for March 2025. Mapa calls the
 * controller's GetData for vehicles 1 and 2 with a chosen sector list and renders the result to
 * HTML. The test then looks for whole rows of cells in that HTML.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class MapaDeProducaoTests
    {
        private readonly Coletas coletas = new Coletas();

        private string Mapa(string setores)
        {
            // Vehicles go in as a JSON array of Coletas codes. Group-control and macro-sector
            // filters stay empty, so only the sector list narrows the rows.
            return Coletas.Html(new MapaDeProducaoController().GetData(width: 1000, mysql: Banco.Mysql, Empresas: coletas.Empresas, datainicio: "01/03/2025", datafim: "31/03/2025",
                veiculos: "[\"" + coletas.Codigo(1) + "\",\"" + coletas.Codigo(2) + "\"]", setores: setores, grupoControle: "[]", macroSetores: "[]"));
        }

        [Fact]
        public void TotalsEachVehiclesWeighingsFuelKmAndHoursOfThePeriod()
        {
            // VT1 weighed 4,5 t and 7,5 t and took 120,5 l on March 3rd; VT2 ran sectors B and C on two days without weighings
            Assert.Contains(Coletas.Celulas("Center", "VT1-" + coletas.Empresa, 2, 12m.ToString("0.00"), 30.25m.ToString("0.00"), 50.5m.ToString("0.00"), "08:00:00", "10:00:00", 1, 120.5m.ToString("0.00"), "Grupo " + coletas.Empresa), Mapa("[]"));

            // With sector 3 as the only filter, no VT1 cell may remain, so the sector filter drops
            // vehicles and not just their totals.
            var setorC = Mapa("[\"" + coletas.Codigo(3) + "\"]");
            Assert.Contains(Coletas.Celulas("Center", "VT2-" + coletas.Empresa, 0, 0m.ToString("0.00"), 6m.ToString("0.00"), 8m.ToString("0.00"), "02:00:00", "03:00:00", 1), setorC);
            Assert.DoesNotContain("VT1-", setorC);
        }
    }
}
