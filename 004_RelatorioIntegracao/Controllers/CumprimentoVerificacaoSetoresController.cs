/*
 * Serves one report in three actions: Index builds the HTML page, and ExportPdf and ExportExcel
 * return the same report as JSON. Each action parses the filter text into a Filtro, adds a company
 * list when one is given, and picks a database context: MySQL first, then Firebird, then the
 * "ConnectionEntity" connection. That context backs both repositories handed to
 * CumprimentoVerificacaoSetoresService, which produces the data. Index stores the internal-request
 * flag in Util, reads it back as the AppSettings key for the server address, and puts the export
 * actions' addresses into the model.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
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
    public class CumprimentoVerificacaoSetoresController : Controller
    {
        //
        // GET: /CumprimentoVerificacaoSetores/
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
            string Empresas = "", string requisicaointerna = "")
        {
            // Every branch, the catch included, assigns result, so the single return at the end
            // always has a value.
            ActionResult result;

            try
            {
                // The flag is true only for "1" after trimming and lowercasing, so " 1 " counts
                // but "true" does not. It must be set before Util.GetRequisicaoInterna is read
                // below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // An empty id asks for the report itself. Any other id skips the database and
                // returns the service's filter result.
                if (string.IsNullOrEmpty(id))
                {
                    Filtro filtro = new Filtro(filtros);

                    if (!filtro.ContemValores())
                    {
                        // With no filter values, the response is a JSON result with no Data, so
                        // nothing is written to the body and no database is opened.
                        result = new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Empresas))
                            filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");

                        DbContext context;
                        ContextConfigService configContext = new ContextConfigService();
                        // A connection string made only of commas counts as absent: mysql ","
                        // becomes "" after Replace, so the firebird value is tried next. If both
                        // are absent, the named "ConnectionEntity" connection is used.
                        if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                            context = configContext.ConfigMySql(mysql);
                        else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                            context = configContext.ConfigFirebird(firebird);
                        else
                            context = new ContextEntity("ConnectionEntity");

                        var service = new CumprimentoVerificacaoSetoresService(new Repository<SetoresRealizados>(context), new Repository<Motoristas>(context), filtro);
                        var model = service.GetData(false);
                        // id is null or empty on this branch, so the model carries a blank id.
                        model.id = id;
                        model.width = width;
                        model.height = height;
                        model.firebird = firebird;
                        model.mysql = mysql;
                        model.filtros = filtros;
                        // The AppSettings entry keyed by the flag is a base address with the
                        // action path appended directly. A base ending in "/" gives
                        // ".../CumprimentoVerificacaoSetores/ExportPdf".
                        model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "CumprimentoVerificacaoSetores/ExportPdf";
                        model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                        model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "CumprimentoVerificacaoSetores/ExportExcel"); ;
                        model.Empresas = Empresas;

                        result = View("Index", model);
                    }
                }
                else
                {
                    Filtro filtro = new Filtro(filtros);

                    if (!string.IsNullOrEmpty(Empresas))
                        filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");

                    var service = new CumprimentoVerificacaoSetoresService(filtro);
                    result = service.GetFilter();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while opening the context, is logged and answered
                // with the shared not-found view.
                Logger.Error(ex);
                result = View("../Error/_404");
            }

            return result;
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // The filter text is URL-decoded first and HTML-decoded second before it is
                // parsed.
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                // "&quot;" entities in the company list are turned back into double quotes before
                // the list is added.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", @""""), string.Empty, "lista");

                DbContext context;
                ContextConfigService configContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configContext.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new CumprimentoVerificacaoSetoresService(new Repository<SetoresRealizados>(context), new Repository<Motoristas>(context), filtro);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning null after logging makes MVC send an empty response instead of JSON.
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // Repeats ExportPdf's decoding, filter and context steps. The only difference is
                // the call to GenerateExcel.
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", @""""), string.Empty, "lista");

                DbContext context;
                ContextConfigService configContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configContext.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new CumprimentoVerificacaoSetoresService(new Repository<SetoresRealizados>(context), new Repository<Motoristas>(context), filtro);
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
