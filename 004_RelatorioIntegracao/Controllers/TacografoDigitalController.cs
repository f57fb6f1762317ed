/*
 * Serves the TacografoDigital report. With no id it loads data through TacografoDigitalService and
 * renders the Index view; with an id it returns the service's GetFilter result instead. Both paths
 * build a Filtro from the filtros string, add an empresas list filter when one is given, and pick
 * a DbContext from the connection parameters before creating the service. Any exception is logged
 * and answered with the shared 404 error view.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class TacografoDigitalController : Controller
    {
        /// <summary>
        /// The id parameter decides the branch: an empty id renders the report page, and a
        /// non-empty id returns GetFilter's result.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Position = "", string requisicaointerna = "", string Empresas = "")
        {
            try
            {
                // The flag is true only for "1" after trimming and lowercasing, so " 1 " gives
                // true and "true" gives false. It is set before GetRequisicaoInterna is read as
                // the AppSettings key below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    var _filtros = new Filtro(filtros);

                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        _filtros.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    var _configFire = new ContextConfigService();
                    DbContext contexto;

                    // Commas are stripped before the emptiness test, so "," or ",," counts as
                    // absent and falls back to ContextEntity("ConnectionEntity"). This branch only
                    // consults firebird, so mysql never chooses the context here, although it is
                    // still copied to the model.
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    {
                        contexto = _configFire.ConfigFirebird(firebird);
                    }
                    else
                    {
                        contexto = new ContextEntity("ConnectionEntity");
                    }

                    var tacografoDigitalService = new TacografoDigitalService(contexto, _filtros);
                    if (width.HasValue) tacografoDigitalService.setTotalWidth(width.Value);
                    tacografoDigitalService.setGraphID(Position);
                    var model = (IBaseViewModel)tacografoDigitalService.GetData(false);

                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    // Both addresses come from the same AppSettings entry that the flag selects;
                    // ViewAddress has the ExportPdf route appended.
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TacografoDigital/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Empresas = Empresas;
                    return View("Index", model);
                }
                else
                {
                    var _filtros = new Filtro(filtros);

                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        _filtros.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    var _configFire = new ContextConfigService();
                    DbContext contexto;

                    // In this branch mysql takes precedence over firebird; with neither, the
                    // default entity connection is used.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    {
                        contexto = _configFire.ConfigMySql(mysql);
                    }
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    {
                        contexto = _configFire.ConfigFirebird(firebird);
                    }
                    else
                    {
                        contexto = new ContextEntity("ConnectionEntity");
                    }

                    return new TacografoDigitalService(contexto, _filtros).GetFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
    }
}
