/*
 * Runs the line-and-bus report for line LA and checks terminal B's row: the arriving and leaving
 * bus with their planned and actual times to the minute. It also checks that line LB is absent.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class FCVPorLinhaVeiculoTests
    {
        [Fact]
        public void ListsTheArrivingAndLeavingBusOfEachTerminalOfTheChosenLines()
        {
            using (var fcv = new Fcv())
            {
                var html = Fcv.Html(new FCVPorLinhaVeiculoController().GetData(width: 1000, mysql: Banco.Mysql, datainicio: fcv.Data, datafim: fcv.Data, veiculos: "[]", linhas: "[\"LA" + fcv.E + "\"]"));
                // Arrival planned 06:30 and made at 06:31; departure planned 06:40 and made at
                // 06:55.
                Assert.Contains("<td align=\"Center\">V1-" + fcv.E + "</td><td align=\"Center\">" + fcv.Data + " 06:30</td><td align=\"Center\">" + fcv.Data + " 06:31</td><td align=\"Center\">V1-" + fcv.E +
                    "</td><td align=\"Center\">" + fcv.Data + " 06:40</td><td align=\"Center\">" + fcv.Data + " 06:55</td>", html);
                Assert.DoesNotContain("LB" + fcv.E, html);
            }
        }
    }
}
