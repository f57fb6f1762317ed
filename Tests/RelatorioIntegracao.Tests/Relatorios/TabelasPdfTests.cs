using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // The exports' PDF tables read as a browser shows the HTML the reports hand over: each row's cells on one line of
    // pdftotext's layout, none taken by the row below.
    [Collection("Site")]
    public class TabelasPdfTests
    {
        private readonly Site site;

        public TabelasPdfTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void ARowShorterThanItsTableKeepsTheRowsAfterIt()
        {
            var empresa = Contestacoes.Semear();
            // %5B%5D is an escaped "[]", an empty JSON list for both filters.
            var parametros = "/ExportPdf?mysql=" + Banco.Mysql + "&datainicio=" + Contestacoes.Inicio + "&datafim=" + Contestacoes.Fim +
                "&empresasRelatorio=" + Uri.EscapeDataString(Contestacoes.Lista(empresa)) + "&setores=%5B%5D&tipoAvaliacao=%5B%5D";

            // a spacer row of 2 of the table's 3 columns, then a rowspan of 3 rows
            Assert.Matches(@"Não Avaliadas +1\n", site.TextoDoPdf("ContestacaoResumoAvaliacao" + parametros, "-layout"));
            // B02's contestation has no final evaluation: 8 of the table's 11 cells
            Assert.Matches("04-03-2031 +B02 +AG2 +Bairro " + empresa, site.TextoDoPdf("ContestacaoAnaliticoPrefeitura" + parametros, "-layout"));
        }

        [Fact]
        public void ARowspanEndsWithItsRowGroup()
        {
            var coletas = new Coletas();
            // An empty sql_mode lets MySQL fill the columns this insert leaves out with implicit
            // defaults instead of refusing the rows.
            Banco.Executar(string.Format(@"SET SESSION sql_mode = ''; INSERT INTO resumo_mensal_indicadores_coleta (macro_setor, mes, ano, codigoempresa, producao_total, tempo_total, km_total, quantidade_total_viagens)
                VALUES ('NORTE', 3, 2025, {0}, 120, 43200, 120, 10), ('NORTE', 2, 2025, {0}, 100, 43200, 100, 8);", coletas.Empresa));
            var consulta = "?mysql=" + Banco.Mysql + "&Empresas=" + Uri.EscapeDataString(coletas.Empresas);
            site.Get("IndicadoresProdutividadeMes" + consulta);
            var pagina = site.Get("IndicadoresProdutividadeMes/GetData" + consulta + "&macros=NORTE&mesano=03/2025&mediaHistorica=1&requisicao=URL_APLICACAO");

            // the header cells span 2 rows of the one-row thead
            var link = WebUtility.HtmlDecode(Regex.Match(pagina, "<a href=\"([^\"]+)\" class=\"pdf\"").Groups[1].Value);
            // Only the path and query are kept, so the request goes to the test site's own port
            // whatever host the link names.
            Assert.Matches(@"Produção Total \(ton\) +120 +100\s", site.TextoDoPdf(new Uri(link).PathAndQuery, "-layout"));
        }
    }
}
