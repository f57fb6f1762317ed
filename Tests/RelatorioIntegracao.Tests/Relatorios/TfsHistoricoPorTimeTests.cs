/*
 * Checks the team-wide TFS history: capacity, executed points and returns per sprint, with Sprint
 * 0 omitted.
 */
using RelatorioIntegracao.Controllers;
using Xunit;
using static RelatorioIntegracao.Tests.Relatorios.Tfs;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TfsHistoricoPorTimeTests
    {
        private readonly Tfs t = new Tfs();

        [Fact]
        public void ListsTheSprintsOfTheProjectLeavingOutFinishedOnesWithNothingDone()
        {
            var texto = Texto(new TfsHistoricoPorTimeController().Index(mysql: Banco.Mysql, filtros: t.Filtro(), width: 800));

            // Sprint 1 is Ana's 7 plus Bruno's 6 = 13 of 20 (65%). Sprint 2 is 4 of 10 (40%).
            Assert.Contains("|R1/Sprint 1|" + N(20) + "|" + N(13) + "|" + N(65) + "|R1/Sprint 2|" + N(10) + "|" + N(4) + "|" + N(40) + "|", texto);
            Assert.Contains("|Devoluções|R1/Sprint 1|1|R1/Sprint 2|0|", texto);
            Assert.DoesNotContain("Sprint 0", texto);
        }
    }
}
