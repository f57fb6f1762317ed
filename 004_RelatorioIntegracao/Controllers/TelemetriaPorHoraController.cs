/*
 * Builds an hourly telemetry report over ASP.NET MVC. Index renders a parameter page, GetData
 * renders the report itself, ExportPdf and ExportExcel return generated files as JSON, and the
 * Load actions return JSON lists for the page's selectors. Every action follows the same path:
 * gather request values into a Filtro, pick a DbContext (MySQL, then Firebird, then the
 * "ConnectionEntity" connection), build a TelemetriaPorHoraService with only the repositories that
 * action needs, and call one service method. Callback URLs are formed by appending
 * "TelemetriaPorHora/<Action>" to an appSettings entry whose key comes from requisicao or from
 * Util's request-kind setting, which Index writes.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no fields, so actions share nothing through the instance. Each request builds its own
    /// DbContext and service, and every repository in one action wraps that same context.
    /// </summary>
    public class TelemetriaPorHoraController : Controller
    {
        /// <summary>
        /// Returns the "Params" view. Its model comes from the service's GetParams, and its dados
        /// dictionary carries the callback addresses for GetData, LoadSubtipo, LoadTipo,
        /// ExportExcel, LoadVinculacao, LoadSubtipoVinculacao and LoadOperacaoGrupoMacro, with the
        /// PDF export address in ViewAddress. The starting filter is parsed from the raw filtros
        /// string as received, plus any empresas list.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // A non-empty id ends the request at once with a JSON null body and never touches
                // the database.
                if (!String.IsNullOrEmpty(id))
                {
                    return Json(null, JsonRequestBehavior.AllowGet);
                }
                Filtro filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Encoded quotes are turned back into real quote characters before the list is
                    // added, so &quot;3&quot; becomes "3" with literal quotes.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                // Commas are removed only for this emptiness test, and the original string is
                // passed on unchanged. A mysql value of "," or ",,," counts as empty and falls
                // through to the Firebird check, which works the same way.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    // Used when neither mysql nor firebird holds anything but commas;
                    // "ConnectionEntity" is handed to the ContextEntity constructor as the
                    // connection to use.
                    dbContext = new ContextEntity("ConnectionEntity");
                }

                // This constructor takes only the Operacoes, TelemetriaHro and
                // ConfiguracoesTelemetria repositories, which is all the parameter page needs. If
                // GetParams returns an object that does not implement IBaseViewModel, the cast
                // throws and the catch below renders the error view.
                TelemetriaPorHoraService telemetriaPorHoraService = new TelemetriaPorHoraService(new Repository<Operacoes>(dbContext),new Repository<TelemetriaHro>(dbContext),new Repository<ConfiguracoesTelemetria>(dbContext), filtro);
                IBaseViewModel model = (IBaseViewModel)telemetriaPorHoraService.GetParams();

                // Must run before the AppSettings lookups below, because Util.GetRequisicaoInterna
                // supplies their key. Only "1" counts as true after trimming and lower-casing, so
                // " 1 " is true, while "true", "yes" or an empty string are false.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                // AppSettings returns null for a missing key. C# string concatenation treats null
                // as empty, so the addresses below would then be bare relative paths such as
                // "TelemetriaPorHora/ExportPdf".
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Telemetria Por Hora";
                model.Empresas = Empresas;
                model.Position = Position;
                model.Requisicao = Util.GetRequisicaoInterna;
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/ExportPdf";

                // The dados keys are spelled exactly as the view reads them, including the
                // "ViewAddres" prefixes, so renaming one here breaks that lookup.
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/GetData");
                model.dados.Add("ViewAddresSubtipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadSubtipo");
                model.dados.Add("ViewAddresTipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadTipo");
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/ExportExcel");
                model.dados.Add("ViewAddresVinculacao", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadVinculacao");
                model.dados.Add("ViewAddresSubtipoVinculo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadSubtipoVinculacao");
                model.dados.Add("ViewAddresCarregaOperacao", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadOperacaoGrupoMacro");
                return View("Params", model);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Renders the report body. Unlike Index, it builds a fresh Filtro from individual request
        /// values rather than from a filtros string. It then serializes that filter onto the model,
        /// so the export actions can later rebuild the same criteria from it. It returns the
        /// "Index" partial view, or null when the service produces no model.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", int page = 0, string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "", string subTipo = "", string operacaoPagina = "", string tipo_relatorio = "", bool ranking_sintetico = false, bool pontos = false, string km_corte = "", string requisicao = "", bool agrupado = false, string tipoFiltro = "", string grupo = "")
        {
            try
            {
                // The value returned by Util.RequisicaoValida replaces requisicao and becomes the
                // appSettings key for the export and server addresses below.
                requisicao = Util.RequisicaoValida(requisicao);

                Filtro filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here encoded quotes are removed entirely rather than turned into quote
                    // characters, so &quot;3&quot; becomes 3.
                    Empresas = Empresas.Replace("&quot;", "");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // The date filter uses both value slots as bounds, with horaInicial as the first
                // and horaFinal as the second. The single-value filters below pass null as their
                // second value.
                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("operacao", operacao, null, "igual");
                filtro.AddFiltro("tipo", tipo, null, "igual");
                filtro.AddFiltro("subTipo", subTipo, null, "lista");
                // operacaoPagina is left out of the filter whenever the synthetic ranking is
                // requested.
                if (!ranking_sintetico)
                {
                    filtro.AddFiltro("operacaoPagina", operacaoPagina, null, "igual");
                }
                filtro.AddFiltro("tipo_relatorio", tipo_relatorio, null, "igual");
                // Booleans are stored as bool.ToString() text, "True" or "False". ExportPdf and
                // ExportExcel read ranking_sintetico back from this text through
                // Convert.ToBoolean.
                filtro.AddFiltro("ranking_sintetico", ranking_sintetico.ToString(), null, "igual");
                filtro.AddFiltro("km_corte", km_corte, null, "maior");
                filtro.AddFiltro("pontos", pontos.ToString(), null, "igual");
                filtro.AddFiltro("tipoFiltro", tipoFiltro, null, "igual");
                filtro.AddFiltro("grupos", grupo, null, "lista");

                // The filter is captured as a string after every AddFiltro call, so the string
                // includes the empresas, date and flag entries; it is placed on the model as
                // filtros.
                string stringFiltros = filtro.ToString();
                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }
                // In Entity Framework 6, Database.Log receives the SQL the context generates. A
                // no-op delegate discards that output for this context.
                dbContext.Database.Log = s => { };
                
                // This is the 22-repository constructor: eight Telemetria sets, eight matching
                // Alarmes sets, then the link, operation, vehicle, driver, grouping and
                // alarm-description sets. ExportPdf and ExportExcel pass the same list in the same
                // order, and all of them share one context.
                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<TelemetriaHro>(dbContext), new Repository<TelemetriaHroa1>(dbContext), new Repository<TelemetriaHroa2>(dbContext), new Repository<TelemetriaHrom>(dbContext), new Repository<TelemetriaRo>(dbContext), new Repository<TelemetriaRoa1>(dbContext), new Repository<TelemetriaRoa2>(dbContext), new Repository<TelemetriaRom>(dbContext), new Repository<AlarmesHroTelemetria>(dbContext), new Repository<AlarmesHroa1Telemetria>(dbContext), new Repository<AlarmesHroa2Telemetria>(dbContext), new Repository<AlarmesHromTelemetria>(dbContext), new Repository<AlarmesRoTelemetria>(dbContext), new Repository<AlarmesRoa1Telemetria>(dbContext), new Repository<AlarmesRoa2Telemetria>(dbContext), new Repository<AlarmesRomTelemetria>(dbContext), new Repository<OperacoesVinculacoesTabelas>(dbContext), new Repository<Operacoes>(dbContext), new Repository<Veiculos>(dbContext), new Repository<Motoristas>(dbContext), new Repository<Agrupamento>(dbContext), new Repository<DescricaoAlarmesOperacao>(dbContext), filtro);

                // Width reaches the service only when supplied; otherwise the service keeps
                // whatever total width it already has. The paging and flag values are assigned
                // before GetData(false) is called so they are in place when it runs.
                if (width.HasValue) service.setTotalWidth(width.Value);
                service.page = page;
                service.ranking_sintetico = ranking_sintetico;
                service.pontos = pontos;
                service.agrupado = agrupado;

                // A null result casts to a null model without error and leads to the return null
                // below, which MVC sends as an empty response.
                IBaseViewModel model = (IBaseViewModel)service.GetData(false);
                if (model != null)
                {
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    // The model carries the serialized filter built above, not any filtros string
                    // from the request, because GetData accepts no such parameter.
                    model.filtros = stringFiltros;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Telemetria Por Hora";
                    model.Empresas = Empresas;
                    model.Position = Position;
                    model.Requisicao = requisicao;
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "TelemetriaPorHora/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // The Excel and PDF export addresses use the validated requisicao as their
                    // appSettings key.
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "TelemetriaPorHora/ExportExcel");

                    // This address is keyed by Util.GetRequisicaoInterna, which holds whatever was
                    // last assigned to it (in this controller, by Index), not by requisicao.
                    model.dados.Add("ViewAddresCarregaOperacao", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadOperacaoGrupoMacro");

                    // tipo_relatorio goes into dados as well as into the filter, so the view can
                    // read it directly.
                    model.dados.Add("tipo_relatorio", tipo_relatorio);

                    // Rendered as a partial of the "Index" view, so no layout page wraps the
                    // report markup.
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

        /// <summary>
        /// Rebuilds the report criteria from a filtros string, such as the one GetData placed on
        /// its model, and returns the service's PDF result as JSON. On any failure it logs the
        /// error and returns null, which reaches the client as an empty response rather than a JSON
        /// body.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", bool pontos = false, int? orderBy = null, bool orderType = true, string requisicao = "", bool agrupado = false)
        {
            try
            {
                // The string is URL-decoded first and HTML-decoded second, so "%26quot%3B" becomes
                // "&quot;" and then a literal quote before Filtro parses it.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", ""), string.Empty, "lista");
                }
                // pontos comes from the request parameter and is added to the decoded filter, in
                // addition to being assigned to the service below.
                filtro.AddFiltro("pontos", pontos.ToString(), null, "igual");

                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }

                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<TelemetriaHro>(dbContext), new Repository<TelemetriaHroa1>(dbContext), new Repository<TelemetriaHroa2>(dbContext), new Repository<TelemetriaHrom>(dbContext), new Repository<TelemetriaRo>(dbContext), new Repository<TelemetriaRoa1>(dbContext), new Repository<TelemetriaRoa2>(dbContext), new Repository<TelemetriaRom>(dbContext), new Repository<AlarmesHroTelemetria>(dbContext), new Repository<AlarmesHroa1Telemetria>(dbContext), new Repository<AlarmesHroa2Telemetria>(dbContext), new Repository<AlarmesHromTelemetria>(dbContext), new Repository<AlarmesRoTelemetria>(dbContext), new Repository<AlarmesRoa1Telemetria>(dbContext), new Repository<AlarmesRoa2Telemetria>(dbContext), new Repository<AlarmesRomTelemetria>(dbContext), new Repository<OperacoesVinculacoesTabelas>(dbContext), new Repository<Operacoes>(dbContext), new Repository<Veiculos>(dbContext), new Repository<Motoristas>(dbContext), new Repository<Agrupamento>(dbContext), new Repository<DescricaoAlarmesOperacao>(dbContext), filtro);

                // Unlike GetData, the export hands requisicao to the service as-is, without
                // passing it through Util.RequisicaoValida.
                service.Requisicao = requisicao;
                // The flag is read from the filter text rather than from a parameter. "True" or
                // "False", as GetData wrote it, parse back to a bool; text Convert.ToBoolean
                // cannot parse throws, and the catch below then returns null.
                service.ranking_sintetico = Convert.ToBoolean(filtro.PegarValorCampo("ranking_sintetico"));
                service.pontos = pontos;
                service.agrupado = agrupado;
                // orderBy may stay null, and orderType defaults to true when the request omits it.
                service.orderBy = orderBy;
                service.orderType = orderType;
                // AllowGet is needed because MVC refuses to serve a JsonResult on a GET request
                // without it.
                return Json(service.GeneratePDF(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Follows the same path as ExportPdf: decode filtros, add empresas and pontos, choose the
        /// context, and build the 22-repository service. It sets no agrupado or ordering values
        /// before calling GenerateExcel.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", bool pontos = false, string requisicao = "")
        {
            try
            {
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", ""), string.Empty, "lista");
                }
                filtro.AddFiltro("pontos", pontos.ToString(), null, "igual");                

                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }

                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<TelemetriaHro>(dbContext), new Repository<TelemetriaHroa1>(dbContext), new Repository<TelemetriaHroa2>(dbContext), new Repository<TelemetriaHrom>(dbContext), new Repository<TelemetriaRo>(dbContext), new Repository<TelemetriaRoa1>(dbContext), new Repository<TelemetriaRoa2>(dbContext), new Repository<TelemetriaRom>(dbContext), new Repository<AlarmesHroTelemetria>(dbContext), new Repository<AlarmesHroa1Telemetria>(dbContext), new Repository<AlarmesHroa2Telemetria>(dbContext), new Repository<AlarmesHromTelemetria>(dbContext), new Repository<AlarmesRoTelemetria>(dbContext), new Repository<AlarmesRoa1Telemetria>(dbContext), new Repository<AlarmesRoa2Telemetria>(dbContext), new Repository<AlarmesRomTelemetria>(dbContext), new Repository<OperacoesVinculacoesTabelas>(dbContext), new Repository<Operacoes>(dbContext), new Repository<Veiculos>(dbContext), new Repository<Motoristas>(dbContext), new Repository<Agrupamento>(dbContext), new Repository<DescricaoAlarmesOperacao>(dbContext), filtro);

                // Read back from the decoded filter in the same way as in ExportPdf, so the same
                // "True"/"False" parsing rule applies.
                service.ranking_sintetico = Convert.ToBoolean(filtro.PegarValorCampo("ranking_sintetico"));
                service.pontos = pontos;
                service.Requisicao = requisicao;

                return Json(service.GenerateExcel(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Uses a service built around a single VinculacoesRegistros repository. grupo and macro
        /// enter the filter with the "selecionar" operator, and the same values, with tipo, are
        /// also passed straight to LoadOperacaoGrupoMacro.
        /// </summary>
        public JsonResult LoadOperacaoGrupoMacro(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string grupo = "", string macro = "", string horaInicial = "", string horaFinal = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // In the lookup actions, encoded quotes become real quote characters, matching
                    // Index rather than GetData and the exports.
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                // The date range is bounded by horaInicial and horaFinal, as in GetData.
                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("tipo", tipo, null, "igual");
                filtro.AddFiltro("grupo", grupo, null, "selecionar");
                filtro.AddFiltro("macro", macro, null, "selecionar");

                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }
                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<VinculacoesRegistros>(dbContext), filtro);

                return Json(service.LoadOperacaoGrupoMacro(tipo, grupo, macro), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Filters only by empresas and tipo and queries a service holding just the
        /// VinculacoesRegistros repository.
        /// </summary>
        public JsonResult LoadVinculacao(string firebird = "", string mysql = "", string Empresas = "", string tipo = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("tipo", tipo, null, "igual");

                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }
                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<VinculacoesRegistros>(dbContext), filtro);

                return Json(service.LoadVinculacoesRegistros(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Calls the same service method, LoadSubtipo, as the LoadSubtipo action. What differs is
        /// the filter, which adds vinculoPai as a list, and the constructor overload, which
        /// supplies VinculacoesRegistros and Motoristas alongside the four TelemetriaHro sets.
        /// </summary>
        public JsonResult LoadSubtipoVinculacao(string firebird = "", string mysql = "", string Empresas = "", string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "", string vinculoPai = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("operacao", operacao, null, "igual");
                filtro.AddFiltro("tipo", tipo, null, "igual");
                // vinculoPai uses the "lista" operator, like empresas and subTipo elsewhere, so it
                // is handed to Filtro as a list value.
                filtro.AddFiltro("vinculoPai", vinculoPai, null, "lista");


                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }
                // The repositories passed here are what separate this lookup from LoadSubtipo,
                // since both then call service.LoadSubtipo().
                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<TelemetriaHro>(dbContext), new Repository<TelemetriaHroa1>(dbContext), new Repository<TelemetriaHroa2>(dbContext), new Repository<TelemetriaHrom>(dbContext), new Repository<VinculacoesRegistros>(dbContext), new Repository<Motoristas>(dbContext), filtro);

                return Json(service.LoadSubtipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Returns subtype options filtered by empresas, date range, operation and type. Its
        /// service overload supplies Veiculos, Motoristas and Agrupamento in place of the link
        /// repository used by LoadSubtipoVinculacao.
        /// </summary>
        public JsonResult LoadSubtipo(string firebird = "", string mysql = "", string Empresas = "", string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("operacao", operacao, null, "igual");
                filtro.AddFiltro("tipo", tipo, null, "igual");

                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }
                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<TelemetriaHro>(dbContext), new Repository<TelemetriaHroa1>(dbContext), new Repository<TelemetriaHroa2>(dbContext), new Repository<TelemetriaHrom>(dbContext), new Repository<Veiculos>(dbContext), new Repository<Motoristas>(dbContext), new Repository<Agrupamento>(dbContext), filtro);

                return Json(service.LoadSubtipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the type options for one operation. It is the only lookup whose service receives
        /// just the Operacoes repository and whose filter has no date range.
        /// </summary>
        public JsonResult LoadTipo(string firebird = "", string mysql = "", string Empresas = "", string operacao = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("operacao", operacao, null, "igual");

                System.Data.Entity.DbContext dbContext;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    dbContext = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    dbContext = new ContextEntity("ConnectionEntity");
                }
                TelemetriaPorHoraService service = new TelemetriaPorHoraService(new Repository<Operacoes>(dbContext), filtro);

                return Json(service.LoadTipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
    }
}
