/*
 * Builds a trip efficiency report per line: each terminal departure is listed with its link to the
 * next terminal, and trips whose departure or arrival is missing or annulled are counted. GetData
 * runs the SQL query and walks the rows in line, date and departure order. From them it builds a
 * grid with line headers, per-day subtotals and per-line subtotals, and it also stores the raw row
 * list and title in the view model. GeneratePDF rebuilds the same layout as HTML from that stored
 * list, while GenerateExcel hands the whole model to the Excel component. WhereDataExecucao turns
 * the filter's date, vehicle and line fields into the SQL condition that GetData and LoadLinhas
 * share, and GetParams fills the vehicle choices.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.DataVisualization.Charting;
using Newtonsoft.Json;
using Dashboard.Contexto.Models;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Its only state is the database context and the filter received at construction, so every
    /// query and export reflects whatever values the filter holds when the method is called.
    /// </summary>
    public class FCVEficienciaLinhaService : Interfaces.Services
    {
        /// <summary>
        /// Used only through Database.SqlQuery with raw SQL text; no entity sets are read here.
        /// </summary>
        private DbContext context;
        /// <summary>
        /// Supplies the 'data', 'veiculos', 'linhas', 'empresas' and 'login' fields read across the
        /// methods below.
        /// </summary>
        private Filtro filtro;
        private int totalWidth { get; set; }

        public FCVEficienciaLinhaService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Runs the same query and grid construction as the screen view, then lets the Excel
        /// component write the file and returns the path it reports, so column changes in GetData
        /// also reach the spreadsheet.
        /// </summary>
        public string GenerateExcel()
        {
            var model = (IBaseViewModel)GetData(true);
            var excel = new Components.Excel(model, "FCVEficienciaLinha", "", true, filtro, null, true);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        /// <summary>
        /// Rebuilds the report as HTML text from the row list that GetData stores, not from its
        /// grid, so the grouping loop here mirrors GetData's loop and both must change together to
        /// keep the screen and PDF totals matching.
        /// </summary>
        public string GeneratePDF()
        {
            var model = (IBaseViewModel)GetData(true);
            var html = new List<IHtmlString>();
            string css = @"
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
}
.trDestaque {
    font-family: Verdana, Arial, Helvetica, sans-serif;
    font-weight: bold;
    font-size: 14px;
    height: 32px;
    background-color: #AECEE5;
}
.trDestaque1 {
    font-family: Verdana, Arial, Helvetica, sans-serif;
    font-weight: bold;
    font-size: 12px;
}
";
            // Keeps the title of the last page that had data; it becomes the PDF header and stays
            // empty when no page carries data.
            string titulo = "";
            foreach( IBaseViewModel pageModels in model.getPages())
            {
                // Tests the page's data dictionary, not the row list, so an empty query result
                // still yields a table with the parameter block and zeroed subtotals.
                if(pageModels.dados.Count > 0)
                {
                    string montaHtml = String.Empty;

                    titulo = (string)pageModels.dados["Titulo"];

                    var listFCVEficiencia = (List<FCVEficienciaLinha>)pageModels.dados["listFCVEficiencia"];

                    // The period shown is the raw filter text, HTML-encoded, not the parsed dates
                    // that WhereDataExecucao puts into the SQL.
                    var dataI = filtro.PegarValorCampo("data");
                    var dataF = filtro.PegarValor2Campo("data");

                    montaHtml = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=6 Align='Center'>Parametros</td>
                                    </tr>
                                    <tr>
                                        <td ColSpan=2 Align='left'>Período:</td>
                                        <td ColSpan=4 Align='left'>De: " + HttpUtility.HtmlEncode(dataI) + " Ate: " + HttpUtility.HtmlEncode(dataF) + @"</td>
                                    </tr>";

                    string trStyle = "";
                    // Sentinel meaning no line seen yet, so the first row opens a line header
                    // without first closing a previous line's subtotals.
                    string oldLinha = "#@00@#";
                    // Placeholder only; the first row always takes the line-change branch, which
                    // overwrites it with that row's date.
                    DateTime data = DateTime.Now.Date;
                    // Day counters reset at each date or line change, line counters only at line
                    // changes; errors count rows matching the failure test below.
                    int cntDia = 0;
                    int cntDiaErros = 0;
                    int cntLinha = 0;
                    int cntLinhaErros = 0;

                    foreach (var row in listFCVEficiencia)
                    {
                        // Line changes are found only by comparing consecutive rows, which is why
                        // the query orders by line identifier first.
                        if (!oldLinha.Equals(row.Identificador_Linha))
                        {
                            if (!oldLinha.Equals("#@00@#"))// Zera contadores de quebra de linha
                            {
                                montaHtml = montaHtml + @" <tr class='trDestaque'>
                                                <td colspan='2'>Resultado do dia</td>
                                                <td colspan='2'>" + cntDia.ToString("#,##0.00") + @"</td>
                                                <td colspan='2'>" + cntDiaErros.ToString("#,##0.00") + @"</td>
                                            </tr>";

                                montaHtml = montaHtml + @" <tr class='trDestaque'>
                                                <td colspan='2'>Resultado do Linha</td>
                                                <td colspan='2'>" + cntLinha.ToString("#,##0.00") + @"</td>
                                                <td colspan='2'>" + cntLinhaErros.ToString("#,##0.00") + @"</td>
                                            </tr>";
                                montaHtml = montaHtml + @" <tr>
                                                <td colspan='6'> &nbsp; </td>
                                            </tr>";
                            }
                            // Setting the date here stops the day check below from emitting an
                            // empty day subtotal right after a new line header.
                            oldLinha = row.Identificador_Linha;
                            data = row.Data_Execucao;
                            cntDia = 0;
                            cntDiaErros = 0;
                            cntLinha = 0;
                            cntLinhaErros = 0;

                            montaHtml = montaHtml + @" <tr class='trDestaque'>
                                            <td colspan='2'>Linha</td>
                                            <td colspan='4'>" + HttpUtility.HtmlEncode(row.Identificador_Linha) + " - " + HttpUtility.HtmlEncode(row.Descricao_Linha) + @"</td>
                                        </tr>";

                            montaHtml = montaHtml + @" <tr class='trDestaque'>
                                            <td rowspan='2'>Data de Execução</td>
                                            <td colspan='2'>Terminal</td>
                                            <td colspan='2'>Proximo Terminal</td>
                                            <td rowspan='2'>Status</td>
                                        </tr>";

                            montaHtml = montaHtml + @" <tr class='trDestaque'>
                                            <td>Hora Realizada Saida</td>
                                            <td>Saida Anulada</td>
                                            <td>Hora Realizada Chegada</td>
                                            <td>Chegada Anulada</td>
                                        </tr>";
                        }
                        // Example: line A has two rows on day 1, one of them failed, then one row
                        // on day 2; the day-2 row emits a day subtotal of 2.00 and 1.00, resets
                        // the day counters and then counts itself, leaving the line counter at 3.
                        if (data != row.Data_Execucao)
                        {

                            montaHtml = montaHtml + @" <tr class='trDestaque'>
                                                <td colspan='2'>Resultado do dia</td>
                                                <td colspan='2'>" + cntDia.ToString("#,##0.00") + @"</td>
                                                <td colspan='2'>" + cntDiaErros.ToString("#,##0.00") + @"</td>
                                            </tr>";

                            data = row.Data_Execucao;
                            cntDia = 0;
                            cntDiaErros = 0;
                        }
                        cntDia++;
                        cntLinha++;

                        string status = "Realizado";
                        // A trip counts as an error when it has no departure time, its departure
                        // is annulled with "T", a next terminal exists but has no arrival time, or
                        // the arrival is annulled with "T"; a null Chegada_Anulada is expected
                        // when there is no next terminal.
                        if (!row.Hora_Realizada_Saida.HasValue || row.Saida_Anulada.Equals("T") || (row.Codigo.HasValue && !row.Hora_Realizada_Chegada.HasValue) || (row.Chegada_Anulada != null && row.Chegada_Anulada.Equals("T")))
                        {
                            cntDiaErros++;
                            cntLinhaErros++;
                        }
                        // Uses the same four conditions as the error test, but a departure failure
                        // takes priority, so a trip failing both ways is labelled only as a
                        // departure failure.
                        if (!row.Hora_Realizada_Saida.HasValue || row.Saida_Anulada.Equals("T"))
                        {
                            status = "Saida não realizada";
                        }
                        else if ((row.Codigo.HasValue && !row.Hora_Realizada_Chegada.HasValue) || (row.Chegada_Anulada != null && row.Chegada_Anulada.Equals("T")))
                        {
                            status = "Chegada não realizada";
                        }
                        // Missing times become empty cells; present ones show date and time to the
                        // second.
                        var realizadoSaida = !row.Hora_Realizada_Saida.HasValue ? "" : row.Hora_Realizada_Saida.Value.ToString("dd/MM/yyyy HH:mm:ss");
                        var realizadoChegada = !row.Hora_Realizada_Chegada.HasValue ? "" : row.Hora_Realizada_Chegada.Value.ToString("dd/MM/yyyy HH:mm:ss");
                        montaHtml = montaHtml + @" <tr '" + trStyle + @"'>
                                            <td>" + row.Data_Execucao.ToString("dd/MM/yyyy") + @"</td>
                                            <td> "+ realizadoSaida + @" </td>
                                            <td>" + HttpUtility.HtmlEncode(row.Saida_Anulada) + @"</td>
                                            <td>" + realizadoChegada + @"</td>
                                            <td>" + HttpUtility.HtmlEncode(row.Chegada_Anulada) + @"</td>
                                            <td>" + status + @"</td>
                                        </tr>";

                        // Toggles between an empty class and trPersonalCinza after every detail
                        // row, and it is not reset at line breaks.
                        trStyle = String.IsNullOrEmpty(trStyle) ? "trPersonalCinza" : String.Empty;
                    }
                    // Closes the last day and the last line after the loop; with no rows both
                    // subtotals show zero.
                    montaHtml = montaHtml + @" <tr class='trDestaque'>
                                                <td colspan='2'>Resultado do dia</td>
                                                <td colspan='2'>" + cntDia.ToString("#,##0.00") + @"</td>
                                                <td colspan='2'>" + cntDiaErros.ToString("#,##0.00") + @"</td>
                                            </tr>";

                    montaHtml = montaHtml + @" <tr class='trDestaque'>
                                                <td colspan='2'>Resultado do Linha</td>
                                                <td colspan='2'>" + cntLinha.ToString("#,##0.00") + @"</td>
                                                <td colspan='2'>" + cntLinhaErros.ToString("#,##0.00") + @"</td>
                                            </tr>";
                    montaHtml = montaHtml + @" </tbody>
                            </table>
                        </div>";


                    html.Add(new HtmlString(montaHtml));
                }
                
            }
            // One HTML block per page with data is rendered in landscape with the CSS above; the
            // author field is the filter's login value.
            var pdf = new Components.PDF(html);
            pdf.setOrientation("landscape");
            pdf.AddCss(css);
            pdf.setFileName("ContestacaoResumo");
            pdf.setHeader(titulo);
            pdf.setAuthor(filtro.PegarValorCampo("login"));
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Returns one page holding the grid, with the title and raw row list stored in its data
        /// dictionary under the keys that GeneratePDF reads.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var viewModels = new List<IBaseViewModel>();
            var titulo = "FCV Eficiencia de Linhas";

            // true so the selected lines narrow the rows, unlike the line list built in
            // LoadLinhas.
            var dtSqlWhere = WhereDataExecucao(true);

            // Each terminal row takes its execution date from the parent table, and a left join to
            // its next terminal through PK_PROXIMO fills CODIGO, arrival time and arrival
            // annulment, which stay null when there is no next terminal. The ORDER BY 2,1,4 sorts
            // by line identifier, execution date and actual departure time, and the break
            // detection below depends on that order.
            var List = context.Database.SqlQuery<FCVEficienciaLinha>(@"SELECT lt.DATA_EXECUCAO, ltt.IDENTIFICADOR_LINHA, ltt.DESCRICAO_LINHA, ltt.HORA_REALIZADA_SAIDA, ltt.SAIDA_ANULADA, 
                                                                                              ltt1.CODIGO, ltt1.HORA_REALIZADA_CHEGADA, ltt1.CHEGADA_ANULADA 
                                                                                       FROM linhas_tabelas lt 
                                                                                       JOIN linhas_terminais ltt on ltt.CODIGO_PAI = lt.CODIGO
                                                                                       LEFT JOIN linhas_terminais ltt1 ON ltt1.CODIGO = ltt.PK_PROXIMO
                                                                                       WHERE " + dtSqlWhere + @" and ltt.IDENTIFICADOR_LINHA <> '09997' and ltt.IDENTIFICADOR_LINHA not like '%ESP%'
                                                                                       ORDER BY 2,1,4").ToList();

            var gd = new Grid.Grid() { gridName = "Relatorio Eficiencia das FCV", 
                                                       CssClass = "tablePersonalBorda" };
            gd.addAttributes("width","100%");
            var row = new GridRow();
            // Same sentinel as in GeneratePDF: until the first row arrives, there is no previous
            // line to close.
            string oldLinha = "#@00@#";

            DateTime data = DateTime.Now.Date;
            int cntDia = 0;
            int cntDiaErros = 0;
            int cntLinha = 0;
            int cntLinhaErros = 0;

            string trStyle = "";

            foreach (var item in List)
            {
                if (!oldLinha.Equals(item.Identificador_Linha))
                {
                    // For every line after the first, writes the previous line's last day
                    // subtotal, its line subtotal and a blank spacer row before opening the new
                    // line.
                    if(!oldLinha.Equals("#@00@#"))// Zera contadores de quebra de linha
                    {
                        row = new GridRow();
                        row.CssClass = "trDestaque trPersonalBorda1";
                        row.AddCell(new GridTd() { InnerHtml= "Resultado do dia", Align="Left", ColSpan = 2 });
                        row.AddCell(new GridTd() { InnerHtml = cntDia.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
                        row.AddCell(new GridTd() { InnerHtml = cntDiaErros.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
                        gd.addRow(row);

                        row = new GridRow();
                        row.CssClass = "trDestaque trPersonalBorda1";
                        row.AddCell(new GridTd() { InnerHtml = "Resultado da Linha", Align = "Left", ColSpan = 2 });
                        row.AddCell(new GridTd() { InnerHtml = cntLinha.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
                        row.AddCell(new GridTd() { InnerHtml = cntLinhaErros.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
                        gd.addRow(row);

                        row = new GridRow();
                        row.CssClass = "trPersonalBorda1";
                        row.AddCell(new GridTd() { useHtml=true,InnerHtml = " &nbsp; ", Align="Center", ColSpan=6 });
                        gd.addRow(row);
                    }

                    
                    oldLinha = item.Identificador_Linha;
                    data = item.Data_Execucao;
                    cntDia = 0;
                    cntDiaErros = 0;
                    cntLinha = 0;
                    cntLinhaErros = 0;

                    // Opens the new line with its identifier and description, followed by two
                    // header rows.
                    row = new GridRow();
                    row.CssClass = "trDestaque trPersonalBorda1";
                    row.AddCell(new GridTd() { InnerHtml = "Linha", Align = "Left", ColSpan = 2 });
                    row.AddCell(new GridTd() { InnerHtml = item.Identificador_Linha + " - " + item.Descricao_Linha, Align = "Left", ColSpan = 4 });
                    gd.addRow(row);

                    // The first header row places Terminal over the departure columns and Proximo
                    // Terminal over the arrival columns, with blank cells above the date and
                    // status columns, for six columns in total.
                    row = new GridRow();
                    row.CssClass = "trDestaque trPersonalBorda1";
                    row.AddCell(new GridTd() { InnerHtml = "", Align = "Center", ColSpan = 1});
                    row.AddCell(new GridTd() { InnerHtml = "Terminal", Align = "Center", ColSpan=2 });
                    row.AddCell(new GridTd() { InnerHtml = "Proximo Terminal", Align="Center", ColSpan=2 });
                    row.AddCell(new GridTd() { InnerHtml = "", Align = "Center", ColSpan = 1 });
                    gd.addRow(row);

                    row = new GridRow();
                    row.CssClass = "trDestaque trPersonalBorda1";
                    row.AddCell(new GridTd() { InnerHtml = "Date Execução", Align = "Center", ColSpan=1});
                    row.AddCell(new GridTd() { InnerHtml = "Hora Realizada Saida", Align="Center",ColSpan = 1 });
                    row.AddCell(new GridTd() { InnerHtml = "Saida Anulada", Align="Center", ColSpan=1 });
                    row.AddCell(new GridTd() { InnerHtml = "Hora Realizada Chegada", Align="Center", ColSpan=1 });
                    row.AddCell(new GridTd() { InnerHtml = "Chegada Anulada", Align="Center", ColSpan=1 });
                    row.AddCell(new GridTd() { InnerHtml = "Stats", Align="Center", ColSpan=1 });
                    gd.addRow(row);
                }
                // A date change inside the same line closes the previous day only; the line totals
                // keep accumulating.
                if (data != item.Data_Execucao)
                {
                    row = new GridRow();
                    row.CssClass = "trDestaque trPersonalBorda1";
                    row.AddCell(new GridTd() { InnerHtml = "Resultado do dia", Align="Left", ColSpan=2 });
                    row.AddCell(new GridTd() { InnerHtml = cntDia.ToString("#,##0.00"), Align="Right", ColSpan=2 });
                    row.AddCell(new GridTd() { InnerHtml = cntDiaErros.ToString("#,##0.00"), Align="Right", ColSpan=2 });
                    gd.addRow(row);

                    data = item.Data_Execucao;
                    cntDia = 0;
                    cntDiaErros = 0;
                }
                // Each row counts once toward both totals, before the error test decides whether
                // it also counts as an error.
                cntDia++;
                cntLinha++;

                string status = "Realizado";
                // A trip is an error for the same four reasons as in GeneratePDF: no departure,
                // annulled departure, a next terminal without an arrival, or an annulled arrival.
                if (!item.Hora_Realizada_Saida.HasValue || 
                    item.Saida_Anulada.Equals("T") || 
                    (item.Codigo.HasValue && !item.Hora_Realizada_Chegada.HasValue) || 
                    (item.Chegada_Anulada != null && 
                     item.Chegada_Anulada.Equals("T")))
                {
                    cntDiaErros++;
                    cntLinhaErros++;
                }
                // Departure failures are checked first, so they decide the status when both sides
                // failed.
                if (!item.Hora_Realizada_Saida.HasValue || item.Saida_Anulada.Equals("T"))
                {
                    status = "Saida não realizada";
                }
                else if((item.Codigo.HasValue && !item.Hora_Realizada_Chegada.HasValue) || (item.Chegada_Anulada != null && item.Chegada_Anulada.Equals("T")))
                {
                    status = "Chegada não realizada";
                }
                var realizadoSaida = !item.Hora_Realizada_Saida.HasValue?"":item.Hora_Realizada_Saida.Value.ToString("dd/MM/yyyy HH:mm:ss");
                var realizadoChegada = !item.Hora_Realizada_Chegada.HasValue ? "" : item.Hora_Realizada_Chegada.Value.ToString("dd/MM/yyyy HH:mm:ss");
                // The alternating class is prefixed to the common border class, so every other
                // detail row gets trPersonalCinza.
                row = new GridRow();
                row.CssClass = trStyle + " trPersonalBorda1";
                row.AddCell(new GridTd() { InnerHtml = item.Data_Execucao.ToString("dd/MM/yyyy"), Align="Center", ColSpan=1 });
                row.AddCell(new GridTd() { InnerHtml = realizadoSaida, Align="Center", ColSpan = 1 });
                row.AddCell(new GridTd() { InnerHtml = item.Saida_Anulada, Align="Center", ColSpan = 1 });
                row.AddCell(new GridTd() { InnerHtml = realizadoChegada, Align="Center", ColSpan = 1 });
                row.AddCell(new GridTd() { InnerHtml = item.Chegada_Anulada, Align="Center", ColSpan = 1 });
                row.AddCell(new GridTd() { InnerHtml = status, Align="Center", ColSpan = 1 });
                gd.addRow(row);

                trStyle = String.IsNullOrEmpty(trStyle) ? "trPersonalCinza" : String.Empty;
            }

            // Closes the last day and the last line after the loop ends; an empty result still
            // produces these two rows with zero counts.
            row = new GridRow();
            row.CssClass = "trDestaque trPersonalBorda1";
            row.AddCell(new GridTd() { InnerHtml = "Resultado do dia", Align = "Left", ColSpan = 2 });
            row.AddCell(new GridTd() { InnerHtml = cntDia.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
            row.AddCell(new GridTd() { InnerHtml = cntDiaErros.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
            gd.addRow(row);

            row = new GridRow();
            row.CssClass = "trDestaque trPersonalBorda1";
            row.AddCell(new GridTd() { InnerHtml = "Resultado da Linha", Align = "Left", ColSpan = 2 });
            row.AddCell(new GridTd() { InnerHtml = cntLinha.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
            row.AddCell(new GridTd() { InnerHtml = cntLinhaErros.ToString("#,##0.00"), Align = "Right", ColSpan = 2 });
            gd.addRow(row);

            // The row list is stored next to the grid because GeneratePDF reads it back by the key
            // "listFCVEficiencia".
            var viewModel = new BaseViewModel(gd);
            viewModel.dados.Add("Titulo", titulo);
            viewModel.dados.Add("listFCVEficiencia", List);
            viewModels.Add(viewModel);
            viewModel.indexPagina = 0;
            viewModel.ultimaPagina = true;


            // Wraps the single page in a paged model marked as the last page and repeats the title
            // at the outer level.
            var viewModelFinal = new PagesBaseViewModel(viewModels);
            viewModelFinal.ultimaPagina = true;
            viewModelFinal.dados.Add("Titulo", titulo);
            return viewModelFinal;
        }

        /// <summary>
        /// This report has no detail view; callers get NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This report offers no filter definition through this method; calls throw.
        /// </summary>
        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This report has no chart, so setting a chart id throws.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Keeps the given width minus 25, for example 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Builds the vehicle choices for the filter, limited to the companies selected in the
        /// filter.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            var viewModel = new BaseViewModel();
            string empresas = "";
            string lstEmpresas = "";

            string lstEmpresasAcesso = "";

            // The companies field is a JSON array of strings, and only entries that parse as long
            // are kept; for example ["3","x","7"] gives "3, 7".
            var codigoEmpresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
            foreach (var item in codigoEmpresas)
            {
                long codigoEmpresa;
                if (!long.TryParse(item, out codigoEmpresa))
                    continue;
                empresas = empresas + (string.IsNullOrEmpty(empresas) ? "" : ", ") + codigoEmpresa;
            }
            

            // The company conditions are built only when at least one numeric code was kept.
            if (!string.IsNullOrEmpty(empresas))
            {
                lstEmpresas = " CODIGO IN (" + empresas + ")";
                lstEmpresasAcesso = " CODIGOEMPRESA IN (" + empresas + ")";
            }


            var listVeiculos = new List<SelectListItem>();
            // Each option's text joins the vehicle identifier and description with " - ", and the
            // option's value is the vehicle code.
            var veiculos = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO
                                                                                      FROM veiculos WHERE " + lstEmpresasAcesso).ToList();
            foreach (var veiculo in veiculos)
            {
                listVeiculos.Add(new SelectListItem() { Text = veiculo.descricao, Value = veiculo.codigo });
            }
            viewModel.dados.Add("veiculos", listVeiculos);

            return viewModel;
        }

        /// <summary>
        /// Returns the distinct lines that have terminals within the selected period and vehicles,
        /// under the key "linhas", for the line selector.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadLinhas()
        {
            var newLoad = new Dictionary<string, List<SelectListItem>>();
            // false so the line list is not narrowed by the lines already chosen, which would
            // otherwise hide the other choices.
            var dtSqlWhere = WhereDataExecucao(false);

            var listLinhas = new List<SelectListItem>();
            // DISTINCT on identifier and description gives one option per pair, and the same
            // excluded identifiers as the main query are left out.
            var linhas = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT ltt.IDENTIFICADOR_LINHA CODIGO, CONCAT(ltt.IDENTIFICADOR_LINHA, ' - ', ltt.DESCRICAO_LINHA) DESCRICAO
                                                                                      FROM linhas_tabelas lt 
                                                                                      LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                      WHERE " + dtSqlWhere + @" and ltt.IDENTIFICADOR_LINHA <> '09997' and ltt.IDENTIFICADOR_LINHA not like '%ESP%'
                                                                                      ORDER BY ltt.IDENTIFICADOR_LINHA, ltt.DESCRICAO_LINHA").ToList();
            foreach (var linha in linhas)
            {
                listLinhas.Add(new SelectListItem() { Text = linha.descricao, Value = linha.codigo });
            }
            newLoad.Add("linhas", listLinhas);

            return newLoad;
        }

        /// <summary>
        /// Builds the WHERE condition from the filter's date range, vehicles and, when asked,
        /// lines; each selected part is added with AND.
        /// </summary>
        private string WhereDataExecucao(bool filtraLinhas=true)
        {
            // Without a date filter, the condition keeps only execution dates after 2999-01-01.
            string sqlWhereData = "lt.DATA_EXECUCAO > '2999-01-01'";
            if (filtro.CampoContemValor("data"))
            {
                var dataInicialS = filtro.PegarValorCampo("data");
                var dataI = DateTime.Now;
                var dataFinalS = DateTime.Now;
                var dataF = filtro.PegarValor2Campo("data");
                // If a date fails to parse, TryParse sets its out variable to DateTime.MinValue,
                // so that bound becomes 0001-01-01.
                DateTime.TryParse(dataInicialS, out dataI);
                DateTime.TryParse(dataF, out dataFinalS);

                // Covers whole days: a range from 05/03 to 07/03 becomes 00:00:00 on the first day
                // through 23:59:59 on the last, including all three days.
                sqlWhereData = "lt.DATA_EXECUCAO >= '" + dataI.ToString("yyyy-MM-dd 00:00:00") + "' AND lt.DATA_EXECUCAO <= '" + dataFinalS.ToString("yyyy-MM-dd 23:59:59") + "'";
            }

            // Vehicle codes that do not parse as long are dropped, and when none remain no vehicle
            // condition is added.
            if (filtro.CampoContemValor("veiculos"))
            {
                var lstVeiculos = "";
                var veiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("veiculos"));
                foreach (var itemVeiculo in veiculos)
                {
                    long codigoVeiculo;
                    if (!long.TryParse(itemVeiculo, out codigoVeiculo))
                        continue;
                    lstVeiculos = lstVeiculos + (string.IsNullOrEmpty(lstVeiculos) ? "" : ",") + codigoVeiculo;
                }
                if (!string.IsNullOrEmpty(lstVeiculos))
                {
                    sqlWhereData = sqlWhereData + " AND ltt.CODIGO_VEICULO_SAIDA IN (" + lstVeiculos + ")";
                }
            }

            // Only GetData passes true; LoadLinhas skips this part so the selector can list every
            // line in the period.
            if (filtraLinhas)
            {
                if (filtro.CampoContemValor("linhas"))
                {
                    var lstLinhas = "";
                    var linhas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("linhas"));
                    foreach (var itemLinha in linhas)
                    {
                        // Backslashes are doubled and single quotes doubled, so a value such as
                        // A'B keeps its quote inside the SQL literal as A''B; a null item becomes
                        // an empty string.
                        var linhaSegura = (itemLinha ?? "").Replace("\\", "\\\\").Replace("'", "''");
                        // Builds a quoted, comma-separated list: the items "001" and "A'B" give
                        // '001', 'A''B' once the closing quote is added below.
                        lstLinhas = lstLinhas + (string.IsNullOrEmpty(lstLinhas) ? "'" : "', '") + linhaSegura;
                    }
                    if (!string.IsNullOrEmpty(lstLinhas))
                    {
                        lstLinhas = lstLinhas + "'";
                        sqlWhereData = sqlWhereData + " AND ltt.IDENTIFICADOR_LINHA IN (" + lstLinhas + ")";
                    }
                }
            }

            return sqlWhereData;
        }
    }
}
