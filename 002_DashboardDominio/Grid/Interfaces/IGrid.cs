/*
 * Contract for a grid built from an IRow header, body rows and footer, and rendered as HTML along
 * with its name and titles.
 */
using Dashboard.Dominio.Components.Grid.Interfaces;
using System.Collections.Generic;
using System.Web;

namespace Grid.Interfaces
{
    public interface IGrid
    {
        void addHeader(IRow header);

        void addRow(IRow row);

        void addFooter(IRow footer);

        string getGridName();

        List<IRow> getRows();

        IHtmlString getHtml();

        bool hasRows();

        /// <summary>
        /// Each title comes in two forms: IHtmlString for markup output and a plain string variant.
        /// </summary>
        IHtmlString getGridTitle();

        IHtmlString getGridSubTitle();

        string getGridStrTitle();

        string getGridStrSubTitle();
    }
}
