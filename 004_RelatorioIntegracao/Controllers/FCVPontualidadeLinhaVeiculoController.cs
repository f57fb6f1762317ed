/*
 * Serves one dashboard report through MVC actions: Index renders the Params page with the report's
 * default model, GetData renders the chart partial for a date range, vehicles and lines,
 * ExportExcel and ExportPdf return the service's generated output as JSON, and GetLinhas returns a
 * line list as JSON. Each action creates its own Filtro from the request arguments, chooses a
 * database context from the mysql and firebird arguments, and passes both to a new
 * FCVPontualidadeLinhaVeiculoService. The controller has no fields, so nothing is carried between
 * calls except what lives on the static Util type. Index writes the internal-request flag on Util
 * before reading the configuration key derived from it, and every failure is logged and converted
 * into an error view or a null result.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Servicos.Relatorios;
using Infraestrutura.ElmahLog;
using System;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Every action here builds its filter, database context and service per call, and none of them
    /// stores anything on the controller instance.
    /// </summary>
    public class FCVPontualidadeLinhaVeiculoController : Controller
    {
        /// <summary>
        /// Loads the default parameters from the service's GetParams, copies the display arguments
        /// onto that model, adds the addresses of the export, data and line-list actions, and
        /// renders the full Params view. The filtros string is stored back on the model unchanged,
        /// while the Filtro parsed from it only feeds the service.
        /// </summary>
        public ActionResult Index(
            string id = "",
            int? width = null,
            int? height = null,
            string firebird = "",
            string mysql = "",
            // Adicionando parametros extras ao objeto filtro
            string filtros = "",
            string titulo = "",
            string fontColor = "",
            string backgroundColor = "",
            string Empresas = "",
            string Position = "",
            string requisicaointerna = "")
        {
            // Any exception from building the filter, configuring the context or calling the
            // service is logged, and the action answers with the _404 error view instead of
            // letting the exception escape.
            try
            {
                // Adicionando parametros extras ao objeto filtro
                Filtro filtro = new Filtro(filtros);

                // Companies arrive HTML-encoded and are decoded before becoming a list filter, so
                // for example "&amp;" becomes "&". An empty value adds no company filter at all.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // -PREENCHENDO INFORMAÇÕES PADRÕES
                System.Data.Entity.DbContext contexto;
                ContextConfigService contextConfig = new ContextConfigService();

                // The mysql argument wins over firebird, and the ConnectionEntity connection is
                // the fallback. Commas are removed before the emptiness test, so a value made only
                // of commas counts as absent. For example, with mysql=",," and firebird="x",
                // ConfigFirebird("x") is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = contextConfig.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");

                // -OBTENDO O MODEL PADRÃO E SEUS FILTROS
                IBaseViewModel obj = new FCVPontualidadeLinhaVeiculoService(contexto, filtro).GetParams();

                // -ADICIONANDO LOS RESPECTIVOS CAMPOS QUE SERÃO PASSADOS PARA O JAVASCRIPT
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // The flag on Util has just been set from requisicaointerna. Only "1" after
                // trimming and lowercasing, such as " 1 ", makes it true; anything else makes it
                // false. The appSettings lookups below take their key from
                // Util.GetRequisicaoInterna, so they depend on that assignment coming first.
                obj.id = id;
                obj.width = width;
                obj.height = height;
                obj.firebird = firebird;
                obj.mysql = mysql;
                obj.filtros = filtros;
                // ServerAddress is the raw appSettings value for that key. A key absent from
                // configuration yields null.
                obj.ServerAddress = WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna];
                obj.DashboardTitle = titulo;
                obj.FontColor = fontColor;
                obj.BackgroundColor = backgroundColor;
                obj.Title = "Contestação Pontos Justificados";
                obj.Empresas = HttpUtility.HtmlDecode(Empresas);
                obj.Position = Position;
                obj.Requisicao = Dashboard.Dominio.Components.Util.GetRequisicaoInterna;
                // Each action address is the configured base followed by controller and action, so
                // a base B gives B + "FCVPontualidadeLinhaVeiculo/ExportPdf". If the setting is
                // missing, concatenation treats null as empty and only the relative path remains.
                obj.ViewAddress = WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/ExportPdf";
                // The Excel, data and line-list addresses go into dados under fixed key names, so
                // renaming a key changes what the model exposes to the page.
                obj.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/ExportExcel");
                obj.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/GetData");
                obj.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/GetLinhas");

                // Index returns a full view, not a partial, which is what separates it from
                // GetData below.
                return View("Params", obj);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// GetData - Retorna os dados do gráfico
        /// </summary>
        /// <param name="id"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="firebird"></param>
        /// <param name="mysql"></param>
        /// <param name="titulo"></param>
        /// <param name="fontColor"></param>
        /// <param name="backgroundColor"></param>
        /// <param name="Empresas"></param>
        /// <param name="Position"></param>
        /// <param name="datainicio"></param>
        /// <param name="datafim"></param>
        /// <param name="veiculos"></param>
        /// <param name="linhas"></param>
        /// <param name="requisicao"></param>
        /// <returns></returns>
        public ActionResult GetData(
            string id = "",
            int? width = null,
            int? height = null,
            string firebird = "",
            string mysql = "",
            string titulo = "",
            string fontColor = "",
            string backgroundColor = "",
            string Empresas = "",
            string Position = "",
            string datainicio = "",
            string datafim = "",
            string veiculos = "",
            string linhas = "",
            string requisicao = "")
        {
            // Unlike Index, the filter is assembled from separate arguments rather than parsed
            // from a serialized string. Its ToString form is what the returned model carries in
            // filtros.
            try
            {
                // RequisicaoValida maps the incoming requisicao to the key used for appSettings
                // lookups. That result, not the raw argument, is what gets echoed in
                // obj.Requisicao.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel obj;
                Filtro filtros = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // The date range uses the "entre" type with start and end values, and vehicles and
                // lines are lists with no second value. Unlike companies, these three filters are
                // added even when their arguments are empty.
                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                filtros.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtros.AddFiltro("linhas", linhas, string.Empty, "lista", "");

                // The filter is serialized only after every filter has been added, so the string
                // includes all of them.
                string filtro = filtros.ToString();

                #region Contexto do banco de dados
                System.Data.Entity.DbContext contexto;
                ContextConfigService contextConfig = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = contextConfig.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");
                #endregion

                // -OBTENDO A VIEWMODEL E SE INCLUINDO OS FILTROS
                var Service = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);
                // A missing width leaves the service's total width untouched. A width of 0 still
                // has a value and is forwarded.
                if (width.HasValue)
                    Service.setTotalWidth(width.Value);
                // The service result is cast directly to IBaseViewModel. A result of another type
                // throws InvalidCastException, which lands in the catch below.
                obj = (IBaseViewModel)Service.GetData(false);

                if (obj != null)
                {
                    // -ADICIONANDO LOS RESPECTIVOS CAMPOS QUE SERÃO PASSADOS PARA O JAVASCRIPT
                    obj.id = id;
                    obj.width = width;
                    obj.height = height;
                    obj.firebird = firebird;
                    obj.mysql = mysql;
                    obj.filtros = filtro;
                    // These addresses are read with the validated requisicao key, whereas the
                    // three dados entries below use the key held by Util.GetRequisicaoInterna.
                    obj.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    obj.DashboardTitle = titulo;
                    obj.FontColor = fontColor;
                    obj.BackgroundColor = backgroundColor;
                    obj.Title = "RPM x Tempo";
                    obj.Empresas = HttpUtility.HtmlDecode(Empresas);
                    obj.Position = Position;
                    obj.Requisicao = requisicao;
                    obj.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "FCVPontualidadeLinhaVeiculo/ExportPdf";
                    obj.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    obj.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/ExportExcel");
                    obj.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/GetData");
                    obj.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/GetLinhas");

                    // PartialView renders the Index view without a layout, so only the chart
                    // fragment is returned.
                    return PartialView("Index", obj);
                }

                // A null model means there is nothing to render. MVC turns a null action result
                // into an empty response.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Errors answer with the full error view, even though the success path returns a
                // partial.
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// ExportExcel - Exporta o groficos para excel 
        /// </summary>
        /// <param name="firebird"></param>
        /// <param name="mysql"></param>
        /// <param name="datainicio"></param>
        /// <param name="datafim"></param>
        /// <param name="veiculos"></param>
        /// <param name="linhas"></param>
        /// <param name="requisicao"></param>
        /// <param name="Empresas"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(
            string firebird = "",
            string mysql = "",
            string datainicio = "",
            string datafim = "",
            string veiculos = "",
            string linhas = "",
            string requisicao = "",
            string Empresas = "")
        {
            // Builds the same filter set as GetData and the same context choice, then returns the
            // service's GenerateExcel result as the JSON payload.
            try
            {
                Filtro filtros = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                filtros.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtros.AddFiltro("linhas", linhas, string.Empty, "lista", "");


                #region Contexto do banco de dados
                System.Data.Entity.DbContext contexto;
                ContextConfigService contextConfig = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = contextConfig.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");
                #endregion

                var Service = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);
                // AllowGet is needed because MVC's JsonResult refuses GET requests by default.
                // Without it, a plain GET to this address would fail instead of returning data.
                return new JsonResult { Data = Service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and null is returned. MVC sends that as an
                // empty response rather than JSON.
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// ExportPdf - Exporta o groficos para Pdf
        /// </summary>
        /// <param name="firebird"></param>
        /// <param name="mysql"></param>
        /// <param name="datainicio"></param>
        /// <param name="datafim"></param>
        /// <param name="veiculos"></param>
        /// <param name="linhas"></param>
        /// <param name="requisicao"></param>
        /// <param name="Empresas"></param>
        /// <returns></returns>
        public JsonResult ExportPdf(
            string firebird = "",
            string mysql = "",
            string datainicio = "",
            string datafim = "",
            string veiculos = "",
            string linhas = "",
            string requisicao = "",
            string Empresas = "")
        {
            // Follows the same flow as ExportExcel, except that GeneratePDF supplies the payload.
            // The context choice keeps the order mysql, then firebird, then ConnectionEntity.
            try
            {
                Filtro filtros = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                filtros.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtros.AddFiltro("linhas", linhas, string.Empty, "lista", "");

                System.Data.Entity.DbContext contexto;
                var contextConfig = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = contextConfig.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");

                var Service = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);
                return new JsonResult { Data = Service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // A failed export is logged and yields an empty response.
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// GetLinhas - Chama o services que retornar as linhas
        /// </summary>
        /// <param name="firebird"></param>
        /// <param name="mysql"></param>
        /// <param name="Empresas"></param>
        /// <param name="datainicio"></param>
        /// <param name="datafim"></param>
        /// <param name="veiculos"></param>
        /// <param name="linhas"></param>
        /// <returns></returns>
        public JsonResult GetLinhas(
            string firebird = "",
            string mysql = "",
            string Empresas = "",
            string datainicio = "",
            string datafim = "",
            string veiculos = "",
            string linhas = ""
            )
        {
            // Filters by companies, the date range and vehicles, then returns whatever LoadLinhas
            // yields as JSON.
            try
            {
                Filtro filtros = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                // Here vehicles pass null as the second value instead of string.Empty.
                filtros.AddFiltro("veiculos", veiculos, null, "lista", "");

                #region Contexto do banco de dados
                System.Data.Entity.DbContext contexto;
                ContextConfigService contextConfig = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = contextConfig.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");
                #endregion

                var service = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);
                // The Json helper serializes the LoadLinhas result, and AllowGet lets a GET
                // request receive it.
                return Json(service.LoadLinhas(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Failures are logged and produce an empty response instead of a JSON error.
                Logger.Error(ex);
                return null;
            }
        }

    }

}
