/*
 * Checks the driver convocation report and its Excel export. Frota is given SQL that uses its {0},
 * @v1 and @v2 placeholders, and supplies the company and vehicle filters. GetData builds today's
 * report with type 2, and the grid is flattened to text. The filters the model carries are then
 * sent to ExportExcel on the shared Site, whose JSON reply is the URL of a file under the site's
 * web root.
 */
using System;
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
    [Collection("Site")]
    public class ConvocacoesTests
    {
        private readonly Site site;

        // Today: Ana has two alarms of an opened convocation and one of a convocation called 5 days ago and not attended (late);
        // Bruno one alarm today and one 3 days ago (out of the period).
        private readonly Frota f = new Frota(@"INSERT INTO convocacoes_motoristas (CODIGO_CONVOCACAO, CODIGO_ALARME, DATA_ALARME, CODIGO_VEICULO, MATRICULA_MOTORISTA,
                NOME_MOTORISTA, DESCRICAO_ALARME, DATA_PRIMEIRA_CHAMADA, DATA_ABERTURA) VALUES
                (1, 1, CURDATE() + INTERVAL 8 HOUR, @v1, 'A{0}', 'Ana', 'Excesso', NULL, NOW()), (1, 2, CURDATE() + INTERVAL 9 HOUR, @v1, 'A{0}', 'Ana', 'Freada', NULL, NOW()),
                (2, 3, CURDATE() + INTERVAL 10 HOUR, @v2, 'A{0}', 'Ana', 'Excesso', CURDATE() - INTERVAL 5 DAY, NULL),
                (3, 4, CURDATE() + INTERVAL 7 HOUR, @v2, 'B{0}', 'Bruno', 'Curva', NULL, NULL), (4, 5, CURDATE() - INTERVAL 3 DAY, @v2, 'B{0}', 'Bruno', 'Curva', NULL, NULL);");

        public ConvocacoesTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void CountsEachDriversAlarmsConvocationsOpenedAndLateOfThePeriodAndExportsThemToExcel()
        {
            var model = (IBaseViewModel)((ViewResult)new ConvocacoesController().GetData(mysql: Banco.Mysql, empresas: "[\"" + f.Empresa + "\"]", veiculos: f.Veiculos,
                dataInicio: DateTime.Today.ToString("dd/MM/yyyy") + " 00:00", dataFim: DateTime.Today.ToString("dd/MM/yyyy") + " 23:59", tiporelatorio: "2")).Model;
            // Entities are decoded after tags become pipes and before pipes collapse, so accented
            // text compares as plain characters.
            var texto = Regex.Replace(System.Web.HttpUtility.HtmlDecode(Regex.Replace(string.Concat(model.getPages().Select(p => p.getGridHtml().ToHtmlString())), "<[^>]+>", "|")), @"\|+", "|");

            // The first driver has three alarms today in two convocations, one opened and one
            // first called five days ago. The second driver's alarm of three days ago lies outside
            // the period, leaving him one alarm in one convocation.
            Assert.Contains("|A" + f.Empresa + " Ana|3|2|1|1|1|B" + f.Empresa + " Bruno|1|1|0|1|0|", texto);

            // ExportExcel gets the model's own filters string, so it rebuilds the same report. Its
            // reply is a JSON string holding the file URL.
            var url = JsonConvert.DeserializeObject<string>(site.Get("Convocacoes/ExportExcel?mysql=" + Banco.Mysql + "&filtros=" + Uri.EscapeDataString(model.filtros)));
            // The URL's path is unescaped and joined to the web root to find the file on disk,
            // which is read as ISO-8859-1 text.
            var xls = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(Path.Combine(site.WebRoot, Uri.UnescapeDataString(new Uri(url).AbsolutePath).TrimStart('/'))));
            Assert.Contains("A" + f.Empresa + " Ana", xls);
        }
    }
}
