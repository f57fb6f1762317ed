/*
 * Contract for a grid row: holding cells, fetching them, rendering itself and toggling its gray
 * style.
 */
using System.Collections.Generic;

namespace Dashboard.Dominio.Components.Grid.Interfaces
{
    public interface IRow
    {
        void AddCell(ICell cell);
        List<ICell> getCells();
        ICell getCell(int index);
        System.Web.IHtmlString getHtml();

        void setCss(bool gray);
    }
}
