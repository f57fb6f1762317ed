/*
 * Checks the geocoding route report against Firebird. Two routes of one sector are seeded, and the
 * one stretch that has no street gets a position row. GetData for both route codes must give one
 * page per route, in order, with an efficiency worked out from the stretch kinds and grid rows
 * showing instruction text and kind labels. That stretch's street must also be filled in, both in
 * the grid and in the page's DadosRota list. The MapLinkServer class fixture is shared by the
 * class's tests, and Dispose removes the instruction rows that were inserted under '0'-prefixed
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using RelatorioIntegracao.Tests.Firebird;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // Routes read with plain SQL from SETORES_ROTAS and its stretches; a stretch with no street is named by the MapLink stand-in.
    public class RotasPlanejadasGeoCodeTests : IClassFixture<MapLinkServer>, IDisposable
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so this helper is created and disposed once
        /// per test.
        /// </summary>
        readonly FirebirdDatabase db = new FirebirdDatabase();

        public void Dispose()
        {
            // Deletes the two instruction rows keyed by the '0'-prefixed codes before db.Dispose
            // runs, while db is still usable; these codes must match the inserts at the start of
            // the test.
            db.Executar("DELETE FROM ROTAS_TRECHOS_INSTRUCOES WHERE CODIGO IN (@p0, @p1)", "0" + db.Codigo(1), "0" + db.Codigo(2));
            db.Dispose();
        }

        [Fact]
        public void GivesEachChosenRouteAPageWithItsInstructionsAndTheAddressOfStretchesWithoutStreet()
        {
            db.Executar("INSERT INTO MACROSETORES (CODIGO, DESCRICAO) VALUES (@p0, 'Macro Norte')", db.Codigo(1));
            db.Executar("INSERT INTO SETORES (CODIGO, DESCRICAO, CODIGO_MACROSETOR) VALUES (@p0, 'Setor 10', @p1)", db.Codigo(10), db.Codigo(1));
            db.Executar("INSERT INTO SETORESROTAS (CODIGO, DESCRICAO, CODIGO_SETOR) VALUES (@p0, 'Rota 20', @p1)", db.Codigo(20), db.Codigo(10));
            db.Executar("INSERT INTO SETORESROTAS (CODIGO, DESCRICAO, CODIGO_SETOR) VALUES (@p0, 'Rota 21', @p1)", db.Codigo(21), db.Codigo(10));
            // Instruction codes carry a leading '0', while stretches point at the bare
            // db.Codigo(1) and db.Codigo(2); the grid assertions below still expect the pairing,
            // e.g. 'Siga em frente' on the Rua A row.
            db.Executar("INSERT INTO ROTAS_TRECHOS_INSTRUCOES (CODIGO, DESCRICAO) VALUES (@p0, 'Siga em frente')", "0" + db.Codigo(1));
            db.Executar("INSERT INTO ROTAS_TRECHOS_INSTRUCOES (CODIGO, DESCRICAO) VALUES (@p0, 'Vire à direita')", "0" + db.Codigo(2));
            const string trecho = "INSERT INTO SETORES_ROTAS_TRECHOS (CODIGO, CODIGOROTA, SEQUENCIA, RUA, DISTANCIA, INSTRUCAO, TIPO) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)";
            // Route 20 has 300 m of kind DS and 700 m of kind DN with a null street; route 21 has
            // only 50 m of DS.
            db.Executar(trecho, db.Codigo(100), db.Codigo(20), 1, "Rua A", 300, db.Codigo(1), "DS");
            db.Executar(trecho, db.Codigo(101), db.Codigo(20), 2, null, 700, db.Codigo(2), "DN");
            db.Executar(trecho, db.Codigo(102), db.Codigo(21), 1, "Rua B", 50, db.Codigo(1), "DS");
            // Only stretch 101, the one with no street, gets a LATITUDE/LONGITUDE row.
            db.Executar("INSERT INTO SETORES_ROTAS_PACMAN (CODIGOTRECHO, LATITUDE, LONGITUDE) VALUES (@p0, -23561300, -46656000)", db.Codigo(101));

            var paginas = ((IBaseViewModel)((PartialViewResult)new RotasPlanejadasGeoCodeController().GetData(firebird: FirebirdDatabase.Parametro,
                setoresrotas: db.Codigo(20) + "," + db.Codigo(21))).Model).getPages();

            // Efficiency is the DS share of each route: 300 of 1000 m gives 30 for route 20, and
            // 50 of 50 m gives 100 for route 21, both formatted with the current culture.
            Assert.Equal(new[] { "Rota 20:Setor 10:Macro Norte:" + 30f.ToString("#,##0.00") + "%", "Rota 21:Setor 10:Macro Norte:" + 100f.ToString("#,##0.00") + "%" },
                paginas.Select(p => p.dados["Rota"] + ":" + p.dados["Setor"] + ":" + p.dados["MacroSetor"] + ":" + p.dados["Eficiencia"]));
            // Decoding turns HTML entities back into characters, so 'à' and other text compare as
            // written.
            var html = WebUtility.HtmlDecode(paginas[0].getGridHtml().ToHtmlString());
            Assert.Contains("<td align=\"center\">1</td><td>Rua A</td><td align=\"Right\">300m</td><td align=\"Left\">Siga em frente</td><td align=\"center\">Coleta</td>", html);
            // DS shows as Coleta and DN as Deslocamento, and the null street is expected to read
            // 'Avenida Paulista, 1578'.
            Assert.Contains("<td align=\"center\">2</td><td>Avenida Paulista, 1578</td><td align=\"Right\">700m</td><td align=\"Left\">Vire à direita</td><td align=\"center\">Deslocamento</td>", html);
            // the rows the PDF prints keep the street MapLink named
            Assert.Equal("Avenida Paulista, 1578", ((List<SetoresRotasTrechosFirebird>)paginas[0].dados["DadosRota"])[1].Rua);
        }
    }
}
