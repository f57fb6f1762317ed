/*
 * Serves the executed-routes-with-address report through three actions. Each hands a Filtro,
 * together with the raw firebird and mysql values, to RotasExecutasComEnderecoService. Index
 * renders the Params view with the addresses of GetData and ExportExcel. GetData builds a filter
 * from the chosen sectors and date and renders the Index partial view, while ExportExcel rebuilds
 * the filter from an encoded string and returns spreadsheet data as JSON. Index sets the Util
 * internal-request flag from requisicaointerna; GetData reads Util.GetRequisicaoInterna as its
 * AppSettings key without setting it.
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
    public class RotasExecutasComEnderecoController : Controller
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
                // A non-empty id returns a JSON result with no data, before any service is
                // created.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                var filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // HtmlDecode turns entities such as &quot; back into characters for the list
                    // filter only. GetParams and viewModel.Empresas still receive the encoded
                    // text.
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                // No DbContext is built here; the raw firebird and mysql values go straight to the
                // service constructor.
                var reportService = new RotasExecutasComEnderecoService(filtro, firebird,mysql);

                var viewModel = reportService.GetParams(Empresas);

                // This is set before the AppSettings lookups below, which use
                // Util.GetRequisicaoInterna as their key. Only "1", after trimming and lowering,
                // makes it true.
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
                viewModel.Title = "Rotas Executadas com Endereço";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasExecutasComEndereco/GetData");
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasExecutasComEndereco/ExportExcel");

                return View("Params", viewModel);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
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
            string setor = "",
            string data = "")
        {
            try
            {
                var filtro = new Filtro();
                // Sectors form a list filter and the date a single value. No company filter is
                // added, so Empresas only travels back onto the view model.
                filtro.AddFiltro("setores", setor, null, "lista");
                filtro.AddFiltro("data", data);

                var context = new ContextConfigService().ConfigFirebird(firebird);

                var reportService = new RotasExecutasComEnderecoService(filtro, firebird,mysql);

                var viewModel = reportService.GetData(false);

                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                // filtros holds the serialised filter, the single-string form that ExportExcel
                // turns back into a Filtro after URL and HTML decoding.
                viewModel.filtros = filtro.ToString();
                // This request does not set the Util flag, so the key is whatever Util holds when
                // GetData runs.
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                viewModel.Title = "Rotas Executadas com Endereço";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasExecutasComEndereco/ExportPdf";
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasExecutasComEndereco/ExportExcel");

                return PartialView("Index", viewModel);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // The exception is logged and the shared 404 error view replaces the partial view.
                return View("../Error/_404");
            }
        }

        public JsonResult ExportExcel(
            string firebird = "", 
            string mysql = "", 
            string filtros = "")
        {
            try
            {
                // Decoding runs URL first, then HTML. For example %26quot%3B becomes &quot; and
                // then a double quote, so a filter that was HTML-encoded and then URL-encoded is
                // restored before Filtro reads it.
                var reportService = new RotasExecutasComEnderecoService(new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros))), firebird,mysql);

                return new JsonResult
                {
                    Data = reportService.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                // Logged failures return null, which MVC sends as an empty response.
                Logger.Error(e);
                return null;
            }
        }
    }
}
