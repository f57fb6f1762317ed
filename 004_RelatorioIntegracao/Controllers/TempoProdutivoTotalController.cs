/*
 * Six MVC controllers each serve one dashboard chart through the same Index flow, and two of them
 * also serve a drill-down Detalhamento view. Index first stores the internal-request flag on Util,
 * and Util's getter then picks the AppSettings key used for server addresses. With an empty id,
 * Index builds a Filtro from the query string and picks a MySQL, Firebird or default entity
 * context. It hands repositories over that context to a report service and renders the returned
 * view model. With any other id it returns the service's GetFilter result instead, and any
 * exception is logged and turned into the shared 404 error view.
 */
using System;
using System.Data.Entity;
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

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Serves the productive-time total chart; the two repositories it builds share one DbContext,
    /// so both query the same chosen database.
    /// </summary>
    public class TempoProdutivoTotalController : Controller
    {
        /// <summary>
        /// id decides the branch: empty renders the chart, anything else returns the filter
        /// definition. width and height stay null unless supplied, and every string parameter
        /// defaults to empty.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null,string firebird = "",string mysql="", string filtros="", string titulo="", string fontColor="", string backgroundColor="",string Empresas="", string requisicaointerna ="")
        {
            try
            {
                // Must run before any Util.GetRequisicaoInterna read below, because that getter
                // chooses the AppSettings key for the addresses. Only "1" after trimming and
                // lower-casing turns the flag on: " 1 " gives true, while "true" or "yes" give
                // false. The value is stored on Util, not on this request.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // Only an empty id reaches the data query and chart view; any non-empty id jumps
                // straight to the GetFilter return at the end of the try block.
                if (string.IsNullOrEmpty(id))
                {
                    //carrega só os filtros
                    var _filter = new Filtro(filtros);

                    // When the parsed filter holds no values, the request ends here with a
                    // JsonResult that has no Data, so MVC writes an empty body. AllowGet is needed
                    // because MVC otherwise refuses to send JSON in answer to a GET.
                    if (!_filter.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };



                    // The company list becomes one "lista" filter only when Empresas is non-empty.
                    // It is added after the ContemValores check, so Empresas alone cannot make
                    // that check pass.
                    if (!string.IsNullOrEmpty(Empresas))
                        _filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                    var dbContext = new ContextConfigService();
                    DbContext db;

                    // MySQL wins when both mysql and firebird are given. Commas are stripped only
                    // for this emptiness test, so a value like ",," counts as absent and falls
                    // through. A real value is passed to ConfigMySql or ConfigFirebird with its
                    // commas intact. With neither, the context named "ConnectionEntity" is used.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        db = dbContext.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        db = dbContext.ConfigFirebird(firebird);
                    else db = new ContextEntity("ConnectionEntity");



                    // SetoresRealizados rows feed the chart, and the TabelasRepositorio repository
                    // on the next line is built on the same db instance.
                    var repository = new Repository<SetoresRealizados>(db);

                    var repociclo = new Repository<TabelasRepositorio>(db);
                    // The service receives both repositories and the filter, including any company
                    // filter added above.
                    var service = new TempoProdutivoTotalService(repository, repociclo, _filter);
                    // This controller passes id, which is empty on this path, as the graph id,
                    // while the sibling controllers pass Position.
                    service.setGraphID(id);
                    // Without a width the service is never given one; the same nullable width is
                    // also copied onto the view model below.
                    if (width.HasValue) service.setTotalWidth(width.Value);

                    // The explicit cast throws InvalidCastException if GetData returns an object
                    // that does not implement IBaseViewModel. A null result fails on the first
                    // property set. Both cases end in the catch block and the 404 view.
                    var _ViewModel = (IBaseViewModel)service.GetData();


                    //carrega e exibe o grafico
                    _ViewModel.id = id;
                    // The raw request values are copied onto the view model, so the rendered view
                    // carries the same size, database choice and filter string the request had.
                    _ViewModel.width = width;
                    _ViewModel.height = height;
                    _ViewModel.firebird = firebird;
                    _ViewModel.mysql = mysql;
                    _ViewModel.filtros = filtros;
                    // AppSettings is keyed by whatever Util.GetRequisicaoInterna returns after the
                    // setter at the top of Index. A missing key yields null, and C# concatenation
                    // treats null as empty, leaving only the relative
                    // "TempoProdutivoTotal/ExportPdf".
                    _ViewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoProdutivoTotal/ExportPdf";
                    // Same lookup without the suffix, so a missing key leaves ServerAddress null
                    // here.
                    _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    // Title and colours pass through untouched; empty strings reach the view when
                    // the caller omits them.
                    _ViewModel.DashboardTitle = titulo;
                    _ViewModel.FontColor = fontColor;
                    _ViewModel.BackgroundColor = backgroundColor;
                    // The chart path always renders the view named Index with the filled view
                    // model.
                    return View("Index", _ViewModel);



                }

                // On the non-empty id path a fresh Filtro gets the same Empresas rule. It is
                // passed to the filter-only service constructor, which is given no database
                // context, and GetFilter's ActionResult is returned unchanged.
                var filter = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                        filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                return new TempoProdutivoTotalService(filter).GetFilter();
            }
            catch (Exception ex)
            {
                // Every exception type is handled the same way, including context setup, query and
                // cast failures. Each is logged through Logger and answered with the ../Error/_404
                // view instead of propagating.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
    }


    /// <summary>
    /// Weekly collection-km chart with the same flow as above, except that Position rather than id
    /// supplies the graph id.
    /// </summary>
    public class KmColetaTotalSemanaController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null,string firebird = "",string mysql="", string filtros="", string titulo="", string fontColor="", string backgroundColor="",string Empresas ="",string Position="" , string requisicaointerna ="")
        {
            try
            {
                // Same internal-request rule: only a trimmed, case-insensitive "1" sets the shared
                // flag, and later address lookups depend on it.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    //carrega só os filtros
                    var _filter = new Filtro(filtros);

                    // Empty JSON with AllowGet when the filter string yields no values, before any
                    // database work starts.
                    if (!_filter.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };



                    if (!string.IsNullOrEmpty(Empresas))
                        _filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                    var dbContext = new ContextConfigService();
                    DbContext db;

                    // Same precedence: mysql, then firebird, then "ConnectionEntity"; a comma-only
                    // value counts as empty.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        db = dbContext.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        db = dbContext.ConfigFirebird(firebird);
                    else db = new ContextEntity("ConnectionEntity");

                    

                    var repository = new Repository<SetoresRealizados>(db);

                    var repociclo = new Repository<TabelasRepositorio>(db);
                    var service = new KmColetaTotalSemanaService(repository, repociclo, _filter);
                    // The graph id comes from Position and is set before the width here; the
                    // macro-sector and sector controllers set the width first.
                    service.setGraphID(Position);
                    if (width.HasValue) service.setTotalWidth(width.Value);

                    // Same cast rule: a result that is null or not an IBaseViewModel ends in the
                    // catch block.
                    var _ViewModel = (IBaseViewModel)service.GetData();


                    //carrega e exibe o grafico
                    _ViewModel.id = id;
                    _ViewModel.width = width;
                    _ViewModel.height = height;
                    _ViewModel.firebird = firebird;
                    _ViewModel.mysql = mysql;
                    _ViewModel.filtros = filtros;
                    // The export address suffix is this controller's own route,
                    // KmColetaTotalSemana/ExportPdf.
                    _ViewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "KmColetaTotalSemana/ExportPdf";
                    _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    _ViewModel.DashboardTitle = titulo;
                    _ViewModel.FontColor = fontColor;
                    _ViewModel.BackgroundColor = backgroundColor;
                    return View("Index", _ViewModel);



                }

                var filter = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                        filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                // With a non-empty id only filtros and Empresas shape the result; width, height,
                // colours and the database parameters are ignored.
                return new KmColetaTotalSemanaService(filter).GetFilter();
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
    }

/// <summary>
/// Collection weight per macro-sector chart, built on the same two repositories over one shared
/// context.
/// </summary>
public class PesoColetaMacroSetorController : Controller
{
    public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna ="")
    {
        try
        {
            Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

            if (string.IsNullOrEmpty(id))
            {
                //carrega só os filtros
                var _filter = new Filtro(filtros);

                // No filter values means an empty JSON answer and no context is created.
                if (!_filter.ContemValores())
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };



                if (!string.IsNullOrEmpty(Empresas))
                    _filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                var dbContext = new ContextConfigService();
                DbContext db;

                // A MySQL value takes precedence; the original strings, commas included, go to the
                // config methods.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    db = dbContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    db = dbContext.ConfigFirebird(firebird);
                else db = new ContextEntity("ConnectionEntity");



                var repository = new Repository<SetoresRealizados>(db);

                var repociclo = new Repository<TabelasRepositorio>(db);

                // The width is applied before the graph id taken from Position.
                var service = new PesoColetaMacroSetorService(repository, repociclo, _filter);
                if (width.HasValue) service.setTotalWidth(width.Value);
                service.setGraphID(Position);

                // A failing cast or a null result goes to the catch block like the other
                // controllers.
                var _ViewModel = (IBaseViewModel)service.GetData();


                //carrega e exibe o grafico
                _ViewModel.id = id;
                _ViewModel.width = width;
                _ViewModel.height = height;
                _ViewModel.firebird = firebird;
                _ViewModel.mysql = mysql;
                _ViewModel.filtros = filtros;
                // Export route PesoColetaMacroSetor/ExportPdf, prefixed by the AppSettings value
                // for the current flag.
                _ViewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PesoColetaMacroSetor/ExportPdf";
                _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                _ViewModel.DashboardTitle = titulo;
                _ViewModel.FontColor = fontColor;
                _ViewModel.BackgroundColor = backgroundColor;
                return View("Index", _ViewModel);



            }

            var filter = new Filtro(filtros);

            if (!string.IsNullOrEmpty(Empresas))
                filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

            // Filter-only path; this service instance never receives a repository.
            return new PesoColetaMacroSetorService(filter).GetFilter();

        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return View("../Error/_404");
        }
    }
}

/// <summary>
/// Weight per macro-sector chart; the flow is identical, except that GetData's result is held in a
/// local before the cast.
/// </summary>
public class PesoMacroSetorController : Controller
{
    public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna ="")
    {
        try
        {
            Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

            // Empty id renders the chart; a non-empty id returns the filter definition.
            if (string.IsNullOrEmpty(id))
            {
                //carrega só os filtros
                var _filter = new Filtro(filtros);

                if (!_filter.ContemValores())
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };



                if (!string.IsNullOrEmpty(Empresas))
                    _filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                var dbContext = new ContextConfigService();

                DbContext db;


                // Same database choice: mysql, then firebird, then the "ConnectionEntity"
                // connection.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    db = dbContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    db = dbContext.ConfigFirebird(firebird);
                else db = new ContextEntity("ConnectionEntity");



                var repository = new Repository<SetoresRealizados>(db);

                var repociclo = new Repository<TabelasRepositorio>(db);
                var service = new PesoMacroSetorService(repository, repociclo, _filter);
                if (width.HasValue) service.setTotalWidth(width.Value);
                service.setGraphID(Position);

                var teste= service.GetData();

                // The cast of the held result follows the same failure handling as the direct
                // casts elsewhere.
                var _ViewModel = (IBaseViewModel)teste;


                //carrega e exibe o grafico
                _ViewModel.id = id;
                _ViewModel.width = width;
                _ViewModel.height = height;
                _ViewModel.firebird = firebird;
                _ViewModel.mysql = mysql;
                _ViewModel.filtros = filtros;
                // Export route PesoMacroSetor/ExportPdf.
                _ViewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PesoMacroSetor/ExportPdf";
                _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                _ViewModel.DashboardTitle = titulo;
                _ViewModel.FontColor = fontColor;
                _ViewModel.BackgroundColor = backgroundColor;
                return View("Index", _ViewModel);



            }

            var filter = new Filtro(filtros);

            if (!string.IsNullOrEmpty(Empresas))
                filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

            // Returns GetFilter from a service built only with the filter.
            return new PesoMacroSetorService(filter).GetFilter();

        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return View("../Error/_404");
        }
    }
    }

    /// <summary>
    /// Collection km per sector chart, following the same two-branch Index flow.
    /// </summary>
    public class KmColetaTotalSetorController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null,string firebird = "",string mysql="", string filtros="", string titulo="", string fontColor="", string backgroundColor="", string Empresas = "", string Position = "", string requisicaointerna ="")
        {
            try
            {
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    //carrega só os filtros
                    var _filter = new Filtro(filtros);

                    if (!_filter.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };



                    if (!string.IsNullOrEmpty(Empresas))
                        _filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                    var dbContext = new ContextConfigService();
                    DbContext db;

                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        db = dbContext.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        db = dbContext.ConfigFirebird(firebird);
                    else db = new ContextEntity("ConnectionEntity");



                    // Both repositories wrap the same db, so sector rows and table data come from
                    // one connection.
                    var repository = new Repository<SetoresRealizados>(db);
                    var repociclo = new Repository<TabelasRepositorio>(db);
                    var service = new KmColetaTotalSetorService(repository, repociclo, _filter);
                    if (width.HasValue) service.setTotalWidth(width.Value);
                    // Position supplies the graph id after the width has been set.
                    service.setGraphID(Position);

                    var _ViewModel = (IBaseViewModel)service.GetData();


                    //carrega e exibe o grafico
                    _ViewModel.id = id;
                    _ViewModel.width = width;
                    _ViewModel.height = height;
                    _ViewModel.firebird = firebird;
                    _ViewModel.mysql = mysql;
                    _ViewModel.filtros = filtros;
                    // Export route KmColetaTotalSetor/ExportPdf.
                    _ViewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "KmColetaTotalSetor/ExportPdf";
                    _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    _ViewModel.DashboardTitle = titulo;
                    _ViewModel.FontColor = fontColor;
                    _ViewModel.BackgroundColor = backgroundColor;
                    return View("Index", _ViewModel);



                }

                var filter = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                // Non-empty id path; the Empresas filter is still applied when it is supplied.
                return new KmColetaTotalSetorService(filter).GetFilter();

            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
    }


       /// <summary>
       /// Monthly tasks chart built on a single Tarefas repository. It takes no Empresas parameter
       /// and adds a Detalhamento action for drilling into one chart point.
       /// </summary>
       public class TarefasMensaisController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null,string firebird = "",string mysql="", string filtros="", string titulo="", string fontColor="", string backgroundColor="",string Position="" , string requisicaointerna ="")
        {
            try
            {
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    //carrega só os filtros
                    var _filter = new Filtro(filtros);

                    // Without filter values the request ends with an empty JSON body.
                    if (!_filter.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    var dbContext = new ContextConfigService();
                    DbContext db;

                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        db = dbContext.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        db = dbContext.ConfigFirebird(firebird);
                    else db = new ContextEntity("ConnectionEntity");

                    // Only one repository, over Tarefas, and no company filter step before it.
                    var repository = new Repository<Tarefas>(db);
                    var service = new TarefasMensaisService(repository, _filter);
                    if (width.HasValue) service.setTotalWidth(width.Value);
                    service.setGraphID(Position);

                    // GetData feeds the chart; the same cast rules apply.
                    var _ViewModel = (IBaseViewModel)service.GetData();


                    //carrega e exibe o grafico
                    _ViewModel.id = id;
                    _ViewModel.width = width;
                    _ViewModel.height = height;
                    _ViewModel.firebird = firebird;
                    _ViewModel.mysql = mysql;
                    _ViewModel.filtros = filtros;
                    // Export route TarefasMensais/ExportPdf.
                    _ViewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TarefasMensais/ExportPdf";
                    _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    _ViewModel.DashboardTitle = titulo;
                    _ViewModel.FontColor = fontColor;
                    _ViewModel.BackgroundColor = backgroundColor;
                    return View("Index", _ViewModel);
                }

                // The parameterless constructor receives neither filtros nor a context, so this
                // filter definition depends on nothing in the request beyond id being non-empty.
                return new TarefasMensaisService().GetFilter();

            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

		/// <summary>
		/// eixoX becomes an equality filter on "mes" and legenda an equality filter on
		/// "nomeStatus", both added to the request's filtros. It always uses the "ConnectionEntity"
		/// context with no MySQL or Firebird choice. It never sets the Util flag, so its address
		/// lookup uses whatever value that shared state already holds.
		/// </summary>
		public ActionResult Detalhamento(string id = "", string filtros = "", string eixoX = "", string eixoY = "", string legenda = "")
        {
            try
            {
                //carrega só os filtros
                var _filter = new Filtro(filtros);

                // The check runs before the month and status filters are added, so a filtros
                // string without values ends the request with empty JSON even when eixoX and
                // legenda are given.
                if (!_filter.ContemValores())
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                var contexto = new ContextEntity("ConnectionEntity");
                // AddFiltro is called even when eixoX or legenda is empty.
                _filter.AddFiltro("mes", eixoX, string.Empty, "igual", "");
                _filter.AddFiltro("nomeStatus", legenda, string.Empty, "igual", "");
                var service = new TarefasMensaisService(new Repository<Tarefas>(contexto), _filter);

                // GetDataDetalhamento, not GetData, supplies the drill-down model, and the same
                // cast failure handling applies.
                var _ViewModel = (IBaseViewModel)service.GetDataDetalhamento();


                //carrega e exibe o grafico
                _ViewModel.id = id;
                _ViewModel.filtros = filtros;
                // Reads the AppSettings key chosen by Util's current flag value, which this action
                // never sets itself.
                _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                // Renders the Detalhamento view with only id, filtros and ServerAddress added to
                // the model.
                return View("Detalhamento", _ViewModel);

            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                // Errors are logged and answered with the shared 404 view, as in Index.
                return View("../Error/_404");
            }
        }


    }

    /// <summary>
    /// Monthly demands chart, mirroring TarefasMensaisController but over a Demandas repository.
    /// </summary>
    public class DemandasMensaisController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null,string firebird = "",string mysql="", string filtros="", string titulo="", string fontColor="", string backgroundColor="",string Position="" , string requisicaointerna ="")
        {
            try
            {
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    //carrega só os filtros
                    var _filter = new Filtro(filtros);

                    // Empty JSON answer when the filter string yields no values.
                    if (!_filter.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    var dbContext = new ContextConfigService();
                    DbContext db;

                    // Database choice follows the same precedence and comma rule as every other
                    // Index.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        db = dbContext.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        db = dbContext.ConfigFirebird(firebird);
                    else db = new ContextEntity("ConnectionEntity");


                    // A single Demandas repository and no company filter.
                    var repository = new Repository<Demandas>(db);
                    var service = new DemandasMensaisService(repository, _filter);
                    if (width.HasValue) service.setTotalWidth(width.Value);
                    service.setGraphID(Position);

                    var _ViewModel = (IBaseViewModel)service.GetData();


                    //carrega e exibe o grafico
                    _ViewModel.id = id;
                    _ViewModel.width = width;
                    _ViewModel.height = height;
                    _ViewModel.firebird = firebird;
                    _ViewModel.mysql = mysql;
                    _ViewModel.filtros = filtros;
                    // Export route DemandasMensais/ExportPdf.
                    _ViewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasMensais/ExportPdf";
                    _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    _ViewModel.DashboardTitle = titulo;
                    _ViewModel.FontColor = fontColor;
                    _ViewModel.BackgroundColor = backgroundColor;
                    return View("Index", _ViewModel);



                }

                // The filter-only service gets no arguments, so filtros does not reach GetFilter
                // here.
                return new DemandasMensaisService().GetFilter();
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

		/// <summary>
		/// Drill-down for demands: month from eixoX and status from legenda become equality
		/// filters. It always uses the default "ConnectionEntity" context.
		/// </summary>
		public ActionResult Detalhamento(string id = "", string filtros = "", string eixoX = "", string eixoY = "", string legenda = "")
        {
            try
            {
                //carrega só os filtros
                var _filter = new Filtro(filtros);

                if (!_filter.ContemValores())
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                var contexto = new ContextEntity("ConnectionEntity");
                // Both filters are appended after the ContemValores check, so they cannot rescue
                // an otherwise empty filtros string.
                _filter.AddFiltro("mes", eixoX, string.Empty, "igual", "");
                _filter.AddFiltro("nomeStatus", legenda, string.Empty, "igual", "");
                var service = new DemandasMensaisService(new Repository<Demandas>(contexto), _filter);

                // The detail model comes from GetDataDetalhamento; a null or wrongly typed result
                // ends in the catch block.
                var _ViewModel = (IBaseViewModel)service.GetDataDetalhamento();


                //carrega e exibe o grafico
                _ViewModel.id = id;
                _ViewModel.filtros = filtros;
                _ViewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                // Renders the Detalhamento view with id, filtros and the server address set.
                return View("Detalhamento", _ViewModel);
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
    }
}
