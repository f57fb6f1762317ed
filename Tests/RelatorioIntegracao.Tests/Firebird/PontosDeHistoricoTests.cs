using System;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using RelatorioIntegracao.Tests.Relatorios;
using Xunit;

namespace RelatorioIntegracao.Tests.Firebird
{
    // PontosDeHistorico and PontosDeHistoricoMotorista through their controllers: the positions of the vehicle asked for within
    // the hours asked for (HISTORICO_DASHBOARD); the address is asked of MapLink when georeferencing (PontosDeHistorico: through
    // GeocodeService), else the one stored with the position is shown, or a link to ask for it.
    [Collection("PontosDeHistorico")]
    public class PontosDeHistoricoTests : IClassFixture<MapLinkServer>, IDisposable
    {
        readonly FirebirdDatabase db = new FirebirdDatabase();
        readonly DateTime dia = new DateTime(2024, 3, 15, 8, 0, 0);

        /// <summary>
        /// xUnit runs the constructor before every test, so each test seeds its own copy of these
        /// rows.
        /// </summary>
        public PontosDeHistoricoTests()
        {
            db.Executar("INSERT INTO VEICULOS (CODIGO, DESCRICAO) VALUES (@p0, @p1)", db.Codigo(1), "Caminhão 1");
            const string insert = "INSERT INTO HISTORICO (CODIGO_VEICULO, DATAHORA, VELOCIDADE, LATITUDE, LONGITUDE, ENDERECO) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
            // The first position has no stored address, the second has one.
            db.Executar(insert, db.Codigo(1), dia, 30, -23561300, -46656000, null);                       // by Avenida Paulista, São Paulo
            db.Executar(insert, db.Codigo(1), dia.AddMinutes(5), 0, -25428000, -49266000, "Rua gravada"); // by Rua XV de Novembro, Curitiba
            // Two hours after dia, outside the one-hour window: it must not appear.
            db.Executar(insert, db.Codigo(1), dia.AddHours(2), 50, -23561300, -46656000, null);           // after the hours asked for
        }

        public void Dispose() { db.Dispose(); }

        private string[] Localizacoes(ActionResult resultado)
        {
            var grid = ((IBaseViewModel)((PartialViewResult)resultado).Model).getGrids().Single();
            Assert.Equal("Veículo: Caminhão 1", grid.gridName);
            // Skips the first six cells and takes the third of every six, the location column.
            return HistoricoxHodometroTests.Celulas(grid).Split('|').Skip(6).Where((c, i) => i % 6 == 2).ToArray();
        }

        [Fact]
        public void PontosDeHistoricoGeoreferencesThePositionsWithinTheHours()
        {
            var resultado = new PontosDeHistoricoController().GetData(width: 800, horaInicial: dia.ToString("yyyy-MM-dd HH:mm:ss"),
                horaFinal: dia.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), veiculo: db.Codigo(1).ToString(), georeferenciar: true);

            // The controller's georeferenced text separates its parts with commas, unlike the grid
            // text GeocodeTests checks.
            Assert.Equal(new[] { "Avenida Paulista, 1578, Bela Vista, São Paulo - SP", "Rua XV de Novembro, 700, Centro, Curitiba - PR" }, Localizacoes(resultado));
        }

        [Fact]
        public void PontosDeHistoricoMotoristaShowsTheStoredAddressesWithoutGeoreferencing()
        {
            var resultado = new PontosDeHistoricoMotoristaController().GetData(width: 800, horaInicial: dia.ToString("yyyy-MM-dd HH:mm:ss"),
                horaFinal: dia.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), veiculo: db.Codigo(1).ToString());

            // Without georeferencing a stored address is shown as is, and a missing one becomes a
            // link to ask for it.
            Assert.Equal(new[] { "<a href='#'>Endereço</a>", "Rua gravada" }, Localizacoes(resultado));
        }
    }
}
