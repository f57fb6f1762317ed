/*
 * Checks the per-member TFS history: one page per person with each sprint's capacity, executed
 * points, returns and points lost. The finished Sprint 0, which has only an unfinished task, is
 * left out.
 */
using RelatorioIntegracao.Controllers;
using Xunit;
using static RelatorioIntegracao.Tests.Relatorios.Tfs;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TfsHistoricoPorMembroTests
    {
        private readonly Tfs t = new Tfs();

        [Fact]
        public void GivesEachMemberTheirSprintsLeavingOutFinishedOnesWithNothingDone()
        {
            var texto = Texto(new TfsHistoricoPorMembroController().Index(mysql: Banco.Mysql, filtros: t.Filtro(), width: 800));

            // Ana's Sprint 1 executes 5 + 2 gained = 7 of 10 (70%), with T2 as one return losing 1
            // point. Her Sprint 2 executes 4 of 10 (40%) with no returns.
            Assert.Contains("#Projeto " + t.M + "/Ana " + t.M + "|Sprint|Capacidade|Executado|Total executado (%)|R1/Sprint 1|" + N(10) + "|" + N(7) + "|" + N(70) +
                "|R1/Sprint 2|" + N(10) + "|" + N(4) + "|" + N(40) + "|Sprint|Devoluções|Pontos Perdidos|R1/Sprint 1|1|" + N(1) + "|R1/Sprint 2|0|" + N(0) + "|", texto);
            // Bruno executes 6 of 8, which is 75%.
            Assert.Contains("#Projeto " + t.M + "/Bruno " + t.M + "|Sprint|Capacidade|Executado|Total executado (%)|R1/Sprint 1|" + N(8) + "|" + N(6) + "|" + N(75) + "|Sprint|", texto);
            Assert.DoesNotContain("Sprint 0", texto);
        }
    }
}
