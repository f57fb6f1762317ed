/*
 * Integration tests for the average closing time of service demands, built on Selveren: its marker
 * s.M, base records, demand inserts, filter, and Grid to read a result's grid HTML. Times are
 * checked as hh:mm:ss text, per sub type and in the detail of one sub type.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TempoMedioFechamentoDemandasTests
    {
        private readonly Selveren s = new Selveren();

        [Fact]
        public void AveragesClosingTimePerSubTypeOfServiceAndDetailsOneSubType()
        {
            // A second sub type code derived from the marker, apart from s.M, which the detail
            // call in the next test uses for the default sub type.
            var outro = s.M + 500000;
            Banco.Executar(s.Cadastros() + $"INSERT INTO selveren_sub_tipo_servico (codigo, descricao) VALUES ({outro}, 'Poda {s.M}'); " +
                s.Demanda("A" + s.M, "NOW()", tempo: "3600") + s.Demanda("B" + s.M, "NOW()", tempo: "7200") +
                s.Demanda("C" + s.M, "NOW()", tempo: "600", sub: outro) + s.Demanda("D" + s.M, "NOW()", sub: outro));

            var grid = Selveren.Grid(new TempoMedioFechamentoDemandasController().Index(mysql: Banco.Mysql, filtros: s.Filtro()));

            // D, inserted without a tempo, counts in no average: (3600 + 7200 + 600) / 3 = 3800 s
            // = 01:03:20. The default sub type gives 5400 s, and Poda gives only C's 600 s.
            Assert.Contains("<td>TODOS OS SERVI&#199;OS</td><td>01:03:20</td>", grid);
            Assert.Contains($"<td>sub_tipo_servico {s.M}</td><td>01:30:00</td>", grid);
            Assert.Contains($"<td>Poda {s.M}</td><td>00:10:00</td>", grid);

            var detalhe = Selveren.Grid(new TempoMedioFechamentoDemandasController().Detalhamento(id: outro.ToString(), filtros: s.Filtro()));
            Assert.Contains("C" + s.M, detalhe);
            Assert.DoesNotContain("A" + s.M, detalhe);
            Assert.DoesNotContain("D" + s.M, detalhe);
        }

        [Fact]
        public void ShowsTimesOfMoreThanADayInWholeHours()
        {
            Banco.Executar(s.Cadastros() + s.Demanda("A" + s.M, "NOW()", tempo: "90000") + s.Demanda("B" + s.M, "NOW()", tempo: "104400"));

            // (90000 + 104400) / 2 = 97200 s, shown as 27 hours rather than rolled into days. The
            // detail's 25:00:00 is A's 90000 s.
            Assert.Contains("<td>TODOS OS SERVI&#199;OS</td><td>27:00:00</td>", Selveren.Grid(new TempoMedioFechamentoDemandasController().Index(mysql: Banco.Mysql, filtros: s.Filtro())));
            Assert.Contains("<td>25:00:00</td>", Selveren.Grid(new TempoMedioFechamentoDemandasController().Detalhamento(id: s.M.ToString(), filtros: s.Filtro())));
        }
    }
}
