/*
 * Checks the movement summary of one operation for 2025 on Coletas data. It gives each sector's
 * heaviest and lightest month with daily averages.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ResumoMovimentacaoTests
    {
        private readonly Coletas coletas = new Coletas();

        [Fact]
        public void GivesEachSectorOfTheOperationItsHeaviestAndLightestMonthWithDailyAverages()
        {
            // Daily averages divide the month's productive time by its days: 8 h / 31 = 00:15:29
            // and 3 h / 30 = 00:06:00.
            var html = Coletas.Html(new ResumoMovimentacaoController().GetData(width: 1000, mysql: Banco.Mysql, Empresas: coletas.Empresas,
                dataRelatorio: "15/06/2025", tipoRelatorio: "operacao", grupo: "Domiciliar " + coletas.Empresa));

            // sector A: 12 t in March (8 h productive / 31 days), 5 t in April (3 h / 30 days)
            Assert.Contains(Coletas.Celulas("center", "SA", "Marco", 12000f.ToString("#,##0.00"), "00:15:29", "Abril", 5000f.ToString("#,##0.00"), "00:06:00"), html);
            // Sector SB has only March, so March is both its heaviest and its lightest month.
            Assert.Contains(Coletas.Celulas("center", "SB", "Marco", 8000f.ToString("#,##0.00"), "00:04:50", "Marco"), html);
            // Sector SC gets no row in this operation's report.
            Assert.DoesNotContain(">SC<", html);
        }
    }
}
