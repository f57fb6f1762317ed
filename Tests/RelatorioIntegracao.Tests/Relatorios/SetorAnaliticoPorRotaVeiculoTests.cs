/*
 * Checks the sector-by-route-and-vehicle report. Three sector runs are seeded, and two of them
 * fall outside the vehicle or date filters. The chosen run's repository events must split it into
 * two trips, each ending at a PES weighing. Each trip row must show its weight, its total,
 * non-collecting and collecting times, and its kilometres, after the run's own totals. Codes are
 * built from a random company, so rows from separate runs don't mix.
 */
using System;
using System.Net;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class SetorAnaliticoPorRotaVeiculoTests
    {
        /// <summary>
        /// Drawn per instance; both Codigo and the '{0}1'-style codes in the SQL derive from it.
        /// </summary>
        private readonly int Empresa = new Random().Next(100000, 900000);

        /// <summary>
        /// Matches the SQL's '{0}1' text for n from 1 to 9: company 123456 with n = 1 gives
        /// 1234561.
        /// </summary>
        private int Codigo(int n) { return Empresa * 10 + n; }

        [Fact]
        public void SplitsEachSectorRunIntoTripsEndingAtAWeighingWithTheCollectingTimeAndKmOfEach()
        {
            // sector run 1 (vehicle 1, 03/03): collecting 07:30-08:00 (km 110-125), weighed 4.500 at 09:00 (km 140), then a second
            // trip weighed 3000 at 11:00; run 2 is another vehicle's, run 3 another day's
            Banco.Executar(string.Format(@"
                INSERT INTO operacoes (codigo, descricao, codigoempresa, apagado) VALUES ({0}1, 'Coleta {0}', {0}, 'F');
                INSERT INTO setores (codigo, codigoempresa, descricao, apelido, apagado) VALUES ({0}1, {0}, 'Setor A', 'SA-{0}', 'F');
                INSERT INTO veiculos (codigo, identificador, descricao, apagado, codigoempresa) VALUES ({0}1, 'VT1-{0}', 'Caminhão', 'F', {0}), ({0}2, 'VT2-{0}', 'Caminhão', 'F', {0});
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, controle, agenda, datahora_inicio, datahora_fim, data_execucao,
                    chave_estrangeira, KM_TOTAL, KM_PRODUTIVO_TOTAL, TEMPO_PRODUTIVO_TOTAL) VALUES
                    ({0}1, {0}1, {0}, {0}1, 'C1-{0}', 'Segunda', '2025-03-03 07:00', '2025-03-03 12:00', '2025-03-03', 'A1-{0}', 70, 15, 3600),
                    ({0}1, {0}1, {0}, {0}2, 'C2-{0}', 'Segunda', '2025-03-03 07:00', '2025-03-03 12:00', '2025-03-03', 'A2-{0}', 10, 5, 60),
                    ({0}1, {0}1, {0}, {0}1, 'C3-{0}', 'Terça', '2025-03-04 07:00', '2025-03-04 12:00', '2025-03-04', 'A3-{0}', 10, 5, 60);
                INSERT INTO tabelas_repositorio (codigoveiculo, codigodispositivo, codigomacro, tipo_flag_campo, tipo_flag_valorvalido, valor, hodometro, datahora, data_execucao, chave_estrangeira, origem) VALUES
                    ({0}1, 1, 1, 'INI', NULL, '', 100, '2025-03-03 07:00', '2025-03-03', 'A1-{0}', 0),
                    ({0}1, 1, 1, 'STA', 'COL', '', 110, '2025-03-03 07:30', '2025-03-03', 'A1-{0}', 0),
                    ({0}1, 1, 1, 'STA', 'DES', '', 125, '2025-03-03 08:00', '2025-03-03', 'A1-{0}', 0),
                    ({0}1, 1, 1, 'PES', NULL, '4.500', 140, '2025-03-03 09:00', '2025-03-03', 'A1-{0}', 0),
                    ({0}1, 1, 1, 'INI', NULL, '', 150, '2025-03-03 10:00', '2025-03-03', 'A1-{0}', 0),
                    ({0}1, 1, 1, 'PES', NULL, '3000', 170, '2025-03-03 11:00', '2025-03-03', 'A1-{0}', 0),
                    ({0}2, 1, 1, 'PES', NULL, '1000', 10, '2025-03-03 11:00', '2025-03-03', 'A2-{0}', 0),
                    ({0}1, 1, 1, 'PES', NULL, '2000', 10, '2025-03-04 11:00', '2025-03-04', 'A3-{0}', 0);", Empresa));

            // Filters by one operation, one sector and one vehicle, passed as JSON string arrays,
            // and by the single date 03/03/2025.
            var html = WebUtility.HtmlDecode(Coletas.Html(new SetorAnaliticoPorRotaVeiculoController().GetData(width: 1000, mysql: Banco.Mysql,
                Empresas: "[" + Empresa + "]", datainicio: "03/03/2025", datafim: "03/03/2025", tipodata: "entre", operacoes: "[\"" + Codigo(1) + "\"]",
                setores: "[\"" + Codigo(1) + "\"]", veiculos: "[\"" + Codigo(1) + "\"]")));

            // Two decimals in the current culture.
            Func<float, string> km = v => v.ToString("0.00");
            // The run's totals: 07:00 to 12:00 is 05:00:00, and subtracting the 3600 s productive
            // time gives 04:00:00 and 01:00:00; 70 km minus 15 km productive gives 55 and 15.
            var corrida = "<td align=\"Left\">C1-" + Empresa + "</td><td align=\"Left\">SA-" + Empresa + "</td><td align=\"Left\">VT1-" + Empresa + "</td><td align=\"Left\">Caminhão</td>" +
                Coletas.Celulas("Center", "03/03/2025 00:00:00") + "<td align=\"Left\">Segunda</td>" + Coletas.Celulas("Center", "05:00:00", "04:00:00", "01:00:00", km(70), km(55), km(15));
            // Trip 1 runs from the 07:00 start to the 09:00 weighing, 02:00:00, with collecting
            // from 07:30 to 08:00, 00:30:00; odometer 100 to 140 is 40 km, of which 110 to 125 is
            // 15 km collecting. The text '4.500' is expected as 4500.
            Assert.Contains(corrida + Coletas.Celulas("Center", 1, 4500, "02:00:00", "01:30:00", "00:30:00", km(40), km(25), km(15)), html);
            // Trip 2 runs from the INI at 10:00 to the weighing at 11:00 with no COL/DES pair, so
            // all 01:00:00 and 20 km (150 to 170) count as not collecting.
            Assert.Contains(corrida + Coletas.Celulas("Center", 2, 3000, "01:00:00", "01:00:00", "00:00:00", km(20), km(20), km(0)), html);
            // Run C2 belongs to vehicle 2 and run C3 to 04/03, so both fall outside the filters.
            Assert.DoesNotContain("C2-", html);
            Assert.DoesNotContain("C3-", html);
        }
    }
}
