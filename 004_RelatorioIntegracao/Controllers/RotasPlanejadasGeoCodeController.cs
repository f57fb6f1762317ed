/*
 * Serves the planned-routes report through MVC actions built around RotasPlanejadasGeoCodeService,
 * with the database always reached through the firebird value. Index and LoadSetoresRotas turn
 * firebird into a context only to read its connection string for the service call. GetData and the
 * two exports instead give the raw firebird value to the service constructor. Index renders the
 * Params view with the addresses of GetData and LoadSetoresRotas, and GetData renders one page of
 * the report as a partial view. ExportPdf and ExportExcel return file data as JSON, built from a
 * filter rebuilt from an encoded string.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class RotasPlanejadasGeoCodeController : Controller
    {
        public ActionResult Index(
            string id = "",
            int? width = null,
            int? height = null,
            string firebird = "",
            string mysql = "",
            string filtros = "",
            string titulo = "",
            string fontColor = "",
            string backgroundColor = "",
            string Empresas = "",
            string Position = "",
            string requisicaointerna = "")
        {
            try
            {
                // A non-empty id returns an empty JSON result before any context is created.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                var filtro = new Filtro(filtros);

                // The context is built only to take its connection string for GetParams; mysql is
                // copied onto the view model but not used to connect.
                var context = new ContextConfigService().ConfigFirebird(firebird);

                // The service is built from the filter alone, and the connection reaches it as an
                // argument of GetParams.
                var reportService = new RotasPlanejadasGeoCodeService((IFiltro)filtro);

                      
                var viewModel = reportService.GetParams(context.Database.Connection.ConnectionString,Empresas);

                // This is set before the AppSettings lookups below, which are keyed by
                // Util.GetRequisicaoInterna. Only "1", after trimming and lowering, makes it true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                viewModel.filtros = filtros;
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                viewModel.Title = "Rotas Planejadas";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadasGeoCode/GetData");
                // ViewAddresSetoresRotas points at the LoadSetoresRotas action below, using the
                // same server root as the data address.
                viewModel.dados.Add("ViewAddresSetoresRotas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadasGeoCode/LoadSetoresRotas");

                return View("Params", viewModel);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// LoadSetoresRotas passes the setores text unchanged to the service together with the
        /// Firebird connection string, and returns the result as GET-allowed JSON.
        /// </summary>
        public ActionResult LoadSetoresRotas(string firebird = "", string mysql = "", string Empresas = "",
           string setores = "")
        {
            try
            {
                var filtro = new Filtro();
                var context = new ContextConfigService();
                var reportService = new RotasPlanejadasGeoCodeService((IFiltro)filtro);
                var context1 = context.ConfigFirebird(firebird);

                return Json(reportService.LoadSetoresRotas(context1.Database.Connection.ConnectionString,setores), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // Logged failures return null, which MVC sends as an empty response.
                return null;
            }
        }

        public ActionResult GetData(
            string id = "",
            int? width = null,
            int? height = null,
            string firebird = "",
            string mysql = "",
            string titulo = "",
            string fontColor = "",
            string backgroundColor = "",
            string Empresas = "",
            string Position = "",int page=0,
            string setoresrotas = "")
        {
            try
            {
                var filtro = new Filtro();               
                // Only the selected sector routes become a filter, stored as a list.
                filtro.AddFiltro("setoresrotas", setoresrotas, null, "lista");              
                var context = new ContextConfigService().ConfigFirebird(firebird);

                // Page is assigned in the object initializer, after the constructor, so it is set
                // before GetData runs; when no page is sent it is 0.
                var reportService = new RotasPlanejadasGeoCodeService((IFiltro)filtro,firebird)
                {
                    Page = page
                };

                var viewModel = reportService.GetData(false);

                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                viewModel.filtros = filtro.ToString();
                // This request does not set the Util flag, so the key is whatever Util holds when
                // GetData runs.
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                viewModel.Title = "Rotas Planejadas";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadasGeoCode/ExportPdf";
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadasGeoCode/ExportExcel");

                return PartialView("Index", viewModel);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // The exception is logged and the shared 404 error view replaces the partial view.
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// ExportPdf and ExportExcel take the same steps and differ only in the Generate call. The
        /// filters string is URL-decoded and then HTML-decoded before Filtro reads it.
        /// </summary>
        public JsonResult ExportPdf(
            string firebird = "", 
            string mysql = "", 
            string filtros = "",string Empresas="")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                var context = new ContextConfigService().ConfigFirebird(firebird);
                var reportService = new RotasPlanejadasGeoCodeService(filtro, firebird);

                return new JsonResult
                {
                    Data = reportService.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // Logged failures return null, which MVC sends as an empty response.
                return null;
            }
        }

        public JsonResult ExportExcel(
            string firebird = "", 
            string mysql = "", 
            string filtros = "")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                var context = new ContextConfigService().ConfigFirebird(firebird);
                var reportService = new RotasPlanejadasGeoCodeService(filtro,firebird);

                return new JsonResult
                {
                    Data = reportService.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // Logged failures return null, which MVC sends as an empty response.
                return null;
            }
        }
    }
}
