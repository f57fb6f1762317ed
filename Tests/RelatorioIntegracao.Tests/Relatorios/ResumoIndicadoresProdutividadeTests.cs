/*
 * Checks the productivity-indicators summary over Coletas data, whose Empresas value supplies the
 * company filter. Grouped by macro sector for NORTE and SUL with a 4-hour workday, GetData gives
 * one page per group. Coletas.Paginas returns those pages, and Coletas.Celulas builds the runs of
 * centred cells the pages must contain. The second test checks that ServerAddress stays null when
 * requisicao names a connection-string key.
 */
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ResumoIndicadoresProdutividadeTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own Coletas.
        /// </summary>
        private readonly Coletas coletas = new Coletas();

        [Fact]
        public void GivesEachMacroSectorTheMonthsOfTheYearAndTheOvertimeOfEachExecution()
        {
            var paginas = Coletas.Paginas(new ResumoIndicadoresProdutividadeController().GetData(width: 1000, mysql: Banco.Mysql, Empresas: coletas.Empresas,
                dataRelatorio: "15/06/2025", horaTrabalho: "04:00", tipoRelatorio: "macrosetor", grupo: "NORTE,SUL"));

            // One page per macro sector in grupo, in the order listed: NORTE first, SUL second.
            Assert.Equal(2, paginas.Length);
            Assert.Contains(">NORTE<", paginas[0]);
            // NORTE's values must match this exact run of cells, so a value moved into a
            // neighbouring cell fails the check.
            Assert.Contains(Coletas.Celulas("center", 0, 0, 20000, 5000, 0), paginas[0]);
            // overtime beyond 4 h: 10 h - 4 h on March 3rd plus 5 h - 4 h on March 5th; April's 4 h run gives none
            Assert.Contains(Coletas.Celulas("center", "00:00:00", "00:00:00", "07:00:00", "00:00:00"), paginas[0]);
            Assert.Contains(">SUL<", paginas[1]);
            // SUL's only non-zero value, 3000, must sit in the third of these four cells.
            Assert.Contains(Coletas.Celulas("center", 0, 0, 3000, 0), paginas[1]);
        }

        [Fact]
        public void GivesThePageNoSettingButTheApplicationsAddress()
        {
            var resultado = (PartialViewResult)new ResumoIndicadoresProdutividadeController().GetData(width: 1000, mysql: Banco.Mysql, Empresas: coletas.Empresas,
                dataRelatorio: "15/06/2025", horaTrabalho: "04:00", tipoRelatorio: "macrosetor", grupo: "NORTE", requisicao: "CONNECTION_STRING_FIREBIRD_ATUAL");
            Assert.Null(((IBaseViewModel)resultado.Model).ServerAddress);
        }
    }
}
