/*
 * Seeds a self-contained FCV scenario for the line, trip and passenger reports, and renders report
 * results as HTML for assertions. The constructor switches the thread to pt-BR and inserts the
 * company, buses, trips, terminals and passenger events keyed on a random E. Dispose restores the
 * culture captured before the switch. Tests open one in a using block, so every report call runs
 * under pt-BR and the culture is restored even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // The rows of the line, trip (FCV) and passenger reports: company E, buses E and E+1, on a day of their own.
    // Trip E (line LA<E>) leaves terminal A at 06:02 (planned 06:00) and reaches B at 06:31, leaves B at 06:55 and never
    // reaches C; trip E+1 (line LB<E>, bus E+1) runs 10:00-10:06. Passenger counts of bus E at 06:10, 06:45 and 11:00.
    public class Fcv : IDisposable
    {
        /// <summary>
        /// A random code from 100000 to 899999. Every key here is derived from it (E+1, E*10+1 and
        /// so on), which keeps one instance's rows apart from another's as long as their E differs.
        /// </summary>
        public readonly int E = new Random().Next(100000, 900000);
        /// <summary>
        /// A random day within a ten-year span; Data renders it as dd/MM/yyyy for report parameters
        /// and expected HTML.
        /// </summary>
        public readonly DateTime Dia = new DateTime(2040, 1, 1).AddDays(new Random().Next(0, 3650));
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the culture in force
        /// before the switch to pt-BR, which Dispose puts back.
        /// </summary>
        private readonly CultureInfo cultura = Thread.CurrentThread.CurrentCulture;

        public Fcv()
        {
            // pt-BR gives the dd/MM/yyyy dates and comma decimals that the tests expect.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR"); // the site's culture (Web.config)
            // Trip E's terminal rows chain A to B to C through PK_PROXIMO, and C has no actual
            // times or buses. Each apc_eventos insert stores its id in a session variable, so the
            // door counts 5/0, 4/1 and 0/6 attach to the right event.
            Banco.Executar(string.Format(@"
                INSERT INTO empresas (codigo, descricao, bus_tolerancia_cheg_adiantada, bus_tolerancia_cheg_atrasada, bus_tolerancia_saida_adiantada, bus_tolerancia_saida_atrasada)
                    VALUES ({0}, 'E{0}', '00:05', '00:05', '00:05', '00:05');
                INSERT INTO veiculos (codigo, identificador, descricao, placa, codigoempresa) VALUES ({0}, 'V1-{0}', 'Onibus 1', 'A{0}', {0}), ({0}+1, 'V2-{0}', 'Onibus 2', 'B{0}', {0});
                INSERT INTO linhas_tabelas (codigo, codigoempresa, identificador_linha, identificador_tabela, identificador_jornada, descricao_linha, data_execucao, data_hora_ativacao,
                    data_hora_fim_realizado, cancelado, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, {0}, 'LA{0}', 'T1', 'J1', 'Centro', '{1}', '{1} 05:00', '{1} 09:00', 'F', NOW(), NOW(), NOW(), 0, 0),
                           ({0}+1, {0}, 'LB{0}', 'T2', 'J2', 'Bairro', '{1}', '{1} 10:00', NULL, 'F', NOW(), NOW(), NOW(), 0, 0);
                INSERT INTO linhas_terminais (codigo, codigo_pai, codigo_linhas_tabelas, identificador_linha, descricao_linha, identificador_terminal, descricao_terminal,
                    hora_prevista_chegada, hora_realizada_chegada, hora_prevista_saida, hora_realizada_saida, codigo_veiculo_chegada, CODIGO_VEICULO_SAIDA, PK_PROXIMO,
                    saida_anulada, chegada_anulada, diferenca_chegada, diferenca_saida, hodometro, HODOMETRO_SOBRA, HODOMETRO_SAIDA, HODOMETRO_SOBRA_SAIDA, KMPRODUTIVO, KMIMPRODUTIVO) VALUES
                    ({0}*10+1, {0}, {0}, 'LA{0}', 'Centro', 'TA{0}', 'Terminal A', '{1} 05:55', NULL, '{1} 06:00', '{1} 06:02', NULL, {0}, {0}*10+2, 'F', 'F', 0, 0, NULL, NULL, 1000, 500, 0, 0),
                    ({0}*10+2, {0}, {0}, 'LA{0}', 'Centro', 'TB{0}', 'Terminal B', '{1} 06:30', '{1} 06:31', '{1} 06:40', '{1} 06:55', {0}, {0}, {0}*10+3, 'F', 'F', 0, 0, 1012, 250, 1012, 300, 0, 0),
                    ({0}*10+3, {0}, {0}, 'LA{0}', 'Centro', 'TC{0}', 'Terminal C', '{1} 07:10', NULL, '{1} 07:20', NULL, NULL, NULL, NULL, 'F', 'F', 0, 0, NULL, NULL, NULL, NULL, 0, 0),
                    ({0}*10+4, {0}+1, {0}+1, 'LB{0}', 'Bairro', 'TD{0}', 'Terminal D', '{1} 10:00', '{1} 10:00', '{1} 10:05', '{1} 10:06', {0}+1, {0}+1, NULL, 'F', 'F', 0, 0, 500, 0, 500, 0, 0, 0);
                INSERT INTO apc_eventos (codigoveiculo, datahora, latitude, longitude, motorista, hodometro, horimetro, totalpessoas, terminal, endereco, numero, bairro, cidade, uf)
                    VALUES ({0}, '{1} 06:10', -23550000, -46630000, 'Joao', 0, 0, 5, 'Terminal A', NULL, NULL, NULL, NULL, NULL); SET @a1 = LAST_INSERT_ID();
                INSERT INTO apc_eventos (codigoveiculo, datahora, latitude, longitude, motorista, hodometro, horimetro, totalpessoas, terminal, endereco, numero, bairro, cidade, uf)
                    VALUES ({0}, '{1} 06:45', -23551000, -46631000, 'Joao', 0, 0, 8, NULL, 'Rua X', 10, 'Centro', 'Sao Paulo', 'SP'); SET @a2 = LAST_INSERT_ID();
                INSERT INTO apc_eventos (codigoveiculo, datahora, latitude, longitude, motorista, hodometro, horimetro, totalpessoas, terminal)
                    VALUES ({0}, '{1} 11:00', -23552000, -46632000, 'Joao', 0, 0, 2, 'Terminal Z'); SET @a3 = LAST_INSERT_ID();
                INSERT INTO apc_eventos_inf_din (codigo_apc_eventos, porta, qtdeentrada, qtdesaida) VALUES (@a1, '1', 5, 0), (@a2, '1', 4, 1), (@a3, '1', 0, 6);",
                E, Dia.ToString("yyyy-MM-dd")));
        }

        public string Data { get { return Dia.ToString("dd/MM/yyyy"); } }

        // The grids of the page the action answered, as HTML.
        public static string Html(ActionResult resultado)
        {
            // Covers both ViewResult and PartialViewResult; any other result type throws
            // InvalidCastException.
            var modelo = (IBaseViewModel)((ViewResultBase)resultado).Model;
            // A model with a single grid returns null from getGrids, so its getGrid is wrapped in
            // a one-item list.
            var grids = modelo.getGrids() ?? new List<Grid.Grid> { modelo.getGrid() };
            // Each grid gives its title followed by its body, and all grids are joined with no
            // separator.
            return string.Concat(grids.Select(g => g.getGridTitle().ToHtmlString() + g.getHtml().ToHtmlString()));
        }

        public void Dispose()
        {
            // Only the culture is restored; the inserted rows remain.
            Thread.CurrentThread.CurrentCulture = cultura;
        }
    }
}
