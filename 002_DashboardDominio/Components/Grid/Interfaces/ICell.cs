/*
 * Contract for a grid cell: its raw content and its rendered HTML.
 */
namespace Dashboard.Dominio.Components.Grid.Interfaces
{
    public interface ICell
    {
        string getInnerHtml();
        System.Web.IHtmlString getHtml();
    }
}
