/*
 * Builds a planned-routes report. The stored procedure returns route segments for the sectors
 * chosen in the filter, and GetData groups them by route code, making one page per route. Each
 * page holds a seven-column grid, its distances in km per segment type and an efficiency
 * percentage. GenerateExcel and GeneratePDF both start from GetData; the PDF rebuilds its rows
 * from the segment list kept in each page's "DadosRota" entry. LoadSetoresRotas and GetParams fill
 * the sector and route selection lists from other procedures, using the connection string passed
 * to them rather than the field.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Infraestrutura;
using ElmahLog = Infraestrutura.ElmahLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class RotasPlanejadas : Interfaces.Services
    {
        private readonly IFiltro _filtro;
        /// <summary>
        /// Connection string that GetData passes to the procedure; only the two-argument
        /// constructor sets it, so the other constructors leave it unset.
        /// </summary>
        private readonly string connectionString;

        public const string TIPO_VEICULO = "vei";
        int TotalWidth { get; set; }
        /// <summary>
        /// When set, overrides the page index of the container that GetData returns.
        /// </summary>
        public int? Page { get; set; }
        public RotasPlanejadas(IFiltro filtro) { _filtro = filtro; }
        public RotasPlanejadas()
        {
        }

        public RotasPlanejadas(Dashboard.Dominio.ViewModel.Filtro filtro, string connectionString)
        {
            _filtro = filtro;
            this.connectionString = connectionString;
        }
        /// <summary>
        /// Makes one BaseViewModel per route and wraps them all in a PagesBaseViewModel whose title
        /// is fixed.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> viewModels = new List<IBaseViewModel>();
            // index counts the pages added so far; last tells whether the page just added is the
            // final one.
            var index = 0;
            var last = false;
            // The procedure's "strsetores" parameter takes the filter's "setoresrotas" field
            // value.
            var parans = new Dictionary<string, object>()
            {
                {"strsetores",_filtro.PegarValorCampo("setoresrotas")}
            };

            // GroupBy keeps both the order in which groups first appear and the order of rows
            // inside each group, so segments stay in the order the procedure returned them.
            List<IGrouping<int, SetoresRotasTrechosFirebird>> listXrota = Util.ExecutarProcedure<SetoresRotasTrechosFirebird>(connectionString, "DADOSSETORESROTAS_GIS_DASHBOARD", parans).GroupBy(x => x.CodigoRota).ToList();
            var rotasCount = listXrota.Count();
            foreach (var group in listXrota)
            {
                if (group != null)
                {
                    List<SetoresRotasTrechosFirebird> listRota = group.ToList();
                    // Each group from GroupBy has at least one row, so head is set; it supplies
                    // the sector, macro-sector and route descriptions for the page.
                    var head = listRota.FirstOrDefault();
                    Grid.Grid grid = new Grid.Grid();
                    grid.CssClass = "tablePersonalBorda";
                    grid.addAttributes("width", "100%");
                    // The header declares seven columns; every data row below must add exactly
                    // seven cells in the same order.
                    GridRow row = new GridRow();
                    row.AddCell(new GridTd { InnerHtml = "Sequencia", Align = "Center" });
                    row.AddCell(new GridTd { InnerHtml = "Rua", Align = "Left" });
                    row.AddCell(new GridTd { InnerHtml = "Transversal Anterior", Align = "Left" });
                    row.AddCell(new GridTd { InnerHtml = "Transversal Posterior", Align = "Left" });
                    row.AddCell(new GridTd { InnerHtml = "Distancia", Align = "Center" });
                    row.AddCell(new GridTd { InnerHtml = "Instrução", Align = "Left" });
                    row.AddCell(new GridTd { InnerHtml = "Tipo Trecho", Align = "Center" });
                    grid.addHeader(row);
                    // Totals are summed in meters, the unit shown with each segment, and divided
                    // by 1000 for the km labels.
                    float distanciaTotal = 0;
                    float distanciaColeta = 0;
                    float distanciaDeslocamento = 0;
                    float distanciaManual = 0;
                    foreach (var r in listRota)
                    {
                        GridRow rowGrid = new GridRow { CssClass = "trPersonalBorda" };
                        var tipoTrecho = string.Empty;
                        rowGrid.AddCell(new GridTd { InnerHtml = r.Sequencia, Align = "center" });
                        rowGrid.AddCell(new GridTd { InnerHtml = r.Rua });
                        rowGrid.AddCell(new GridTd { InnerHtml = r.Transversal_Inicio });
                        rowGrid.AddCell(new GridTd { InnerHtml = r.Transversal_Fim });
                        rowGrid.AddCell(new GridTd { InnerHtml = r.distancia + "m", Align = "Right" });
                        rowGrid.AddCell(new GridTd { InnerHtml = r.Instrucao, Align = "Left" });

                        distanciaTotal += r.distancia;
                        // Type codes are compared after trimming and uppercasing: null or "DS"
                        // counts as collection, "DN" as travel, and anything else, including an
                        // empty string, as manual collection. For example, " ds " becomes Coleta
                        // and "" becomes Coleta Manual. Every segment lands in exactly one bucket,
                        // so the three sums add up to distanciaTotal.
                        if (r.tipo == null || r.tipo.Trim().ToUpper().Equals("DS"))
                        {
                            distanciaColeta += r.distancia;
                            tipoTrecho = "Coleta";
                        }
                        else if (r.tipo.Trim().ToUpper().Equals("DN"))
                        {
                            distanciaDeslocamento += r.distancia;
                            tipoTrecho = "Deslocamento";
                        }
                        else
                        {
                            distanciaManual += r.distancia;
                            tipoTrecho = "Coleta Manual";
                        }

                        rowGrid.AddCell(new GridTd { InnerHtml = tipoTrecho, Align = "center" });
                        grid.addRow(rowGrid);
                    }
                    BaseViewModel viewModel = new BaseViewModel(grid);
                    // Efficiency is collected distance (manual plus regular) over total distance.
                    // Example: coleta 3000 m, manual 500 m and deslocamento 1500 m give
                    // 3500/5000*100 = "70.00%". A zero total divides by 1, which gives "0.00%"
                    // instead of NaN. Separators follow the current culture.
                    var efetividade = (((distanciaManual + distanciaColeta) / (distanciaTotal == 0 ? 1 : distanciaTotal)) * 100).ToString("#,##0.00") + "%";
                    // The raw segment list is kept on the page so that GeneratePDF can rebuild its
                    // rows without calling the procedure again.
                    viewModel.dados.Add("DadosRota", listRota);
                    viewModel.dados.Add("Setor", head.DescSetor);
                    viewModel.dados.Add("MacroSetor", head.DescMacroSetor);
                    viewModel.dados.Add("Rota", head.Descricao);
                    // Example: 1234 m becomes "1.23km " (separators depend on culture). The
                    // trailing space is part of the stored value.
                    viewModel.dados.Add("DistTotal", ((distanciaTotal / 1000).ToString("#,##0.00") + "km "));
                    viewModel.dados.Add("DistColeta", ((distanciaColeta / 1000).ToString("#,##0.00") + "km "));
                    viewModel.dados.Add("DistDeslocamento", ((distanciaDeslocamento / 1000).ToString("#,##0.00") + "km "));
                    viewModel.dados.Add("DistManual", ((distanciaManual / 1000).ToString("#,##0.00") + "km "));
                    viewModel.dados.Add("Eficiencia", efetividade);
                    // The grid title repeats the same labels and values stored in dados, joined
                    // with " | ".
                    grid.gridName = string.Format("SETOR: {0} | MACRO SETOR: {1} | ROTA: {2} | ", head.DescSetor, head.DescMacroSetor, head.Descricao) +
                        string.Format("Distância Total: {0} | ", ((distanciaTotal / 1000).ToString("#,##0.00") + "km ")) +
                        string.Format("Distância Coleta: {0} | ", ((distanciaColeta / 1000).ToString("#,##0.00") + "km ")) +
                        string.Format("Distância Deslocamento: {0} | ", ((distanciaDeslocamento / 1000).ToString("#,##0.00") + "km ")) +
                        string.Format("Distância Manual: {0} | ", ((distanciaManual / 1000).ToString("#,##0.00") + "km ")) +
                        string.Format("Eficiência: {0}", efetividade);
                    viewModel.indexPagina = index;
                    // Every non-empty group is added, so only the page at index rotasCount - 1 is
                    // marked as the last one. When there are no routes, last stays false.
                    viewModel.ultimaPagina = index == rotasCount - 1;
                    last = viewModel.ultimaPagina;
                    viewModels.Add(viewModel);
                    index++;
                }
            }

            // The container takes its ultimaPagina from the last page that was built.
            PagesBaseViewModel page = new PagesBaseViewModel(viewModels) { ultimaPagina = last };

            if (Page != null) page.indexPagina = Page.Value;
            page.dados.Add("Titulo", "Relatório de Rotas Planejadas");

            return page;
        }

        /// <summary>
        /// setores must be a JSON array of strings. Each sector is queried separately, and a
        /// failure for one sector is logged and skipped, so the other sectors still add their
        /// routes. Routes are not de-duplicated. The final sort compares Value as text, so "10"
        /// comes before "9".
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSetoresRotas(string connectionString, string setores)
        {
            Dictionary<string, List<SelectListItem>> dictionary = new Dictionary<string, List<SelectListItem>>();
            List<SelectListItem> list = new List<SelectListItem>();
            List<string> setoresList = JsonConvert.DeserializeObject<List<string>>(setores);
            var parans = new Dictionary<string, object>();
            foreach (var setor in setoresList)
            {
                // The same dictionary is reused, and clearing it makes sure only the current
                // sector code is sent.
                parans.Clear();
                parans.Add("codigosetor", setor);
                try
                {
                    List<SetoresRotasFirebird> listSetoresRotas = Util.ExecutarProcedure<SetoresRotasFirebird>(connectionString, "SETORESROTAS_GIS_DASHBOARD", parans).ToList();
                    foreach (var s in listSetoresRotas)
                    {
                        list.Add(new SelectListItem() { Value = s.Codigo.ToString(), Text = s.Descricao });
                    }
                }
                catch (Exception ex)
                {
                    ElmahLog.Logger.Error(ex);
                }
            }
            dictionary.Add("setoresrotas", list.OrderBy(x => x.Value).ToList());
            return dictionary;
        }

        /// <summary>
        /// Returns the "setores" list and the "setoresrotas" list, each sorted by its display text.
        /// Errors are logged, and "setoresrotas" is added outside the try block, so that key is
        /// present even when a procedure fails.
        /// </summary>
        public IViewModel GetParams(string connectionString)
        {
            BaseViewModel viewModel = new BaseViewModel();
            List<SelectListItem> list = new List<SelectListItem>();
            var parans = new Dictionary<string, object>();
            try
            {
                list = Util.ExecutarProcedure<SetoresRotasFirebird>(connectionString, "SETORES_GIS_DASHBOARD", parans).Select(s => new SelectListItem() { Value = s.Codigo.ToString(), Text = s.Descricao }).ToList();
                viewModel.dados.Add("setores", list.OrderBy(x => x.Text).ToList());
                parans.Clear();
                // The route procedure is called here with -1 as the sector code instead of a
                // chosen sector.
                parans.Add("codigosetor", -1);
                list = Util.ExecutarProcedure<SetoresRotasFirebird>(connectionString, "SETORESROTAS_GIS_DASHBOARD", parans).Select(r => new SelectListItem() { Value = r.Codigo.ToString(), Text = r.Descricao }).ToList();
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
            }
            viewModel.dados.Add("setoresrotas", list.OrderBy(x => x.Text).ToList());
            return viewModel;
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public void setTotalWidth(int width)
        {
            // Stores the given width less 25; for example, 1000 gives 975.
            TotalWidth = width - 25;
        }

        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }
        public string GenerateExcel()
        {
            // GetData's result is cast to IBaseViewModel and passed to the Excel builder together
            // with the filter; the method returns the path of the generated file.
            Excel excel = new Excel((IBaseViewModel)GetData(true), "RotasPlanejadas", "", true, _filtro, null, false);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            // Writes one HTML block per route page by hand instead of rendering the grid, so the
            // column set here must stay in line with the one built in GetData.
            IBaseViewModel viewmodel = (IBaseViewModel)GetData(true);
            List<IHtmlString> htmlStrings = new List<IHtmlString>();
            // Defines the tableAllBorders and divData classes used by the markup below. Cells draw
            // only their right and bottom borders and the table draws its top and left, so
            // adjacent cells never show doubled lines.
            var css = @"
                .tableAllBorders {
                    border-collapse: collapse;
                    border-spacing: 0;
                    border-top-color: black;
                    border-top-width: 1px;
                    border-top-style: solid;
                    border-left-color: black;
                    border-left-width: 1px;
                    border-left-style: solid;
                    width: 100%;
                }

                .tableAllBorders td {
                    border-collapse: collapse;
                    border-spacing: 0;
                    border-right-color: black;
                    border-right-width: 1px;
                    border-right-style: solid;
                    border-bottom-color: black;
                    border-bottom-width: 1px;
                    border-bottom-style: solid;
                    padding: 4px;
                    font-size: 8px;
                }

                .divData {
                    margin-top: 2px;
                    margin-bottom: 10px;
                    font-size: 10px;
                }";

            foreach (var model in viewmodel.getPages())
            {
                StringBuilder strHtml = new StringBuilder();
                // The summary reads the dados keys written by GetData; renaming a key there would
                // make this lookup throw.
                strHtml.Append(@"<div class='divData'>
                            <div>
                                Setor: " + model.dados["Setor"] + @"<br/>
                                Macro Setor: " + model.dados["MacroSetor"] + @"<br/>
                                Rota: " + model.dados["Rota"] + @"<br/>
                                Distância Total: " + model.dados["DistTotal"] + @"
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Coleta: " + model.dados["DistColeta"] + @" 
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Deslocamento: " + model.dados["DistDeslocamento"] + @"
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Manual: " + model.dados["DistManual"] + @"
                                &nbsp;&nbsp;&nbsp;&nbsp;Eficiência: " + model.dados["Eficiencia"] + @"<br/>
                            </div>
                            <table class='tableAllBorders' width='100%'>
	                            <thead class='GridThead'>
		                            <tr>
			                            <td width='50' align='Center'>Sequencia</td>
			                            <td align='Left'>Rua</td>
			                            <td align='Left'>Transversal Anterior</td>
			                            <td align='Left'>Transversal Posterior</td>
			                            <td width='50' align='Center'>Distancia</td>
			                            <td width='85' align='Left'>Instrução</td>
			                            <td width='64' align='Center'>Tipo Trecho</td>
		                            </tr>
	                            </thead>
                                <tbody class='GridTbody'>");

                // This cast depends on GetData storing a List<SetoresRotasTrechosFirebird> under
                // "DadosRota".
                foreach (var r in (List<SetoresRotasTrechosFirebird>)model.dados["DadosRota"])
                {
                    var tipoTrecho = string.Empty;
                    // Same type classification as in GetData; the two must change together, or the
                    // PDF and the grid will label segments differently.
                    if (r.tipo == null || r.tipo.Trim().ToUpper().Equals("DS"))
                    {
                        tipoTrecho = "Coleta";
                    }
                    else if (r.tipo.Trim().ToUpper().Equals("DN"))
                    {
                        tipoTrecho = "Deslocamento";
                    }
                    else
                    {
                        tipoTrecho = "Coleta Manual";
                    }
                    strHtml.Append(@"     <tr>
			                            <td align='Center'>" + r.Sequencia + @"</td>
			                            <td align='Left'>" + r.Rua + @"</td>
			                            <td align='Left'>" + r.Transversal_Inicio + @"</td>
			                            <td align='Left'>" + r.Transversal_Fim + @"</td>
			                            <td align='Center'>" + r.distancia + @"m</td>
			                            <td align='Left'>" + r.Instrucao + @"</td>
			                            <td align='Center'>" + tipoTrecho + @"</td>
                                    </tr>");
                }
                strHtml.Append(@"     </tbody>
                            </table>
                          </div>");

                // Each route becomes its own HtmlString entry, so the PDF receives the pages in
                // route order.
                htmlStrings.Add(new HtmlString(strHtml.ToString()));

            }
            // Orientation, CSS, file name and header are all set before GeneratePdf; the method
            // returns the path of the generated file.
            PDF pdf = new PDF(htmlStrings);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("RotasPlanejadas");
            pdf.setHeader("Rotas Planejadas");
            pdf.GeneratePdf();
            return pdf.GetUrlPath();

        }
    }
}
