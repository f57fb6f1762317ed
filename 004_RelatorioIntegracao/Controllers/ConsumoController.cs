/*
 * Two kinds of request serve the consumption report (chart title "RPM x Tempo"). Index builds a
 * parameter page. GetData returns the report partial. The JSON actions feed dropdowns and produce
 * Excel and PDF exports. Every action follows the same path: it packs its query-string arguments
 * into a Filtro, picks a DbContext (MySQL first, then Firebird, then the "ConnectionEntity"
 * connection), builds a ConsumoService over both, and returns what the service produces. Index
 * stores the internal-request flag on Util and then reads it back to choose which AppSettings key
 * supplies the server address. That address prefixes the URLs the page calls next.
 */
using System;
using System.Collections.Generic;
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
    /// Each action builds its own filter, context and service. Nothing is kept in the controller
    /// between requests.
    /// </summary>
    public class ConsumoController : Controller
    {
        /// <summary>
        /// Renders the "Params" view. The parameter model comes from ConsumoService.GetParams,
        /// filled with display settings and the endpoint URLs the page calls later. Any exception
        /// is logged and the _404 error view is shown instead.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, 
            string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Index seeds the filter from the serialized filtros string. The other actions
                // start from an empty Filtro and add each criterion separately.
                var filtro = new Filtro(filtros);

                // Company filter is added only when a value was sent. HtmlDecode turns HTML
                // entities back into characters, so an encoded list arrives in its literal form.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // A "data" criterion of kind "mes" is always added here, with empty bounds, before
                // the service builds the parameters.
                filtro.AddFiltro("data", string.Empty, string.Empty, "mes", "");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                // Replace strips commas before the emptiness test, so a value made only of commas,
                // such as ",,", counts as absent and falls through. MySQL wins when both are set.
                // With neither, the named "ConnectionEntity" connection is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                // The cast to IBaseViewModel lets the common display fields below be set. If the
                // result does not implement it, the InvalidCastException goes to the catch block.
                var _params = (IBaseViewModel)new Dashboard.Dominio.Servicos.Relatorios.ConsumoService(_dbContext, filtro).GetParams();

                // Only "1" sets the flag, after trimming and lowercasing. " 1 " also counts, while
                // "true" or an empty string gives false. This must run before
                // Util.GetRequisicaoInterna is read in the lines below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                _params.id = id;
                _params.width = width;
                _params.height = height;
                _params.firebird = firebird;
                _params.mysql = mysql;
                _params.filtros = filtros;
                // Util.GetRequisicaoInterna is used as an AppSettings key. A missing key yields
                // null, and the URLs below then become bare relative paths: null +
                // "Consumo/ExportPdf" concatenates to "Consumo/ExportPdf".
                _params.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                _params.DashboardTitle = titulo;
                _params.FontColor = fontColor;
                _params.BackgroundColor = backgroundColor;
                _params.Title = "RPM x Tempo";
                // Stored decoded, so the view holds the same text that went into the company
                // filter.
                _params.Empresas = System.Web.HttpUtility.HtmlDecode(Empresas);
                _params.Position = Position;
                _params.Requisicao = Util.GetRequisicaoInterna;
                // The PDF export URL goes in ViewAddress. The remaining endpoint URLs go in the
                // dados collection under fixed keys, which the page looks up by name.
                _params.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/ExportPdf";
                _params.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/ExportExcel");
                _params.dados.Add("ViewAddresAgrupamento", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/LoadAgrupamento");
                _params.dados.Add("ViewAddresSubTipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/LoadSubTipo");
                _params.dados.Add("ViewAddresSubTipoVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/LoadSubTipoVeiculos");
                _params.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/GetData");

                // Rendered as the "Params" view, not the default Index view.
                return View("Params", _params);
            }
            catch (Exception ex)
            {
                // Errors are logged and the page still gets a normal view response, the _404 error
                // view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
        
        /// <summary>
        /// Returns grouping options for the selected type, period, hours and weekdays as JSON from
        /// ConsumoService.LoadAgrupamento. The result is cast to Dictionary&lt;string, object&gt;,
        /// so any other return type goes to the catch block.
        /// </summary>
        public JsonResult LoadAgrupamento(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "",
            string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "")
        {
            try
            {
                var retorno = new Dictionary<string, object>();

                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // These filters pass null as the second value, while GetData and the exports pass
                // string.Empty for the same criteria.
                filtro.AddFiltro("tipo", tipo, null, "igual", "");
                filtro.AddFiltro("agrupamento", agrupamento, null, "igual", "");
                // The date criterion takes its comparison kind from tipodata, supplied by the
                // caller, instead of a fixed kind.
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                // Same context choice as Index: MySQL, then Firebird, then "ConnectionEntity". A
                // comma-only value counts as empty.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new ConsumoService(_dbContext, filtro);
                retorno = (Dictionary<string, object>)_service.LoadAgrupamento();


                // AllowGet lets MVC serialize the JSON for GET requests. Without it, JsonResult
                // refuses them.
                return Json(retorno, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning null from an MVC action produces an empty response, so a failure
                // reaches the client as an empty body, with the error only in the log.
                return null;
            }
        }
        
        /// <summary>
        /// Builds the full filter set from the page's fields, asks ConsumoService.GetData(false)
        /// for the report model, and renders the "Index" partial with it. A null model gives an
        /// empty response. An exception gives the _404 view.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, 
            string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",
            string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string horainicio = "", string horafim = "",
            string diaSemana = "", string agrupamento = "", string requisicao = "", float? variacao = null, string tpVariacao = "", float?media = null, string tpMedia = "",
            string subtipo1 = "", string subtipo2 = "", string subtipo3 = "")
        {
            try
            {
                // The returned value replaces requisicao and is then used as the AppSettings key
                // for the server and PDF addresses below.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel _dados = null;

                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtro.AddFiltro("tipo", tipo, string.Empty, "igual", "");
                filtro.AddFiltro("agrupamento", agrupamento, string.Empty, "igual", "");
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "");
                filtro.AddFiltro("subtipo1", subtipo1, string.Empty, "lista", "");
                filtro.AddFiltro("subtipo2", subtipo2, string.Empty, "lista", "");
                filtro.AddFiltro("subtipo3", subtipo3, string.Empty, "lista", "");
                // Nullable<float>.ToString() returns an empty string when no value was sent. A
                // missing variacao or media therefore reaches the filter as "", with the
                // comparison kind from tpVariacao or tpMedia.
                filtro.AddFiltro("variacao", variacao.ToString(), string.Empty, tpVariacao, "");
                filtro.AddFiltro("media", media.ToString(), string.Empty, tpMedia, "");

                // Serialized after every criterion is added and before the service runs. It is
                // returned in filtros so the partial carries the filter state of this request.
                var valorFiltros = filtro.ToString();

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new ConsumoService(_dbContext, filtro);

                // Width is passed to the service only when the caller sent one, and it is set
                // before GetData runs.
                if (width.HasValue) _service.setTotalWidth(width.Value);

                // The false argument is passed unchanged. The cast to IBaseViewModel allows the
                // display fields below to be set.
                _dados = (IBaseViewModel)_service.GetData(false);

                // Display fields are copied only onto a non-null model. With null, the method
                // falls through to return null.
                if (_dados != null)
                {
                    _dados.id = id;
                    _dados.width = width;
                    _dados.height = height;
                    _dados.firebird = firebird;
                    _dados.mysql = mysql;
                    // Unlike Index, which echoes the incoming filtros string, this holds the text
                    // produced by this request's Filtro.
                    _dados.filtros = valorFiltros;
                    _dados.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    _dados.DashboardTitle = titulo;
                    _dados.FontColor = fontColor;
                    _dados.BackgroundColor = backgroundColor;
                    _dados.Title = "RPM x Tempo";
                    _dados.Empresas = System.Web.HttpUtility.HtmlDecode(Empresas);
                    _dados.Position = Position;
                    _dados.Requisicao = requisicao;
                    // Address built from the requisicao key. A missing key leaves just
                    // "Consumo/ExportPdf".
                    _dados.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "Consumo/ExportPdf";
                    _dados.ServerAddress = WebConfigurationManager.AppSettings[requisicao];                  
                    // This key comes from Util.GetRequisicaoInterna, the value last set by Index,
                    // not from the requisicao argument used for the addresses above.
                    _dados.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/ExportExcel");
            
                    return PartialView("Index", _dados);
                }

                // No report model: MVC sends an empty response for the partial request.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns subtype options as JSON, filtered by the current selections plus an optional
        /// subtype list.
        /// </summary>
        public JsonResult LoadSubTipo(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "",
            string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string subtipo = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtro.AddFiltro("tipo", tipo, null, "igual", "");
                filtro.AddFiltro("agrupamento", agrupamento, null, "igual", "");
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");
                // A single "subtipo" criterion, while GetData and the exports use subtipo1 to
                // subtipo3.
                filtro.AddFiltro("subtipo", subtipo, string.Empty, "lista", "");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new ConsumoService(_dbContext, filtro);

                // The service result is serialized as-is, with no cast, so any return type is
                // accepted.
                var _retorno = _service.LoadSubTipo();

                return Json(_retorno, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Same filter and context steps as LoadSubTipo. Only the service call differs:
        /// LoadSubTipoVeiculos.
        /// </summary>
        public JsonResult LoadSubTipoVeiculos(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "",
           string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string subtipo = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtro.AddFiltro("tipo", tipo, null, "igual", "");
                filtro.AddFiltro("agrupamento", agrupamento, null, "igual", "");
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");
                filtro.AddFiltro("subtipo", subtipo, string.Empty, "lista", "");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new ConsumoService(_dbContext, filtro);

                // Serialized directly, with GET allowed. Failures are logged and yield an empty
                // response.
                var _retorno = _service.LoadSubTipoVeiculos();

                return Json(_retorno, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the same criteria as GetData and returns ConsumoService.GenerateExcel output
        /// wrapped in JSON. The requisicao argument is accepted but not read here.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", 
            string tipo = "", string datainicio = "", string datafim = "",
            string tipodata = "", string horainicio = "", string horafim = "",
            string diaSemana = "", string agrupamento = "", 
            string requisicao = "",
            float? variacao = null, string tpVariacao = "", 
            float? media = null, string tpMedia = "",
            string subtipo1 = "", string subtipo2 = "", string subtipo3 = "",
            string Empresas = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // Here the fifth argument carries a readable label ("Tipo", "Data", "Variação" and
                // so on), while GetData and ExportPdf pass an empty string for the same criteria.
                filtro.AddFiltro("tipo", tipo, string.Empty, "igual", "Tipo");
                filtro.AddFiltro("agrupamento", agrupamento, string.Empty, "igual", "Agrupamento");
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "Data");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "Dia Semana");
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "Hora");

                filtro.AddFiltro("subtipo1", subtipo1, string.Empty, "lista", "SubTipo1");

                filtro.AddFiltro("subtipo2", subtipo2, string.Empty, "lista", "SubTipo2");

                filtro.AddFiltro("subtipo3", subtipo3, string.Empty, "lista", "SubTipo3");

                // A null variacao or media becomes "" through Nullable.ToString, as in GetData.
                filtro.AddFiltro("variacao", variacao.ToString(), string.Empty, tpVariacao, "Variação");

                filtro.AddFiltro("media", media.ToString(), string.Empty, tpMedia, "Média");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new ConsumoService(_dbContext, filtro);

                // An explicit JsonResult with AllowGet, equivalent to Json(..., AllowGet). The
                // service result becomes the JSON body.
                return new JsonResult { Data = _service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }



        /// <summary>
        /// Mirrors ExportExcel's filters without labels and returns ConsumoService.GeneratePDF
        /// output as JSON. The requisicao argument is not read.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "",
            string tipo = "", string datainicio = "", string datafim = "",
            string tipodata = "", string horainicio = "", string horafim = "",
            string diaSemana = "", string agrupamento = "",
            string requisicao = "",
            float? variacao = null, string tpVariacao = "",
            float? media = null, string tpMedia = "",
            string subtipo1 = "", string subtipo2 = "", string subtipo3 = "",
            string Empresas = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // The criteria and their order match GetData exactly, so the export is built from
                // the same filter set as the displayed report.
                filtro.AddFiltro("tipo", tipo, string.Empty, "igual", "");
                filtro.AddFiltro("agrupamento", agrupamento, string.Empty, "igual", "");
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "");
                filtro.AddFiltro("subtipo1", subtipo1, string.Empty, "lista", "");
                filtro.AddFiltro("subtipo2", subtipo2, string.Empty, "lista", "");
                filtro.AddFiltro("subtipo3", subtipo3, string.Empty, "lista", "");
                filtro.AddFiltro("variacao", variacao.ToString(), string.Empty, tpVariacao, "");
                filtro.AddFiltro("media", media.ToString(), string.Empty, tpMedia, "");

                DbContext _dbContext;
                var _contextConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _dbContext = _contextConfig.ConfigFirebird(firebird);
                else
                    _dbContext = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var _service = new ConsumoService(_dbContext, filtro);

                // The generated PDF result is sent as the JSON Data. An exception is logged and
                // gives an empty response.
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
