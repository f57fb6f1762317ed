/*
 * Checks that VisitasVeiculoController.Index, given the company as a bracketed list string and the
 * filters from VisitasTests.DoDia15, returns a view model with one page per vehicle and none whose
 * title holds outraEmpresa's company. Each page's grid HTML is decoded and searched for the client
 * and reference lines and for the visit count and time-spent totals.
 */
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class VisitasVeiculoTests
    {
        private readonly Frota frota = new Frota(VisitasTests.Visitas);
        private readonly Frota outraEmpresa = new Frota(VisitasTests.Visitas);

        [Fact]
        public void GroupsTheCompanysVisitsOfTheDayByVehicleWithCountAndTimeSpent()
        {
            var model = (IBaseViewModel)((ViewResult)new VisitasVeiculoController().Index(mysql: Banco.Mysql, filtros: VisitasTests.DoDia15(),
                Empresas: "[" + frota.Empresa + "]")).Model;

            // Maps each page title to its grid HTML with entities decoded, so accented text such
            // as "Número" matches literally; ToDictionary throws if two pages share a title.
            var paginas = model.getPages().ToDictionary(p => p.Title, p => WebUtility.HtmlDecode(p.getGridHtml().ToHtmlString()));
            Assert.DoesNotContain(paginas.Keys, t => t.Contains(outraEmpresa.Empresa.ToString()));
            // The space after the identifier keeps a title like "Veículo: 1 " from also matching
            // "Veículo: 12 ", which Single would reject as a second match.
            var v1 = paginas.Single(p => p.Key.StartsWith("Veículo: " + frota.V1 + " ")).Value;
            Assert.Contains("Cliente: Cliente A " + frota.Empresa + " - Rua X, 10 Cidade - SP", v1);
            Assert.Contains("Referência: Referência B " + frota.Empresa + " - Av Y, 20 Cidade - SP", v1);
            Assert.Contains("Número de Visitas: 2 - Tempo de Permanência: 02:30:00", v1);
            var v2 = paginas.Single(p => p.Key.StartsWith("Veículo: " + frota.V2 + " ")).Value;
            Assert.Contains("Número de Visitas: 1 - Tempo de Permanência: 00:15:00", v2);
        }
    }
}
