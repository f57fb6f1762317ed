/*
 * Seeds demands at fixed weekdays and hours, asks the weekday report for its hour-by-weekday grid
 * and checks each cell's shade level. It then reads the filter string carried by the busiest cell,
 * HTML-decodes it and feeds it to the detail action. So the data-filtros attribute the grid writes
 * must be a value the detail action accepts unchanged after decoding.
 */
using System.Net;
using System.Text.RegularExpressions;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class DemandasDiaSemanaTests
    {
        private readonly Selveren s = new Selveren();

        [Fact]
        public void ShadesEachHourAndWeekdayByItsThirdOfTheBusiestAndDetailsOneCell()
        {
            const string segunda = "'segunda-feira'";
            // The three A demands fall on two different Mondays at 10h, so the Monday 10h cell
            // adds them across weeks to 3.
            Banco.Executar(s.Cadastros() +
                s.Demanda("A" + s.M, "'2026-12-07 10:05'", dia: segunda) + s.Demanda("A" + s.M, "'2026-12-07 10:40'", dia: segunda) +
                s.Demanda("A" + s.M, "'2026-11-30 10:59'", dia: segunda) + s.Demanda("B" + s.M, "'2026-12-07 15:00'", dia: segunda) +
                s.Demanda("C" + s.M, "'2026-12-06 10:00'", dia: "'domingo'"));

            var grid = Selveren.Grid(new DemandasDiaSemanaController().Index(mysql: Banco.Mysql, filtros: s.Filtro(), width: 800));

            // Sunday..Saturday cells of 10h and 15h: the busiest cell (3) is level 3, cells of 1 are level 2 (1 >= 3 / 3).
            var celulas = Regex.Replace(grid, " data-[a-zA-Z]+=\"[^\"]*\"", "");
            Assert.Contains("10h</td><td class=\"trOver destaqueNivel2\"></td><td class=\"trOver destaqueNivel3\"></td><td class=\"trOver \"></td>", celulas);
            Assert.Contains("15h</td><td class=\"trOver \"></td><td class=\"trOver destaqueNivel2\"></td><td class=\"trOver \"></td>", celulas);

            // The Monday 10h cell opens the detail with the filtros it carries.
            var filtros = Regex.Match(grid, ">10h</td><td[^>]*></td><td[^>]*data-filtros=\"([^\"]*)\"").Groups[1].Value;
            var detalhe = Selveren.Grid(new DemandasDiaSemanaController().Detalhamento(filtros: WebUtility.HtmlDecode(filtros)));
            // Splitting on the row-start text and subtracting one counts how often it occurs: the
            // three A rows.
            Assert.Equal(3, detalhe.Split(new[] { "<td>A" + s.M }, System.StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("B" + s.M, detalhe);
            Assert.DoesNotContain("C" + s.M, detalhe);
        }
    }
}
