/*
 * Checks the line-efficiency report against data that an Fcv instance sets up inside a using
 * block. Its E value tags the run's line and vehicle codes, and its Data gives the single day
 * queried. The first test reads the HTML for one line and then for that line restricted to one
 * bus. The second checks that ServerAddress stays null when requisicao names a connection-string
 * key.
 */
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class FCVEficienciaLinhaTests
    {
        [Fact]
        public void CountsTheDaysTripsAndThoseNotCarriedOutOfTheChosenLinesAndBuses()
        {
            using (var fcv = new Fcv())
            {
                // A JSON array with a single code, so only line LA plus the run's tag is selected;
                // LB from the same run must not appear anywhere.
                var linhaA = "[\"LA" + fcv.E + "\"]";
                var html = Fcv.Html(new FCVEficienciaLinhaController().GetData(width: 1000, mysql: Banco.Mysql, datainicio: fcv.Data, datafim: fcv.Data, veiculos: "[]", linhas: linhaA));
                Assert.Contains("<td align=\"Center\" colspan=\"1\">" + fcv.Data + " 06:31:00</td><td align=\"Center\" colspan=\"1\">F</td><td align=\"Center\" colspan=\"1\">Realizado</td>", html);
                // The day's summary row shows 3,00 and 2,00, written with a comma as the decimal
                // separator.
                Assert.Contains("Resultado do dia</td><td align=\"Right\" colspan=\"2\">3,00</td><td align=\"Right\" colspan=\"2\">2,00</td>", html);
                Assert.DoesNotContain("LB" + fcv.E, html);

                // the bus filter keeps the departures of that bus: the last terminal, never left, drops out
                html = Fcv.Html(new FCVEficienciaLinhaController().GetData(width: 1000, mysql: Banco.Mysql, datainicio: fcv.Data, datafim: fcv.Data, veiculos: "[\"" + fcv.E + "\"]", linhas: linhaA));
                // With the bus filter, the line's totals are 2,00 and 1,00, one less in each
                // column than the 3,00 and 2,00 asserted above.
                Assert.Contains("Resultado da Linha</td><td align=\"Right\" colspan=\"2\">2,00</td><td align=\"Right\" colspan=\"2\">1,00</td>", html);
            }
        }

        [Fact]
        public void GivesThePageNoSettingButTheApplicationsAddress()
        {
            // Per the test name, the page gets only the application's address and not a named
            // setting, so ServerAddress stays null even though requisicao names a
            // connection-string key.
            var resultado = (PartialViewResult)new FCVEficienciaLinhaController().GetData(width: 1000, mysql: Banco.Mysql, datainicio: "01/01/2031", datafim: "01/01/2031",
                veiculos: "[]", linhas: "[]", requisicao: "CONNECTION_STRING_FIREBIRD_ATUAL");
            Assert.Null(((IBaseViewModel)resultado.Model).ServerAddress);
        }
    }
}
