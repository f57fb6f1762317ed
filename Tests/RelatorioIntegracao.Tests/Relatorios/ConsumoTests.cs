/*
 * Drives ConsumoController's consumption report on rows seeded per test under a random company e.
 * GetData results are flattened to text by Texto and searched for expected rows. ExportExcel is
 * fetched over HTTP from the shared Site and its .xls is read back with NPOI. The sub-type loaders
 * are chained to check the filter lists. DISTANCIA_PERCORRIDA shows in the report divided by 1000,
 * so 12000 reads as 12 km. Each row's km/l is compared with its line's average as a percentage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using Newtonsoft.Json;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    /// <summary>
    /// Tests in the Site collection get the shared Site instance through the constructor.
    /// </summary>
    [Collection("Site")]
    public class ConsumoTests
    {
        private readonly Site site;
        /// <summary>
        /// Random company code; it also prefixes line codes, such as e + "1", and suffixes
        /// identifiers, types and names.
        /// </summary>
        private readonly int e = new Random().Next(100000, 900000);

        // Today: line 1 run by an ONIBUS (12 km, 4 l, Ana) and a MICRO (4 km, 4 l, Bruno), plus a trip without consumption;
        // line 2 run by Ana (6 km, 2 l); 40 days ago line 1 (90 km, 1 l).
        public ConsumoTests(Site site)
        {
            this.site = site;
            Banco.Executar(string.Format(@"
                INSERT INTO veiculos (identificador, tipo_veiculo, codigoempresa) VALUES ('V1-{0}', 'ONIBUS{0}', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, tipo_veiculo, codigoempresa) VALUES ('V2-{0}', 'MICRO{0}', {0}); SET @v2 = LAST_INSERT_ID();
                INSERT INTO motoristas (codigo, codigoempresa, nome) VALUES ('A{0}', {0}, 'Ana {0}'), ('B{0}', {0}, 'Bruno {0}');
                INSERT INTO linhas_tabelas (codigoempresa, identificador_linha, descricao_linha, data_execucao, codigo_linha, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, 'L{0}', 'Centro', CURDATE(), {0}1, NOW(), NOW(), NOW(), 0, 0); SET @l1 = LAST_INSERT_ID();
                INSERT INTO linhas_tabelas (codigoempresa, identificador_linha, descricao_linha, data_execucao, codigo_linha, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, 'L{0}', 'Bairro', CURDATE(), {0}2, NOW(), NOW(), NOW(), 0, 0); SET @l2 = LAST_INSERT_ID();
                INSERT INTO linhas_tabelas (codigoempresa, identificador_linha, descricao_linha, data_execucao, codigo_linha, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, 'L{0}', 'Centro', CURDATE() - INTERVAL 40 DAY, {0}1, NOW(), NOW(), NOW(), 0, 0); SET @l0 = LAST_INSERT_ID();
                INSERT INTO linhas_terminais (codigo, codigo_pai, diferenca_chegada, diferenca_saida, codigo_linha, consumo, DISTANCIA_PERCORRIDA, codigo_veiculo_chegada, IDENTIFICADOR_MOTORISTA) VALUES
                    (1, @l1, 0, 0, {0}1, 4, 12000, @v1, 'A{0}'), (2, @l1, 0, 0, {0}1, 4, 4000, @v2, 'B{0}'), (3, @l1, 0, 0, {0}1, 0, 5000, @v1, 'A{0}'),
                    (1, @l2, 0, 0, {0}2, 2, 6000, @v1, 'A{0}'), (1, @l0, 0, 0, {0}1, 1, 90000, @v1, 'A{0}');", e));
        }

        [Fact]
        public void ComparesEachVehicleTypeWithTheLinesAverageOfToday()
        {
            var texto = Texto(GetData("tipo_veiculo", "[\"ONIBUS" + e + "\",\"MICRO" + e + "\"]", "[\"" + e + "1\"]"));

            Assert.Contains("|Tipo do Veiculo: MICRO" + e + "|", texto);
            // MICRO: 4 km / 4 l = 1 km/l against the line's 2 km/l, so (1 − 2) / 2 = −50 %.
            Assert.Contains("|L" + e + " Centro|" + N(4) + " km|" + N(2) + " km/l|" + N(1) + " km/l|" + N(-50) + " %|", texto);
            // ONIBUS: 12 km / 4 l = 3 km/l, so (3 − 2) / 2 = +50 %.
            Assert.Contains("|L" + e + " Centro|" + N(12) + " km|" + N(2) + " km/l|" + N(3) + " km/l|" + N(50) + " %|", texto);
        }

        [Fact]
        public void ListsEachDriversLinesUnderOneHeading()
        {
            var texto = Texto(GetData("linhas", "[\"A" + e + "\",\"B" + e + "\"]", "[\"" + e + "1\",\"" + e + "2\"]"));

            Assert.Single(Regex.Matches(texto, "Motorista: Ana " + e));
            Assert.Contains("|L" + e + " Centro|" + N(12) + " km|" + N(2) + " km/l|" + N(3) + " km/l|" + N(50) + " %|L" + e + " Bairro|" + N(6) + " km|", texto);
        }

        [Fact]
        public void ExportExcelWritesTheRowsLeftByTheVariationFilter()
        {
            // variacao=10 with tpVariacao=maior keeps rows whose variation is above 10 %. The
            // ONIBUS row at +50 % stays, and the MICRO row at −50 % goes, heading included. The
            // action answers with the file's URL as a JSON string.
            var url = JsonConvert.DeserializeObject<string>(site.Get("Consumo/ExportExcel?mysql=" + Banco.Mysql + "&Empresas=%5B" + e + "%5D" +
                "&tipo=tipo_veiculo&tipodata=hoje&horainicio=00:00&horafim=23:59&diaSemana=%5B%5D&variacao=10&tpVariacao=maior" +
                "&subtipo1=" + Uri.EscapeDataString("[\"ONIBUS" + e + "\",\"MICRO" + e + "\"]") + "&subtipo3=" + Uri.EscapeDataString("[\"" + e + "1\"]")));

            // The URL's path is mapped onto the site's web root to open the written workbook from
            // disk.
            var arquivo = Path.Combine(site.WebRoot, new Uri(url).AbsolutePath.TrimStart('/'));
            var planilha = new NPOI.HSSF.UserModel.HSSFWorkbook(File.OpenRead(arquivo)).GetSheetAt(0);
            // GetRow gives null for rows absent from the sheet, so those are skipped before the
            // cell texts are joined with '|'.
            var celulas = string.Join("|", Enumerable.Range(0, planilha.LastRowNum + 1).Select(planilha.GetRow).Where(l => l != null)
                .SelectMany(l => l.Cells).Select(c => c.ToString()));
            Assert.Contains("Tipo do Veiculo: ONIBUS" + e, celulas);
            Assert.DoesNotContain("MICRO" + e, celulas);
        }

        [Fact]
        public void TheVehicleReportsListsGoFromTypesToTheirVehiclesToTheLinesThoseVehiclesRan()
        {
            var controlador = new ConsumoController();
            var veiculos = (Dictionary<string, List<SelectListItem>>)controlador.LoadSubTipoVeiculos(mysql: Banco.Mysql, Empresas: "[" + e + "]", tipo: "veiculo",
                tipodata: "hoje", horainicio: "00:00", horafim: "23:59", diaSemana: "[]", subtipo: "[\"MICRO" + e + "\"]").Data;
            var linhas = (Dictionary<string, List<SelectListItem>>)controlador.LoadSubTipo(mysql: Banco.Mysql, Empresas: "[" + e + "]", tipo: "veiculo",
                tipodata: "hoje", horainicio: "00:00", horafim: "23:59", diaSemana: "[]", subtipo: "[\"" + veiculos["subtipo2"].Single().Value + "\"]").Data;

            Assert.Equal(new[] { e + "1" }, linhas["subtipo3"].Select(l => l.Value));
        }

        /// <summary>
        /// Covers today from 00:00 to 23:59 with no weekday filter; subtipo1 chooses the vehicle
        /// types or drivers and subtipo3 the line codes.
        /// </summary>
        private object GetData(string tipo, string subtipo1, string subtipo3)
        {
            return ((PartialViewResult)new ConsumoController().GetData(width: 800, mysql: Banco.Mysql, Empresas: "[" + e + "]", tipo: tipo, tipodata: "hoje",
                horainicio: "00:00", horafim: "23:59", diaSemana: "[]", subtipo1: subtipo1, subtipo3: subtipo3)).Model;
        }

        /// <summary>
        /// Two decimals in the current culture, so N(4) reads 4.00 or 4,00 depending on its decimal
        /// separator.
        /// </summary>
        private static string N(float valor)
        {
            return valor.ToString("0.00");
        }

        // The grids' text, one '|' between cells.
        private static string Texto(object model)
        {
            var html = string.Concat(((IBaseViewModel)model).getPages().Select(p => p.getGridHtml().ToHtmlString()));
            // Each tag becomes '|', entities are decoded after the tags are gone, and runs of '|'
            // collapse to one, so <tr><td>a</td><td>b</td></tr> becomes |a|b|.
            return Regex.Replace(System.Web.HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", "|")), @"\|+", "|");
        }
    }
}
