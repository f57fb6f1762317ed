/*
 * Seeds a Firebird database with two sectors, their routes, three fulfilments on two days and the
 * points of each. It then asks the report for sector 10 on 15 March 2024. Rows, their order and
 * the addresses that come back from the MapLinkServer class fixture are checked. Codes come from
 * db.Codigo so the rows stay apart.
 */
using System;
using System.Net;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using RelatorioIntegracao.Tests.Firebird;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // The points a route passed on a day (SETORES_CUMPRIMENTO_PACMAN), each named by the MapLink stand-in.
    public class RotasExecutasComEnderecoTests : IClassFixture<MapLinkServer>, IDisposable
    {
        /// <summary>
        /// A new database object for each test instance. xUnit calls Dispose after each test.
        /// </summary>
        readonly FirebirdDatabase db = new FirebirdDatabase();

        public void Dispose() { db.Dispose(); }

        [Fact]
        public void ListsThePointsPassedOnTheDayInTheirOrderWithTheirAddresses()
        {
            db.Executar("INSERT INTO SETORES (CODIGO, DESCRICAO, APELIDO) VALUES (@p0, 'Setor 10', 'S10')", db.Codigo(10));
            db.Executar("INSERT INTO SETORES (CODIGO, DESCRICAO, APELIDO) VALUES (@p0, 'Setor 11', 'S11')", db.Codigo(11));
            db.Executar("INSERT INTO SETORESROTAS (CODIGO, DESCRICAO, CODIGO_SETOR) VALUES (@p0, 'Rota 20', @p1)", db.Codigo(20), db.Codigo(10));
            db.Executar("INSERT INTO SETORESROTAS (CODIGO, DESCRICAO, CODIGO_SETOR) VALUES (@p0, 'Rota 21', @p1)", db.Codigo(21), db.Codigo(11));
            const string cumprimento = "INSERT INTO SETORES_CUMPRIMENTO (CODIGO, CODIGOSETOR, CODIGOROTA, DATA_CUMPRIMENTO) VALUES (@p0, @p1, @p2, @p3)";
            db.Executar(cumprimento, db.Codigo(1), db.Codigo(10), db.Codigo(20), new DateTime(2024, 3, 15));
            db.Executar(cumprimento, db.Codigo(2), db.Codigo(10), db.Codigo(20), new DateTime(2024, 3, 16));
            db.Executar(cumprimento, db.Codigo(3), db.Codigo(11), db.Codigo(21), new DateTime(2024, 3, 15));
            const string ponto = "INSERT INTO SETORES_CUMPRIMENTO_PACMAN (CODIGOCUMPRIMENTO, ORDEM_CUMPRIDO, DATAHORA, LATITUDE, LONGITUDE) VALUES (@p0, @p1, @p2, @p3, @p4)";
            // The point with order 2 is inserted before order 1, so the report must sort by
            // ORDEM_CUMPRIDO rather than by insertion.
            db.Executar(ponto, db.Codigo(1), 2, new DateTime(2024, 3, 15, 8, 10, 0), -25428000L, -49266000L);   // Curitiba
            db.Executar(ponto, db.Codigo(1), 1, new DateTime(2024, 3, 15, 8, 0, 0), -23561300L, -46656000L);    // São Paulo
            // A point with no DATAHORA counts as not passed and must not be listed.
            db.Executar(ponto, db.Codigo(1), 3, null, -23561300L, -46656000L);                                   // not passed
            db.Executar(ponto, db.Codigo(2), 1, new DateTime(2024, 3, 16, 9, 0, 0), -23561300L, -46656000L);
            db.Executar(ponto, db.Codigo(3), 1, new DateTime(2024, 3, 15, 9, 0, 0), -23561300L, -46656000L);

            var modelo = (IBaseViewModel)((PartialViewResult)new RotasExecutasComEnderecoController().GetData(firebird: FirebirdDatabase.Parametro, mysql: Banco.Mysql,
                setor: "[\"" + db.Codigo(10) + "\"]", data: "15/03/2024")).Model;
            var html = WebUtility.HtmlDecode(modelo.getPages()[0].getGridHtml().ToHtmlString());

            // The group header reads sector code - nickname / route code - route description.
            Assert.Contains(">" + db.Codigo(10) + " - S10 / " + db.Codigo(20) + " - Rota 20<", html);
            var sp = "<td align=\"Center\">1</td><td align=\"Left\">Avenida Paulista,1578</td><td align=\"Center\">15/03/2024</td><td align=\"Center\">08:00:00</td>";
            var ctba = "<td align=\"Center\">2</td><td align=\"Left\">Rua XV de Novembro,700</td><td align=\"Center\">15/03/2024</td><td align=\"Center\">08:10:00</td>";
            // The order 1 row must come before the order 2 row. The html is the failure message.
            Assert.True(html.IndexOf(sp) >= 0 && html.IndexOf(sp) < html.IndexOf(ctba), html);
            Assert.DoesNotContain(">3</td>", html);
            // Sector 10's 16 March fulfilment and sector 11's Rota 21 must be filtered out.
            Assert.DoesNotContain("16/03/2024", html);
            Assert.DoesNotContain("Rota 21", html);
        }
    }
}
