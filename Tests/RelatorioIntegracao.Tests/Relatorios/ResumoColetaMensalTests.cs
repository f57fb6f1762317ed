/*
 * Checks the monthly collection summary for 2025 on Coletas data. GetData is filtered by one
 * vehicle code, and the PDF export, fetched through the Site fixture, is filtered by one operation
 * code.
 */
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    [Collection("Site")]
    public class ResumoColetaMensalTests
    {
        private readonly Site site;
        private readonly Coletas coletas = new Coletas();

        public ResumoColetaMensalTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void SummarisesThePeriodOnlyForTheChosenVehicles()
        {
            // tipofiltro 'identificador' makes lista a vehicle code.
            var html = Coletas.Html(new ResumoColetaMensalController().GetData(width: 1000, mysql: Banco.Mysql, Empresas: coletas.Empresas,
                datainicio: "01/01/2025", datafim: "31/12/2025", tipofiltro: "identificador", lista: coletas.Codigo(2).ToString()));

            // Vehicle 2 gives two March rows, 8 and 3 in the weight column, and no April row.
            Assert.Contains(Coletas.Celulas("center", "03", "2025", 8f.ToString("#,##0.00"), 20, 1), html);
            Assert.Contains(Coletas.Celulas("center", "03", "2025", 3f.ToString("#,##0.00"), 20, 1), html);
            Assert.DoesNotContain(Coletas.Celulas("center", "04", "2025"), html);
        }

        [Fact]
        public void ExportPdfWritesTheMonthlySummaryOfTheChosenOperations()
        {
            // With tipofiltro 'operacao', lista holds the operation code instead.
            var texto = site.TextoDoPdf("ResumoColetaMensal/ExportPdf?mysql=" + Banco.Mysql + "&Empresas=" + coletas.Empresas +
                "&datainicio=01/01/2025&datafim=31/12/2025&tipofiltro=operacao&lista=" + coletas.Codigo(1));
            Assert.Contains("Resumo de Coleta Mensal", texto);
            Assert.Contains("Domiciliar " + coletas.Empresa, texto);
            // Only the chosen operation is written, so the Seletiva operation must be absent.
            Assert.DoesNotContain("Seletiva", texto);
            Assert.Contains("10:30:00", texto);
        }
    }
}
