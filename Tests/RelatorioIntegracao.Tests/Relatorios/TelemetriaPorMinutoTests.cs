/*
 * Integration tests for the per-minute telemetry report, read from a FirebirdDatabase created with
 * each test instance and disposed after each test. Five minutes are inserted through Minuto. The
 * tests call TelemetriaPorMinutoController.GetData and LoadSubTipo, then match page titles and
 * grid HTML.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using RelatorioIntegracao.Tests.Firebird;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // Telemetry minutes in Firebird: V1 in operation 5 (driver A: 08:00, 08:02, and 08:01 with a penalized excess),
    // V1 in operation 6 (driver B) and V2 in operation 5 (driver A).
    public class TelemetriaPorMinutoTests : System.IDisposable
    {
        private readonly FirebirdDatabase firebird = new FirebirdDatabase();

        public TelemetriaPorMinutoTests()
        {
            // pt-BR gives the comma decimals asserted below, such as 1,400 and 50,00%.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            firebird.Executar("INSERT INTO VEICULOS (CODIGO, IDENTIFICADOR, DESCRICAO) VALUES (@p0, 'V1', 'A')", firebird.Codigo(1));
            firebird.Executar("INSERT INTO VEICULOS (CODIGO, IDENTIFICADOR, DESCRICAO) VALUES (@p0, 'V2', 'B')", firebird.Codigo(2));
            Minuto(1, "08:00", 5, "A", 40, 0.6, "T", null, "T");
            // The only minute with an excess text and status F. It is the one the totals leave out
            // unless excessos_penalizados is set.
            Minuto(1, "08:01", 5, "A", 85, 1.4, "F", "Excesso de velocidade", "F");
            Minuto(1, "08:02", 5, "A", 50, 0.8, "F", null, "T");
            Minuto(1, "09:00", 6, "B", 20, 0.3, "T", null, "T");
            Minuto(2, "08:00", 5, "A", 30, 0.5, "T", null, "T");
        }

        public void Dispose() { firebird.Dispose(); }

        /// <summary>
        /// The insert has no column list, so values follow the table's column order, with the
        /// literal 1500 between speed and km. The driver gets firebird.Marca appended. Codigo(500)
        /// is the same value the Empresas filter passes. The time is parsed with the invariant
        /// culture, so the pt-BR setting has no effect on it.
        /// </summary>
        private void Minuto(int veiculo, string hora, int operacao, string motorista, int velocidade, double km, string faixaVerde, string excesso, string status)
        {
            firebird.Executar("INSERT INTO TELEMETRIA_MINUTO VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 1500, @p6, @p7, @p8, @p9)", firebird.Codigo(veiculo),
                System.DateTime.Parse("2024-01-10 " + hora, CultureInfo.InvariantCulture), operacao, motorista + firebird.Marca, firebird.Codigo(500), velocidade, km, faixaVerde, excesso, status);
        }

        /// <summary>
        /// Returns each page as its title followed by its grid HTML. subTipo carries a driver
        /// value.
        /// </summary>
        private string[] Paginas(string tipo, string subTipo = "", bool penalizados = false)
        {
            var resultado = (PartialViewResult)new TelemetriaPorMinutoController().GetData(width: 1000, Empresas: "[" + firebird.Codigo(500) + "]",
                horaInicial: "10/01/2024 00:00:00", horaFinal: "10/01/2024 23:00:00", operacao: "0", tipo: tipo, subTipo: subTipo, excessos_penalizados: penalizados);
            return ((IBaseViewModel)resultado.Model).getPages().Select(p => p.Title + p.getGridHtml().ToHtmlString()).ToArray();
        }

        [Fact]
        public void OnePagePerVehicleAndOperationWithTheMinutesTotals()
        {
            var paginas = Paginas("vei");

            // One page each for V1 in operation 5, V1 in operation 6 and V2 in operation 5, in
            // that order.
            Assert.Equal(3, paginas.Length);
            Assert.Contains("VEÍCULO: V1 - A - OPERAÇÃO: 5", paginas[0]);
            Assert.Contains("TOTAIS: 2 minuto(s)", paginas[0]);                    // the penalized minute is left out
            // The 08:00 and 08:02 minutes give 0.6 + 0.8 = 1.4 km. One of those two (T at 08:00)
            // is in the green band, so the share is 50%.
            Assert.Contains("<td align=\"center\">1,400</td><td align=\"center\">50,00%</td>", paginas[0]);
            Assert.Contains("VEÍCULO: V1 - A - OPERAÇÃO: 6", paginas[1]);
            Assert.Contains("VEÍCULO: V2 - B - OPERAÇÃO: 5", paginas[2]);
        }

        [Fact]
        public void TheDriverFromLoadSubTipoAndThePenalizedExcessesChooseTheMinutes()
        {
            var motoristas = ((Dictionary<string, List<SelectListItem>>)new TelemetriaPorMinutoController()
                .LoadSubTipo(Empresas: "[" + firebird.Codigo(500) + "]", tipo: "mot").Data)["subtipo"];
            // Driver values come back with the Marca suffix, A before B.
            Assert.Equal(new[] { "A" + firebird.Marca, "B" + firebird.Marca }, motoristas.Select(m => m.Value).ToArray());

            var paginas = Paginas("mot", motoristas[0].Value);
            Assert.Single(paginas);
            Assert.Contains("TOTAIS: 3 minuto(s)", paginas[0]);                    // V1's two and V2's one in operation 5

            var penalizados = Paginas("mot", motoristas[0].Value, true);
            Assert.Contains("Excesso de velocidade", penalizados.Single());
            // With penalized excesses asked for, only the 08:01 minute is counted.
            Assert.Contains("TOTAIS: 1 minuto(s)", penalizados.Single());
        }
    }
}
