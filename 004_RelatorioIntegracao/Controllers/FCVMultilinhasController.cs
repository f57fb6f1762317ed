/*
 * Serves the FCV Resumida Multilinhas report. Index either renders the report from the filtros
 * string or, when an id is given, returns the service's filter definition. ExportPdf and
 * ExportExcel decode the filtros string and return the service's generated output as JSON. The
 * data actions choose a MySQL, Firebird or default ConnectionEntity context, while the filter
 * branch creates the service with no context at all.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using System.Web.Configuration;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class FCVMultilinhasController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "",
            string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // The flag is set before either branch runs, and only a trimmed, case-insensitive
                // "1" makes it true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                // An empty id renders the report, and a non-empty id returns the filter definition
                // from GetFilter.
                if (string.IsNullOrEmpty(id))
                {
                    Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro(filtros);
                    // With no filter values, the action returns an empty JSON result instead of
                    // querying.
                    if(!filtro.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    if (!string.IsNullOrEmpty(Empresas))
                        filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                    ContextConfigService contextConfig = new ContextConfigService();
                    var contexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");
                    var result = new FCVMultilinhasService(contexto, filtro).GetData(false);
                    result.id = id;
                    result.width = width;
                    result.height = height;
                    result.firebird = firebird;
                    result.mysql = mysql;
                    result.filtros = filtros;
                    result.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVMultilinhas/ExportPdf";
                    result.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVMultilinhas/ExportExcel");
                    result.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    result.DashboardTitle = titulo;
                    result.FontColor = fontColor;
                    result.BackgroundColor = backgroundColor;
                    result.Title = "FCV Resumida Multilinhas";
                    result.Empresas = Empresas;
                    return View("Index", result);
                }

                Filtro filterParams = new Dashboard.Dominio.ViewModel.Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                    filterParams.AddFiltro("empresas", Empresas, string.Empty, "lista");
                // This branch builds the service from the filter alone, with no data context, and
                // returns GetFilter's result as the action result.
                var filterResult = new FCVMultilinhasService(filterParams).GetFilter();
                return filterResult;
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return View("../Error/_404"); }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // The filter string is URL-decoded first and HTML-decoded second, so "%26quot%3B"
                // becomes "&quot;" and then a double quote before Filtro parses it.
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                ContextConfigService contextConfig = new ContextConfigService();
                // Same order as Index: a non-empty mysql (ignoring commas) comes first, then
                // firebird, then ConnectionEntity.
                var contexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var fcv = new FCVMultilinhasService(contexto, filtro);
                return new JsonResult
                {
                    Data = fcv.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return null; }
        }

        /// <summary>
        /// Same decoding and filter steps as ExportPdf, returning GenerateExcel's output instead.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                ContextConfigService contextConfig = new ContextConfigService();
                var contexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var fcv = new FCVMultilinhasService(contexto, filtro);
                return new JsonResult
                {
                    Data = fcv.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return null; }
        }
    }
}
