/*
 * Builds the monthly collection summary by turning its own form into a filter for
 * ResumoColetaService and reusing that service's data. GetParams fills the form's combos from the
 * database, scoped to the chosen companies. GetData reads the submitted form back and delegates to
 * the summary service. GeneratePDF and GenerateExcel render the export data that GetData(true)
 * produces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // Resumo de Coleta Mensal: the monthly collection summary per operation of ResumoColetaService (tons, trips, km,
    // hours, trucks per month) for a period, limited by the operations or the vehicles chosen in the report's form.
    public class ResumoColetaMensalService
    {
        /// <summary>
        /// Each constant serves three roles: a value of the "tipofiltro" combo, the key of its
        /// option list in GetParams, and the field name GetData adds to the summary filter.
        /// </summary>
        public const string TIPO_FILTRO_OPERACAO = "operacao";
        public const string TIPO_FILTRO_VEICULO = "identificador";

        System.Data.Entity.DbContext context;
        private IFiltro _filtro;
        private int totalWidth { get; set; }

        public ResumoColetaMensalService(System.Data.Entity.DbContext context, Filtro filtro)
        {
            this.context = context;
            this._filtro = filtro;
        }

        public IBaseViewModel GetParams()
        {
            string empresas = _filtro.PegarValorCampo("empresas");
            var empresasCodigos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(empresas);
            // The "empresas" field holds a JSON list of company codes, so [3,7] becomes " AND
            // CODIGOEMPRESA IN (3,7)". An empty list adds no company restriction to either query.
            string whereEmpresa = empresasCodigos.Count > 0 ? " AND CODIGOEMPRESA IN (" + string.Join(",", empresasCodigos) + ")" : "";

            IBaseViewModel model = new BaseViewModel();
            model.dados.Add("tipofiltro", new List<SelectListItem> {
                new SelectListItem { Value = TIPO_FILTRO_OPERACAO, Text = "Operação" },
                new SelectListItem { Value = TIPO_FILTRO_VEICULO, Text = "Veículo" }
            });
            model.dados.Add(TIPO_FILTRO_OPERACAO, context.Database.SqlQuery<TabelaSelectGenerico>("SELECT CODIGO, DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + whereEmpresa + " ORDER BY DESCRICAO").ToList()
                .Select(x => new SelectListItem { Value = x.codigo, Text = x.descricao }).ToList());
            model.dados.Add(TIPO_FILTRO_VEICULO, context.Database.SqlQuery<TabelaSelectGenerico>("SELECT CODIGO, IDENTIFICADOR DESCRICAO FROM veiculos WHERE APAGADO = 'F'" + whereEmpresa + " ORDER BY IDENTIFICADOR").ToList()
                .Select(x => new SelectListItem { Value = x.codigo, Text = x.descricao }).ToList());
            return model;
        }

        public IBaseViewModel GetData(bool export = false)
        {
            // A fresh filter is built instead of passing _filtro on. The summary then sees only
            // the companies as a list, the period as a range, and at most one operation or vehicle
            // list.
            var filtroColeta = new Filtro();
            filtroColeta.AddFiltro("empresas", _filtro.PegarValorCampo("empresas"), string.Empty, "lista");
            filtroColeta.AddFiltro("data", _filtro.PegarValorCampo("data"), _filtro.PegarValor2Campo("data"), "entre");

            string tipoFiltro = _filtro.PegarValorCampo("tipofiltro");
            string lista = _filtro.PegarValorCampo("listafiltro");
            if (!string.IsNullOrEmpty(tipoFiltro) && !string.IsNullOrEmpty(lista))
                filtroColeta.AddFiltro(tipoFiltro, lista, string.Empty, "lista");

            var retorno = (IBaseViewModel)new ResumoColetaService(context, filtroColeta).GetData(export);
            // Overwrites the title the summary sets, so screen headers and exports name the
            // monthly report.
            retorno.dados["Titulo"] = "Resumo de Coleta Mensal";
            return retorno;
        }

        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        public string GeneratePDF()
        {
            List<IHtmlString> html = new List<IHtmlString>();
            // Export mode yields every page, and each page contributes only its grid HTML to the
            // landscape PDF.
            foreach (IBaseViewModel item in GetData(true).getPages())
            {
                html.Add(item.getGridHtml());
            }
            PDF pdf = new PDF(html);
            pdf.setOrientation("landscape");
            pdf.setFileName("ResumoColetaMensal");
            pdf.setHeader("Resumo de Coleta Mensal");
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        public string GenerateExcel()
        {
            Excel excel = new Excel(GetData(true), "ResumoColetaMensal");
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }
    }
}
