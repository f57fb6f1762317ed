/*
 * Serves an ASP.NET MVC dashboard widget titled "RPM x Tempo" through four actions that all follow
 * one pattern. Each action turns query parameters into a Filtro, picks a DbContext and passes both
 * to ControleEnvioConsumoService. The context is built from the mysql value if it has content,
 * else from firebird, else from the "ConnectionEntity" connection. Index renders the parameter
 * screen and puts into its model the URLs of GetData, ExportJSon and ExportPdf, so the client
 * calls those actions afterwards. Exceptions are logged through Logger and answered with an error
 * view or a null result.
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
    public class ControleEnvioConsumoController : Controller
    {
        /// <summary>
        /// Builds the parameter screen from a serialized filter string. The screen does not get
        /// report data; it gets the addresses that later fetch it.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                var filtro = new Filtro(filtros);

                // The company list arrives HTML-encoded and is decoded before being stored as a
                // "lista" filter. An empty value adds no company filter at all.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // Adds a date filter with "entre" and both bounds empty, so the parameter screen
                // starts with no range chosen.
                filtro.AddFiltro("data", string.Empty, string.Empty, "entre", "");

                DbContext context;
                var contextConfigService = new ContextConfigService();

                // Commas are removed before the emptiness test, so a value such as ",," counts as
                // empty and falls through to the next option. If both mysql and firebird have
                // content, mysql wins.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfigService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var model = new ControleEnvioConsumoService(context, filtro).GetParams();

                // Only "1" after trimming and lowercasing sets the flag. For example, " 1 " gives
                // true, while "true" or "" gives false.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1") ? true : false;

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                // This reads Util.GetRequisicaoInterna as an AppSettings key, after the flag was
                // set above. That key supplies the base URL prefixed to every action address
                // below.
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "RPM x Tempo";
                model.Empresas = Empresas;
                model.Position = Position;
                model.Requisicao = Util.GetRequisicaoInterna;
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleEnvioConsumo/ExportPdf";

                // These two entries hold the URLs the Params view uses to reach ExportJSon and
                // GetData.
                model.dados.Add("ViewAddresExportJSon", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleEnvioConsumo/ExportJSon");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleEnvioConsumo/GetData");

                return View("Params", model);
            }
            catch (Exception ex)
            {
                // Any failure, including a bad connection value or an error from the service, ends
                // here and shows the _404 view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the report data as JSON. It only does so when chave is exactly
        /// "ControleConsumo", compared case-sensitively; any other key yields null.
        /// </summary>
        public JsonResult ExportJSon(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "", string chave = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "")
        {
            try
            {
                if (chave.Equals("ControleConsumo"))
                {
                    var filtro = new Filtro();

                    if (!string.IsNullOrEmpty(Empresas))
                        filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                    // The date range always uses the "entre" operator with datainicio and datafim,
                    // whatever the caller sends.
                    filtro.AddFiltro("data", datainicio, datafim, "entre", "");

                    DbContext context;
                    var contextConfigService = new ContextConfigService();

                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = contextConfigService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = contextConfigService.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                    var service = new ControleEnvioConsumoService(context, filtro);
                    var data = service.ExportJSon();

                    // AllowGet is needed because MVC refuses to return JSON to a GET request by
                    // default.
                    return Json(data, JsonRequestBehavior.AllowGet);
                }

                // A null result here tells the caller the key did not match.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Renders the chart partial for the chosen filters. The width is forwarded to the service,
        /// and the display parameters are copied onto the returned model.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string requisicao = "", int? variacao = null, string tpVariacao = "", int? media = null, string tpMedia = "", string subtipo1 = "", string subtipo2 = "", string subtipo3 = "")
        {
            try
            {
                // The requested key is passed through Util.RequisicaoValida before being used as
                // an AppSettings key for the server and view addresses.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel model;

                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // Here tipodata supplies the date operator, unlike Index, which always uses
                // "entre".
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                // The filter is serialized after both filters are added, so model.filtros
                // describes exactly this request.
                var filtros = filtro.ToString();

                DbContext context;
                var contextConfigService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfigService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new ControleEnvioConsumoService(context, filtro);
                // The width is handed to the service before GetData runs, and only when the caller
                // sent one.
                if (width.HasValue) service.setTotalWidth(width.Value);
                // If the service returns an object that is not an IBaseViewModel, the cast throws
                // and the catch shows the error view.
                model = (IBaseViewModel)service.GetData(false);

                if (model != null)
                {
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "RPM x Tempo";
                    model.Empresas = Empresas;
                    model.Position = Position;
                    model.Requisicao = requisicao;
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ControleEnvioConsumo/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];

                    // The result is a partial view named "Index", not the Params page that the
                    // Index action returns.
                    return PartialView("Index", model);
                }

                // A null model from the service produces a null result instead of a view.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Builds the PDF through the service and returns it as JSON. It uses the same company and
        /// date filters as GetData.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string requisicao = "", int? variacao = null, string tpVariacao = "", int? media = null, string tpMedia = "", string subtipo1 = "", string subtipo2 = "", string subtipo3 = "", string Empresas = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");

                DbContext context;
                var contextConfigService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfigService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new ControleEnvioConsumoService(context, filtro);
                // Whatever GeneratePDF returns becomes the JSON payload unchanged, and GET
                // requests are allowed.
                var content = service.GeneratePDF();
                var json = new JsonResult() { Data = content, JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                return json;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the caller gets null rather than an error
                // view.
                Logger.Error(ex);
                return null;
            }
        }
    }
}
