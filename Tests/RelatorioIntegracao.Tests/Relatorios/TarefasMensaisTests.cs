/*
 * Checks the monthly tasks chart for the current half-year and its drill-down. Tasks count by
 * month under AGENDADA at their start, FINALIZADA at their end, and under each status change. The
 * detail for one month and status must list only the matching tasks.
 */
using System;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TarefasMensaisTests
    {
        private readonly Selveren s = new Selveren();

        [Fact]
        public void CountsEachStatusChangeOfTheSemesterPerMonthAndDetailsOneMonthAndStatus()
        {
            // One minute back, so rows stamped at agora are not later than the moment the report
            // runs.
            var agora = DateTime.Now.AddMinutes(-1);
            // The first day of the current half-year at 10:00: April gives 1 January, and
            // September gives 1 July.
            var semestre = new DateTime(agora.Year, agora.Month <= 6 ? 1 : 7, 1, 10, 0, 0);
            Func<DateTime, string> sql = d => d.ToString("\\'yyyy-MM-dd HH:mm\\'");
            Func<DateTime, string> mes = d => d.ToString("MMMM/yyyy").ToUpperInvariant();
            // The task with 7 photos runs from semestre to agora and gets an INICIADA change at
            // agora; the task with 8 starts at agora with no end; the task with 9 falls three
            // months before the half-year.
            Banco.Executar(s.Cadastros() + s.Tarefa(sql(semestre), sql(agora), fotos: 7) + s.ApontamentoTarefa("INICIADA", sql(agora)) +
                s.Tarefa(sql(agora), fotos: 8) + s.Tarefa(sql(semestre.AddMonths(-3)), sql(semestre.AddMonths(-3)), fotos: 9));

            var resultado = new TarefasMensaisController().Index(mysql: Banco.Mysql, filtros: s.Filtro(), width: 800);

            // In January or July both starts share one month, giving 2; otherwise each month gets
            // 1.
            Assert.Equal(semestre.Month == agora.Month ? mes(agora) + "=2" : mes(semestre) + "=1 " + mes(agora) + "=1", Selveren.Serie(resultado, "AGENDADA"));
            Assert.Equal(mes(agora) + "=1", Selveren.Serie(resultado, "FINALIZADA"));
            Assert.Equal(mes(agora) + "=1", Selveren.Serie(resultado, "INICIADA"));

            var detalhe = Selveren.Grid(new TarefasMensaisController().Detalhamento(filtros: s.Filtro(), eixoX: mes(agora), legenda: "FINALIZADA"));
            Assert.Contains("<td>AGENDADA</td><td>7</td>", detalhe);
            Assert.DoesNotContain("<td>AGENDADA</td><td>8</td>", detalhe);
            Assert.DoesNotContain("<td>AGENDADA</td><td>9</td>", detalhe);
        }
    }
}
