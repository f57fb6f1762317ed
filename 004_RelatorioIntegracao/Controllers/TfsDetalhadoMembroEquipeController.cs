/*
 * Serves a report built by DetalhadoMembroEquipeService over a TfsSprint repository, plus a PDF
 * export of it. Index parses the filter and picks a MySQL, Firebird or default context. It passes
 * any requested width to the service and fills the view model with the request values and
 * configured addresses. ExportPdf repeats the context choice on a decoded filter and returns
 * GeneratePDF's output as JSON. Failures are logged, after which Index shows the error view and
 * ExportPdf returns null.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Dominio;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.Components;
using Dashboard.Contexto.Data;

namespace RelatorioIntegracao.Controllers
{
    public class TfsDetalhadoMembroEquipeController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string requisicaointerna = "")
        {
            try
            {
                // The flag is set first because the AppSettings lookups for ViewAddress and
                // ServerAddress use Util.GetRequisicaoInterna as their key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    IBaseViewModel model;
                    var filtro = new Filtro(filtros);
                    // An empty filter ends the request with a data-less JSON result.
                    if (!filtro.ContemValores())
                    {
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }

                    var serviceContext = new ContextConfigService();
                    // The choice order is mysql, then firebird, then "ConnectionEntity". A value
                    // made only of commas counts as empty.
                    var context = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? serviceContext.ConfigMySql(mysql) :
                                  !string.IsNullOrEmpty(firebird.Replace(",", "")) ? serviceContext.ConfigFirebird(firebird) :
                                  new ContextEntity("ConnectionEntity");
                    var service = new DetalhadoMembroEquipeService(new Repository<TfsSprint>(context), filtro);
                    // The width reaches the service before GetData runs. When it is null, the
                    // service keeps its own setting.
                    if (width.HasValue) service.setTotalWidth(width.Value);
                    model = (IBaseViewModel)service.GetData();
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TfsDetalhadoMembroEquipe/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    return View("Index", model);
                }

                // A non-empty id returns the filter result rather than report data.
                return new DetalhadoMembroEquipeService().GetFilter();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {

                // URL decoding runs before HTML decoding, so "%26amp%3B" becomes "&amp;" and then
                // "&".
                var TempFilter = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros));
                var filtro = new Filtro(TempFilter);
                var serviceContext = new ContextConfigService();
                var context = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? serviceContext.ConfigMySql(mysql) :
                              !string.IsNullOrEmpty(firebird.Replace(",", "")) ? serviceContext.ConfigFirebird(firebird) :
                              new ContextEntity("ConnectionEntity");
                // ExportPdf has no empty-filter check, so an empty filter still reaches
                // GeneratePDF.
                Services service = new DetalhadoMembroEquipeService(new Repository<TfsSprint>(context), filtro);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };

            }
            catch (Exception ex)
            {
                // MVC treats a null result as an empty response.
                Logger.Error(ex);
                return null;
            }
        }
    }
}
