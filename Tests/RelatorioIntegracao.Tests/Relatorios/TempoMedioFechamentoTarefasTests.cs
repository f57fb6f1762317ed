/*
 * Integration tests for the average closing time of tasks per team, on the same Selveren helper.
 * Tasks are inserted with a time in seconds, a photo count and optionally a team, and the Index
 * and Detalhamento grids are matched as text.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TempoMedioFechamentoTarefasTests
    {
        private readonly Selveren s = new Selveren();

        [Fact]
        public void AveragesClosingTimePerTeamAndDetailsOneTeam()
        {
            var outra = s.M + 500000;
            Banco.Executar(s.Cadastros() + $"INSERT INTO selveren_equipes (codigo, descricao) VALUES ({outra}, 'Equipe B {s.M}'); " +
                s.Tarefa("NOW()", tempo: 60, fotos: 1) + s.Tarefa("NOW()", tempo: 120, fotos: 2) + s.Tarefa("NOW()", tempo: 30, equipe: outra, fotos: 3));

            var grid = Selveren.Grid(new TempoMedioFechamentoTarefasController().Index(mysql: Banco.Mysql, filtros: s.Filtro()));

            // (60 + 120 + 30) / 3 = 70 s = 00:01:10. The default team averages 90 s, and team B
            // holds only the 30 s task.
            Assert.Contains("<td>TODAS AS EQUIPES</td><td>00:01:10</td>", grid);
            Assert.Contains($"<td>equipes {s.M}</td><td>00:01:30</td>", grid);
            Assert.Contains($"<td>Equipe B {s.M}</td><td>00:00:30</td>", grid);

            var detalhe = Selveren.Grid(new TempoMedioFechamentoTarefasController().Detalhamento(id: outra.ToString(), filtros: s.Filtro()));
            // The detail row pairs the 30 s time with its 3 photos, and the default team's 60 s
            // task is absent.
            Assert.Contains("<td>00:00:30</td><td>3</td>", detalhe);
            Assert.DoesNotContain("<td>00:01:00</td>", detalhe);
        }

        [Fact]
        public void ShowsTimesOfMoreThanADayInWholeHours()
        {
            Banco.Executar(s.Cadastros() + s.Tarefa("NOW()", tempo: 90000) + s.Tarefa("NOW()", tempo: 104400));

            // The 97200 s average shows as 27:00:00. The detail for s.M lists the 90000 s task as
            // 25:00:00.
            Assert.Contains("<td>TODAS AS EQUIPES</td><td>27:00:00</td>", Selveren.Grid(new TempoMedioFechamentoTarefasController().Index(mysql: Banco.Mysql, filtros: s.Filtro())));
            Assert.Contains("<td>25:00:00</td>", Selveren.Grid(new TempoMedioFechamentoTarefasController().Detalhamento(id: s.M.ToString(), filtros: s.Filtro())));
        }
    }
}
