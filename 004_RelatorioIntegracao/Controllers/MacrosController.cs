/*
 * Drives the macros report as a multi-step page. Index renders a parameters view whose dados
 * dictionary holds the addresses of the other actions. LoadVeiculos, LoadMacros and
 * LoadFiltrosMacros return the selector contents as JSON, and GetData renders the report itself.
 * ExportPdf and ExportExcel rebuild the query from an encoded filter string. Every action builds
 * its own Filtro from request values and obtains a MacrosService from GetService. View actions
 * answer failures with the error view, while JSON actions log the error and return null.
 */
namespace RelatorioIntegracao.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Mvc;
    using Dashboard.Contexto.Data;
    using Dashboard.Contexto.Models;
    using Dashboard.Dominio;
    using Dashboard.Dominio.Components;
    using Dashboard.Dominio.Interfaces;
    using Dashboard.Dominio.Servicos.Relatorios;
    using Dashboard.Dominio.ViewModel;
    using Infraestrutura.ElmahLog;

    public class MacrosController : Controller
    {
        /// <summary>
        /// The database is picked the same way for every action: a mysql value wins over firebird,
        /// a value made only of commas counts as absent, and with neither the "ConnectionEntity"
        /// connection is used. The one context goes to all eight repositories and to the service,
        /// so they share a single connection and change tracker.
        /// </summary>
        public MacrosService GetService(string mysql, string firebird, IFiltro filtro)
        {
            try
            {
                DbContext context;
                var contextConfigService = new ContextConfigService();

                var hasMysql = !string.IsNullOrEmpty(mysql.Replace(",", ""));
                var hasFirebird = !string.IsNullOrEmpty(firebird.Replace(",", ""));

                if (hasMysql)
                {
                    context = contextConfigService.ConfigMySql(mysql);
                }
                else if (hasFirebird)
                {
                    context = contextConfigService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                return new MacrosService(
                    new Repository<TabelasRepositorio>(context),
                    new Repository<Motoristas>(context),
                    new Repository<Coletores>(context),
                    new Repository<SetoresRealizados>(context),
                    new Repository<Configuracoes>(context),
                    new Repository<Operacoes>(context),
                    new Repository<GruposControleVeiculos>(context),
                    new Repository<VinculacaoUsuarioGiseyes>(context),
                    filtro, context);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure the error is logged and null is returned, so the caller throws on its
                // first use of the service and its own catch block logs that too.
                return null;
            }
        }

        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                var filter = new Filtro(filtros);

                // Empresas arrives with HTML-encoded quotes, and the replacement turns
                // [&quot;1&quot;] into ["1"] before it becomes a "lista" filter.
                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                // A non-empty id stops here with an empty JSON response: Empresas has already been
                // parsed, but no database work has started.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // Adds the "hoje" date condition with empty bounds, so GetParams works with that
                // operator rather than with a supplied range.
                filter.AddFiltro("data", "", "", "hoje", "");

                var service = GetService(mysql, firebird, filter);

                IBaseViewModel modelView = (IBaseViewModel)service.GetParams();

                // The flag is set only after GetService and GetParams have run, just before the
                // AppSettings reads, so it governs the addresses below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                modelView.id = id;
                modelView.width = width;
                modelView.height = height;
                modelView.firebird = firebird;
                modelView.mysql = mysql;
                modelView.Empresas = Empresas;
                modelView.filtros = filtros;
                modelView.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportPdf";
                // The Add calls that follow give the Params page the addresses of LoadVeiculos,
                // LoadMacros, LoadFiltrosMacros, GetData and ExportExcel. They require dados to be
                // a Dictionary<string, object> without those keys. Otherwise the cast throws
                // InvalidCastException or a repeated key throws ArgumentException, and either one
                // ends in the error view.
                modelView.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                ((Dictionary<string, object>)modelView.dados).Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/LoadVeiculos");
                ((Dictionary<string, object>)modelView.dados).Add("ViewAddressMacro", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/LoadMacros");
                ((Dictionary<string, object>)modelView.dados).Add("ViewAddressFiltrosMacro", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/LoadFiltrosMacros");
                ((Dictionary<string, object>)modelView.dados).Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/GetData");
                ((Dictionary<string, object>)modelView.dados).Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportExcel");

                return View("Params", modelView);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// The picked macros string is passed through unchanged as a "selecionar" filter, and the
        /// service's filter options come back as JSON.
        /// </summary>
        public JsonResult LoadFiltrosMacros(string firebird = "", string mysql = "", string macros = "")
        {
            try
            {
                var filtro = new Filtro();

                filtro.AddFiltro("macros", macros, string.Empty, "selecionar", "");

                MacrosService ms = GetService(mysql, firebird, filtro);

                return Json(ms.LoadFiltrosMacros(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // When an action returns null, MVC sends an empty result, so the page receives no
                // data instead of an error page.
                return null;
            }

        }

        /// <summary>
        /// Both end days are covered in full: dataInicio X and dataFim Y become "X 00:00:00" and "Y
        /// 23:59:59". An empty date still gets its time suffix.
        /// </summary>
        public JsonResult LoadMacros(string firebird = "", string mysql = "", string dataInicio = "", string dataFim = "", string veiculos = "")
        {
            try
            {
                var filtro = new Filtro();

                filtro.AddFiltro("dataSetores", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "selecionar", "");

                MacrosService ms = GetService(mysql, firebird, filtro);

                return Json(ms.LoadMacros(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }

        }

        /// <summary>
        /// Each company, operation, control group and macro sector list is added only when
        /// non-empty, after its &amp;quot; entities become quotes. The date range is added as
        /// given, without the time suffixes LoadMacros uses. codigoUsuarioDashboard is 0 when not
        /// sent.
        /// </summary>
        public JsonResult LoadVeiculos(string firebird = "", string mysql = "", string Empresas = "", string operacoes = "", string dataInicio = "", string dataFim = "", string grupodecontrole = "", string macrosetor = "", int codigoUsuarioDashboard = 0)
        {
            try
            {
                var filter = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                filter.AddFiltro("data", dataInicio, dataFim, "entre", "");

                if (!string.IsNullOrEmpty(operacoes))
                {
                    operacoes = operacoes.Replace("&quot;", "\"");
                    filter.AddFiltro("operacoes", operacoes, string.Empty, "lista", "");
                }

                if (!string.IsNullOrEmpty(grupodecontrole))
                {
                    grupodecontrole = grupodecontrole.Replace("&quot;", "\"");
                    filter.AddFiltro("grupodecontrole", grupodecontrole, string.Empty, "lista", "");
                }

                if (!string.IsNullOrEmpty(macrosetor))
                {
                    macrosetor = macrosetor.Replace("&quot;", "\"");
                    filter.AddFiltro("macrosetor", macrosetor, string.Empty, "lista", "");
                }

                MacrosService ms = GetService(mysql, firebird, filter);

                return Json(ms.LoadVeiculos(codigoUsuarioDashboard), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }

        }

        /// <summary>
        /// The filter is built from the chosen period, macros and macro filters rather than from a
        /// posted filtros string, and the result is rendered with the Index view.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string dataInicio = "", string dataFim = "", string macros = "", string FiltrosMacros = "")
        {
            try
            {

                var filter = new Filtro();

                filter.AddFiltro("dataSetores", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre", "");
                filter.AddFiltro("macros", macros, string.Empty, "selecionar", "");
                filter.AddFiltro("filtroMacros", FiltrosMacros, string.Empty, "selecionar", "");

                if (!filter.ContemValores())
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                MacrosService macrosService = GetService(mysql, firebird, filter);

                IBaseViewModel modelView = (IBaseViewModel)macrosService.GetData(false);

                modelView.id = id;
                modelView.width = width;
                modelView.height = height;
                modelView.firebird = firebird;
                modelView.mysql = mysql;
                // Stores the serialized filter in the model. ExportPdf and ExportExcel rebuild a
                // Filtro from a string of this kind.
                modelView.filtros = filter.ToString();
                modelView.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportPdf";
                modelView.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                ((Dictionary<string, object>)modelView.dados).Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportExcel");

                return View("Index", modelView);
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

                // The string is URL-decoded first and HTML-decoded second, so %26quot%3B becomes
                // &quot; and then a double quote before Filtro parses it.
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                MacrosService macrosService = GetService(mysql, firebird, filter);

                return new JsonResult { Data = macrosService.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // Uses the same decoding and database choice as ExportPdf; only the generated
                // output differs.
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                MacrosService macrosService = GetService(mysql, firebird, filter);

                return new JsonResult { Data = macrosService.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

    }
}
