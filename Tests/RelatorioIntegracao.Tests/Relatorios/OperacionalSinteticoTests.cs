/*
 * Tests the synthetic operational report against MySQL rows seeded for a random company code. The
 * seed covers sectors split into macro sectors, realized executions, and active sectors linked to
 * those executions. The constructor seeds a fresh set for every test. Tests either call Index and
 * read its grid HTML, or use the shared Site fixture to fetch the page and then the PDF it links
 * to. The hoje and ultimos filters decide which days count. One test gives rows to a second
 * company (empresa + 1) to check that the company filter holds.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    /// <summary>
    /// Joins the Site collection, so this class shares that fixture, and xUnit does not run tests
    /// in one collection in parallel.
    /// </summary>
    [Collection("Site")]
    public class OperacionalSinteticoTests
    {
        /// <summary>
        /// The filter JSON as the report receives it: field data, operator hoje, empty values.
        /// </summary>
        private const string Hoje = "[{\"CAMPO\":\"data\",\"OPERADOR\":\"hoje\",\"VALOR1\":\"\",\"VALOR2\":\"\",\"NOME\":\"Data\"}]";
        private readonly Site site;
        /// <summary>
        /// A random code from 100000 to 899999 keeps rows from other runs in the shared database
        /// from matching this test's company filter.
        /// </summary>
        private readonly int empresa = new Random().Next(100000, 900000);

        public OperacionalSinteticoTests(Site site)
        {
            this.site = site;
            // One operation with three sectors: S1 and S2 in NORTE, done today by vehicles 1 and
            // 2, and S3 in SUL, done three days ago by vehicle 3. The active rows add vehicle 4 on
            // S2, giving NORTE 2 sectors and 3 vehicles. Each LAST_INSERT_ID goes into a MySQL
            // session variable, so the whole batch must run on one connection.
            Banco.Executar(string.Format(@"
                INSERT INTO operacoes (descricao, codigoempresa) VALUES ('Coleta {0}', {0}); SET @op = LAST_INSERT_ID();
                INSERT INTO setores (codigoempresa, descricao, macro_setor) VALUES ({0}, 'S1', 'NORTE'); SET @s1 = LAST_INSERT_ID();
                INSERT INTO setores (codigoempresa, descricao, macro_setor) VALUES ({0}, 'S2', 'NORTE'); SET @s2 = LAST_INSERT_ID();
                INSERT INTO setores (codigoempresa, descricao, macro_setor) VALUES ({0}, 'S3', 'SUL'); SET @s3 = LAST_INSERT_ID();
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, datahora_inicio, data_execucao)
                    VALUES (@s1, @op, {0}, 1, NOW(), CURDATE()); SET @r1 = LAST_INSERT_ID();
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, datahora_inicio, data_execucao)
                    VALUES (@s2, @op, {0}, 2, NOW(), CURDATE()); SET @r2 = LAST_INSERT_ID();
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, datahora_inicio, data_execucao)
                    VALUES (@s3, @op, {0}, 3, NOW(), CURDATE() - INTERVAL 3 DAY);
                INSERT INTO setores_ativos (codigosetor, codigoveiculo, codigostatus, data_execucao, codigosetor_realizado)
                    VALUES (@s1, 1, 1, CURDATE(), @r1), (@s2, 2, 1, CURDATE(), @r2), (@s2, 4, 1, CURDATE(), @r2);", empresa));
        }

        [Fact]
        public void CountsTodaysSectorsAndVehiclesPerOperationAndMacroSector()
        {
            var resultado = (ViewResult)new OperacionalSinteticoController().Index(mysql: Banco.Mysql, filtros: Hoje, Empresas: "[" + empresa + "]");

            var html = ((IBaseViewModel)resultado.Model).getGridHtml().ToHtmlString();
            // Only the label's prefix is matched here; the PDF test checks the full "Veículos por
            // operação" wording.
            Assert.Contains("Coleta " + empresa + " - 2 Ve", html);
            // The NORTE row shows 2 sectors (S1, S2) and 3 vehicles (1, 2, 4); SUL is absent
            // because S3 ran three days ago, outside today's filter.
            Assert.Contains("<td class=\"tdEmptyLf\">NORTE</td><td align=\"center\">2</td><td align=\"center\">3</td>", html);
            Assert.DoesNotContain("SUL", html);
        }

        [Fact]
        public void CountsUnderEachOperationOnlyItsOwnSectorsOfAMacroSectorAnotherShares()
        {
            // Adds a second operation whose sector S4 is also in NORTE, run today by vehicle 5
            // with one active row.
            Banco.Executar(string.Format(@"INSERT INTO operacoes (descricao, codigoempresa) VALUES ('Varricao {0}', {0}); SET @op = LAST_INSERT_ID();
                INSERT INTO setores (codigoempresa, descricao, macro_setor) VALUES ({0}, 'S4', 'NORTE'); SET @s4 = LAST_INSERT_ID();
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, datahora_inicio, data_execucao)
                    VALUES (@s4, @op, {0}, 5, NOW(), CURDATE()); SET @r4 = LAST_INSERT_ID();
                INSERT INTO setores_ativos (codigosetor, codigoveiculo, codigostatus, data_execucao, codigosetor_realizado) VALUES (@s4, 5, 1, CURDATE(), @r4);", empresa));
            var resultado = (ViewResult)new OperacionalSinteticoController().Index(mysql: Banco.Mysql, filtros: Hoje, Empresas: "[" + empresa + "]");

            var html = ((IBaseViewModel)resultado.Model).getGridHtml().ToHtmlString();
            // Both NORTE rows must appear, 2/3 under Coleta and 1/1 under Varricao, so a macro
            // sector shared by two operations is counted per operation rather than merged.
            Assert.Contains("<td class=\"tdEmptyLf\">NORTE</td><td align=\"center\">2</td><td align=\"center\">3</td>", html);
            Assert.Contains("<td class=\"tdEmptyLf\">NORTE</td><td align=\"center\">1</td><td align=\"center\">1</td>", html);
        }

        [Fact]
        public void ThePagesPdfLinkExportsThePagesRowsOnly()
        {
            // A second company gets an operation run today on sector code 1; because the page asks
            // only for empresa, its rows must not reach the PDF.
            Banco.Executar(string.Format("INSERT INTO operacoes (descricao, codigoempresa) VALUES ('Outra {0}', {0}); SET @op = LAST_INSERT_ID();" +
                "INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, datahora_inicio, data_execucao) VALUES (1, @op, {0}, 9, NOW(), CURDATE());", empresa + 1));
            // The query string carries Index's arguments; %5B and %5D are the encoded brackets of
            // the company array.
            var pagina = site.Get("OperacionalSintetico?mysql=" + Banco.Mysql + "&Empresas=%5B" + empresa + "%5D&filtros=" + Uri.EscapeDataString(Hoje));

            // Takes the href of the anchor with class pdf and decodes entities such as &amp; so
            // the URL's query separators are restored.
            var link = WebUtility.HtmlDecode(Regex.Match(pagina, "<a href=\"([^\"]+)\" class=\"pdf\"").Groups[1].Value);
            // Only the path and query are passed to TextoDoPdf, dropping the host part of the
            // link.
            var texto = site.TextoDoPdf(new Uri(link).PathAndQuery);
            Assert.Contains("Relatório Operacional Sintético", texto);
            Assert.Contains("Coleta " + empresa + " - 2 Veículos por operação", texto);
            Assert.Contains("NORTE", texto);
            Assert.DoesNotContain("Outra " + (empresa + 1), texto);
        }

        [Fact]
        public void TheLastDaysFilterCountsOnlyTheOperationsOfThoseDays()
        {
            // Operator ultimos with VALOR1 1 selects the last day, so today's S1 and S2 count and
            // S3, three days old, does not.
            var ultimoDia = "[{\"CAMPO\":\"data\",\"OPERADOR\":\"ultimos\",\"VALOR1\":\"1\",\"VALOR2\":\"\",\"NOME\":\"Data\"}]";
            var resultado = (ViewResult)new OperacionalSinteticoController().Index(mysql: Banco.Mysql, filtros: ultimoDia, Empresas: "[" + empresa + "]");

            var html = ((IBaseViewModel)resultado.Model).getGridHtml().ToHtmlString();
            Assert.Contains("Coleta " + empresa + " - 2 Ve", html);
            Assert.DoesNotContain("SUL", html);
        }
    }
}
