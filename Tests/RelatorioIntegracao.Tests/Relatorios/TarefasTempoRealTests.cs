/*
 * Checks the real-time tasks chart, which places the last day's status changes in two-hour
 * buckets, along with its drill-down. It also checks that the status filter's SQL, taken from the
 * filter JSON, runs against the tasks table.
 */
using System.Linq;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Newtonsoft.Json.Linq;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TarefasTempoRealTests
    {
        private readonly Selveren s = new Selveren();

        [Fact]
        public void CountsEachStatusChangeOfTheLastDayInTwoHourBucketsAndDetailsOneBucket()
        {
            // A start 3 h ago lands in '-2h', an end 1 h ago in 'Agora', and the change 7 h ago in
            // '-6h'; the task started 3 days ago falls outside the day.
            Banco.Executar(s.Cadastros() + s.Tarefa("NOW() - INTERVAL 3 HOUR", "NOW() - INTERVAL 1 HOUR", fotos: 7) +
                s.ApontamentoTarefa("INICIADA", "NOW() - INTERVAL 7 HOUR") + s.Tarefa("NOW() - INTERVAL 3 DAY", fotos: 9));

            var resultado = new TarefasTempoRealController().Index(mysql: Banco.Mysql, filtros: s.Filtro(), width: 800);

            Assert.Equal("-2h=1", Selveren.Serie(resultado, "AGENDADA"));
            Assert.Equal("Agora=1", Selveren.Serie(resultado, "FINALIZADA"));
            Assert.Equal("-6h=1", Selveren.Serie(resultado, "INICIADA"));

            var detalhe = Selveren.Grid(new TarefasTempoRealController().Detalhamento(filtros: s.Filtro(), eixoX: "Agora", legenda: "FINALIZADA"));
            Assert.Contains("<td>AGENDADA</td><td>7</td>", detalhe);
            Assert.DoesNotContain("<td>AGENDADA</td><td>9</td>", detalhe);
        }

        [Fact]
        public void TheStatusSqlOfTheFilterJsonReadsTheTasksTable()
        {
            Banco.Executar(s.Cadastros() + s.Tarefa("NOW()"));
            // Index with an id answers with the filter definitions as JSON; the status entry's
            // FILTRAR holds the SQL run below.
            var filtros = JArray.FromObject(((JsonResult)new TarefasTempoRealController().Index(id: "1")).Data);

            // Database.SqlQuery runs that SQL through the Entity Framework context; the task just
            // inserted is AGENDADA.
            using (var contexto = new ContextEntity("ConnectionEntity"))
                Assert.Contains("AGENDADA", contexto.Database.SqlQuery<string>((string)filtros.Single(f => (string)f["CAMPO"] == "status")["FILTRAR"]).ToList());
        }
    }
}
