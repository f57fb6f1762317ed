/*
 * Checks the TFS sprint summary, called once with a width and once with the width left to its
 * default.
 */
using RelatorioIntegracao.Controllers;
using Xunit;
using static RelatorioIntegracao.Tests.Relatorios.Tfs;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TfsResumoSprintTests
    {
        private readonly Tfs t = new Tfs();

        [Fact]
        public void SumsTheDonePointsOfEachSprintGainedOrElseEstimated()
        {
            var texto = Texto(new TfsResumoSprintController().Index(mysql: Banco.Mysql, filtros: t.Filtro(), width: 800));

            Assert.Contains("#Projeto " + t.M + " - Sprint 1/|Capacidade|Pontos executados|Total executado (%)|" + N(20) + "|" + N(13) + "|" + N(65) + "|", texto);
            // The status split counts estimates: Done is 5 + 3 + 6 = 14 and To Do is 2, so 14 / 16
            // = 87.5% and 2 / 16 = 12.5%. The executed points above count T2 at its 2 gained
            // points instead.
            Assert.Contains("|Done|" + N(14) + "|" + N(87.5m) + "|To Do|" + N(2) + "|" + N(12.5m) + "|", texto);
            // Ana's 7 takes T2 at 2 gained rather than 3 estimated.
            Assert.Contains("|Ana " + t.M + "|" + N(7) + "|", texto);
        }

        [Fact]
        public void IsDrawnWhenTheDashboardSendsNoWidth()
        {
            var texto = Texto(new TfsResumoSprintController().Index(mysql: Banco.Mysql, filtros: t.Filtro()));

            Assert.Contains("|Ana " + t.M + "|" + N(7) + "|", texto);
        }
    }
}
