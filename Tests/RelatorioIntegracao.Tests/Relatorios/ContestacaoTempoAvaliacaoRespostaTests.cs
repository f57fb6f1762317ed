/*
 * Tests the contestation report's response-time filter. Data seeded through Contestacoes.Semear is
 * rendered by GetData as grid HTML for that one company, and the tests check which routes pass a
 * given minimum number of hours. A second test checks that Index opens the Params view when the
 * company list is empty.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ContestacaoTempoAvaliacaoRespostaTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test seeds its own data; the
        /// returned number is the company that every query here filters on.
        /// </summary>
        private readonly int empresa = Contestacoes.Semear();

        /// <summary>
        /// Calls GetData with the fixed period and an empty sector list "[]", changing only the
        /// minimum response time, and returns the grid HTML that Contestacoes.Grid extracts.
        /// </summary>
        private string Grid(string temporesposta)
        {
            return Contestacoes.Grid(new ContestacaoTempoAvaliacaoRespostaController().GetData(width: 800, mysql: Banco.Mysql, datainicio: Contestacoes.Inicio,
                datafim: Contestacoes.Fim, empresasRelatorio: Contestacoes.Lista(empresa), setores: "[]", temporesposta: temporesposta));
        }

        [Fact]
        public void ShowsTheRoutesAnsweredInAtLeastTheGivenHoursWithTheTimeTheAnswerTook()
        {
            // With a 5-hour minimum, route C01 (evaluated at 10:00, answered at 15:30) appears
            // with an elapsed time of 5:30, and B02 must not appear.
            var html = Grid("5");
            Assert.Contains(">03/03/2031</td><td align=\"Center\" rowspan=\"1\">C01</td><td align=\"Left\" rowspan=\"1\">AG1</td><td align=\"Left\" rowspan=\"1\">Centro " + empresa
                + "</td><td align=\"Left\">Fiscal " + empresa + "</td><td align=\"Center\">03-03-2031 10:00:00</td><td align=\"Left\">Ponto n&#227;o coletado</td><td align=\"Left\">Encarregado " + empresa
                + "</td><td align=\"Center\">03-03-2031 15:30:00</td><td align=\"Left\">Rua fechada</td><td align=\"center\">5:30</td>", html);
            Assert.DoesNotContain("B02", html);

            // At 6 hours C01 drops out because its 5:30 is below the minimum, so the threshold is
            // a lower bound.
            Assert.DoesNotContain("C01", Grid("6"));
        }

        [Fact]
        public void ParamsFormOpensForACompanyListWithNoCompany()
        {
            var resultado = (System.Web.Mvc.ViewResult)new ContestacaoTempoAvaliacaoRespostaController().Index(mysql: Banco.Mysql, Empresas: "[]");
            Assert.Equal("Params", resultado.ViewName);
        }
    }
}
