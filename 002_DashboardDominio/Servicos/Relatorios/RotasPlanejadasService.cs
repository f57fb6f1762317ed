/*
 * Builds the planned-routes report. GetData runs a Firebird stored procedure for the route
 * segments of the selected sectors, groups the rows by route code, and turns each route into one
 * page: an HTML grid plus summary values (distances in km and an efficiency percentage).
 * GenerateExcel and GeneratePDF both call GetData and work from the pages it returns, and the PDF
 * path reads back the keys that GetData stores in each page's dados. LoadSetoresRotas and
 * GetParams fill the filter dropdowns from other procedures, and both take the connection string
 * as an argument instead of using the field.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Grid;
using Infraestrutura.ElmahLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class RotasPlanejadasService : Services
    {

        /// <summary>
        /// Supplies the "setoresrotas" filter value to GetData, and is passed on to the Excel
        /// builder.
        /// </summary>
        private readonly IFiltro _filtro;
        /// <summary>
        /// Only the (Filtro, string) constructor sets this, so GetData needs an instance built with
        /// that constructor; the other constructors leave it null.
        /// </summary>
        private readonly String connectionString;
        public const string TIPO_VEICULO = "vei";

        private int TotalWidth { get; set; }
        /// <summary>
        /// When it has a value, it overrides indexPagina on the container that GetData returns.
        /// </summary>
        public int? Page { get; set; }

        public RotasPlanejadasService(IFiltro filtro) { _filtro = filtro; }
        public RotasPlanejadasService()
        {
        }

        public RotasPlanejadasService( Filtro filtro, String connectionString)
        {
            this._filtro = filtro;
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Returns a PagesBaseViewModel that holds one BaseViewModel per route code, in the order
        /// each code first appears in the procedure result; GroupBy keeps that order and also keeps
        /// the original row order within each route.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var listaPages = new List<IBaseViewModel>();
            var page = 0;
            var ultimaPagina = false;
            
            // The sector selection is read as a single value from the filter's "setoresrotas"
            // field and passed to the procedure as "strsetores".
            var parametros = new Dictionary<string, dynamic>()
            {
                { "strsetores", _filtro.PegarValorCampo("setoresrotas")}
            };
            

            var DadosRota = Util.ExecutarProcedure<SetoresRotasTrechosFirebird>(connectionString, "DADOSSETORESROTAS_GIS_DASHBOARD", parametros);

            var dados = DadosRota.GroupBy(x => x.CodigoRota);

            // Counts the route groups so the last page can be flagged.
            var totalPage = dados.Count();

            foreach (var item in dados)
            {
                if (item == null) continue;

                var dadosRota = item.ToList();
                // A GroupBy group always has at least one row, so this gives the sector, macro
                // sector and route descriptions shared by the page.
                var firstOrDefault = dadosRota.FirstOrDefault();

                Grid.Grid grid = new Grid.Grid();

                grid.CssClass = "tablePersonalBorda";
                grid.addAttributes("width", "100%");

                GridRow header = new GridRow();

                header.AddCell(new GridTd { InnerHtml = $"Sequencia", Align = "Center" });
                header.AddCell(new GridTd { InnerHtml = $"Rua", Align = "Left" });
                header.AddCell(new GridTd { InnerHtml = $"Transversal Anterior", Align = "Left" });
                header.AddCell(new GridTd { InnerHtml = $"Transversal Posterior", Align = "Left" });
                header.AddCell(new GridTd { InnerHtml = $"Distancia", Align = "Center" });
                header.AddCell(new GridTd { InnerHtml = $"Instrução", Align = "Left" });
                header.AddCell(new GridTd { InnerHtml = $"Tipo Trecho", Align = "Center" });

                grid.addHeader(header);

                // These accumulate in metres as floats; they are divided by 1000 only for display.
                var distancia = 0.0f;
                var distanciaColeta = 0.0f;
                var distanciaDeslocamento = 0.0f;
                var distanciaColetaManual = 0.0f;

                foreach (var row in dadosRota)
                {
                    GridRow gridRow = new GridRow() { CssClass = "trPersonalBorda" };

                    var tipoTrecho = String.Empty;

                    gridRow.AddCell(new GridTd { InnerHtml = row.Sequencia, Align = "center" });
                    gridRow.AddCell(new GridTd { InnerHtml = row.Rua });
                    gridRow.AddCell(new GridTd { InnerHtml = row.Transversal_Inicio });
                    gridRow.AddCell(new GridTd { InnerHtml = row.Transversal_Fim });
                    gridRow.AddCell(new GridTd { InnerHtml = row.distancia + "m", Align = "Right"});
                    gridRow.AddCell(new GridTd { InnerHtml = row.Instrucao, Align = "Left" });


                    distancia += row.distancia;
                    // A segment type of null or "DS" (trimmed, any case) counts as Coleta, and
                    // "DN" counts as Deslocamento. Any other value, including an empty string,
                    // counts as Coleta Manual. GeneratePDF repeats this mapping, so the two must
                    // stay in step.
                    if (row.tipo == null || row.tipo.Trim().ToUpper().Equals("DS"))
                    {
                        distanciaColeta += row.distancia;
                        tipoTrecho = "Coleta";
                    }
                    else if (row.tipo.Trim().ToUpper().Equals("DN"))
                    {
                        distanciaDeslocamento += row.distancia;
                        tipoTrecho = "Deslocamento";
                    }
                    else
                    {
                        distanciaColetaManual += row.distancia;
                        tipoTrecho = "Coleta Manual";
                    }

                    gridRow.AddCell(new GridTd { InnerHtml = tipoTrecho, Align = "center" });

                    grid.addRow(gridRow);
                }

                var paginas = new BaseViewModel(grid);

                // Efficiency is the collected distance (manual plus regular) divided by the total
                // distance, times 100. A zero total divides by 1 instead and gives 0. Example:
                // coleta 800 m, manual 200 m, deslocamento 250 m gives a total of 1250 m, so 1000
                // / 1250 * 100 = 80, shown as 80.00% (the separators follow the current culture).
                var eficiencia = ((distanciaColetaManual + distanciaColeta) /
                                  ((distancia == 0) ? 1 : distancia) * 100).ToString(
                                          "#,##0.00") + "%";

                // GeneratePDF casts this entry back to List<SetoresRotasTrechosFirebird>, so it
                // must stay a List of that type.
                paginas.dados.Add("DadosRota", dadosRota);
                paginas.dados.Add("Setor", firstOrDefault.DescSetor);
                paginas.dados.Add("MacroSetor", firstOrDefault.DescMacroSetor);
                paginas.dados.Add("Rota", firstOrDefault.Descricao);
                // Example: 1250 m becomes "1.25km " with a trailing space; the other three
                // distances use the same format.
                paginas.dados.Add("DistTotal", (distancia / 1000).ToString("#,##0.00") + "km ");
                paginas.dados.Add("DistColeta", (distanciaColeta / 1000).ToString("#,##0.00") + "km ");
                paginas.dados.Add("DistDeslocamento", (distanciaDeslocamento / 1000).ToString("#,##0.00") + "km ");
                paginas.dados.Add("DistManual", (distanciaColetaManual / 1000).ToString("#,##0.00") + "km ");
                paginas.dados.Add("Eficiencia", eficiencia);

                // Repeats the same summary figures as a one-line caption for the grid.
                grid.gridName =
                            $"SETOR: {firstOrDefault.DescSetor} | MACRO SETOR: {firstOrDefault.DescMacroSetor} | ROTA: {firstOrDefault.Descricao} | " +
                            $"Distância Total: { (distancia / 1000).ToString("#,##0.00") }km  | "+
                            $"Distância Coleta: {(distanciaColeta / 1000).ToString("#,##0.00")}km  | " +
                            $"Distância Deslocamento: {(distanciaDeslocamento / 1000).ToString("#,##0.00") }km  | " +
                            $"Distância Manual: {(distanciaColetaManual / 1000).ToString("#,##0.00") }km  | " +
                            $"Eficiência: {eficiencia}";
                
                // Page indexes start at 0. Only the last group, where the index equals totalPage -
                // 1, gets ultimaPagina true.
                paginas.indexPagina = page;
                paginas.ultimaPagina = page == totalPage - 1;
                // Holds the flag from the last iteration. If the procedure returns no rows there
                // are no groups, so it stays false.
                ultimaPagina = paginas.ultimaPagina;

                listaPages.Add(paginas);
                page++;

            }
            
            var retorno = new PagesBaseViewModel(listaPages) { ultimaPagina = ultimaPagina };

            // A caller-set Page replaces the index; otherwise the container keeps its own default.
            if (Page.HasValue)
                retorno.indexPagina = Page.Value;

            retorno.dados.Add("Titulo", "Relatório de Rotas Planejadas");
            return retorno;
        }

        /// <summary>
        /// Expects setores as a JSON array of strings and runs the route procedure once per sector.
        /// A failure for one sector is logged and that sector is skipped, while routes already
        /// collected are kept. The combined list is sorted by Value as strings, so "10" comes
        /// before "9".
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSetoresRotas(string connectionString, string setores)
        {
            var retorno = new Dictionary<string, List<SelectListItem>>();

            List<SelectListItem> list = new List<SelectListItem>();

            var listSetores = JsonConvert.DeserializeObject<List<string>>(setores);

            Dictionary<string, dynamic> parametrosFirebird = new Dictionary<string, dynamic>();


            foreach (var setorId in listSetores)
            {
                // The same dictionary is reused, so it is cleared to send only the current sector
                // code on each call.
                parametrosFirebird.Clear();
                parametrosFirebird.Add("codigosetor", setorId);
               
                try
                {
                    var listaRotas = Util.ExecutarProcedure<SetoresRotasFirebird>(connectionString,"SETORESROTAS_GIS_DASHBOARD",parametrosFirebird).ToList();

                    foreach (var rota in listaRotas)
                    {
                        list.Add(new SelectListItem() { Value = rota.Codigo.ToString(), Text = rota.Descricao });
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            retorno.Add(
                "setoresrotas",list.OrderBy(x => x.Value).ToList());


            return retorno;
        }

        /// <summary>
        /// Returns the "setores" and "setoresrotas" dropdown lists. Empresas is a JSON array of
        /// company codes; a null, empty or "[]" value skips the company filter.
        /// </summary>
        public IViewModel GetParams(string connectionString, string Empresas)
        {
            BaseViewModel retorno = new BaseViewModel();

            List<SelectListItem> list = new List<SelectListItem>();
            
            Dictionary<string, dynamic> parametrosFirebird = new Dictionary<string, dynamic>();

            try
            {
                #region Setores
                // Runs with no parameters; the company filter is applied in memory afterwards.
                var setores = Util.ExecutarProcedure<SetoresFirebird>(connectionString, "SETORES_GIS_DASHBOARD", parametrosFirebird);

                if (!String.IsNullOrEmpty(Empresas) && !Empresas.Trim().Equals("[]"))
                {
                    var codigosEmpresas = JsonConvert.DeserializeObject<List<int>>(Empresas);
                    setores = setores.Where(x => codigosEmpresas.Contains(x.CodigoEmpresa)).ToList();
                }

                list = setores.Select(s => new SelectListItem() { Value = s.Codigo.ToString(), Text = s.Descricao }).ToList();

                // Sectors are sorted by their display text.
                retorno.dados.Add("setores", list.OrderBy(x => x.Text).ToList());

                #endregion Setores

                #region Rotas

                parametrosFirebird.Clear();
                // Requests routes with sector code -1 instead of a code taken from the sector list
                // above.
                parametrosFirebird.Add("codigosetor", -1);

                var rotas = Util.ExecutarProcedure<SetoresRotasFirebird>(connectionString, "SETORESROTAS_GIS_DASHBOARD", parametrosFirebird);

                list = rotas.Select(r => new SelectListItem() { Value = r.Codigo.ToString(), Text = r.Descricao }).ToList();

                #endregion Rotas
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            // Runs outside the try, so the "setoresrotas" key is always added. If the sector query
            // throws, list is still the empty initial list.
            retorno.dados.Add("setoresrotas", list.OrderBy(x => x.Text).ToList());

            return retorno;
        }

        /// <summary>
        /// Stores the given width minus 25, for example 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width) => TotalWidth = (width - 25);

        /// <summary>
        /// This report does not support graph IDs, detail data or a filter endpoint; these three
        /// members throw NotSupportedException.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the full report through GetData and casts the result to IBaseViewModel for the
        /// Excel builder, which writes the file and returns its URL path.
        /// </summary>
        public string GenerateExcel()
        {
            var icount = (IBaseViewModel)GetData(true);

            var excel = new Excel(icount, "RotasPlanejadas", "", true, _filtro);
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }
        /// <summary>
        /// Builds one HTML fragment per page from the values GetData stored, rebuilding the table
        /// from the raw rows instead of reusing the grid. The fragments are then passed to the PDF
        /// builder, which returns the URL path of the file.
        /// </summary>
        public string GeneratePDF()
        {
            var icount = (IBaseViewModel)GetData(true);

            var paginas = new List<IHtmlString>();

            // The class names here match the divData and tableAllBorders classes used in the
            // markup below; renaming one side drops the styling.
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

            foreach (var pagina in icount.getPages())
            {
                var html = new StringBuilder();

                // Every key read here must match a key GetData adds, because a missing key fails
                // on the indexer before the ?. is reached.
                html.Append(@"<div class='divData'>
                            <div>
                                Setor: " + pagina.dados["Setor"]?.ToString() + @"<br/>
                                Macro Setor: " + pagina.dados["MacroSetor"]?.ToString() + @"<br/>
                                Rota: " + pagina.dados["Rota"]?.ToString() + @"<br/>
                                Distância Total: " + pagina.dados["DistTotal"]?.ToString() + @"
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Coleta: " + pagina.dados["DistColeta"]?.ToString() + @" 
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Deslocamento: " + pagina.dados["DistDeslocamento"]?.ToString() + @"
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Manual: " + pagina.dados["DistManual"]?.ToString() + @"
                                &nbsp;&nbsp;&nbsp;&nbsp;Eficiência: " + pagina.dados["Eficiencia"]?.ToString() + @"<br/>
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

                // Relies on GetData storing each route's rows under "DadosRota" as a
                // List<SetoresRotasTrechosFirebird>.
                foreach (var row in (List<SetoresRotasTrechosFirebird>)pagina.dados["DadosRota"])
                {
                    var tipoTrecho = string.Empty;

                    // Same type-to-label mapping as in GetData, but here it only labels the row;
                    // no totals are summed.
                    if (row.tipo == null || row.tipo.Trim().ToUpper().Equals("DS"))
                    {
                        tipoTrecho = "Coleta";
                    }
                    else if (row.tipo.Trim().ToUpper().Equals("DN"))
                    {
                        tipoTrecho = "Deslocamento";
                    }
                    else
                    {
                        tipoTrecho = "Coleta Manual";
                    }

                    // The cells follow the same column order as the header row above.
                    html.Append($@"     <tr>
			                            <td align='Center'>{row.Sequencia}</td>
			                            <td align='Left'>{ row.Rua}</td>
			                            <td align='Left'>{ row.Transversal_Inicio}</td>
			                            <td align='Left'>{row.Transversal_Fim}</td>
			                            <td align='Center'>{ row.distancia + "m"}</td>
			                            <td align='Left'>{row.Instrucao}</td>
			                            <td align='Center'>{ tipoTrecho}</td>
                                    </tr>");
                }

                html.Append(@"     </tbody>
                            </table>
                          </div>");

                paginas.Add(new HtmlString(html.ToString()));
            }

            // Orientation, CSS, file name and header are all set before GeneratePdf runs.
            var pdf = new PDF(paginas);

            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("RotasPlanejadas");
            pdf.setHeader("Rotas Planejadas");
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }
    }
}
