/*
 * Checks ContestacaoSinteticoController in four ways. GetData counts contestations per status for
 * the seeded company. LoadOperacoes and LoadSetores return the form's option lists as JSON.
 * ExportPdf is requested right after another report's export. Index opens Params for an empty
 * company list. Itens unwraps a JsonResult into the named SelectListItem array, so the lists can
 * be compared by their text.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    [Collection("Site")]
    public class ContestacaoSinteticoTests
    {
        private readonly Site site;
        private readonly int empresa = Contestacoes.Semear();

        public ContestacaoSinteticoTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void CountsTheContestationsPerStatusAndTheRoutesRunWithoutOne()
        {
            var html = Contestacoes.Grid(new ContestacaoSinteticoController().GetData(width: 800, mysql: Banco.Mysql, datainicio: Contestacoes.Inicio, datafim: Contestacoes.Fim,
                empresasRelatorio: Contestacoes.Lista(empresa), tipoAvaliacao: "[\"1\",\"3\",\"5\"]", setores: "[]", operacoes: "[]"));

            Assert.Contains("Aguardando resposta.</td><td align=\"Center\">1</td>", html);
            Assert.Contains("Rota aprovada.</td><td align=\"Center\">1</td>", html);
            Assert.Contains("Aguardando avalia&#231;&#227;o.</td><td align=\"Center\">1</td>", html);
            // The Periodo row is the sum of the three status rows: 1 + 1 + 1 = 3.
            Assert.Contains("Periodo</td><td align=\"Center\">3</td>", html);
        }

        [Fact]
        public void LoadsTheCompanysOperationsAndTheSectorsRunUnderThemInThePeriod()
        {
            var controller = new ContestacaoSinteticoController();
            var operacoes = Itens(controller.LoadOperacoes(mysql: Banco.Mysql, empresasRelatorio: Contestacoes.Lista(empresa)), "operacoes");
            // Sorting by text keeps the assertion independent of the order in which the controller
            // returns the operations.
            Assert.Equal(new[] { "Coleta " + empresa, "Varricao " + empresa }, operacoes.Select(o => o.Text).OrderBy(t => t));
            var coleta = operacoes.First(o => o.Text.StartsWith("Coleta")).Value;

            // Runs the sector query for a given operations filter and period, and returns the
            // sorted option texts so expected arrays can be written alphabetically.
            Func<string, string, string, string[]> setores = (ops, inicio, fim) => Itens(controller.LoadSetores(mysql: Banco.Mysql,
                empresasRelatorio: Contestacoes.Lista(empresa), operacoes: ops, datainicio: inicio, datafim: fim), "setores").Select(s => s.Text).OrderBy(t => t).ToArray();
            // Restricting to the Coleta operation leaves only C01, while an empty operations array
            // returns both sectors. The April 2031 period returns none.
            Assert.Equal(new[] { "C01 - Centro " + empresa }, setores(Contestacoes.Lista(coleta), Contestacoes.Inicio, Contestacoes.Fim));
            Assert.Equal(new[] { "B02 - Bairro " + empresa, "C01 - Centro " + empresa }, setores("[]", Contestacoes.Inicio, Contestacoes.Fim));
            Assert.Empty(setores("[]", "01/04/2031", "30/04/2031"));
        }

        [Fact]
        public void ExportPdfWritesTheFileAnotherReportHasJustWritten()
        {
            var filtros = "?mysql=" + Banco.Mysql + "&datainicio=" + Contestacoes.Inicio + "&datafim=" + Contestacoes.Fim + "&empresasRelatorio=" +
                Uri.EscapeDataString(Contestacoes.Lista(empresa)) + "&setores=%5B%5D&operacoes=%5B%5D&tipoAvaliacao=%5B%5D";
            // The response is discarded. This call only ensures the other report has exported just
            // before, so the next export must still yield the Sintetico heading and counts.
            site.Get("ContestacaoResumoAvaliacao/ExportPdf" + filtros);
            var texto = site.TextoDoPdf("ContestacaoSintetico/ExportPdf" + filtros, "-layout");
            Assert.Contains("Contestação - Resumo", texto);
            Assert.Matches(@"Rota aprovada\.\s+1", texto);
        }

        private static SelectListItem[] Itens(JsonResult resultado, string lista)
        {
            // JsonResult.Data is typed as object, so a JSON round trip turns its properties into
            // dictionary keys. A missing key throws KeyNotFoundException.
            return JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, SelectListItem[]>>(JsonConvert.SerializeObject(resultado.Data))[lista];
        }

        [Fact]
        public void ParamsFormOpensForACompanyListWithNoCompany()
        {
            var resultado = (System.Web.Mvc.ViewResult)new ContestacaoSinteticoController().Index(mysql: Banco.Mysql, Empresas: "[]");
            Assert.Equal("Params", resultado.ViewName);
        }
    }
}
