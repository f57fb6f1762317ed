/*
 * Contract that gathers filters, either as a FiltroDisponivel or as a key/value dictionary, and
 * returns them as an MVC JsonResult.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Interfaces
{
    public interface IFiltroJson
    {
        void AddFiltro(FiltroDisponivel filtro);
        void AddFiltro(Dictionary<string, object> filtro);
        JsonResult GetJson();
    }
}
