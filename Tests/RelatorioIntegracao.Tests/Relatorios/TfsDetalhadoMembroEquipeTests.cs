/*
 * Checks the member-detail TFS report filtered to Bruno: one page per sprint of his, the finished
 * Sprint 0 included, and nothing of Ana.
 */
using RelatorioIntegracao.Controllers;
using Xunit;
using static RelatorioIntegracao.Tests.Relatorios.Tfs;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TfsDetalhadoMembroEquipeTests
    {
        private readonly Tfs t = new Tfs();

        [Fact]
        public void DetailsEachSprintOfTheChosenMember()
        {
            var texto = Texto(new TfsDetalhadoMembroEquipeController().Index(mysql: Banco.Mysql, width: 800,
                filtros: t.Filtro(",{\"CAMPO\":\"membro\",\"OPERADOR\":\"igual\",\"VALOR1\":\"Bruno " + t.M + "\",\"VALOR2\":\"\",\"NOME\":\"Membro\"}")));

            Assert.Contains("#Projeto " + t.M + " - Sprint 0/Bruno " + t.M + "|", texto);
            // Bruno's Sprint 1 has 6 done of capacity 8, which is 75%.
            Assert.Contains("#Projeto " + t.M + " - Sprint 1/Bruno " + t.M + "|Capacidade|Pontos executados|Total executado (%)|" + N(8) + "|" + N(6) + "|" + N(75) + "|", texto);
            // Both of Bruno's Sprint 1 tasks, T3 and T4, are at level Facil.
            Assert.Contains("|Facil " + t.M + "|2|" + N(100) + "|", texto);
            Assert.DoesNotContain("Ana", texto);
        }
    }
}
