/*
 * Serves the fuel control report, whose Index has two modes chosen by id. With no id it runs the
 * report and renders the Index view. With an id it returns the filter definition from a service
 * built on the filter alone, with no database context. The export actions receive the whole filter
 * as one serialized string, decode it, and pass it with the selected context to
 * ControleAbastecimentoService. Empresas is not HTML-decoded here: Index adds it as received and
 * the exports only turn &quot; into quotes.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;

using Dashboard.Contexto.Data;
using Infraestrutura.ElmahLog;

using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class ControleAbastecimentoController : Controller
    {
        /// <summary>
        /// An empty id means running the report. Any other id means answering with the filter
        /// definition through GetFilter.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null
            , string firebird = "", string mysql = ""
            , string filtros = "", string titulo = ""
            , string fontColor = "", string backgroundColor = ""
            , string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Set before either branch, so the appSettings key read through
                // Util.GetRequisicaoInterna reflects this request. Only "1", trimmed and
                // lowercased, makes it true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    var rel = new Filtro(filtros);
                    // When the parsed filter holds no values, the report is not run. An empty
                    // JsonResult, with no Data, is returned instead.
                    if (!rel.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        rel.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    DbContext context;
                    var newContext = new ContextConfigService();
                    // MySQL wins over Firebird, and both fall back to the "ConnectionEntity"
                    // connection. A value made only of commas counts as blank.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    {
                        context = newContext.ConfigMySql(mysql);
                    }
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    {
                        context = newContext.ConfigFirebird(firebird);
                    }
                    else
                    {
                        context = new ContextEntity("ConnectionEntity");
                    }

                    var service = new ControleAbastecimentoService(context, rel);
                    var result = (IBaseViewModel)service.GetData(false);
                    result.id = id;
                    result.width = width;
                    result.height = height;
                    result.firebird = firebird;
                    result.mysql = mysql;
                    result.filtros = filtros;
                    // A missing appSettings key yields null, leaving only
                    // "ControleAbastecimento/ExportPdf" as the address.
                    result.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleAbastecimento/ExportPdf";
                    result.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleAbastecimento/ExportExcel");
                    result.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    result.DashboardTitle = titulo;
                    result.FontColor = fontColor;
                    result.BackgroundColor = backgroundColor;
                    result.Title = "Controle de Abastecimento";
                    result.Empresas = Empresas;

                    return View("Index", result);
                }

                // The filter definition path: the filter and company list are built as above, but
                // the service is created without a context, and its GetFilter result is returned
                // directly as the action result.
                var filter = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                var controleAbastecimento = new ControleAbastecimentoService(filter);
                return controleAbastecimento.GetFilter();
            }
            catch (Exception ex)
            {
                // Any failure in either branch is logged through Elmah and shown as the 404 error
                // view.
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // The filter string is URL-decoded first and HTML-decoded second. %26quot%3B
                // becomes &quot; and then a double quote, so an HTML-escaped value carried in the
                // query string arrives as plain text.
                var rel = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only &quot; is turned into a quote in the company list. Other HTML entities
                    // stay as sent.
                    rel.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                }

                DbContext context;
                var newContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = newContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = newContext.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new ControleAbastecimentoService(context, rel);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and null is returned, so no JSON payload is
                // sent.
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // Decodes the filter the same way as ExportPdf, URL first and then HTML, before
                // parsing it.
                var rel = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    rel.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                }

                DbContext context;
                var newContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = newContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = newContext.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new ControleAbastecimentoService(context, rel);

                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // Logged, then null, as in ExportPdf.
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }
    }
}
