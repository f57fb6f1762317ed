/*
 * Checks the passengers-by-vehicle report for vehicle V1 of the Fcv fixture over its whole day,
 * reading rows of the rendered HTML.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class PassageirosPorVeiculoTests
    {
        [Fact]
        public void SumsTheBoardingsAndAlightingsOfEachCountAfterTheOneBefore()
        {
            using (var fcv = new Fcv())
            {
                // Two conditions: 'entre' spanning the day from 00:00:00 to 23:59:59, and 'igual'
                // on the vehicle identifier.
                var filtros = "[{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"" + fcv.Data + " 00:00:00\",\"VALOR2\":\"" + fcv.Data + " 23:59:59\"}," +
                    "{\"CAMPO\":\"identificador\",\"OPERADOR\":\"igual\",\"VALOR1\":\"V1-" + fcv.E + "\",\"VALOR2\":\"\"}]";
                var html = Fcv.Html(new PassageirosPorVeiculoController().Index(mysql: Banco.Mysql, filtros: filtros));
                Assert.Contains("Identificador: V1-" + fcv.E, html);
                // The four counts are carried over, boarded, alighted and on board. At 06:45: 5 +
                // 4 - 1 = 8. The 11:00 row starts from that 8: 8 + 0 - 6 = 2.
                Assert.Contains(" 06:45:00</td><td align=\"center\" class=\"tdMotorista\">Joao</td><td align=\"center\">5</td><td align=\"center\">4</td><td align=\"center\">1</td><td align=\"center\">8</td>", html);
                Assert.Contains(" 11:00:00</td><td align=\"center\" class=\"tdMotorista\">Joao</td><td align=\"center\">8</td><td align=\"center\">0</td><td align=\"center\">6</td><td align=\"center\">2</td>", html);
            }
        }
    }
}
