/*
 * Renders a header th cell. Unlike GridTd, its content is always HTML-encoded and it has no event
 * support, but it can add a width attribute. Each optional attribute is written only when set.
 */
using Dashboard.Dominio.Components.Grid.Interfaces;
using MySql.Data.MySqlClient;
using System.Web.Mvc;

namespace Dashboard.Dominio.Components.Grid
{
    public class GridTh : ICell
    {

        public string CssClass { get; set; }
        public string InnerHtml { get; set; }
        public int? RowSpan { get; set; }
        public int? ColSpan { get; set; }
        public string Align { get; set; }
        public string width { get; set; }

        public System.Web.IHtmlString getHtml()
        {
            TagBuilder tag = new TagBuilder("th");
            if (CssClass != null)
                tag.AddCssClass(CssClass);

            if (InnerHtml != null)
                tag.InnerHtml += System.Web.HttpUtility.HtmlEncode(InnerHtml);

            if (RowSpan.HasValue)
                tag.Attributes.Add("rowspan", RowSpan.ToString());

            if (ColSpan.HasValue)
                tag.Attributes.Add("colspan", ColSpan.ToString());

            if (Align != null)
                tag.Attributes.Add("align", Align);

            if (width != null)
                tag.Attributes.Add("width", width);


            System.Web.HtmlString html = new System.Web.HtmlString(tag.ToString());
            return html;
        }

        /// <summary>
        /// Returns the text as set, before encoding.
        /// </summary>
        public string getInnerHtml()
        {
            return InnerHtml;
        }

    }
}
