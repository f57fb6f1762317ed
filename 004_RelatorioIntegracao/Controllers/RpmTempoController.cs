/*
 * Serves the "RPM x Tempo" report. The parameter page, the rendered report fragment, the tipo and
 * subtipo option lists and a PDF export all sit behind one controller. Each action builds a Filtro
 * from request values and picks a DbContext: MySQL when mysql holds anything besides commas, then
 * Firebird on the same test, else the "ConnectionEntity" connection. It passes these to
 * RpmTempoService, using whichever constructor overload the action needs. Index stores a flag on
 * the static Util type and reads back Util.GetRequisicaoInterna as an AppSettings key, while
 * GetData validates its own requisicao argument instead. Failures are logged through Elmah and
 * turned into the _404 view or a null JSON result.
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
using System.Web.Configuration;
using System.Web.Mvc;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers {
    public class RpmTempoController : Controller {
        //
        // GET: /RpmTempo/2015-02-25 08:16:35:417
        public ActionResult Index(string id = "" , int? width = new int?() , int? height = new int?() , string firebird = "" , string mysql = "" , string filtros = "" , string titulo = "" , string fontColor = "" , string backgroundColor = "" , string Empresas = "" , string Position = "" , string requisicaointerna = "") {
            try {
                var filtro = new Filtro(filtros);

                // The caller sends the company list HTML-encoded, so "&quot;" is turned back into
                // a real double quote before the list filter is added on top of whatever the
                // filtros string already held.
                if (!String.IsNullOrEmpty(Empresas)) {
                    Empresas = Empresas.Replace("&quot;" , "\"");
                    filtro.AddFiltro("empresas" , Empresas , string.Empty , "lista");
                }

                DbContext context;
                var configService = new ContextConfigService();
                // Commas are removed only for this test, so a value like ",," counts as empty and
                // falls through to Firebird, while the original string, commas included, is what
                // gets passed to ConfigMySql.
                if (!String.IsNullOrEmpty(mysql.Replace("," , ""))) {
                    context = configService.ConfigMySql(mysql);
                }
                else if (!String.IsNullOrEmpty(firebird.Replace("," , ""))) {
                    context = configService.ConfigFirebird(firebird);
                }
                else {
                    context = new ContextEntity("ConnectionEntity");
                }

                // Only the one repository is needed to produce the parameter form, unlike the
                // seven used by GetData and ExportPdf.
                var service = new RpmTempoService(new Repository<TelemetriaHro>(context) , filtro);

                var view = (IBaseViewModel)service.GetParams();
                // Only "1", ignoring case and surrounding spaces (" 1 " passes), sets the flag;
                // anything else, including empty, clears it, and because it is set on the type it
                // affects later reads of Util.GetRequisicaoInterna elsewhere.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                view.id = id;
                view.width = width;
                view.height = height;
                view.firebird = firebird;
                view.mysql = mysql;
                view.filtros = filtros;
                // The AppSettings key is whatever Util.GetRequisicaoInterna returns after the flag
                // above was set, so the flag must be assigned before any of these address lookups.
                view.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                view.DashboardTitle = titulo;
                view.FontColor = fontColor;
                view.BackgroundColor = backgroundColor;
                view.Title = "RPM x Tempo";
                view.Empresas = Empresas;
                view.Position = Position;
                view.Requisicao = Util.GetRequisicaoInterna;

                // The action paths are appended with no separator, so the configured base address
                // itself has to end where a path can follow.
                view.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RpmTempo/ExportPdf";
                // The Params view gets the endpoints for the report data and both option lists
                // through the dados collection rather than through typed properties.
                view.dados.Add("ViewAddressData" , WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RpmTempo/GetData");
                view.dados.Add("ViewAddresSubtipo" , WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RpmTempo/LoadSubtipo");
                view.dados.Add("ViewAddresTipo" , WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RpmTempo/LoadTipo");

                return View("Params" , view);
            }
            catch (Exception ex) {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public ActionResult GetData(string id = "" , int? width = new int?() , int? height = new int?() , string firebird = "" , string mysql = "" , string titulo = "" , string fontColor = "" , string backgroundColor = "" , string Empresas = "" , string Position = "" , int page = 0 , string horaInicial = "" , string horaFinal = "" , string tipo = "" , string subTipo = "" , string requisicao = "") {
            try {
                // From here on the returned value, not the raw argument, is the AppSettings key
                // for every address built below.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel view;
                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas)) {
                    // Here the encoded quote is removed entirely rather than turned into a quote
                    // as Index and LoadSubtipo do.
                    Empresas = Empresas.Replace("&quot;" , "");
                    filtro.AddFiltro("empresas" , Empresas , string.Empty , "lista");
                }
                // horaInicial and horaFinal become the two bounds of one "entre" condition on
                // data; tipo and subTipo are added even when empty, leaving it to Filtro and the
                // service how blanks behave.
                filtro.AddFiltro("data" , horaInicial , horaFinal , "entre");
                filtro.AddFiltro("tipo" , tipo , null , "igual");
                filtro.AddFiltro("subTipo" , subTipo , null , "lista");
                // The filter text is captured before the service receives the filter, and it is
                // this text, not the incoming request values, that is stored as view.filtros.
                string filtrosAplicados = filtro.ToString();

                DbContext context;
                var configService = new ContextConfigService();
                if (!String.IsNullOrEmpty(mysql.Replace("," , ""))) {
                    context = configService.ConfigMySql(mysql);
                }
                else if (!String.IsNullOrEmpty(firebird.Replace("," , ""))) {
                    context = configService.ConfigFirebird(firebird);
                }
                else {
                    context = new ContextEntity("ConnectionEntity");
                }

                // All seven repositories share the single context chosen above, so they read from
                // the same database connection.
                var service = new RpmTempoService(new Repository<TelemetriaHro>(context) , new Repository<TelemetriaHrom>(context),
                                       new Repository<TelemetriaRo>(context) , new Repository<TelemetriaRom>(context) ,
                                       new Repository<Veiculos>(context) , new Repository<Motoristas>(context) , new Repository<VeiculosParametros>(context), filtro);

                // Without a width the service keeps its own default total width; page must be set
                // before GetData runs.
                if (width.HasValue) service.setTotalWidth(width.Value);
                service.page = page;
                view = (IBaseViewModel)service.GetData(false);

                // A null view makes the action return null, which ASP.NET MVC executes as an empty
                // response rather than an error page.
                if (view != null) {
                    view.id = id;
                    view.width = width;
                    view.height = height;
                    view.firebird = firebird;
                    view.mysql = mysql;
                    view.filtros = filtrosAplicados;
                    view.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    view.DashboardTitle = titulo;
                    view.FontColor = fontColor;
                    view.BackgroundColor = backgroundColor;
                    view.Title = "RPM x Tempo";
                    view.Empresas = Empresas;
                    view.Position = Position;
                    view.Requisicao = requisicao;

                    view.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "RpmTempo/ExportPdf";
                    view.ServerAddress = WebConfigurationManager.AppSettings[requisicao];

                    // Only the partial is returned, for the Params page to load through the
                    // ViewAddressData endpoint.
                    return PartialView("Index" , view);
                }
                else
                    return null;
            }
            catch (Exception ex) {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult LoadSubtipo(string firebird = "" , string mysql = "" , string Empresas = "" , string horaInicial = "" , string horaFinal = "" , string tipo = "")
		{
            try
            {
                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas))
                {
                    // The subtipo list is narrowed by company, period and tipo, but unlike GetData
                    // no subTipo filter is applied, since that is the list being loaded.
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("tipo", tipo, null, "igual");

                DbContext context;
                var configService = new ContextConfigService();
                if (!String.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = configService.ConfigMySql(mysql);
                }
                else if (!String.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = configService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                // This overload takes four repositories on the shared context.
                var service = new RpmTempoService(new Repository<TelemetriaHro>(context), new Repository<TelemetriaHrom>(context),
                                       new Repository<Veiculos>(context), new Repository<Motoristas>(context), filtro);

                // AllowGet is required because ASP.NET MVC refuses JSON responses to GET requests
                // by default; on failure the action returns null and the client receives an empty
                // body.
                return Json(service.LoadSubtipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        public JsonResult LoadTipo(string firebird = "", string mysql = "", string Empresas = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                // The service is built from the filter alone, with no database context, so only
                // the company filter can influence the tipo list.
                var service = new RpmTempoService(filtro);

                return Json(service.LoadTipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        public JsonResult ExportPdf(string firebird = "" , string mysql = "" , string filtros = "" , string Empresas = "", int? orderBy = null, bool orderType = true, string requisicao = "", bool agrupado = false) {
            try {
                // filtros is URL-decoded and then HTML-decoded, so "%26quot%3B" first becomes
                // "&quot;" and then a real double quote before Filtro parses it.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

                if (!String.IsNullOrEmpty(Empresas)) {
                    filtro.AddFiltro("empresas" , Empresas.Replace("&quot;" , "") , string.Empty , "lista");
                }

                DbContext context;
                var configService = new ContextConfigService();
                if (!String.IsNullOrEmpty(mysql.Replace("," , ""))) {
                    context = configService.ConfigMySql(mysql);
                }
                else if (!String.IsNullOrEmpty(firebird.Replace("," , ""))) {
                    context = configService.ConfigFirebird(firebird);
                }
                else {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new RpmTempoService(new Repository<TelemetriaHro>(context), new Repository<TelemetriaHrom>(context),
                                       new Repository<TelemetriaRo>(context), new Repository<TelemetriaRom>(context), 
                                       new Repository<Veiculos>(context), new Repository<Motoristas>(context), new Repository<VeiculosParametros>(context), filtro);
                // Requisicao must be assigned before GeneratePDF, because it is not part of the
                // constructor arguments.
                service.Requisicao = requisicao;

                // The PDF result goes back as JSON data, allowed over GET like the option lists.
                return new JsonResult {
                    Data = service.GeneratePDF() ,
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex) {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }
    }
}
