/*
 * Checks the punctuality panel for one trip of today, using the Fcv fixture inside a using block
 * for the company code. The test inserts a table row and four terminal stops, then reads the gauge
 * and the two charts from the first page of the model.
 */
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class PainelPontualidadeTests
    {
        [Fact]
        public void SortsTodaysStopsIntoAlarmsOnTimeAndPendingInsideOrOutsideTheTolerance()
        {
            // Keys come from fcv.E: E+2 for the table and the stops' parent, E*10+5..E*10+8 for
            // the stops. The first stop has both times realized and saida_atrasada 'T'. The second
            // is realized with no flags. The third has no realized times and a departure due at
            // midnight today. The fourth is due an hour from now.
            using (var fcv = new Fcv())
            {
                // today's trip of bus E: a late departure, a stop done, one overdue, one whose departure is due in an hour
                Banco.Executar(string.Format(@"
                    INSERT INTO linhas_tabelas (codigo, codigoempresa, identificador_linha, data_execucao, data_hora_ativacao, cancelado, data_hora_insercao, datahora_ultimo_historico,
                        datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado) VALUES ({0}+2, {0}, 'LP{0}', CURDATE(), CURDATE(), 'F', NOW(), NOW(), NOW(), 0, 0);
                    INSERT INTO linhas_terminais (codigo, codigo_pai, codigo_linhas_tabelas, identificador_linha, hora_prevista_chegada, hora_realizada_chegada, hora_prevista_saida,
                        hora_realizada_saida, codigo_veiculo_chegada, saida_atrasada, saida_anulada, chegada_anulada, excluido_operador, chegada_quebra_planejamento, saida_quebra_planejamento,
                        chegada_suprimida, saida_suprimida, saida_adiantada, chegada_atrasada, chegada_adiantada, diferenca_chegada, diferenca_saida) VALUES
                        ({0}*10+5, {0}+2, {0}+2, 'LP{0}', CURDATE(), CURDATE(), CURDATE(), CURDATE(), {0}, 'T', 'F','F','F','F','F','F','F','F','F','F', 0, 0),
                        ({0}*10+6, {0}+2, {0}+2, 'LP{0}', CURDATE() + INTERVAL 1 SECOND, CURDATE(), CURDATE(), CURDATE(), {0}, 'F', 'F','F','F','F','F','F','F','F','F','F', 0, 0),
                        ({0}*10+7, {0}+2, {0}+2, 'LP{0}', CURDATE() + INTERVAL 2 SECOND, NULL, CURDATE(), NULL, {0}, 'F', 'F','F','F','F','F','F','F','F','F','F', 0, 0),
                        ({0}*10+8, {0}+2, {0}+2, 'LP{0}', CURDATE() + INTERVAL 3 SECOND, CURDATE(), NOW() + INTERVAL 1 HOUR, NULL, {0}, 'F', 'F','F','F','F','F','F','F','F','F','F', 0, 0);", fcv.E));

                // The 'hoje' operator on the periodo field limits the panel to today.
                var resultado = (ViewResult)new PainelPontualidadeController().Index(width: 1000, mysql: Banco.Mysql, Empresas: "[" + fcv.E + "]",
                    filtros: "[{\"CAMPO\":\"periodo\",\"OPERADOR\":\"hoje\",\"VALOR1\":\"\",\"VALOR2\":\"\"}]");

                // Both charts and the gauge are read from the first page, keyed by name.
                var graficos = ((IBaseViewModel)resultado.Model).getPages()[0].getGraphs();
                // The subtitle uses a comma decimal separator, so the expected text is tied to
                // that formatting.
                Assert.Equal("50,0%", graficos["indice_pontualidade"].SubTitle.Text);
                // pending outside / inside the tolerance, done on time, done with alarms
                Assert.Equal(new object[] { 1, 1, 1, 1 }, graficos["grafico_status"].Series[0].Data.Select(p => p.Y));
                // Only the third alarm category gets a count, matching the single stop whose
                // saida_atrasada flag is 'T'.
                Assert.Equal(new object[] { 0, 0, 1, 0 }, graficos["grafico_alarmes"].Series[0].Data.Select(p => p.Y));
            }
        }
    }
}
