/*
 * Serves the stop-point report as an MVC controller: Index renders a parameter form, GetVeiculos
 * and GetAddress answer lookups as JSON, GetData renders the report partial, and ExportPdf and
 * ExportExcel return generated files as JSON. Every action builds a Filtro from request values,
 * chooses a database context by the same MySQL, then Firebird, then default rule, and hands both
 * to a new PontosDeParadaService. Index stores the internal-request flag on the static Util class,
 * and later URL building in Index and GetData reads it back through Util.GetRequisicaoInterna, so
 * that value is shared across requests. Failures are logged, then answered with the 404 view or a
 * null result.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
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
    public class PontosDeParadaController : Controller
    {
        /// <summary>
        /// Builds the parameter screen. The raw filtros string seeds the filter, the service
        /// supplies the initial view model, and the request values plus the endpoint URLs are
        /// copied onto it for the "Params" view.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string Position = "")
        {
            try
            {
                Filtro filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Empresas arrives HTML-encoded, so it is decoded before being added as a
                    // "lista" filter. An empty value adds no company filter at all.
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                DbContext _databaseContext;

                var configService = new ContextConfigService();

                // Commas are stripped only for this test, so a value made only of commas, such as
                // ",,", counts as empty and falls through. MySQL wins when both values are filled.
                // The original string, commas included, is what reaches ConfigMySql or
                // ConfigFirebird.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                PontosDeParadaService service = new PontosDeParadaService(new Repository<PontosParada>(_databaseContext), filtro, _databaseContext);

                IBaseViewModel viewModel = service.GetParams();

                // The flag is true only for "1" after trimming, so " 1 " passes and "true" does
                // not. It is written to static state on Util, and the key read back below depends
                // on it.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                viewModel.filtros = filtros;
                // Util.GetRequisicaoInterna is used as an appSettings key. If that key is missing,
                // the setting is null and each concatenation below yields just the relative path,
                // such as "PontosDeParada/ExportPdf".
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                viewModel.Title = "Pontos de Parada";
                viewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                viewModel.Position = Position;
                viewModel.Requisicao = Util.GetRequisicaoInterna;
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/ExportPdf";
                // These extra URLs go into the dados collection because the view model has
                // dedicated properties only for ServerAddress and ViewAddress.
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/ExportExcel");
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/GetData");
                viewModel.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/GetVeiculos");
                viewModel.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/GetAddress");

                return View("Params", viewModel);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure, including a bad filtros string or a context that cannot be built,
                // is logged and shown as the 404 view.
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the vehicle list as JSON for the form. tipo_veiculo and operacoes are both added
        /// as "lista" filters and also passed straight to LoadVeiculos.
        /// </summary>
        public JsonResult GetVeiculos(string firebird = "", string mysql = "", string Empresas = "", string datainicio = "", string datafim = "", string tipo_veiculo = "", string operacoes = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                // These two filters pass null as their second value, while the company filter
                // passes string.Empty.
                filtro.AddFiltro("tipo_veiculo", tipo_veiculo, null, "lista");
                filtro.AddFiltro("operacoes", operacoes, null, "lista");

                DbContext _databaseContext;

                var configService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                PontosDeParadaService service = new PontosDeParadaService(new Repository<PontosParada>(_databaseContext), filtro, _databaseContext);

                return Json(service.LoadVeiculos(tipo_veiculo, operacoes), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning null from an MVC action produces an empty result, so the caller gets
                // no JSON body rather than an error payload.
                return null;
            }
        }

        /// <summary>
        /// Renders the report itself. It builds the filter from the date range, vehicles and
        /// references, queries through the service, and fills the returned view model for the
        /// "Index" partial.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "",
            string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "", string referencias = "")
        {
            try
            {
                // The requisicao value is passed through Util.RequisicaoValida before it is used
                // as an appSettings key below.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel viewModel = null;

                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                // The end date gets " 23:59:59" appended so the "entre" range covers the whole
                // final day up to its last second. If datafim is empty, the second value is just "
                // 23:59:59".
                filtro.AddFiltro("chegada", datainicio, datafim + " 23:59:59", "entre");
                filtro.AddFiltro("veiculo", veiculos, string.Empty, "selecionar");
                filtro.AddFiltro("referencia", referencias, string.Empty, "selecionar");

                // The filter is serialized here, after all filters are added, and stored in
                // viewModel.filtros. That is the same parameter name ExportPdf and ExportExcel
                // parse back through new Filtro.
                var requisicoes = filtro.ToString();

                DbContext _databaseContext;

                var configService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                PontosDeParadaService service = new PontosDeParadaService(new Repository<PontosParada>(_databaseContext), filtro, _databaseContext);

                // The total width is set only when the caller sends one; otherwise the service
                // keeps its own default.
                if (width.HasValue) service.setTotalWidth(width.Value);

                // A null view model from the service falls to the else branch, which returns null
                // and so an empty response.
                viewModel = (IBaseViewModel)service.GetData(false);

                if (viewModel != null)
                {
                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = requisicoes;
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;
                    viewModel.Title = "Pontos de Parada";
                    viewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                    viewModel.Position = Position;
                    viewModel.Requisicao = requisicao;
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];

                    viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/ExportExcel");
                    viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/GetData");
                    viewModel.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/GetVeiculos");
                    viewModel.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/GetAddress");


                    // The result is rendered as a partial view, so it can be inserted into the
                    // page instead of replacing it.
                    return PartialView("Index", viewModel);

                }

                else
                {

                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the report filter and returns the service's PDF output wrapped as JSON, with
        /// GET allowed.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "",
            string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "", string referencias = "")
        {
            try
            {
                // filtros is URL-decoded first and HTML-decoded second, which undoes a string that
                // was serialized, HTML-encoded and then placed in a URL.
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here only "&quot;" is turned back into a double quote, rather than applying
                    // the full HtmlDecode used by Index and GetData.
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                var teste = filtro.ToString();

                // The date, vehicle and reference filters are added on top of those parsed from
                // filtros, using the same end-of-day rule as GetData.
                filtro.AddFiltro("chegada", datainicio, datafim + " 23:59:59", "entre");
                filtro.AddFiltro("veiculo", veiculos, string.Empty, "selecionar");
                filtro.AddFiltro("referencia", referencias, string.Empty, "selecionar");

                DbContext _databaseContext;

                var configService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                // The service is held through its Services base type, and only GeneratePDF is
                // called on it.
                Services service = new PontosDeParadaService(new Repository<PontosParada>(_databaseContext), filtro, _databaseContext);

                return new JsonResult
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Works like ExportPdf but calls GenerateExcel. The company filter is added after the
        /// date, vehicle and reference filters instead of before them.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "",
            string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "", string referencias = "")
        {
            try
            {
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                filtro.AddFiltro("chegada", datainicio, datafim + " 23:59:59", "entre");
                filtro.AddFiltro("veiculo", veiculos, string.Empty, "selecionar");
                filtro.AddFiltro("referencia", referencias, string.Empty, "selecionar");

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                DbContext _databaseContext;

                var configService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                Services service = new PontosDeParadaService(new Repository<PontosParada>(_databaseContext), filtro, _databaseContext);

                return new JsonResult
                {
                    Data = service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Resolves an address for one stop point. It uses the service constructor that takes a
        /// repository for geocode request records instead of a filter.
        /// </summary>
        public JsonResult GetAddress(string id = "", string firebird = "", string mysql = "", string latitude = "", string longitude = "")
        {
            try
            {
                DbContext _databaseContext;

                var configService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                PontosDeParadaService service = new PontosDeParadaService(new Repository<PontosParada>(_databaseContext), new Repository<RequisicoesGeocodeDiarias>(_databaseContext));

                return new JsonResult
                {
                    Data = service.getAddress(Convert.ToInt32(id), Convert.ToInt32(latitude), Convert.ToInt32(longitude)),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }


    }
}
