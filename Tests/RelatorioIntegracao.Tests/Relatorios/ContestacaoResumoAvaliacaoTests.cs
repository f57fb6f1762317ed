/*
 * Checks ContestacaoResumoAvaliacaoController in three ways: direct GetData calls and an HTTP PDF
 * export, both without a mysql argument, and the Params view for an empty company list. The Site
 * fixture serves the export request and returns the PDF's extracted text.
 */
using System;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    /// <summary>
    /// xUnit does not run classes of the same collection in parallel, and it injects the shared
    /// Site fixture into each class's constructor.
    /// </summary>
    [Collection("Site")]
    public class ContestacaoResumoAvaliacaoTests
    {
        private readonly Site site;
        private readonly int empresa = Contestacoes.Semear();

        public ContestacaoResumoAvaliacaoTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void TotalsTheRoutesForeseenRunAndEvaluatedThroughTheDefaultConnection()
        {
            var html = Contestacoes.Grid(new ContestacaoResumoAvaliacaoController().GetData(width: 800, datainicio: Contestacoes.Inicio,
                datafim: Contestacoes.Fim, empresasRelatorio: Contestacoes.Lista(empresa), setores: "[]"));

            // C01 on the 13 Mondays, Wednesdays and Fridays of March 2031, B02 on its 8 Tuesdays and Thursdays
            Assert.Contains("Previstos</td><td align=\"Center\" colspan=\"2\">21</td>", html);
            Assert.Contains("Realizados</td><td align=\"Center\" colspan=\"2\">3</td>", html);
            // The run percentage is 3 realized out of 21 foreseen, which is 14.28..., shown as
            // 14%.
            Assert.Contains("<td align=\"Center\" colspan=\"2\">14%</td>", html);
            Assert.Contains("<td align=\"Center\">Satisfat&#243;ria</td><td align=\"Center\">1</td>", html);
            Assert.Contains("<td align=\"Center\">Contestada</td><td align=\"Center\">2</td>", html);
            Assert.Contains("<td align=\"Center\">N&#227;o Avaliadas</td><td align=\"Center\">1</td>", html);
        }

        [Fact]
        public void ExportPdfReadsTheDefaultConnectionToo()
        {
            // The query string carries no mysql parameter. The company-list JSON is URI-escaped,
            // and %5B%5D is an escaped empty array.
            var texto = site.TextoDoPdf("ContestacaoResumoAvaliacao/ExportPdf?datainicio=" + Contestacoes.Inicio + "&datafim=" + Contestacoes.Fim +
                "&empresasRelatorio=" + Uri.EscapeDataString(Contestacoes.Lista(empresa)) + "&setores=%5B%5D&tipoAvaliacao=%5B%5D", "-layout");

            // With the "-layout" option, the label and its count stay on one line, separated by
            // spaces and followed by a newline.
            Assert.Matches(@"Não Avaliadas +1\n", texto);
        }

        [Fact]
        public void ParamsFormOpensForACompanyListWithNoCompany()
        {
            var resultado = (System.Web.Mvc.ViewResult)new ContestacaoResumoAvaliacaoController().Index(mysql: Banco.Mysql, Empresas: "[]");
            Assert.Equal("Params", resultado.ViewName);
        }
    }
}
