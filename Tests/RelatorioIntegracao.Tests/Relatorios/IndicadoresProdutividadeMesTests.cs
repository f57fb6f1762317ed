/*
 * Seeds monthly collection summaries and checks that the productivity report places the chosen
 * month of macro sector NORTE beside its historical mean.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class IndicadoresProdutividadeMesTests
    {
        private readonly Coletas coletas = new Coletas();

        [Fact]
        public void ComparesTheMonthOfTheChosenMacroSectorsWithTheMeanOfThePreviousMonths()
        {
            // An empty sql_mode turns off strict mode for the session, so the columns this insert
            // leaves out take implicit defaults instead of raising an error.
            Banco.Executar(string.Format(@"SET SESSION sql_mode = ''; INSERT INTO resumo_mensal_indicadores_coleta (macro_setor, mes, ano, codigoempresa, producao_total, tempo_total, km_total, quantidade_total_viagens)
                VALUES ('NORTE', 3, 2025, {0}, 120, 43200, 120, 10), ('NORTE', 2, 2025, {0}, 100, 43200, 100, 8), ('NORTE', 1, 2025, {0}, 999, 0, 0, 0), ('SUL', 3, 2025, {0}, 50, 0, 0, 0);", coletas.Empresa));

            var html = Coletas.Html(new IndicadoresProdutividadeMesController().GetData(mysql: Banco.Mysql, Empresas: coletas.Empresas,
                macros: "NORTE", mesano: "03/2025", mediaHistorica: "1"));

            // The mean shown is February's 100 alone; January's 999 and SUL's 50 stay out of it.
            Assert.Contains("(ton)</td>" + Coletas.Celulas("center", 120, 100), html);
            Assert.Contains("Viagens</td>" + Coletas.Celulas("center", 10, 8), html);
        }
    }
}
