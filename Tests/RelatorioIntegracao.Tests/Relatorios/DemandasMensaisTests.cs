/*
 * Builds demands around the current half-year, asks the monthly report for a series per status and
 * month, then details one month and status. The expected strings depend on the day the test runs.
 * Month names come from the current culture. The NAO ATRIBUIDA series falls into a single month
 * when the half-year starts in the current month.
 */
using System;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class DemandasMensaisTests
    {
        private readonly Selveren s = new Selveren();

        [Fact]
        public void CountsEachStatusChangeOfTheSemesterPerMonthAndDetailsOneMonthAndStatus()
        {
            // One minute in the past, so every seeded change lies before the moment the report
            // runs.
            var agora = DateTime.Now.AddMinutes(-1);
            // First day of the current half-year at 10:00; C, dated three months earlier, lies
            // outside it and shows up in no series or detail.
            var semestre = new DateTime(agora.Year, agora.Month <= 6 ? 1 : 7, 1, 10, 0, 0);
            Func<DateTime, string> sql = d => d.ToString("\\'yyyy-MM-dd HH:mm\\'");
            Func<DateTime, string> mes = d => d.ToString("MMMM/yyyy").ToUpperInvariant();
            Banco.Executar(s.Cadastros() + s.Demanda("A" + s.M, sql(semestre), sql(agora)) + s.ApontamentoDemanda("EM CAMPO", sql(agora)) +
                s.Demanda("B" + s.M, sql(agora)) + s.Demanda("C" + s.M, sql(semestre.AddMonths(-3)), sql(semestre.AddMonths(-3))));

            var resultado = new DemandasMensaisController().Index(mysql: Banco.Mysql, filtros: s.Filtro(), width: 800);

            Assert.Equal(semestre.Month == agora.Month ? mes(agora) + "=2" : mes(semestre) + "=1 " + mes(agora) + "=1", Selveren.Serie(resultado, "NAO ATRIBUIDA"));
            Assert.Equal(mes(agora) + "=1", Selveren.Serie(resultado, "ABERTA"));
            Assert.Equal(mes(agora) + "=1", Selveren.Serie(resultado, "EM CAMPO"));

            var detalhe = Selveren.Grid(new DemandasMensaisController().Detalhamento(filtros: s.Filtro(), eixoX: mes(agora), legenda: "ABERTA"));
            Assert.Contains("A" + s.M, detalhe);
            Assert.DoesNotContain("B" + s.M, detalhe);
            Assert.DoesNotContain("C" + s.M, detalhe);
        }
    }
}
