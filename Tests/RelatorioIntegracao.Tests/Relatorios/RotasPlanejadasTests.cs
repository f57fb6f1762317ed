/*
 * Checks the planned-routes report on Firebird without geocoding. Three routes of one sector are
 * seeded, with stretches of kinds DS, DN, CM and null. GetData for two of them must give a page
 * each, a grid title summing distances by kind together with the efficiency, per-page distance
 * values, and grid rows in sequence order.
 */
using System;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using RelatorioIntegracao.Tests.Firebird;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class RotasPlanejadasTests : IDisposable
    {
        readonly FirebirdDatabase db = new FirebirdDatabase();

        public void Dispose() { db.Dispose(); }

        [Fact]
        public void GivesEachChosenRouteAPageWithItsStretchesAndDistancesByKindOfStretch()
        {
            db.Executar("INSERT INTO MACROSETORES (CODIGO, DESCRICAO) VALUES (@p0, 'Macro Norte')", db.Codigo(1));
            db.Executar("INSERT INTO SETORES (CODIGO, DESCRICAO, CODIGO_EMPRESA, CODIGO_MACROSETOR) VALUES (@p0, 'Setor 10', 7, @p1)", db.Codigo(10), db.Codigo(1));
            const string rota = "INSERT INTO SETORESROTAS (CODIGO, DESCRICAO, CODIGO_SETOR) VALUES (@p0, @p1, @p2)";
            db.Executar(rota, db.Codigo(20), "Rota 20", db.Codigo(10));
            db.Executar(rota, db.Codigo(21), "Rota 21", db.Codigo(10));
            // Route 22 exists but is not asked for, so only two pages may come back.
            db.Executar(rota, db.Codigo(22), "Rota 22", db.Codigo(10));
            const string trecho = "INSERT INTO SETORESROTAS_TRECHOS (CODIGO_ROTA, SEQUENCIA, RUA, DISTANCIA, INSTRUCAO, TIPO) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
            // In route 20, 300 m of DS plus 500 m of null kind make the 800 m of collection, 100 m
            // of DN is displacement and 100 m of CM is manual, 1000 m in all; its 90% efficiency
            // equals the 900 m that are not displacement over the 1000 m total.
            db.Executar(trecho, db.Codigo(20), 1, "Rua A", 300, "Inicie", "DS");
            db.Executar(trecho, db.Codigo(20), 2, "Rua B", 100, "Siga", "DN");
            db.Executar(trecho, db.Codigo(20), 3, "Rua C", 100, "Vire", "CM");
            db.Executar(trecho, db.Codigo(20), 4, "Rua D", 500, "Siga", null);
            // Route 21 holds only displacement, so 0 m of collection and 0% efficiency are
            // expected.
            db.Executar(trecho, db.Codigo(21), 1, "Rua E", 200, "Siga", "DN");
            db.Executar(trecho, db.Codigo(22), 1, "Rua F", 50, "Siga", "DS");

            var modelo = (IBaseViewModel)((PartialViewResult)new RotasPlanejadasController().GetData(firebird: FirebirdDatabase.Parametro,
                setoresrotas: db.Codigo(20) + "," + db.Codigo(21))).Model;
            var paginas = modelo.getPages();

            // Meters are divided by 1000 and formatted with the current culture, followed by 'km '
            // with the trailing space the report prints; 800 m becomes 0.80 in that format.
            Func<float, string> km = m => (m / 1000).ToString("#,##0.00") + "km ";
            Assert.Equal(new[] { "Rota 20", "Rota 21" }, paginas.Select(p => (string)p.dados["Rota"]).ToArray());
            Assert.Equal("SETOR: Setor 10 | MACRO SETOR: Macro Norte | ROTA: Rota 20 | Distância Total: " + km(1000) + " | Distância Coleta: " + km(800) +
                " | Distância Deslocamento: " + km(100) + " | Distância Manual: " + km(100) + " | Eficiência: " + 90f.ToString("#,##0.00") + "%", paginas[0].getGrid().gridName);
            Assert.Equal(new[] { km(200), km(0), km(200), 0f.ToString("#,##0.00") + "%" },
                new[] { "DistTotal", "DistColeta", "DistDeslocamento", "Eficiencia" }.Select(c => (string)paginas[1].dados[c]).ToArray());
            var html = WebUtility.HtmlDecode(paginas[0].getGridHtml().ToHtmlString());
            // CM shows as Coleta Manual, and this grid has two empty cells between the street and
            // the distance.
            Assert.Contains("<td align=\"center\">3</td><td>Rua C</td><td></td><td></td><td align=\"Right\">100m</td><td align=\"Left\">Vire</td><td align=\"center\">Coleta Manual</td>", html);
            // Rows follow SEQUENCIA: Rua A, then Rua B, then Rua D.
            Assert.True(html.IndexOf("Rua A") < html.IndexOf("Rua B") && html.IndexOf("Rua B") < html.IndexOf("Rua D"));
        }
    }
}
