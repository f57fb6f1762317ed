/*
 * Contract for what a report view model carries: widget identity and size, database connection
 * parameters, the serialized filters, titles and colors, and a free-form data dictionary.
 */
using System.Collections.Generic;

namespace Dashboard.Dominio.Interfaces
{
    public interface IViewModel
    {
        string id { get; set; }
        int? width { get; set; }
        int? height { get; set; }
        string firebird { get; set; }
        string mysql { get; set; }
        string filtros { get; set; }
        string ViewAddress { get; set; }
        string ServerAddress { get; set; }
        string Title { get; set; }
        string DashboardTitle { get; set; }
        string Empresas { get; set; }
        string Position { get; set; }
        string Requisicao { get; set; }
        string FontColor { get; set; }
        string BackgroundColor { get; set; }
        Dictionary<string, object> dados { get; set; }
        /// <summary>
        /// Position of this page within a multi-page result; ultimaPagina marks the last one.
        /// </summary>
        int indexPagina { get; set; }
        bool ultimaPagina { get; set; }
    }
}
