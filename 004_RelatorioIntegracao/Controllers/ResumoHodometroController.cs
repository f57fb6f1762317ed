/*
 * Serves a monthly odometer summary report in stages called from a client page. Index renders the
 * parameter screen, LoadVeiculos returns the vehicle list for a date, and GetData renders the
 * report body. ExportExcel and ExportPdf return the generated files as JSON. Each action builds a
 * Filtro from its query values, picks a database context from the mysql and firebird arguments,
 * and hands both to ResumoHodometroService. Index sets a static Util request flag whose value then
 * keys the AppSettings lookups that give the base addresses the page uses to reach the other
 * actions.
 */
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no instance state. Each action rebuilds its own filter, context and service from its
    /// arguments, so between calls only the static Util flag and the addresses placed in the model
    /// carry over.
    /// </summary>
    public class ResumoHodometroController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // The incoming filtros string seeds the filter. Companies are added as an
                // HTML-decoded list, and a "data" entry of kind "mes" with empty values is always
                // appended.
                var filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista");

                filtro.AddFiltro("data", String.Empty, String.Empty, "mes");

                DbContext context;
                var connMysql = new ContextConfigService();
                // Context precedence: mysql wins if anything other than commas remains after
                // removing them, then firebird, then the named ConnectionEntity connection. For
                // example, mysql "," strips to "" and firebird "db" stays "db", so ConfigFirebird
                // is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                // If the service result does not implement IBaseViewModel, the cast throws
                // InvalidCastException and the catch returns the 404 view.
                var model = (Dashboard.Dominio.Interfaces.IBaseViewModel)new ResumoHodometroService(context, filtro).GetParams();
                // Only "1", after trimming and lowercasing, sets the flag; "true" or "yes" leave
                // it false. It is assigned before the lines below read GetRequisicaoInterna as the
                // AppSettings key.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Resumo Hodometro Mensal";
                // The model keeps the decoded company list, the same value placed in the filter.
                model.Empresas = HttpUtility.HtmlDecode(Empresas);

                model.Position = Position;

                model.Requisicao = Util.GetRequisicaoInterna;

                // Each address is the configured base value with a route appended, so the
                // AppSettings value needs a trailing slash for the paths to join.
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/ExportPdf";
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/ExportExcel");
                model.dados.Add("ViewAddresVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/LoadVeiculos");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/GetData");

                return View("Params", model);
            }
            catch (Exception e)
            {
                // Any failure is logged, and the 404 error view is returned instead of the
                // parameter screen.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }


        /// <summary>
        /// Grupo de veiculos é pesado por isso esta requisição é chamada diretamente no controller.
        /// </summary>
        public JsonResult LoadVeiculos(string firebird = "", string mysql = "", string Empresas = "", string data = "")
        {
            try
            {
                // The filter starts empty here. The date is matched with "igual" against the
                // passed value, not the "mes" entry Index uses.
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista");
                filtro.AddFiltro("data", data, null, "igual");

                DbContext context;
                var connMysql = new ContextConfigService();
                
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");


                var obj = new ResumoHodometroService(context, filtro);
                // GET is allowed because MVC otherwise refuses a JsonResult on a GET request.
                return Json(obj.LoadVeiculos(),JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // A null action result reaches the client as an empty response, not as an error
                // page.
                return null;
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string data = "",string veiculos="", string requisicao = "")
        {
            try
            {
                // The validated value is the AppSettings key for ServerAddress and Requisicao
                // below. The endpoint addresses still use the static Util flag.
                requisicao = Util.RequisicaoValida(requisicao);
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista");
                filtro.AddFiltro("data", data, String.Empty, "igual");
                // The vehicle list entry is added even when veiculos is empty.
                filtro.AddFiltro("veiculos", veiculos, String.Empty, "lista");

                // Serialised after all entries are added, so the model's filtros carries the built
                // filter rather than the raw query string that Index stores.
                var fil = filtro.ToString();

                DbContext context;
                var connMysql = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var obj = new ResumoHodometroService(context, filtro);
                // Width goes to the service only when supplied. Height is copied to the model
                // only.
                if (width.HasValue) obj.setTotalWidth(width.Value);
                var model = (Dashboard.Dominio.Interfaces.IBaseViewModel)obj.GetData(false);
                // A null model falls through to return null, which gives an empty response rather
                // than the error view.
                if (model != null)
                {
                    
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = fil;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Resumo Hodometro Mensal";
                    model.Empresas = HttpUtility.HtmlDecode(Empresas);
                    model.Position = Position;

                    model.Requisicao = requisicao;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/ExportPdf";
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/ExportExcel");
                    model.dados.Add("ViewAddresVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/LoadVeiculos");
                    model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoHodometro/GetData");

                    // Rendered as a partial view named Index, so no layout is applied.
                    return PartialView("Index", model);
                }


                return null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string data = "", string Empresas = "",string veiculos="", string requisicao = "")
        {
            try
            {
                // Builds the same filter entries as GetData (companies, date, vehicles), so the
                // export is filtered the same way as the rendered report.
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista");
                filtro.AddFiltro("data", data, String.Empty, "igual");
                filtro.AddFiltro("veiculos", veiculos, String.Empty, "lista");

                var config = new ContextConfigService();
                // The same context precedence as the other actions, written as a nested
                // conditional: mysql, then firebird, then ConnectionEntity.
                var service = new ResumoHodometroService(!string.IsNullOrEmpty(mysql.Replace(",", "")) ? config.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? config.ConfigFirebird(firebird) : new ContextEntity("ConnectionEntity"), filtro);

                // The generated Excel result is wrapped as JSON data with GET allowed. On failure,
                // null is returned after logging.
                return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet, Data = service.GenerateExcel() };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string data = "", string Empresas = "",string veiculos="", string requisicao = "")
        {
            try
            {
                // Uses the same filter entries and context choice as ExportExcel; only the
                // generator called differs.
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista");
                filtro.AddFiltro("data", data, String.Empty, "igual");
                filtro.AddFiltro("veiculos", veiculos, String.Empty, "lista");

                var fil = filtro.ToString();
                var config = new ContextConfigService();
                var service = new ResumoHodometroService(!string.IsNullOrEmpty(mysql.Replace(",", "")) ? config.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? config.ConfigFirebird(firebird) : new ContextEntity("ConnectionEntity"), filtro);

                // The generated PDF result is returned as JSON data with GET allowed, or null
                // after logging on failure.
                return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet, Data = service.GeneratePDF() };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
    }
}
