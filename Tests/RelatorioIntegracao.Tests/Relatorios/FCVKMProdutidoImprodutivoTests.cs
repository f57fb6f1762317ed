/*
 * Checks how the kilometre report splits a trip's km into productive km between its terminals and
 * unproductive km to the vehicle's nearest visits before and after the trip. Each test adds its
 * own visits on top of the shared Fcv rows, and the second test also adds its own bus, line and
 * terminals. Both filter by the company, one bus and one line.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class FCVKMProdutidoImprodutivoTests
    {
        [Fact]
        public void CountsTheKmFromTheLastVisitBeforeTheTripAndToTheFirstAfterItAsUnproductive()
        {
            using (var fcv = new Fcv())
            {
                // bus E+1 leaves at 10:06 with 500 km; visits at 09:30 (490 km) and 10:30 (508 km): 10 + 8 unproductive km
                Banco.Executar(string.Format("INSERT INTO visitas (tipo, codigocliref, codigoveiculo, data_entrada, HODOMETRO) VALUES ('V', 0, {1}+1, '{0:yyyy-MM-dd} 09:30', 490), ('V', 0, {1}+1, '{0:yyyy-MM-dd} 10:30', 508);", fcv.Dia, fcv.E));

                // Empresas is a JSON list of numbers, while the bus and line lists hold quoted
                // strings.
                var html = Fcv.Html(new FCVKMProdutidoImprodutivoController().GetData(mysql: Banco.Mysql, empresas: "[" + fcv.E + "]", dataInicio: fcv.Data, dataFim: fcv.Data,
                    veiculos: "[\"" + (fcv.E + 1) + "\"]", linhas: "[\"LB" + fcv.E + "\"]"));
                // Terminal D of line LB is reached and left at 500 km, so the productive column
                // stays at 0,000; numbers show three decimals with the pt-BR comma.
                Assert.Contains("<td align=\"center\">V2-" + fcv.E + "</td><td align=\"Right\">18,000</td><td align=\"Right\">0,000</td>", html);
            }
        }

        [Fact]
        public void CountsTheKmBeforeATripFromItsFirstPlannedDeparture()
        {
            using (var fcv = new Fcv())
            {
                // bus E+2 runs line LC: leaves terminal F at 07:00 (1000 km) and G at 08:00 (1020 km, arrived with 1018), the later
                // terminal stored first; visits at 06:30 (990 km) and 09:00 (1025 km): 10 + 5 unproductive km, 18 productive
                Banco.Executar(string.Format(@"
                    INSERT INTO veiculos (codigo, identificador, codigoempresa) VALUES ({0}+2, 'V3-{0}', {0});
                    INSERT INTO linhas_tabelas (codigo, codigoempresa, identificador_linha, identificador_tabela, identificador_jornada, descricao_linha, data_execucao,
                        cancelado, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                        VALUES ({0}+2, {0}, 'LC{0}', 'T3', 'J3', 'Vila', '{1}', 'F', NOW(), NOW(), NOW(), 0, 0);
                    INSERT INTO linhas_terminais (codigo, codigo_pai, codigo_linhas_tabelas, identificador_linha, identificador_terminal, hora_prevista_chegada, hora_realizada_chegada,
                        hora_prevista_saida, hora_realizada_saida, codigo_veiculo_chegada, CODIGO_VEICULO_SAIDA, PK_PROXIMO, saida_anulada, chegada_anulada, diferenca_chegada,
                        diferenca_saida, hodometro, HODOMETRO_SOBRA, HODOMETRO_SAIDA, HODOMETRO_SOBRA_SAIDA, KMPRODUTIVO, KMIMPRODUTIVO) VALUES
                        ({0}*10+21, {0}+2, {0}+2, 'LC{0}', 'TG', '{1} 07:58', '{1} 07:58', '{1} 08:00', '{1} 08:00', {0}+2, {0}+2, NULL, 'F', 'F', 0, 0, 1018, 0, 1020, 0, 0, 0),
                        ({0}*10+22, {0}+2, {0}+2, 'LC{0}', 'TF', '{1} 06:55', NULL, '{1} 07:00', '{1} 07:00', NULL, {0}+2, {0}*10+21, 'F', 'F', 0, 0, NULL, NULL, 1000, 0, 0, 0);
                    INSERT INTO visitas (tipo, codigocliref, codigoveiculo, data_entrada, HODOMETRO) VALUES ('V', 0, {0}+2, '{1} 06:30', 990), ('V', 0, {0}+2, '{1} 09:00', 1025);",
                    fcv.E, fcv.Dia.ToString("yyyy-MM-dd")));

                // Row {0}*10+21 has the lower code but is the later terminal, so the first
                // departure has to come from the schedule. Starting from G's 1020 km would make
                // the km before the trip 30 instead of 10.
                var html = Fcv.Html(new FCVKMProdutidoImprodutivoController().GetData(mysql: Banco.Mysql, empresas: "[" + fcv.E + "]", dataInicio: fcv.Data, dataFim: fcv.Data,
                    veiculos: "[\"" + (fcv.E + 2) + "\"]", linhas: "[\"LC" + fcv.E + "\"]"));
                // 15,000 is 10 km before the trip plus 5 km after it; 18,000 is G's arrival at
                // 1018 minus F's departure at 1000.
                Assert.Contains("<td align=\"center\">V3-" + fcv.E + "</td><td align=\"Right\">15,000</td><td align=\"Right\">18,000</td>", html);
            }
        }
    }
}
