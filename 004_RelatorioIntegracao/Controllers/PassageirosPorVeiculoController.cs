/*
 * Serves the passengers-per-vehicle report. Index works in one of two ways: given an id, it
 * returns the service's filter result; given a filter string, it builds the report view model.
 * ExportPdf and ExportExcel rebuild the same service from a decoded filter string and return the
 * generated file data as JSON. Each action picks its database context the same way: the mysql
 * value first, then the firebird value, then the ConnectionEntity connection. Index sets the
 * static Util.SetRequisicaoInterna before reading Util.GetRequisicaoInterna, which selects the app
 * setting that prefixes the export addresses. Exceptions are logged; Index then shows the error
 * view and the exports return null.
 */
using Infraestrutura.ElmahLog;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Components;
using System.Data.Entity;
using Dashboard.Dominio;


namespace RelatorioIntegracao.Controllers
{
    public class PassageirosPorVeiculoController : Controller
    {


        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string requisicaointerna = "")
        {
            try
            {
                // Only the text 1, ignoring surrounding spaces and case, sets this to true, so " 1
                // " gives true and "yes" gives false. It is assigned before every read of
                // Util.GetRequisicaoInterna below.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    var filtro = new Filtro(filtros);
                    // When the parsed filter reports no values, an empty JSON result is returned
                    // and no database context is created.
                    if (!filtro.ContemValores())
                    {
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }
                    DbContext _databaseContext;
                    var configService = new ContextConfigService();

                    // Commas are stripped before the emptiness test, so a value made only of
                    // commas, such as ",,", counts as absent and the firebird value is tried next.
                    // With both absent, the ConnectionEntity context is used.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        _databaseContext = configService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        _databaseContext = configService.ConfigFirebird(firebird);
                    else
                        _databaseContext = new ContextEntity("ConnectionEntity");

                    // GetData(false) is called through the Services base type and its result is
                    // cast to IBaseViewModel. The request values are then copied onto that model
                    // for the Index view.
                    var services = (IBaseViewModel)(new PassageirosPorVeiculoService(new Repository<ApcEventos>(_databaseContext), filtro) as Services).GetData(false);
                    services.id = id;
                    services.width = width;
                    services.height = height;
                    services.firebird = firebird;
                    services.mysql = mysql;
                    services.filtros = filtros;
                    // The app setting value is joined to the route with no separator added, so a
                    // base of B/ gives B/PassageirosPorVeiculo/ExportPdf. The setting must
                    // therefore end with a separator for the address to be well formed.
                    services.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorVeiculo/ExportPdf";
                    services.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorVeiculo/ExportExcel");
                    services.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    return View("Index", services);
                }
                else
                {
                    // A non-empty id skips the report and returns whatever ActionResult the
                    // parameterless service builds in GetFilter.
                    return new PassageirosPorVeiculoService().GetFilter();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from database setup, is logged and answered with
                // the shared 404 error view instead of being rethrown.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // Unlike Index, the exports URL-decode and then HTML-decode the filter text, so
                // "%26quot%3B" becomes "&quot;" and then a double quote before Filtro parses it.
                // No ContemValores check is made here.
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                DbContext _databaseContext;
                var configService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                Services service = new PassageirosPorVeiculoService(new Repository<ApcEventos>(_databaseContext), filter);

                return new JsonResult
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                // Returning null from an action makes MVC render an empty response, so the caller
                // gets no file data.
                Logger.Error(ex);
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                DbContext _databaseContext;
                var configService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    _databaseContext = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    _databaseContext = configService.ConfigFirebird(firebird);
                else
                    _databaseContext = new ContextEntity("ConnectionEntity");

                Services service = new PassageirosPorVeiculoService(new Repository<ApcEventos>(_databaseContext), filter);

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

    }
}
