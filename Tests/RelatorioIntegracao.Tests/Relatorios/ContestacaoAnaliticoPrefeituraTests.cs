/*
 * Checks ContestacaoAnaliticoPrefeituraController in two ways. GetData, run over the seeded period
 * for one company, must render each contested route as a row of grid cells. Index must open the
 * Params view when the company list is empty. xUnit builds a new instance for each test, so
 * Contestacoes.Semear runs once per test, and the number it returns is built into the expected
 * sector, inspector and foreman names.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ContestacaoAnaliticoPrefeituraTests
    {
        private readonly int empresa = Contestacoes.Semear();

        [Fact]
        public void ListsEachContestedRouteWithTheInspectorTheCompanyAndTheFinalEvaluation()
        {
            var html = Contestacoes.Grid(new ContestacaoAnaliticoPrefeituraController().GetData(width: 800, mysql: Banco.Mysql, datainicio: Contestacoes.Inicio,
                datafim: Contestacoes.Fim, empresasRelatorio: Contestacoes.Lista(empresa), tipoAvaliacao: "[]", setores: "[]"));

            // The whole run of cells must appear in exactly this order and alignment, with
            // accented text HTML-encoded. The leading '>' anchors the match at the end of the tag
            // that opens the date cell.
            Assert.Contains(">03-03-2031</td><td align=\"Center\">C01</td><td align=\"Left\">AG1</td><td align=\"Left\">Centro " + empresa
                + "</td><td align=\"Left\">Ponto n&#227;o coletado</td><td align=\"Left\">Fiscal " + empresa + "</td><td align=\"Left\">Rua fechada</td><td align=\"Left\">Encarregado " + empresa
                + "</td><td align=\"Left\">Rota aprovada.</td><td align=\"Left\">Fiscal " + empresa + "</td><td align=\"Left\">Aceito</td>", html);
            Assert.Contains(">04-03-2031</td><td align=\"Center\">B02</td><td align=\"Left\">AG2</td><td align=\"Left\">Bairro " + empresa + "</td><td align=\"Left\">Lixo na calcada</td>", html);
        }

        [Fact]
        public void ParamsFormOpensForACompanyListWithNoCompany()
        {
            // The cast throws if Index returns any other ActionResult type, which fails the test
            // before the view name is checked.
            var resultado = (System.Web.Mvc.ViewResult)new ContestacaoAnaliticoPrefeituraController().Index(mysql: Banco.Mysql, Empresas: "[]");
            Assert.Equal("Params", resultado.ViewName);
        }
    }
}
