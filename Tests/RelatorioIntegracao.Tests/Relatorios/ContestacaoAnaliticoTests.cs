/*
 * Checks ContestacaoAnaliticoController.GetData against the seeded contestations, including how
 * the tipoAvaliacao filter changes which routes appear, and that Index opens the Params view for
 * an empty company list. The Grid helper fixes every other argument, so each test varies only the
 * evaluation-type filter, given as a JSON array of strings.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ContestacaoAnaliticoTests
    {
        private readonly int empresa = Contestacoes.Semear();

        /// <summary>
        /// Renders the report for the seeded company and period, with no sector filter, and returns
        /// the grid HTML.
        /// </summary>
        private string Grid(string tipoAvaliacao)
        {
            return Contestacoes.Grid(new ContestacaoAnaliticoController().GetData(width: 800, mysql: Banco.Mysql, datainicio: Contestacoes.Inicio,
                datafim: Contestacoes.Fim, empresasRelatorio: Contestacoes.Lista(empresa), tipoAvaliacao: tipoAvaliacao, setores: "[]"));
        }

        [Fact]
        public void ListsEachContestedRouteWithTheEvaluationTheAnswerAndTheFinalStatus()
        {
            var html = Grid("[]");
            // Unlike the Prefeitura variant, the leading cells carry rowspan 1, and the answer and
            // final-status columns include date and time cells, so the full cell sequence must
            // match contiguously.
            Assert.Contains(">03-03-2031</td><td align=\"Center\" rowspan=\"1\">C01</td><td align=\"Left\" rowspan=\"1\">AG1</td><td align=\"Left\" rowspan=\"1\">Centro " + empresa
                + "</td><td align=\"Center\" rowspan=\"1\">V" + empresa + "</td><td align=\"Left\" rowspan=\"1\">M1 Joao</td><td align=\"Left\">Ponto n&#227;o coletado</td><td align=\"Left\">Fiscal " + empresa
                + "</td><td align=\"Center\">03-03-2031 10:00:00</td><td align=\"Left\">Rua fechada</td><td align=\"Left\">Rua bloqueada</td><td align=\"Left\">Encarregado " + empresa
                + "</td><td align=\"Center\">03-03-2031 15:30:00</td><td align=\"Left\">Rota aprovada.</td><td align=\"Left\">Fiscal " + empresa + "</td><td align=\"Center\">04-03-2031 09:00:00</td>", html);
            Assert.Contains(">04-03-2031</td><td align=\"Center\" rowspan=\"1\">B02<", html);
        }

        [Fact]
        public void FiltersByEvaluationTypeAndAddsTheRoutesRunWithoutContestationAsNotEvaluated()
        {
            // With only type "1" selected, the contested C01 route drops out while B02 stays.
            var html = Grid("[\"1\"]");
            Assert.DoesNotContain(">C01<", html);
            Assert.Contains(">B02<", html);

            html = Grid("[\"1\",\"3\",\"5\"]");
            // Splitting on the marker yields one more piece than there are matches, so Length - 1
            // equal to 3 means exactly three route rows once types 1, 3 and 5 are selected. One of
            // them is the C01 run on 05-03-2031.
            Assert.Equal(3, html.Split(new[] { "rowspan=\"1\">AG" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains(">05-03-2031</td><td align=\"Center\" rowspan=\"1\">C01<", html);
        }

        [Fact]
        public void ParamsFormOpensForACompanyListWithNoCompany()
        {
            var resultado = (System.Web.Mvc.ViewResult)new ContestacaoAnaliticoController().Index(mysql: Banco.Mysql, Empresas: "[]");
            Assert.Equal("Params", resultado.ViewName);
        }
    }
}
