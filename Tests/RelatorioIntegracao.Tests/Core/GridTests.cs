/*
 * Unit tests of the HTML a report Grid renders. Header, body rows and footer each go into their
 * own section, and a grid without rows renders only its encoded empty text.
 */
using System.Collections.Generic;
using Dashboard.Dominio.Components.Grid;
using Xunit;

namespace RelatorioIntegracao.Tests.Core
{
    public class GridTests
    {
        [Fact]
        public void HtmlHoldsHeaderRowsAndFooterInTheirSections()
        {
            var grid = new Grid.Grid { CssClass = "relatorio", width = "100%" };
            grid.addHeader(new List<string> { "Placa", "Km" });
            var linha = new GridRow { CssClass = "linha" };
            linha.AddCell(new GridTd { InnerHtml = "ABC1234", Align = "left" });
            linha.AddCell(new GridTd { InnerHtml = "12,5" });
            grid.addRow(linha);
            var total = new GridRow();
            total.AddCell(new GridTd { InnerHtml = "Total", ColSpan = 2 });
            grid.addFooter(total);

            var html = grid.getHtml().ToHtmlString();

            // The grid's own class is followed by "GridTable", and each section carries its own
            // Grid class.
            Assert.Contains("<table class=\"relatorio GridTable\" width=\"100%\">", html);
            // The [^>]* parts let cells carry further attributes without breaking the match.
            Assert.Matches("<thead class=\"GridThead\"><tr><th[^>]*>Placa</th><th[^>]*>Km</th></tr></thead>", html);
            Assert.Matches("<tbody class=\"GridTbody\"><tr class=\"linha\"><td align=\"left\"[^>]*>ABC1234</td><td[^>]*>12,5</td></tr></tbody>", html);
            Assert.Matches("<tfoot class=\"GridTfoot\"><tr><td colspan=\"2\"[^>]*>Total</td></tr></tfoot>", html);
        }

        [Fact]
        public void AGridWithoutRowsShowsItsEmptyTextEncoded()
        {
            // The angle brackets check that the empty text is HTML-encoded rather than emitted as
            // markup.
            var grid = new Grid.Grid { emptyTableText = "Sem dados <hoje>" };
            grid.addHeader(new List<string> { "Placa" });

            var html = grid.getHtml().ToHtmlString();

            // With no rows, not even the header is rendered, so no table element appears.
            Assert.DoesNotContain("<table", html);
            Assert.Contains("Sem dados &lt;hoje&gt;", html);
            Assert.False(grid.hasRows());
        }
    }
}
