/*
 * Serves a grouped history-versus-odometer report through MVC actions: Index returns the parameter
 * screen, GetData renders the report as a partial view, GetVeiculos returns the vehicle list as
 * JSON, and ExportPdf and ExportExcel return the generated files' data as JSON. Each action builds
 * a Filtro from the request values, picks a DbContext, and hands both to a new
 * HistoricoxHodometroAgrupadoService. The context is MySQL when the mysql string has anything
 * besides commas, otherwise Firebird under the same test, otherwise the "ConnectionEntity"
 * connection. Errors are logged; page actions then return the error view and JSON actions return
 * null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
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
    /// <summary>
    /// The controller has no fields, so no data is kept on it between requests; each action creates
    /// its own context and service.
    /// </summary>
    public class HistoricoxHodometroAgrupadoController : Controller
    {
        //
        // GET: /HistoricoxHodometroAgrupado/
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",
            string requisicaointerna = "")
        {
            try
            {
                // The filtros string from the caller is passed to Filtro as-is here, unlike the
                // export actions, which URL-decode and HTML-decode it first.
                Filtro filtro = new Filtro(filtros);

                // Empresas arrives HTML-encoded and is decoded before being added as a list
                // filter; an empty value adds no empresas entry at all.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                DbContext context;
                ContextConfigService configContext = new ContextConfigService();
                // Commas are stripped only for this test, so a value made only of separators, such
                // as ",,,", counts as empty. The mysql value takes priority over firebird, and the
                // original string, commas included, is what gets passed to ConfigMySql.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configContext.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new Dashboard.Dominio.Servicos.Relatorios.HistoricoxHodometroAgrupadoService(context, filtro);
                // GetParams supplies the model for the parameter screen; the lines after it fill
                // in the request values the view needs to call the other actions.
                var model = service.GetParams();
                // The flag is true only for "1" after trimming and lowercasing, so " 1 " gives
                // true while "true" or "yes" gives false. It is set before
                // Util.GetRequisicaoInterna is read on the lines below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                // The base server address is looked up in appSettings by the key from
                // Util.GetRequisicaoInterna; a key missing from the config gives null, and the
                // URLs below then reduce to the bare relative path.
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Historico x Hodometro Agrupado";
                model.Empresas = HttpUtility.HtmlDecode(Empresas);
                model.Position = Position;
                model.Requisicao = Util.GetRequisicaoInterna;
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/ExportPdf";
                // The dados dictionary carries the Excel, data and vehicle endpoint URLs to the
                // view. Add throws if a key is already present, which the catch below turns into
                // the error view.
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/ExportExcel");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/GetData");
                model.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/GetVeiculos");
                return View("Params", model);
            }
            catch (Exception ex)
            {
                // Any failure while building the filter, context, service or model is logged and
                // answered with the error page instead of the parameter view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string datainicio = "",
            string datafim = "", string veiculos = "")
        {
            try
            {
                // URL decoding runs before HTML decoding, so "%26quot%3B" first becomes "&quot;"
                // and then a double quote.
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", @""""), string.Empty, "lista");

                // The date range and the vehicle list are added even when the strings are empty,
                // so the filter always holds data and veiculos entries.
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");

                DbContext context;
                ContextConfigService configContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configContext.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new Dashboard.Dominio.Servicos.Relatorios.HistoricoxHodometroAgrupadoService(context, filtro);
                // AllowGet is required because a JsonResult with the default DenyGet throws when
                // it answers a GET request.
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A null action result reaches the client as an empty response, not as an error
                // status.
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "",
            string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {
                // This uses the same decoding and filter steps as ExportPdf, so the two exports
                // receive identical filters for identical input.
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", @""""), string.Empty, "lista");

                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");

                DbContext context;
                ContextConfigService configContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configContext.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new Dashboard.Dominio.Servicos.Relatorios.HistoricoxHodometroAgrupadoService(context, filtro);
                // Only the generation call differs from ExportPdf; the result goes to the client
                // serialized as JSON.
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public JsonResult GetVeiculos(string firebird = "", string mysql = "", string Empresas = "", string datainicio = "",
            string datafim = "", string tipo_veiculo = "", string operacoes = "")
        {
            try
            {
                // The vehicle lookup starts from an empty filter and takes no filtros string from
                // the caller.
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // These entries pass null as the second value where other filters pass
                // string.Empty. They are added even when empty, and the same raw strings also go
                // straight to LoadVeiculos.
                filtro.AddFiltro("tipo_veiculo", tipo_veiculo, null, "lista");
                filtro.AddFiltro("operacoes", operacoes, null, "lista");

                DbContext context;
                ContextConfigService configContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configContext.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new Dashboard.Dominio.Servicos.Relatorios.HistoricoxHodometroAgrupadoService(context, filtro);
                // The Json helper wraps the vehicle list; AllowGet lets the view fetch it with a
                // GET request.
                return Json(service.LoadVeiculos(tipo_veiculo, operacoes), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "",
            string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "",
            string veiculos = "", string requisicao = "")
        {
            try
            {
                // The requisicao value passes through Util.RequisicaoValida before use as the
                // appSettings key; unlike Index, this action does not set the Util flag.
                requisicao = Util.RequisicaoValida(requisicao);
                Dashboard.Dominio.Interfaces.IBaseViewModel model;

                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");

                // The filter is serialized here so that model.filtros carries this request's
                // filters onward to the view.
                var filtros = filtro.ToString();

                DbContext context;
                ContextConfigService configContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configContext.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new Dashboard.Dominio.Servicos.Relatorios.HistoricoxHodometroAgrupadoService(context, filtro);
                // The total width reaches the service only when the caller supplied one; otherwise
                // the service keeps its own setting.
                if (width.HasValue) service.setTotalWidth(width.Value);
                // The cast throws InvalidCastException if GetData returns an object that is not an
                // IBaseViewModel, and the catch block handles that case.
                model = (Dashboard.Dominio.Interfaces.IBaseViewModel)service.GetData(false);
                // A null model skips all the assignments and returns null, which the client
                // receives as an empty response.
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
                    model.Title = "Historico x Hodometro Agrupado";
                    model.Empresas = HttpUtility.HtmlDecode(Empresas);
                    model.Position = Position;
                    model.Requisicao = requisicao;
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/ExportExcel");
                    model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/GetData");
                    model.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/GetVeiculos");

                    // The result is a partial view named "Index", so the page that made the call
                    // can insert it without a layout.
                    return PartialView("Index", model);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any exception is logged first, and the caller then gets the error page.
                return View("../Error/_404");
            }
        }
    }
}
