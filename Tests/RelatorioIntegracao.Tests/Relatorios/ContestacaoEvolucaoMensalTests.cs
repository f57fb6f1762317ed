/*
 * Checks ContestacaoEvolucaoMensalController. For the reference date 15/03/2031 and evaluation
 * types 1, 3 and 5, each status row and the Total row must show their count in one month cell of
 * the grid. Index must open Params for an empty company list.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ContestacaoEvolucaoMensalTests
    {
        private readonly int empresa = Contestacoes.Semear();

        [Fact]
        public void CountsTheYearsContestationsPerMonthAndStatusAndTheRoutesNotEvaluated()
        {
            var html = Contestacoes.Grid(new ContestacaoEvolucaoMensalController().GetData(width: 800, mysql: Banco.Mysql, data: "15/03/2031",
                empresasRelatorio: Contestacoes.Lista(empresa), tipoAvaliacao: "[\"1\",\"3\",\"5\"]", setores: "[]"));

            // Four consecutive cells with only the third one filled. For example,
            // string.Format(marco, 1) expects 0, 0, 1, 0. The Total row expects 3, the sum of the
            // three status rows.
            var marco = "<td align=\"Center\">0</td><td align=\"Center\">0</td><td align=\"Center\">{0}</td><td align=\"Center\">0</td>";
            Assert.Contains("Rota contestada. Aguardando resposta.</td>" + string.Format(marco, 1), html);
            Assert.Contains("Rota aprovada.</td>" + string.Format(marco, 1), html);
            Assert.Contains("Aguardando avalia&#231;&#227;o.</td>" + string.Format(marco, 1), html);
            Assert.Contains(">Total</td>" + string.Format(marco, 3), html);
        }

        [Fact]
        public void ParamsFormOpensForACompanyListWithNoCompany()
        {
            var resultado = (System.Web.Mvc.ViewResult)new ContestacaoEvolucaoMensalController().Index(mysql: Banco.Mysql, Empresas: "[]");
            Assert.Equal("Params", resultado.ViewName);
        }
    }
}
