/*
 * Checks the collection summary over March and April 2025 on Coletas data, matching whole rows of
 * cells per operation and month.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ResumoColetaTests
    {
        /// <summary>
        /// One 'entre' condition from 1 March to 30 April 2025.
        /// </summary>
        private const string Periodo = "[{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"01/03/2025\",\"VALOR2\":\"30/04/2025\",\"NOME\":\"Data\"}]";
        private readonly Coletas coletas = new Coletas();

        [Fact]
        public void SumsEachOperationPerMonthAndServedKmByTheSectorsWeekdays()
        {
            // In the March row, 22 km served is 2 km × 5 Mondays plus 3 km × 4 Wednesdays (March
            // 2025 has Mondays on the 3rd, 10th, 17th, 24th and 31st).
            var html = Coletas.Html(new ResumoColetaController().Index(mysql: Banco.Mysql, filtros: Periodo, Empresas: coletas.Empresas));

            // March: 12 t + 8 t, sectors A (2 km, 5 Mondays) and B (3 km, 4 Wednesdays); April's 5 t stay in April.
            Assert.Contains(Coletas.Celulas("center", "03", "2025", 20f.ToString("#,##0.00"), 20, 3, 40.25f.ToString("#,##0.00"), 70.5f.ToString("#,##0.00"),
                22f.ToString("#,##0.00"), "10:30:00", "15:00:00", 2, 2, 140), html);
            // April's own row carries its 5 t, separate from March.
            Assert.Contains(Coletas.Celulas("center", "04", "2025", 5f.ToString("#,##0.00"), 21, 1, 12f.ToString("#,##0.00"), 15f.ToString("#,##0.00"),
                8f.ToString("#,##0.00"), "03:00:00", "04:00:00", 1, 2, 30), html);
            // The second operation is listed too, since no operation filter is given.
            Assert.Contains("Seletiva " + coletas.Empresa, html);
        }
    }
}
