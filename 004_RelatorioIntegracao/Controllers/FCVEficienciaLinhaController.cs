/*
 * Serves a line efficiency report in three steps: Index renders a parameter page, GetLinhas and
 * GetData fill it in, and ExportPdf and ExportExcel return files as JSON. Every action builds a
 * Filtro from its query values, picks a database context (MySQL, then Firebird, then the
 * "ConnectionEntity" default), and hands both to a new FCVEficienciaLinhaService. Index stores the
 * internal-request flag on Util, which is static. It then uses that flag as an AppSettings key for
 * the endpoint addresses it gives the page. Any exception is logged through Elmah, and the action
 * returns an error view or null.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.Components;
using System.Web.Configuration;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class FCVEficienciaLinhaController : Controller
    {
        /// <summary>
        /// Entry point for the report page. It takes the saved filter string plus display options,
        /// and returns the "Params" view with the model the service prepares.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
            string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Empresas is HTML-decoded before it becomes a "lista" filter, so an encoded value
                // such as "1&amp;2" is stored as "1&2".
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }
                ContextConfigService contextConfig = new ContextConfigService();
                // Commas are removed only for the emptiness test. A mysql value of ",," counts as
                // empty, so firebird "x" would then select Firebird, while the original string,
                // commas included, is what is passed to ConfigMySql or ConfigFirebird.
                var contexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");
                var param = new FCVEficienciaLinhaService(contexto, filtro).GetParams();
                // Only a trimmed, lower-cased value of exactly "1" sets the flag, so " 1 " counts
                // as internal and "true" does not. This must run before the lines below read
                // Util.GetRequisicaoInterna.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                param.id = id;
                param.width = width;
                param.height = height;
                param.firebird = firebird;
                param.mysql = mysql;
                param.filtros = filtros;
                // The flag's value selects an AppSettings entry as the base server address. If
                // that key is missing, AppSettings gives null and each concatenated address below
                // is only the relative path, for example "FCVEficienciaLinha/ExportPdf".
                param.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                param.DashboardTitle = titulo;
                param.FontColor = fontColor;
                param.BackgroundColor = backgroundColor;
                param.Title = "FCV Eficiência de Linha";
                param.Empresas = HttpUtility.HtmlDecode(Empresas);
                param.Position = Position;
                param.Requisicao = Util.GetRequisicaoInterna;
                param.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/ExportPdf";
                // These dados entries tell the rendered page where to request Excel export, data
                // and the line list. All of them share the same base address as ViewAddress.
                param.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/ExportExcel");
                param.dados.Add("ViewAddressData", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/GetData");
                param.dados.Add("ViewAddressLinhas", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/GetLinhas");
                return View("Params", param);
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return View("../Error/_404"); }
        }

        /// <summary>
        /// Returns the lines available for the chosen companies, date range and vehicles as JSON,
        /// with GET allowed.
        /// </summary>
        public JsonResult GetLinhas(string firebird = "", string mysql = "", string Empresas = "", string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro();
                if(!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                // The date filter is added even when datainicio and datafim are empty, so the
                // service always receives a "data" entry with "entre".
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                // Here the vehicle filter's second value is null, while the other actions pass
                // string.Empty.
                filtro.AddFiltro("veiculos", veiculos, null, "lista");
                ContextConfigService contextConfig = new ContextConfigService();
                var contexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var linhas = new FCVEficienciaLinhaService(contexto, filtro);
                return Json(linhas.LoadLinhas(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return null; }
        }

        /// <summary>
        /// Renders the report body as a partial view. The filter is built from the individual query
        /// values instead of the saved string that Index uses.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string linhas = "", string requisicao = "")
        {
            try
            {
                // The requisicao argument goes through Util.RequisicaoValida and is then used
                // directly as the AppSettings key. This action never reads or changes the static
                // flag that Index sets.
                requisicao = Util.RequisicaoValida(requisicao);
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro();
                if(!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                filtro.AddFiltro("linhas", linhas, string.Empty, "lista");
                // The filter text is taken after all four filters are added. It is stored in
                // result.filtros, so the page carries the combined filter rather than the raw
                // values.
                var filtroHtml = filtro.ToString();
                ContextConfigService contextConfig = new ContextConfigService();
                var contexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var fcv = new FCVEficienciaLinhaService(contexto, filtro);
                // Total width is passed to the service only when the caller supplies it. Otherwise
                // the service keeps its own default.
                if (width.HasValue) fcv.setTotalWidth(width.Value);
                var result = fcv.GetData(false);
                // The service may return null, for example when it has nothing to show. In that
                // case no model fields are set.
                if (result != null)
                {
                    result.id = id;
                    result.width = width;
                    result.height = height;
                    result.firebird = firebird;
                    result.mysql = mysql;
                    result.filtros = filtroHtml;
                    result.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao];
                    result.DashboardTitle = titulo;
                    result.FontColor = fontColor;
                    result.BackgroundColor = backgroundColor;
                    result.Title = "FCV Eficiência de Linha";
                    result.Empresas = HttpUtility.HtmlDecode(Empresas);
                    result.Position = Position;
                    result.Requisicao = requisicao;
                    result.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/ExportPdf";
                    result.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    result.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/ExportExcel");
                    result.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/GetData");
                    result.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/GetLinhas");
                    // The result is rendered with the "Index" view as a partial, for insertion
                    // into the page Index produced.
                    return PartialView("Index", result);
                }
                else
                {
                    // Returning null gives the caller an empty response body.
                    return null;
                }
             
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return View("../Error/_404"); }
        }

        /// <summary>
        /// Builds the same four filters as GetData and returns GeneratePDF's result serialized as
        /// JSON with GET allowed. A failure is logged and gives an empty response.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string veiculos = "", string linhas ="", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro();
                if(!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                filtro.AddFiltro("linhas", linhas, string.Empty, "lista");
                ContextConfigService contextConfig = new ContextConfigService();
                // Uses the same context choice as the other actions: MySQL if mysql has any
                // non-comma character, else Firebird if firebird does, else the default entity
                // context.
                var conectionString = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");
                var fcv = new FCVEficienciaLinhaService(conectionString, filtro);
                return new JsonResult
                {
                    Data = fcv.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return null; }
        }

        /// <summary>
        /// Mirrors ExportPdf, but returns GenerateExcel's result as JSON.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string veiculos = "", string linhas = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro();
                if(!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                filtro.AddFiltro("linhas", linhas, string.Empty, "lista");
                ContextConfigService contextConfig = new ContextConfigService();
                // Uses the same MySQL, Firebird, default order as every other action, so an export
                // reads from the database the page was shown from when given the same arguments.
                var conectionString = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var fcv = new FCVEficienciaLinhaService(conectionString, filtro);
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
