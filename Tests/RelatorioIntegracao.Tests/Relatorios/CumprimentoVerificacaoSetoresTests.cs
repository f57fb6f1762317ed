/*
 * Checks the sector-compliance report. It lists each run of a non-deleted sector in the period
 * with its sector, operation, vehicle, agenda, drivers, times, calibrated odometer, hour meter and
 * pacman share. The test seeds a company with two sectors and three runs, calls Index with a
 * one-day filter and decodes the HTML that Coletas.Html returns.
 */
using System;
using System.Net;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class CumprimentoVerificacaoSetoresTests
    {
        /// <summary>
        /// Both the company code and the prefix of every seeded key, so keys such as {0}1 and {0}2
        /// stay unique to this instance.
        /// </summary>
        private readonly int Empresa = new Random().Next(100000, 900000);

        [Fact]
        public void ListsTheActiveSectorsRunInThePeriodWithDriversCalibratedOdometerAndPacmanDone()
        {
            // run 1 in sector A; run 2 in deleted sector B; run 3 on another day. Odometer: (pulses - accumulated) / factor + odometer.
            Banco.Executar(string.Format(@"
                INSERT INTO operacoes (codigo, descricao, codigoempresa, apagado) VALUES ({0}1, 'Coleta {0}', {0}, 'F');
                INSERT INTO setores (codigo, codigoempresa, descricao, apelido, macro_setor, apagado) VALUES ({0}1, {0}, 'Setor A {0}', 'SA', 'NORTE', 'F'), ({0}2, {0}, 'Setor B {0}', 'SB', 'SUL', 'T');
                INSERT INTO veiculos (codigo, identificador, apagado, codigoempresa) VALUES ({0}1, 'VT1-{0}', 'F', {0});
                INSERT INTO veiculos_fatorcalibragem (codigoveiculo, fatorcalibragem, datahora) VALUES ({0}1, 2, '2025-01-01'), ({0}1, 4, '2025-04-01');
                INSERT INTO motoristas (codigo, codigoempresa, nome, matricula) VALUES ('M1-{0}', {0}, 'José {0}', 'M1');
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, agenda, motorista, datahora_inicio, datahora_fim, data_execucao,
                    hodometro, hodometro_fim, vei_hod_pulsos_acumulados, vei_hod_hodometro, horimetro, horimetro_fim, pacman_cumpridos, pacman_total) VALUES
                    ({0}1, {0}1, {0}, {0}1, 'Segunda', 'M1,M9', '2025-03-03 07:00', '2025-03-03 09:30', '2025-03-03', 1000, 1400, 200, 50, 5400, 9000, 3, 4),
                    ({0}2, {0}1, {0}, {0}1, 'Segunda', 'M1', '2025-03-03 10:00', '2025-03-03 11:00', '2025-03-03', 0, 0, 0, 0, 0, 0, 0, 0),
                    ({0}1, {0}1, {0}, {0}1, 'Terça', 'M1', '2025-03-04 07:00', '2025-03-04 08:00', '2025-03-04', 0, 0, 0, 0, 0, 0, 0, 0);", Empresa));

            // The period ends at 23:59:59 on the same day, so the run on the following day falls
            // outside it.
            var filtros = "[{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"2025-03-03\",\"VALOR2\":\"2025-03-03 23:59:59\",\"NOME\":\"\"}]";
            var html = WebUtility.HtmlDecode(Coletas.Html(new CumprimentoVerificacaoSetoresController().Index(mysql: Banco.Mysql, filtros: filtros, Empresas: "[" + Empresa + "]")));

            Assert.Contains("<td>Setor A " + Empresa + "</td><td>SA</td><td>NORTE</td><td>Coleta " + Empresa + "</td><td>VT1-" + Empresa + "</td><td>Segunda</td>", html);
            // The driver field M1,M9 gives the known driver's name and a not-found note for M9.
            // The odometer uses the factor of 2 in force on the run's date: (1000 - 200) / 2 + 50
            // = 450 and (1400 - 200) / 2 + 50 = 650. Hour-meter values of 5400 and 9000, read as
            // seconds, show as 1:30 and 2:30. Pacman shows 3 of 4, which is 75 %.
            Assert.Contains("<td class=\"cellMotorista\">José " + Empresa + ", Motorista não encontrado</td><td>" + new DateTime(2025, 3, 3, 7, 0, 0) + "</td><td>" + new DateTime(2025, 3, 3, 9, 30, 0) +
                "</td><td>02:30:00</td><td>" + 450m.ToString("N") + "</td><td>" + 650m.ToString("N") + "</td><td>1:30</td><td>2:30</td><td>3/4</td><td>" + 75m.ToString("N") + " %</td>", html);
            // Sector B is marked deleted, so its run on the same day is left out.
            Assert.DoesNotContain("Setor B", html);
            // The Terça run falls on the following day, outside the filter.
            Assert.DoesNotContain("Terça", html);
        }
    }
}
