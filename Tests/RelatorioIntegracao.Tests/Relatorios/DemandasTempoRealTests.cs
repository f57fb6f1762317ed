/*
 * Seeds status changes at set hours before the database's NOW() and checks which two-hour bucket
 * of the last day each falls in. It then checks that the detail action filters by bucket and
 * status together.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class DemandasTempoRealTests
    {
        private readonly Selveren s = new Selveren();

        [Fact]
        public void CountsEachStatusChangeOfTheLastDayInTwoHourBucketsAndDetailsOneBucket()
        {
            Banco.Executar(s.Cadastros() +
                s.Demanda("A" + s.M, "NOW() - INTERVAL 3 HOUR", "NOW() - INTERVAL 1 HOUR") + s.ApontamentoDemanda("EM CAMPO", "NOW() - INTERVAL 5 HOUR") +
                s.Demanda("B" + s.M, "NOW() - INTERVAL 2 DAY"));

            var resultado = new DemandasTempoRealController().Index(mysql: Banco.Mysql, filtros: s.Filtro(), width: 800);

            // Traced offsets: A created 3 h ago lands in -2h, its change 1 h ago in Agora and the
            // EM CAMPO note 5 h ago in -4h; B, two days back, is outside the day.
            Assert.Equal("-2h=1", Selveren.Serie(resultado, "NAO ATRIBUIDA"));
            Assert.Equal("Agora=1", Selveren.Serie(resultado, "ABERTA"));
            Assert.Equal("-4h=1", Selveren.Serie(resultado, "EM CAMPO"));
            Assert.Null(Selveren.Serie(resultado, "FINALIZADA"));

            var detalhe = Selveren.Grid(new DemandasTempoRealController().Detalhamento(filtros: s.Filtro(), eixoX: "-2h", legenda: "NAO ATRIBUIDA"));
            Assert.Contains("A" + s.M, detalhe);
            Assert.DoesNotContain("B" + s.M, detalhe);
            Assert.DoesNotContain("A" + s.M, Selveren.Grid(new DemandasTempoRealController().Detalhamento(filtros: s.Filtro(), eixoX: "-4h", legenda: "NAO ATRIBUIDA")));
        }
    }
}
