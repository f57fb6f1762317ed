/*
 * Checks the last-stop report for one Frota company. The SQL given to Frota stores a stop 5 hours
 * ago for @v1 and 30 hours ago for @v2, both at reference @r1, with {0} for the company.
 */
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class UltimaParadaTests
    {
        private readonly Frota frota = new Frota(@"INSERT INTO veiculos_ultima_parada (codigoveiculo, codigoempresa, datahora, latitude, longitude, codigoclientereferencia)
            VALUES (@v1, {0}, NOW() - INTERVAL 5 HOUR, 0, 0, @r1), (@v2, {0}, NOW() - INTERVAL 30 HOUR, 0, 0, @r1);");

        [Fact]
        public void ListsTheCompanysVehiclesStoppedForMoreThanTheHoursByReference()
        {
            // Keeps only stops longer than 10 hours, which leaves V2's 30-hour stop.
            var filtros = "[{\"CAMPO\":\"horasParado\",\"OPERADOR\":\"maior\",\"VALOR1\":\"10\",\"VALOR2\":\"\",\"NOME\":\"Horas\"}]";
            var model = (IBaseViewModel)((ViewResult)new UltimaParadaController().Index(mysql: Banco.Mysql, filtros: filtros, Empresas: "[" + frota.Empresa + "]")).Model;

            var pagina = model.getPages().Single();
            Assert.Equal("Referência: Cliente A " + frota.Empresa, pagina.Title);
            var html = pagina.getGridHtml().ToHtmlString();
            // The grid HTML encodes non-ASCII letters, so ã is expected as &#227;.
            Assert.Contains("<td>V2-" + frota.Empresa + "</td><td>Caminh&#227;o Dois</td><td>P2" + frota.Empresa + "</td>", html);
            // 30 hours is shown as 1 day and 6 hours. The text after that is not matched, since
            // NOW() moves between insert and query.
            Assert.Contains("<td>1 dias 6 horas ", html);
            Assert.DoesNotContain("V1-" + frota.Empresa, html);
        }
    }
}
