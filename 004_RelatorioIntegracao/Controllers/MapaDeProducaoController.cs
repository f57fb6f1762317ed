/*
 * Two kinds of request serve the production map report. Index builds the parameter page, GetData
 * renders the report partial, and the JSON actions load sector and vehicle options and produce
 * Excel and PDF exports. Each action turns its arguments into a Filtro, picks a DbContext (MySQL,
 * then Firebird, then the "ConnectionEntity" connection), and hands both to MapaDeProducaoService.
 * Index records the internal-request flag on Util before reading it back as the AppSettings key
 * for the server address. That address prefixes every endpoint URL it puts in the page model.
 */
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Servicos.Relatorios;
using System.Web.Configuration;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Components;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no state. Each action builds its own filter, context and service.
    /// </summary>
    public class MapaDeProducaoController : Controller
    {
        /// <summary>
        /// Renders the "Params" view with MapaDeProducaoService.GetParams output plus display
        /// settings and endpoint URLs. Errors are logged and the _404 view is shown instead.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null,
            string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", 
            string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Seeded from the serialized filtros string. Only the company filter is added on
                // top, and no date criterion is forced here.
                var filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

				// Parameters are fetched before the Util flag is set on the next line, so the
				// service call does not depend on this request's flag.
				var _params = (IBaseViewModel)new MapaDeProducaoService(_dbContext, filtro).GetParams();

                // True only for "1" after trimming and lowercasing. It must be set before the
                // AppSettings lookups below read Util.GetRequisicaoInterna.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                _params.id = id;
                _params.width = width;
                _params.height = height;
                _params.firebird = firebird;
                _params.mysql = mysql;
                _params.filtros = filtros;
                _params.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                _params.DashboardTitle = titulo;
                _params.FontColor = fontColor;
                _params.BackgroundColor = backgroundColor;
                _params.Title = "Mapa de Produção";
                _params.Empresas = System.Web.HttpUtility.HtmlDecode(Empresas);
                _params.Position = Position;
                _params.Requisicao = Util.GetRequisicaoInterna;
                // A missing AppSettings key yields null, so each URL falls back to its bare
                // relative path, for example "MapaDeProducao/ExportPdf".
                _params.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "MapaDeProducao/ExportPdf";
                _params.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "MapaDeProducao/LoadVeiculos");
                _params.dados.Add("ViewAddressSetores", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "MapaDeProducao/LoadSetores");
                _params.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "MapaDeProducao/ExportExcel");
                // The page finds each endpoint by these fixed dados keys: vehicles, sectors, Excel
                // export and report data.
                _params.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "MapaDeProducao/GetData");

                return View("Params", _params);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the sector list as JSON, narrowed by the selected macro-sectors when any are
        /// given. Empresas is accepted but not added to the filter.
        /// </summary>
        public JsonResult LoadSetores(string firebird = "", string mysql = "", string Empresas = "", string macroSetores = "")
        {
            try
            {
                var filtro = new Filtro();

                // The filter is added only for a non-empty value. With none, the service runs with
                // an empty filter.
                if (!string.IsNullOrEmpty(macroSetores))
                {
                    // Only the &quot; entity is turned back into a double quote, not full HTML
                    // decoding as used for Empresas. Input like [&quot;A&quot;] becomes ["A"].
                    macroSetores = macroSetores.Replace("&quot;", "\"");
                    filtro.AddFiltro("macroSetores", macroSetores, string.Empty, "lista", "");
                }

                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                // Same three-way choice as the other actions, written as nested conditionals: a
                // comma-stripped mysql value first, then firebird, else "ConnectionEntity".
                DbContext _dbContexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? _contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? _contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new MapaDeProducaoService(_dbContexto, filtro);

                return Json(_service.LoadSetores("todos", ""));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns vehicles as JSON, narrowed by the selected control groups. It has the same shape
        /// as LoadSetores, and Empresas is likewise unused.
        /// </summary>
        public JsonResult LoadVeiculos(string firebird = "", string mysql = "", string Empresas = "", string grupoControle = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(grupoControle))
                {
                    // Restores only &quot; entities, so a JSON-style list of group values arrives
                    // with its quotes intact.
                    grupoControle = grupoControle.Replace("&quot;", "\"");
                    filtro.AddFiltro("grupoControle", grupoControle, string.Empty, "lista", "");
                }

                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                DbContext _dbContexto = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? _contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? _contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");
                
                var _service = new MapaDeProducaoService(_dbContexto, filtro);

                return Json(_service.LoadVeiculos("todos", ""));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the date, group, vehicle and sector criteria, gets the report model from
        /// MapaDeProducaoService.GetData(false), and renders the "Index" partial. A null model
        /// gives an empty response. An exception gives the _404 view.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null,
            string firebird = "", string mysql = "", string titulo = "", string fontColor = "",
            string backgroundColor = "", string Empresas = "", string Position = "",
            string datainicio = "", string datafim = "",
            string grupoControle = "", string veiculos = "", string macroSetores = "", string setores = "",
            string requisicao = "")
        {
            try
            {
                // The value returned here becomes the AppSettings key for ServerAddress and the
                // PDF URL.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel _dados = null;

                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // The date range here always uses the fixed "entre" kind, unlike the consumption
                // report, where the caller picks it.
                filtro.AddFiltro("data", datainicio, datafim, "entre", "");
                filtro.AddFiltro("grupoControle", grupoControle, string.Empty, "lista", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtro.AddFiltro("macroSetores", macroSetores, string.Empty, "lista", "");
                filtro.AddFiltro("setores", setores, string.Empty, "lista", "");

                // Serialized once every criterion is in place, then returned in filtros for the
                // partial.
                var valorFiltros = filtro.ToString();

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new MapaDeProducaoService(_dbContext, filtro);

                // The service receives a width only when one was sent, and before GetData runs.
                if (width.HasValue) _service.setTotalWidth(width.Value);

                _dados = (IBaseViewModel)_service.GetData(false);

                if (_dados != null)
                {
                    _dados.id = id;
                    _dados.width = width;
                    _dados.height = height;
                    _dados.firebird = firebird;
                    _dados.mysql = mysql;
                    // Carries this request's serialized filter, not the raw filtros string that
                    // Index echoes.
                    _dados.filtros = valorFiltros;
                    _dados.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    _dados.DashboardTitle = titulo;
                    _dados.FontColor = fontColor;
                    _dados.BackgroundColor = backgroundColor;
                    _dados.Title = "Mapa de Produção";
                    _dados.Empresas = System.Web.HttpUtility.HtmlDecode(Empresas);
                    _dados.Position = Position;
                    _dados.Requisicao = requisicao;
                    _dados.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "MapaDeProducao/ExportPdf";
                    _dados.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // The Excel URL uses Util.GetRequisicaoInterna, while ServerAddress and
                    // ViewAddress above use the requisicao argument.
                    _dados.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "MapaDeProducao/ExportExcel");

                    return PartialView("Index", _dados);
                }

                // A null model leads to an empty response instead of a view.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Applies the same criteria as GetData plus a "login" equality filter, and returns
        /// MapaDeProducaoService.GenerateExcel output as JSON. requisicao is accepted but not read.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "",
            string Empresas = "",
            string datainicio = "", string datafim = "",
            string grupoControle = "", string veiculos = "", string macroSetores = "", string setores = "",
            string requisicao = "", string login = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtro.AddFiltro("data", datainicio, datafim, "entre", "");
                filtro.AddFiltro("grupoControle", grupoControle, string.Empty, "lista", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtro.AddFiltro("macroSetores", macroSetores, string.Empty, "lista", "");
                filtro.AddFiltro("setores", setores, string.Empty, "lista", "");
                // Added even when login is empty, so the service always receives a "login"
                // criterion.
                filtro.AddFiltro("login", login, string.Empty, "igual", "");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new MapaDeProducaoService(_dbContext, filtro);

                // GET is allowed for the export. On failure the exception is logged and the
                // response is empty.
                return new JsonResult { Data = _service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Same filters as ExportExcel, including login, with MapaDeProducaoService.GeneratePDF
        /// output returned as JSON.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string Empresas = "", string datainicio = "", string datafim = "",
            string grupoControle = "", string veiculos = "", string macroSetores = "", string setores = "",
            string requisicao = "", string login = "")
        {
            try
            {
                var filtro = new Filtro();

				if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtro.AddFiltro("data", datainicio, datafim, "entre", "");
                filtro.AddFiltro("grupoControle", grupoControle, string.Empty, "lista", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtro.AddFiltro("macroSetores", macroSetores, string.Empty, "lista", "");
                filtro.AddFiltro("setores", setores, string.Empty, "lista", "");
                filtro.AddFiltro("login", login, string.Empty, "igual", "");

                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                // Same context choice as elsewhere: MySQL first, Firebird second,
                // "ConnectionEntity" when both are empty or comma-only.
                DbContext _dbContext = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? _contextConfig.ConfigMySql(mysql) : !string.IsNullOrEmpty(firebird.Replace(",", "")) ? _contextConfig.ConfigFirebird(firebird) : new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new MapaDeProducaoService(_dbContext, filtro);

                // The PDF result becomes the JSON Data with GET allowed. Errors give an empty
                // response after logging.
                return new JsonResult { Data = _service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
