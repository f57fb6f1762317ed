/*
 * Seeds one vehicle with three daily hodometer readings under a random company. The vehicle's
 * option value is resolved through LoadVeiculos. The tests check the grid from GetData, and the
 * Excel and PDF exports fetched through the Site fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using Newtonsoft.Json;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // ResumoHodometro: per vehicle, the first initial and the last final hodometer of the month asked for, the km between them,
    // and the vehicle's latest hodometer of all (KM Acumulado). V1: 1000 -> 1100 on 1 March, 1100 -> 1250 on 2 March, 1300 in April.
    [Collection("Site")]
    public class ResumoHodometroTests
    {
        private readonly Site site;
        /// <summary>
        /// Next's exclusive upper bound gives 100000..899999, kept apart from other runs.
        /// </summary>
        private readonly int empresa = new Random().Next(100000, 900000);
        private readonly string veiculos;

        public ResumoHodometroTests(Site site)
        {
            this.site = site;
            // The three readings refer to the new vehicle through LAST_INSERT_ID() in one
            // multi-row insert. Two are in March 2024 and one in April.
            Banco.Executar(string.Format(@"
                INSERT INTO veiculos (identificador, descricao, placa, apagado, codigoempresa) VALUES ('V1', 'Hodometro {0}', 'R{0}', 'F', {0});
                INSERT INTO veiculos_horimetro (codigoveiculo, data, horimetroinicial, horimetrofinal, hodometroinicial, hodometrofinal) VALUES
                    (LAST_INSERT_ID(), '2024-03-01', 0, 0, 1000, 1100), (LAST_INSERT_ID(), '2024-03-02', 0, 0, 1100, 1250),
                    (LAST_INSERT_ID(), '2024-04-01', 0, 0, 1250, 1300);", empresa));
            // The vehicle is found by its display text 'V1 - Hodometro ' + empresa. Its value is
            // serialized as a JSON array, the form GetData and the exports take.
            var opcoes = (System.Collections.Generic.Dictionary<string, object>)((JsonResult)new ResumoHodometroController().LoadVeiculos(mysql: Banco.Mysql, data: "15/03/2024")).Data;
            veiculos = JsonConvert.SerializeObject(((System.Collections.Generic.List<SelectListItem>)opcoes["veiculos"]).Where(v => v.Text == "V1 - Hodometro " + empresa).Select(v => v.Value));
        }

        [Fact]
        public void ResumoHodometroShowsTheMonthsFirstAndLastHodometerAndTheLatestOne()
        {
            var resultado = (PartialViewResult)new ResumoHodometroController().GetData(width: 800, mysql: Banco.Mysql, data: "15/03/2024", veiculos: veiculos);

            // March: first initial 1000, last final 1250, 250 km between them. The last cell is
            // 1300 from April, the latest reading of all.
            Assert.EndsWith(string.Join("|", "V1 Hodometro " + empresa, 1000f.ToString("#,##0.00"), 1250f.ToString("#,##0.00"), 250f.ToString("#,##0.00"),
                1300f.ToString("#,##0.00")), HistoricoxHodometroTests.Celulas(((IBaseViewModel)resultado.Model).getGrids().Single()));
        }

        [Fact]
        public void ExportExcelExportsThisReportAndExportPdfCanBeAskedAgain()
        {
            var parametros = "?mysql=" + Banco.Mysql + "&data=15/03/2024&veiculos=" + Uri.EscapeDataString(veiculos);
            // Each export answers with a JSON string holding a URL.
            var excel = JsonConvert.DeserializeObject<string>(site.Get("ResumoHodometro/ExportExcel" + parametros));
            var pdf = JsonConvert.DeserializeObject<string>(site.Get("ResumoHodometro/ExportPdf" + parametros));

            // The Excel URL's path is unescaped and resolved under the site's web root to read the
            // written file. ASCII decoding is enough to find the company text.
            var arquivo = File.ReadAllBytes(Path.Combine(site.WebRoot, Uri.UnescapeDataString(new Uri(excel).AbsolutePath).TrimStart('/')));
            Assert.Contains("Hodometro " + empresa, System.Text.Encoding.ASCII.GetString(arquivo));
            // Asking for the PDF again with the same parameters must return the same URL.
            Assert.Equal(pdf, JsonConvert.DeserializeObject<string>(site.Get("ResumoHodometro/ExportPdf" + parametros)));
        }
    }
}
