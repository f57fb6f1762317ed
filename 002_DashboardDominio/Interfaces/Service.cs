/*
 * Contract for a report service that returns view model data (optionally for export), filters as
 * JSON, detail data, and PDF or Excel output.
 */
using Dashboard.Dominio.Servicos.Relatorios;
using System.Web.Mvc;

namespace Dashboard.Dominio.Interfaces
{
    public interface Services
    {
        IViewModel GetData(bool export = false);
        JsonResult GetFilter();
        string GeneratePDF();
        string GenerateExcel();
        void setTotalWidth(int width);
        void setGraphID(string id);
        IViewModel GetDataDetalhamento();
    }
}
