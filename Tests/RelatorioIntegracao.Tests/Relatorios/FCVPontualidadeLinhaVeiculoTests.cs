/*
 * Checks that each departure on the Fcv day is judged against its line's peak tolerance when a
 * delay mean exists, and against the default otherwise. Accented status text comes out as HTML
 * entities.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class FCVPontualidadeLinhaVeiculoTests
    {
        [Fact]
        public void JudgesEachDepartureByTheToleranceOfItsLinesPeakOrTheDefault()
        {
            using (var fcv = new Fcv())
            {
                // line A's mean delay in the 05h-08h peak (2) is 200 s: tolerance 20 s early, 100 s late; line B has none: 90 s / 450 s
                Banco.Executar(string.Format("INSERT INTO linhas_picos_atraso (DATA, IDENTIFICADOR_LINHA, PICO, MEDIA) VALUES ('{0:yyyy-MM-dd}', 'LA{1}', 2, 200);", fcv.Dia, fcv.E));

                var html = Fcv.Html(new FCVPontualidadeLinhaVeiculoController().GetData(width: 1000, mysql: Banco.Mysql, datainicio: fcv.Data, datafim: fcv.Data, veiculos: "[]", linhas: "[]"));
                // Left at 06:02 against 06:00: 120 s is over LA's 100 s late tolerance, while the
                // default 450 s would have called it on time.
                Assert.Contains(fcv.Data + " 06:02:00</td><td align=\"Center\">00:20 01:40</td><td align=\"Center\">Atrasado</td>", html);
                Assert.Contains(fcv.Data + " 06:55:00</td><td align=\"Center\">00:20 01:40</td><td align=\"Center\">Chegada n&#227;o Realizada</td>", html);
                // LB left at 10:06 against 10:05: 60 s, within 450 s.
                Assert.Contains(fcv.Data + " 10:06:00</td><td align=\"Center\">01:30 07:30</td><td align=\"Center\">No hor&#225;rio</td>", html);
            }
        }
    }
}
