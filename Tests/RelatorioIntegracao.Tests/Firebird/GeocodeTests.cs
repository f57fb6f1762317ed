/*
 * Integration test that seeds one vehicle with two positions in Firebird and runs the
 * PontosDeHistorico report with georeferencing on. It checks that each position's address,
 * answered by the geocode server over its socket, appears in the grid in time order.
 */
using System;
using System.Linq;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Xunit;

namespace RelatorioIntegracao.Tests.Firebird
{
    // The PontosDeHistorico report (BuildAssemblies copy): positions from HISTORICO_DASHBOARD in Firebird, each one's address
    // asked of the MapLink stand-in by the report's GetAddress helper over its socket protocol.
    [Collection("PontosDeHistorico")]
    public class GeocodeTests : IClassFixture<MapLinkServer>, IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own code range, and
        /// Dispose deletes the rows that test seeded.
        /// </summary>
        readonly FirebirdDatabase db = new FirebirdDatabase();

        public void Dispose() { db.Dispose(); }

        [Fact]
        public void PontosDeHistoricoShowsTheSeededPositionsWithTheNearestAddresses()
        {
            var dia = new DateTime(2024, 3, 15, 8, 0, 0);
            db.Executar("INSERT INTO VEICULOS (CODIGO, DESCRICAO) VALUES (@p0, @p1)", db.Codigo(1), "Caminhão 1");
            const string insert = "INSERT INTO HISTORICO (CODIGO_VEICULO, DATAHORA, VELOCIDADE, LATITUDE, LONGITUDE) VALUES (@p0, @p1, @p2, @p3, @p4)";
            db.Executar(insert, db.Codigo(1), dia, 30, -23561300, -46656000);                 // by Avenida Paulista, São Paulo
            db.Executar(insert, db.Codigo(1), dia.AddMinutes(5), 0, -25428000, -49266000);    // by Rua XV de Novembro, Curitiba
            var filtro = new Filtro();
            filtro.AddFiltro("veiculo", db.Codigo(1).ToString(), null, Filtro.OPERADOR_IGUAL);
            filtro.AddFiltro("data", dia.ToString("yyyy-MM-dd HH:mm:ss"), dia.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), Filtro.OPERADOR_ENTRE);
            // Georeferenciar makes the report ask the geocode server for each position's address.
            var relatorio = new PontosDeHistoricoMotoristaService(filtro) { Georeferenciar = true };

            // Single also asserts that the one seeded vehicle yields exactly one grid.
            var grid = ((PagesBaseViewModel)relatorio.GetData()).getGrids().Single();
            var html = grid.getHtml().ToHtmlString();

            Assert.Equal("Veículo: Caminhão 1", grid.gridName);
            Assert.Contains(">Avenida Paulista, 1578 - Bela Vista, São Paulo - SP<", html);
            Assert.Contains(">Rua XV de Novembro, 700 - Centro, Curitiba - PR<", html);
            // The positions are five minutes apart and must appear in time order.
            Assert.True(html.IndexOf("Avenida Paulista") < html.IndexOf("Rua XV de Novembro"));
            // No row may fall back to the geocode failure text.
            Assert.DoesNotContain("Falha no Geocode", html);
            // Calling GetAddress directly with the second position returns the same formatted
            // address the grid shows.
            Assert.Equal("Rua XV de Novembro, 700 - Centro, Curitiba - PR", relatorio.GetAddress(dia.AddMinutes(5), -25428000, -49266000));
        }
    }
}
