/*
 * Checks the hodometer-versus-history report, per vehicle and grouped, against rows seeded for a
 * random company. xUnit creates a new instance for each test, so the constructor inserts fresh
 * vehicles and readings under a new empresa before every test. Celulas flattens a grid's cells and
 * Linha formats the expected values in the same shape. EndsWith skips the header cells that come
 * before the data.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using MySql.Data.MySqlClient;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // HistoricoxHodometro and HistoricoxHodometroAgrupado: per vehicle and day, the hodometer's km (final - initial) against the
    // km of the history (DISTANCIA in metres) and the difference in %, with a total per vehicle. March 2024: V1 on the 1st
    // (100 vs 80 km) and the 2nd (150 vs 150), V2 on the 1st (80 vs 100); V1 on 1 April is outside the dates asked for.
    // V1 is in the control groups 11 and 12.
    public class HistoricoxHodometroTests
    {
        /// <summary>
        /// Also part of the placas A&lt;empresa&gt; and B&lt;empresa&gt;, which tell these vehicles
        /// apart from other tests' vehicles.
        /// </summary>
        private readonly int empresa = new Random().Next(100000, 900000);

        public HistoricoxHodometroTests()
        {
            // The April rows lie outside the requested range; if they were included, V1's total
            // would be 300 against 280 km.
            Banco.Executar(string.Format(@"
                INSERT INTO veiculos (identificador, descricao, placa, apagado, codigoempresa) VALUES ('V1', 'Um', 'A{0}', 'F', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, descricao, placa, apagado, codigoempresa) VALUES ('V2', 'Dois', 'B{0}', 'F', {0}); SET @v2 = LAST_INSERT_ID();
                INSERT INTO veiculos_horimetro (codigoveiculo, data, horimetroinicial, horimetrofinal, hodometroinicial, hodometrofinal) VALUES
                    (@v1, '2024-03-01', 0, 0, 1000, 1100), (@v1, '2024-03-02', 0, 0, 1100, 1250), (@v2, '2024-03-01', 0, 0, 5000, 5080),
                    (@v1, '2024-04-01', 0, 0, 1250, 1300);
                INSERT INTO distancia_percorrida_dia_veiculo (codigoveiculo, data, distancia) VALUES
                    (@v1, '2024-03-01', 80000), (@v1, '2024-03-02', 150000), (@v2, '2024-03-01', 100000), (@v1, '2024-04-01', 50000);
                INSERT INTO grupos_controle_veiculos (codigogrupocontrole, codigoveiculo) VALUES (11, @v1), (12, @v1);", empresa));
        }

        // The cells of a grid as text, '|' between them; days and numbers as the service formats them.
        public static string Celulas(Grid.Grid grid)
        {
            // The lazy group stops at each cell's first </td>, and HtmlDecode turns entities back
            // into characters such as the é of Diferença.
            return string.Join("|", Regex.Matches(grid.getHtml().ToHtmlString(), "<td[^>]*>(.*?)</td>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)));
        }

        public static string Linha(params object[] valores)
        {
            // DateTime becomes the current culture's short date, decimal keeps three decimals, and
            // double becomes the culture's N number followed by %; 8.70 prints as 8,70% under
            // pt-BR.
            return string.Join("|", valores.Select(v => v is DateTime ? ((DateTime)v).ToShortDateString() : v is decimal ? ((decimal)v).ToString("#0.000") : v is double ? ((decimal)(double)v).ToString("N") + "%" : v));
        }

        [Fact]
        public void HistoricoxHodometroComparesHodometerAndHistoryPerVehicleWithinTheDates()
        {
            var resultado = (PartialViewResult)new HistoricoxHodometroController().GetData(width: 800, mysql: Banco.Mysql, Empresas: "[" + empresa + "]",
                datainicio: "01/03/2024", datafim: "31/03/2024", veiculos: "[]");

            var grids = ((IBaseViewModel)resultado.Model).getGrids();
            Assert.Equal(new[] { "Veículo: V1 Um (A" + empresa + ")", "Veículo: V2 Dois (B" + empresa + ")" }, grids.Select(g => g.gridName));
            // V1's total difference is (250 - 230) / 230 = 8.695 %, shown as 8.70; the two days
            // give (100 - 80) / 80 = 25 % and 0 %.
            Assert.EndsWith(Linha("Diferença", new DateTime(2024, 3, 1), 100m, 80m, 25.0, new DateTime(2024, 3, 2), 150m, 150m, 0.0,
                "Total", 250m, 230m, 8.70), Celulas(grids[0]));
            // V2 ran 80 km by hodometer against 100 by history: (80 - 100) / 100 = -20 %.
            Assert.EndsWith(Linha(new DateTime(2024, 3, 1), 80m, 100m, -20.0, "Total", 80m, 100m, -20.0), Celulas(grids[1]));
        }

        [Fact]
        public void HistoricoxHodometroAgrupadoListsTheVehiclesAskedForWithTheirControlGroups()
        {
            int v1;
            using (var conexao = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionEntity"].ConnectionString))
            {
                conexao.Open();
                // V1's code is read back by its placa, because @v1 exists only in the session that
                // set it.
                v1 = Convert.ToInt32(new MySqlCommand("SELECT codigo FROM veiculos WHERE placa = 'A" + empresa + "'", conexao).ExecuteScalar());
            }

            var resultado = (PartialViewResult)new HistoricoxHodometroAgrupadoController().GetData(width: 800, mysql: Banco.Mysql, Empresas: "[" + empresa + "]",
                datainicio: "01/03/2024", datafim: "31/03/2024", veiculos: "[" + v1 + "]");

            // Only V1 is requested, so there is one grid; its control groups 11 and 12 appear as
            // 11,12, followed by placa and identifier.
            Assert.EndsWith(Linha("Diferença", new DateTime(2024, 3, 1), "11,12", "A" + empresa, "V1", 100m, 80m, 25.0,
                new DateTime(2024, 3, 2), "11,12", "A" + empresa, "V1", 150m, 150m, 0.0, "Total", 250m, 230m, 8.70),
                Celulas(((IBaseViewModel)resultado.Model).getGrids().Single()));
        }
    }
}
