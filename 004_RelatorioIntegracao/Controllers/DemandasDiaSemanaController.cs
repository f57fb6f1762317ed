/*
 * Renders a weekly demand report and its drill-down page from the Demandas data. Index opens a
 * database context chosen from the mysql and firebird strings, falling back to "ConnectionEntity".
 * It then sizes the service by width and graph id and fills the view model with display settings
 * and the export address. With an id, Index returns the service's filter result instead.
 * Detalhamento always reads through "ConnectionEntity", and both actions log failures and render
 * the shared not-found view.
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
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class DemandasDiaSemanaController : Controller
    {
        //
        // GET: /DemandasDiaSemana/
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string requisicaointerna = "")
        {
            try
            {
                // Set first, because Util.GetRequisicaoInterna is read below as the AppSettings
                // key for the addresses. Only "1", ignoring case and surrounding spaces, makes it
                // true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    Filtro filtro = new Filtro(filtros);

                    if (!filtro.ContemValores())
                    {
                        // Without filter values, the action returns a JSON result with no Data,
                        // and no database is opened.
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }
                    else
                    {
                        DbContext context;
                        ContextConfigService configContext = new ContextConfigService();
                        // A value made only of commas is treated as empty, so the next source is
                        // tried.
                        if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                            context = configContext.ConfigMySql(mysql);
                        else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                            context = configContext.ConfigFirebird(firebird);
                        else
                            context = new ContextEntity("ConnectionEntity");

                        var service = new DemandasDiaSemanaService(new Repository<Demandas>(context), filtro);
                        // setTotalWidth is called only when the caller sent a width.
                        if (width.HasValue)
                            service.setTotalWidth(width.Value);
                        // id is null or empty inside this branch, so the graph id given to the
                        // service is always blank here.
                        service.setGraphID(id);
                        var model = service.GetData(false);
                        model.id = id;
                        model.width = width;
                        model.height = height;
                        model.firebird = firebird;
                        model.mysql = mysql;
                        model.filtros = filtros;
                        model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/ExportPdf";
                        model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                        model.DashboardTitle = titulo;
                        model.FontColor = fontColor;
                        model.BackgroundColor = backgroundColor;

                        return View("Index", model);
                    }
                }
                else
                {
                    // The filter service here is built without any filter, so filtros is ignored
                    // when id is set.
                    var service = new DemandasDiaSemanaService();
                    return service.GetFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public ActionResult Detalhamento(string id = "", string filtros = "")
        {
            try
            {
                var filtro = new Filtro(filtros);
                if (!filtro.ContemValores())
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }
                // The mysql and firebird choices do not apply here: the drill-down always uses the
                // "ConnectionEntity" connection.
                DbContext context = new ContextEntity("ConnectionEntity");
                var service = (new DemandasDiaSemanaService((new Repository<Demandas>(context)), filtro));
                var model = service.GetDataDetalhamento();
                model.id = id;
                model.filtros = filtros;
                // The request flag is not set in this action, so the AppSettings key is whatever
                // value Util currently holds.
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                return View("Detalhamento", model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
    }
}
