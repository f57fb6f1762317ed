/*
 * Serves a productivity indicators summary. Index renders the parameter screen, GetGrupos and
 * GetGrupos1 return group options as JSON, GetData renders the report as a partial view, and
 * ExportExcel returns the generated spreadsheet as JSON. Each action builds a Filtro from its
 * query values and chooses a MySQL, Firebird or default ConnectionEntity context. It passes both
 * to ResumoIndicadoresProdutividadeService. Index sets the static Util request flag whose value
 * keys the AppSettings lookups for the addresses the page later calls. Company lists arrive with
 * &quot; entities, which Index and the group actions turn back into double quotes while GetData
 * and ExportExcel strip out.
 */
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no instance state; every call builds its own filter, context and service.
    /// </summary>
    public class ResumoIndicadoresProdutividadeController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // A non-empty id short-circuits the action and returns an empty JsonResult with no
                // data. Only an empty id reaches the parameter screen below.
                if (!string.IsNullOrEmpty(id))
                    return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                // No date entry is added here; the filter holds only what filtros and Empresas
                // supply.
                var filtro = new Filtro(filtros);


                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only the &quot; entity becomes a double quote. Other HTML entities stay as
                    // they are, unlike the full HtmlDecode in ResumoHodometroController.
                    Empresas = Empresas.Replace("&quot;","\"");
                    filtro.AddFiltro("empresas", Empresas, String.Empty, "lista");

                    
                }


                DbContext context;
                var connMysql = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var model = (Dashboard.Dominio.Interfaces.IBaseViewModel)new ResumoIndicadoresProdutividadeService(context, filtro).GetParams();
                // Only "1", after trimming and lowercasing, sets the static flag. The address
                // lines below read it back through GetRequisicaoInterna.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Resumo Produtividade";
                // The model carries the quote-restored company string, the same value placed in
                // the filter.
                model.Empresas = Empresas;

                model.Position = Position;

                model.Requisicao = Util.GetRequisicaoInterna;
                
                // These are the endpoints the parameter page calls: PDF export, report data,
                // Excel, and the two group loaders. Each is the configured base address with a
                // route appended.
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/ExportPdf";
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/GetData");
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/ExportExcel");
                model.dados.Add("ViewAddresGrupo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/GetGrupos");
                model.dados.Add("ViewAddresGrupo1", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/GetGrupos1");
                
                return View("Params", model);
            }
            catch
            {
                // Any exception is caught without logging and yields an empty JsonResult rather
                // than an error view.
                return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string grupo = "", string grupo1 = "", string grupo2 = "",string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string dataRelatorio = "", string horaTrabalho = "", string tipoRelatorio = "",string tipo = "",string subTipo = "",string operacaoPagina = "",string tipo_relatorio = "",bool ranking_sintetico = false,bool pontos = false, string km_corte = "", string requisicao = "" , bool agrupado = false)
        {
            try
            {
                // The validated value becomes Requisicao and keys every AppSettings lookup in the
                // model below.
                requisicao = Util.RequisicaoValida(requisicao);
                var filtro = new Filtro();
                
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here &quot; is removed rather than turned into a quote, so [&quot;1&quot;]
                    // reaches the filter as [1]. Index and the group actions keep the quotes
                    // instead.
                    Empresas = Empresas.Replace("&quot;","");
                    filtro.AddFiltro("empresas", Empresas, String.Empty, "lista");
                }
                

                // Date, work-hour and report-type values are single "igual" entries, added even
                // when empty.
                filtro.AddFiltro("datarelatorio", dataRelatorio, null, "igual");
                filtro.AddFiltro("horatrabalho", horaTrabalho, null, "igual");
                filtro.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");

                // The three group levels are list entries. Only grupo1 and grupo2 pass the extra
                // empty fifth argument to AddFiltro.
                filtro.AddFiltro("grupo", grupo, null, "lista");
                filtro.AddFiltro("grupo1", grupo1, null, "lista", "");
                filtro.AddFiltro("grupo2", grupo2, null, "lista", "");


                // Serialised after every entry is added, so the model's filtros reflects the built
                // filter.
                var fil = filtro.ToString();

                DbContext context;
                var connMysql = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var obj = new ResumoIndicadoresProdutividadeService(context, filtro);
                if (width.HasValue) obj.setTotalWidth(width.Value);
                // Routing through object lets the interface cast compile whatever the service
                // declares. If the runtime object does not implement IBaseViewModel, the cast
                // throws and the catch returns the 404 view.
                var model = (Dashboard.Dominio.Interfaces.IBaseViewModel)(object)obj.GetData(false);
                // A null model falls through to return null, which gives an empty response.
                if (model != null)
                {
                    
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = fil;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Resumo Indicadores";
                    model.Empresas = Empresas;
                    model.Position = Position;
                    
                    model.Requisicao = requisicao;
                    // Unlike Index, these addresses are keyed by the validated requisicao argument
                    // instead of the static Util flag.
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ResumoIndicadoresProdutividade/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "ResumoIndicadoresProdutividade/ExportExcel");
                    // tipoRelatorio also reaches the view directly, alongside its filter entry.
                    model.dados.Add("tipoRelatorio",tipoRelatorio);

                    
                    return PartialView("Index", model);
                }


                return null;
            }
            catch (Exception e)
            {
                // Failures here are logged and answered with the 404 error view, whereas Index
                // swallows them silently.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportExcel(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string grupo = "", string grupo1 = "", string grupo2 = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string dataRelatorio = "", string horaTrabalho = "", string tipoRelatorio = "", string tipo = "", string subTipo = "", string operacaoPagina = "", string tipo_relatorio = "", bool ranking_sintetico = false, bool pontos = false, string km_corte = "", string requisicao = "", bool agrupado = false)
        {
            try
            {
                // Takes the same parameter list as GetData and rebuilds the same filter entries,
                // including stripping &quot;, so the spreadsheet is filtered like the rendered
                // report.
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "");
                    filtro.AddFiltro("empresas", Empresas, String.Empty, "lista");
                }


                filtro.AddFiltro("datarelatorio", dataRelatorio, null, "igual");
                filtro.AddFiltro("horatrabalho", horaTrabalho, null, "igual");
                filtro.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");

                filtro.AddFiltro("grupo", grupo, null, "lista");
                filtro.AddFiltro("grupo1", grupo1, null, "lista", "");
                filtro.AddFiltro("grupo2", grupo2, null, "lista", "");

                DbContext context;
                var connMysql = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var obj = new ResumoIndicadoresProdutividadeService(context, filtro);
                // The generated spreadsheet result is returned as JSON data with GET allowed, or
                // null after logging on failure.
                return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet, Data = obj.GenerateExcel() };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        public JsonResult GetGrupos(string firebird = "", string mysql = "", string Empresas = "", string tipoRelatorio = "")
        {
            try
            {
                // Filters only by companies (quotes restored) and tiporelatorio; no group
                // selection is applied.
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), String.Empty, "lista");
                filtro.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");
                DbContext context;
                var connMysql = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");


                var obj = new ResumoIndicadoresProdutividadeService(context, filtro);
                // Returned as JSON with GET allowed. On failure, the error is logged and null
                // gives an empty response.
                return Json(obj.GetGrupos(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        public JsonResult GetGrupos1(string firebird = "", string mysql = "", string Empresas = "", string tipoRelatorio = "", string grupoCarregar = "", string grupo = "", string grupo1 = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), String.Empty, "lista");
                filtro.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");
                // grupoCarregar is added as its own "igual" entry. The chosen grupo and grupo1 are
                // single "igual" values here, not the "lista" entries GetData uses.
                filtro.AddFiltro("grupocarregar", grupoCarregar, null, "igual");
                filtro.AddFiltro("grupo", grupo, null, "igual");
                filtro.AddFiltro("grupo1", grupo1, null, "igual");

                DbContext context;
                var connMysql = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = connMysql.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = connMysql.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");


                var obj = new ResumoIndicadoresProdutividadeService(context, filtro);
                // Returned as JSON with GET allowed. On failure, the error is logged and null
                // gives an empty response.
                return Json(obj.GetGrupos1(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
    }
}
