using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ContestacaoResumoAvaliacaoTests
    {
        private readonly int empresa = Contestacoes.Semear();

        [Fact]
        public void TotalsTheRoutesForeseenRunAndEvaluatedThroughTheDefaultConnection()
        {
            var html = Contestacoes.Grid(new ContestacaoResumoAvaliacaoController().GetData(width: 800, datainicio: Contestacoes.Inicio,
                datafim: Contestacoes.Fim, empresasRelatorio: Contestacoes.Lista(empresa), setores: "[]"));

            // C01 on the 13 Mondays, Wednesdays and Fridays of March 2031, B02 on its 8 Tuesdays and Thursdays
            Assert.Contains("Previstos</td><td align=\"Center\" colspan=\"2\">21</td>", html);
            Assert.Contains("Realizados</td><td align=\"Center\" colspan=\"2\">3</td>", html);
            Assert.Contains("<td align=\"Center\" colspan=\"2\">14%</td>", html);
            Assert.Contains("<td align=\"Center\">Satisfat&#243;ria</td><td align=\"Center\">1</td>", html);
            Assert.Contains("<td align=\"Center\">Contestada</td><td align=\"Center\">2</td>", html);
            Assert.Contains("<td align=\"Center\">N&#227;o Avaliadas</td><td align=\"Center\">1</td>", html);
        }
    }
}
