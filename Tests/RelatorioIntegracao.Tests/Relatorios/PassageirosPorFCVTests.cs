/*
 * Checks the passengers-by-trip report for the Fcv fixture's vehicle and day. With no trip chosen,
 * counts appear under the trip running at their time. With the trip chosen, counts made outside it
 * drop out.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class PassageirosPorFCVTests
    {
        [Fact]
        public void GroupsTheBusesPassengerCountsByTheTripRunningAtThatTime()
        {
            using (var fcv = new Fcv())
            {
                var html = Fcv.Html(new PassageirosPorFCVController().GetData(mysql: Banco.Mysql, Empresas: "[" + fcv.E + "]", dataInicio: fcv.Data, dataFim: fcv.Data, veiculos: fcv.E.ToString()));
                var viagem = html.IndexOf("FCV: LA" + fcv.E + "/T1/J1 - Centro");
                // Order is checked with IndexOf: the trip header comes before its 06:10 count, and
                // the 06:45 count comes before the Terminal Z text.
                Assert.True(viagem >= 0 && viagem < html.IndexOf(fcv.Data + " 06:10:00") && html.IndexOf(fcv.Data + " 06:45:00") < html.IndexOf("Terminal Z"));
                Assert.Contains("Rua X, 10, Centro, Sao Paulo - SP", html);

                // choosing the trip leaves out the counts made outside it
                html = Fcv.Html(new PassageirosPorFCVController().GetData(mysql: Banco.Mysql, Empresas: "[" + fcv.E + "]", dataInicio: fcv.Data, dataFim: fcv.Data, veiculos: fcv.E.ToString(), fcv: fcv.E.ToString()));
                Assert.Contains(fcv.Data + " 06:45:00", html);
                Assert.DoesNotContain("Terminal Z", html);
            }
        }
    }
}
