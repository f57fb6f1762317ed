/*
 * Filters the multiline report by the Fcv day and lines LA and LB, then counts, per trip, the
 * planned terminal links and those where the same bus arrived and left.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class FCVMultilinhasTests
    {
        [Fact]
        public void CountsThePlannedLinksOfEachTripAndThoseTheSameBusCarriedOut()
        {
            using (var fcv = new Fcv())
            {
                var filtros = "[{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"" + fcv.Data + "\",\"VALOR2\":\"" + fcv.Data + "\"}," +
                    "{\"CAMPO\":\"linhaorigem\",\"OPERADOR\":\"lista\",\"VALOR1\":\"LA" + fcv.E + ",LB" + fcv.E + "\",\"VALOR2\":\"\"}]";
                var html = Fcv.Html(new FCVMultilinhasController().Index(mysql: Banco.Mysql, filtros: filtros));
                // LA has three terminals, but only B was reached and left by bus E, giving 3 and
                // 1; LB's single terminal D gives 1 and 1.
                Assert.Contains("<td align=\"left\">LA" + fcv.E + "</td><td align=\"left\">Centro</td><td align=\"center\">" + fcv.E + "</td><td align=\"left\">V1-" + fcv.E +
                    "</td><td align=\"center\">3</td><td align=\"center\">1</td>", html);
                Assert.Contains("<td align=\"left\">V2-" + fcv.E + "</td><td align=\"center\">1</td><td align=\"center\">1</td>", html);
            }
        }
    }
}
