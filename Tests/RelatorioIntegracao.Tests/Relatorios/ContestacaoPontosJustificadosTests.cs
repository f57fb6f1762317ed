/*
 * Checks ContestacaoPontosJustificadosController. GetData, called with no mysql argument, must
 * list the justified point of the seeded C01 contestation. Index must open Params for an empty
 * company list.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ContestacaoPontosJustificadosTests
    {
        private readonly int empresa = Contestacoes.Semear();

        [Fact]
        public void ListsThePointsTheAnswersJustifiedThroughTheDefaultConnection()
        {
            var html = Contestacoes.Grid(new ContestacaoPontosJustificadosController().GetData(width: 800, datainicio: Contestacoes.Inicio,
                datafim: Contestacoes.Fim, empresasRelatorio: Contestacoes.Lista(empresa), setores: "[]"));

            // The date in this grid uses slashes rather than the dashes of the analytic reports,
            // and the row includes an address cell.
            Assert.Contains("<td align=\"Left\">03/03/2031</td><td align=\"Center\">C01</td><td align=\"Left\">AG1</td><td align=\"Left\">Centro " + empresa
                + "</td><td align=\"Center\">Rua A, 10</td><td align=\"Left\">Rua bloqueada</td><td align=\"Left\">Portao fechado</td><td align=\"Left\">Encarregado " + empresa + "</td>", html);
            // B02 must not appear anywhere in the HTML, so its seeded contestation yields no
            // listed point in this report.
            Assert.DoesNotContain("B02", html);
        }

        [Fact]
        public void ParamsFormOpensForACompanyListWithNoCompany()
        {
            var resultado = (System.Web.Mvc.ViewResult)new ContestacaoPontosJustificadosController().Index(mysql: Banco.Mysql, Empresas: "[]");
            Assert.Equal("Params", resultado.ViewName);
        }
    }
}
