/*
 * Seeds one GCEPT period for a random company: five drivers, their green-band telemetry, alarm
 * definitions with weights and allowances, and alarm occurrences. It then asks ResultadoGCEPT for
 * the period's ranking. The grid HTML is flattened to pipe-separated text and its tail is compared
 * cell by cell, which fixes both the scores and the order.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ResultadoGCEPTTests
    {
        /// <summary>
        /// Next's exclusive upper bound gives a code in 100000..899999. It serves as the company,
        /// the period Id and the suffix of driver codes.
        /// </summary>
        private readonly int e = new Random().Next(100000, 900000);

        // One period (id e, the last 10 days) of company e. In the green band: Ana 80 of 100 (and 0 of 100 before the period), Bruno 60,
        // Carla 90 (eliminated), Davi 90, Eva 60 with more hours than Bruno. Ana has 3 alarms counted by quantity (1 allowed, weight 2),
        // 1 of discounts and 2 of additions; Davi 30 of an alarm counted by duration (10 allowed, weight 1). Ties go to more hours worked.
        public ResultadoGCEPTTests()
        {
            // Clearing sql_mode turns off MySQL strict mode for this session. The tie-break row
            // may already exist, so ON DUPLICATE KEY re-activates it instead of failing.
            Banco.Executar(string.Format(@"SET SESSION sql_mode = '';
                INSERT INTO gcept_criteriodesempate (Id, Descricao, Ordem, Ativo) VALUES (1, 'Horas de trabalho', 1, 1) ON DUPLICATE KEY UPDATE Ativo = 1;
                INSERT INTO motoristas (codigo, codigoempresa, nome, matricula) VALUES ('A{0}', {0}, 'Ana', 'MA{0}'), ('B{0}', {0}, 'Bruno', 'MB{0}'),
                    ('C{0}', {0}, 'Carla', 'MC{0}'), ('D{0}', {0}, 'Davi', 'MD{0}'), ('E{0}', {0}, 'Eva', 'ME{0}');
                INSERT INTO gcept_periodos (Id, Nome, DataInicio, DataFim, Ativo, EmpresaId) VALUES ({0}, 'GCEPT {0}', CURDATE() - INTERVAL 10 DAY, CURDATE() - INTERVAL 1 DAY, 1, {0});
                INSERT INTO gcept_participantes (PeriodoId, MatriculaMotorista, EmpresaId, Ativo, EliminadoRegra, TotalAcrescimos, TotalDescontos, HorasTrabalho) VALUES
                    ({0}, 'A{0}', {0}, 1, 0, 2, 1, 100), ({0}, 'B{0}', {0}, 1, 0, 0, 0, 90), ({0}, 'C{0}', {0}, 1, 1, 0, 0, 80), ({0}, 'D{0}', {0}, 1, 0, 0, 0, 10), ({0}, 'E{0}', {0}, 1, 0, 0, 0, 95);
                INSERT INTO telemetria_hrom (datahora, codigo_veiculo, codigo_operacao, codigo_motorista, codigoempresa, hodometro, tempo_faixaverde, tempo_dentro_faixaverde) VALUES
                    (CURDATE() - INTERVAL 5 DAY, 1, 1, 'A{0}', {0}, 500, 100, 80), (CURDATE() - INTERVAL 20 DAY, 1, 1, 'A{0}', {0}, 500, 100, 0),
                    (CURDATE() - INTERVAL 5 DAY, 1, 1, 'B{0}', {0}, 300, 100, 60), (CURDATE() - INTERVAL 5 DAY, 1, 1, 'C{0}', {0}, 300, 100, 90),
                    (CURDATE() - INTERVAL 5 DAY, 1, 1, 'D{0}', {0}, 300, 100, 90), (CURDATE() - INTERVAL 5 DAY, 1, 1, 'E{0}', {0}, 300, 100, 60);
                INSERT INTO descricaoalarmesoperacao (descricao, toleranciaquantidade) VALUES ('Excesso {0}', 'T'); SET @q = LAST_INSERT_ID();
                INSERT INTO descricaoalarmesoperacao (descricao, toleranciaquantidade) VALUES ('Marcha lenta {0}', 'F'); SET @d = LAST_INSERT_ID();
                INSERT INTO alarmes_pesovigente (codigoalarmeoperacao, data_vigencia, peso, permitido) VALUES (@q, CURDATE() - INTERVAL 30 DAY, 2, 1), (@d, CURDATE() - INTERVAL 30 DAY, 1, 10);
                INSERT INTO alarmes_hrom_telemetria (datahora, codigo_veiculo, codigo_operacao, codigo_motorista, codigoalarme, codigoempresa, quantidade, duracao) VALUES
                    (CURDATE() - INTERVAL 4 DAY, 1, 1, 'A{0}', @q, {0}, 3, 0), (CURDATE() - INTERVAL 4 DAY, 1, 1, 'D{0}', @d, {0}, 1, 30);", e));
        }

        [Fact]
        public void RanksTheParticipantsOfThePeriodByScoreScaledToTheBest()
        {
            // Only the period whose Id is e is asked for.
            var model = (IBaseViewModel)((PartialViewResult)new ResultadoGCEPTController().GetData(mysql: Banco.Mysql, Empresas: "[" + e + "]", periodos: e.ToString(),
                tipoRelatorio: "1", requisicao: "URL_APLICACAO")).Model;
            // Tags become pipes before HTML-decoding, so decoded characters cannot be taken for
            // tags. Pipe runs then collapse.
            var texto = Regex.Replace(System.Web.HttpUtility.HtmlDecode(Regex.Replace(model.getPages()[0].getGridHtml().ToHtmlString(), "<[^>]+>", "|")), @"\|+", "|");

            // Raw scores are band minus weighted alarms minus discounts plus additions. Driver A:
            // 80 - (3-1)*2 - 1 + 2 = 77; driver D: 90 - (30-10)*1 = 70. Every figure is scaled by
            // 100/77, so the best gets 100: 80 -> 103,89, 4 -> -5,19, 70 -> 90,90, 60 -> 77,92.
            // The eliminated driver is absent. Driver A's older 0 of 100 stays out. Drivers E and
            // B tie, and E ranks first on 95 hours against 90.
            Assert.EndsWith("|Pontuação Final|1|MA" + e + "|Ana|103,89|-5,19|-1,29|2,59|100,00|2|MD" + e + "|Davi|116,87|-25,97|0,00|0,00|90,90|" +
                "3|ME" + e + "|Eva|77,92|0,00|0,00|0,00|77,92|4|MB" + e + "|Bruno|77,92|0,00|0,00|0,00|77,92|", texto);
        }
    }
}
