/*
 * Renders a report from a Demandas repository through TempoMedioFechamentoDemandasService. Index
 * builds the full report, and Detalhamento builds a breakdown for one code. Both parse the filter
 * string and stop early when it holds no values. They then copy the request parameters and the
 * configured addresses onto the returned view model. Exceptions are logged and answered with the
 * error view.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Dominio;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.Components;
using Dashboard.Contexto.Data;

namespace RelatorioIntegracao.Controllers
{
    public class TempoMedioFechamentoDemandasController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string requisicaointerna = "")
        {
            try
            {
                // Only the text "1", after trimming and lower-casing, sets the flag. It must be
                // set before Util.GetRequisicaoInterna is read as the app-settings key below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // An empty id builds the report. Any non-empty id skips the data and returns the
                // service's GetFilter result instead.
                if (string.IsNullOrEmpty(id))
                {
                    IBaseViewModel model;
                    var filtro = new Filtro(filtros);
                    // When the filter holds no values, the response is a JSON result with no Data
                    // and no database is queried.
                    if (!filtro.ContemValores())
                    {
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }

                    var serviceContext = new ContextConfigService();
                    // A non-empty mysql wins, then firebird, then the "ConnectionEntity"
                    // connection. Commas are stripped only for this test, so a mysql value of ","
                    // counts as empty and falls through. The unstripped string is what gets passed
                    // on.
                    var context = !string.IsNullOrEmpty(mysql.Replace(",", "")) ? serviceContext.ConfigMySql(mysql) :
                                  !string.IsNullOrEmpty(firebird.Replace(",", "")) ? serviceContext.ConfigFirebird(firebird) :
                                  new ContextEntity("ConnectionEntity");
                    model = (IBaseViewModel)new TempoMedioFechamentoDemandasService(new Repository<Demandas>(context), filtro).GetData();
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoDemandas/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    return View("Index", model);
                }

                return new TempoMedioFechamentoDemandasService().GetFilter();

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
                IBaseViewModel model;
                var filtro = new Filtro(filtros);
                if (!filtro.ContemValores())
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // Detalhamento has no mysql or firebird parameters and does not set the
                // internal-request flag itself.
                var context = new ContextEntity("ConnectionEntity");
                // This restricts the caller's filters to codigo_sub_tipo_servico equal to id. An
                // empty id still adds the condition, with an empty value.
                filtro.AddFiltro("codigo_sub_tipo_servico", id, string.Empty, "igual", "");
                model = (IBaseViewModel)new TempoMedioFechamentoDemandasService(new Repository<Demandas>(context), filtro).GetDataDetalhamento();
                model.id = id;
                model.filtros = filtros;
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoDemandas/ExportPdf";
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
