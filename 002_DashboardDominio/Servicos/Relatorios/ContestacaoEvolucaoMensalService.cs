/*
 * Builds a yearly report of contestation counts per evaluation status, pivoted into one column per
 * calendar month. GetData runs raw SQL through the context, optionally adds derived status-5 rows,
 * and builds a grid with one row per status plus a total row. It returns that grid as a
 * single-page view model whose "Titulo" and "listContestacao" entries carry the title and raw
 * rows. GenerateExcel hands that model to Excel, while GeneratePDF rebuilds the same pivot as HTML
 * from "listContestacao". The private WHERE builders and GetParams read JSON arrays from the
 * filter and keep only integer entries.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ContestacaoEvolucaoMensalService:Services
    {
        /// <summary>
        /// Used only for raw SQL through Database.SqlQuery, in GetData and in GetParams.
        /// </summary>
        private DbContext context;
        /// <summary>
        /// Supplies every input the report uses: "data", "empresasRelatorio", "tipoAvaliacao",
        /// "setores", "empresas" and "login" are all read from it.
        /// </summary>
        IFiltro filtro;
        /// <summary>
        /// Holds the width last passed to setTotalWidth, reduced by 25.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Receives a concrete Filtro but keeps it only as IFiltro, so later code uses just the
        /// interface's members.
        /// </summary>
        public ContestacaoEvolucaoMensalService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Calls GetData(true) and casts the paged result to IBaseViewModel for the Excel exporter.
        /// The exporter also receives the filter, writes the file under the fixed name shown, and
        /// the method returns the URL path that Excel reports.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel viewModel = (IBaseViewModel)GetData(true);
            Excel xls = new Excel(viewModel, "ContestacaoEvolucaoMensal", "", true, filtro, null, true);
            xls.GenerateExcel();
            return xls.GetUrlPath();
        }

        public string GeneratePDF()
        {
            // The array index is the STATUS_CONTESTACAO code, so status 3 prints "Rota aprovada.".
            // The month array keeps a placeholder at index 0, so month numbers 1 to 12 index it
            // directly.
            string[] tipoAvaliacao = { "Não Definido", "Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.", "Coleta não avaliada. Aguardando avaliação." };
            string[] nomeMeses = { "Sem Nome",
                                   "Janeiro",
                                   "Fevereiro",
                                   "Março",
                                   "Abril",
                                   "Maio",
                                   "Junho",
                                   "Julho",
                                   "Agosto",
                                   "Setembro",
                                   "Outubro",
                                   "Novembro",
                                   "Dezembro"};
            // Re-runs the whole query. Only the raw rows in "listContestacao" and the "Titulo"
            // entry are used from each page; the grid object is not.
            IBaseViewModel viewModel = (IBaseViewModel)GetData(true);
            List<IHtmlString> data = new List<IHtmlString>();
            // Styles for the HTML below, passed to the PDF generator through AddCss.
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
            // Overwritten by each page that has data. The value left after the loop becomes the
            // PDF header, and it stays empty if no page has data.
            string titulo = "";
            foreach (IBaseViewModel pageViewModel in viewModel.getPages())
            {
                // A page with no dados entries adds nothing to the PDF. The single page GetData
                // builds always carries two entries, so it is always rendered.
                if (pageViewModel.dados.Count > 0)
                {
                    string strHtml = string.Empty;
                    titulo = (string)pageViewModel.dados["Titulo"];                    
                    List<contestacaoDados> listContestacao = (List<contestacaoDados>)pageViewModel.dados["listContestacao"];
                    int total = 0;
                    // Maps status code to a map of month number to summed quantity; this is the
                    // same pivot GetData builds for the grid.
                    Dictionary<int, Dictionary<int, int>> dicQtdePorMesStatus = new Dictionary<int, Dictionary<int, int>>();
                    string cor = "";
                    Dictionary<int, int> totalPorMes = new Dictionary<int, int>();
                    // Pre-filling all twelve months lets the total row index every month even when
                    // no row falls in it.
                    for (int m = 1; m < 13; m++) totalPorMes[m] = 0;
                    int totalGeral = 0;
                    // The period line shows the raw start and end filter strings, HTML-encoded,
                    // even though the query itself covers the whole calendar year of the start
                    // date.
                    string dataInicial = filtro.PegarValorCampo("data"),
                           dataFinal = filtro.PegarValor2Campo("data");
                        strHtml =
                           @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=15 Align='Center'>Parametros:</td>
                                    </tr>
                                    <tr>
                                        <td ColSpan=5 Align='left'>Período:</td>
                                        <td ColSpan=10 Align='left'>De: " + HttpUtility.HtmlEncode(dataInicial) + " Ate: " + HttpUtility.HtmlEncode(dataFinal) + @"</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td Align='Center'>Tipo de Avaliação</td>";
                        // Header cells for January to December, taken from indexes 1 to 12.
                        for (int i = 1; i < 13; i++)
                        {
                            strHtml += @"     <td Align='Center'>" + nomeMeses[i] + "</td>";
                        }
                        strHtml += @"         <td Align='Center'>Média Geral</td>
                                        <td Align='Center'>% Total</td>
                                    </tr>";
                        // Status, date and quantity are read through .Value, so each row needs all
                        // three to be non-null. Only the month is used as a key, which is enough
                        // because the WHERE clause limits the rows to one year.
                        foreach (contestacaoDados row in listContestacao)
                        {
                            Dictionary<int, int> tempDic;
                            if (dicQtdePorMesStatus.ContainsKey(row.Status_Contestacao.Value))
                            {
                                tempDic = dicQtdePorMesStatus[row.Status_Contestacao.Value];
                            }
                            else
                            {
                                tempDic = new Dictionary<int, int>();
                                dicQtdePorMesStatus.Add(row.Status_Contestacao.Value, tempDic);
                            }
                            if (!tempDic.ContainsKey(row.Data_Coleta.Value.Month))
                            {
                                tempDic.Add(row.Data_Coleta.Value.Month, 0);
                            }
                            tempDic[row.Data_Coleta.Value.Month] += row.Qtde.Value;
                        }

                        // Accumulates column totals and the grand total across every status. For
                        // example, statuses with 3 and 5 in month 2 give totalPorMes[2] = 8.
                        foreach (int item in dicQtdePorMesStatus.Keys)
                        {
                            for (int i = 1; i < 13; i++)
                            {
                                if (!totalPorMes.ContainsKey(i))
                                {
                                    totalPorMes.Add(i, 0);
                                }
                                if (dicQtdePorMesStatus[item].ContainsKey(i))
                                {
                                    Dictionary<int, int> temp = dicQtdePorMesStatus[item];
                                    totalPorMes[i] += temp[i];
                                    totalGeral += temp[i];
                                }
                            }
                        }

                        // Turns the grand total into an integer monthly average; for example, 240
                        // becomes 20.
                        totalGeral = totalGeral / 12;
                        foreach (int key in dicQtdePorMesStatus.Keys)
                        {
                            strHtml +=
                            @"     <tr>
                                            <td Align='Center'>" + tipoAvaliacao[key] + "</td>";
                            total = 0;
                            for (int i = 1; i < 13; i++)
                            {
                                if (dicQtdePorMesStatus[key].ContainsKey(i))
                                {
                                    Dictionary<int, int> temp = dicQtdePorMesStatus[key];
                                    total += temp[i];
                                    strHtml += " <td Align='Center'>" + temp[i] + "</td>";
                                }
                                else
                                {
                                    strHtml += " <td Align='Center'>" + 0 + "</td>";
                                }
                            }
                            // Uses integer math throughout. A status totalling 60 averages 60/12 =
                            // 5, and against a grand average of 20 its share is 5*100/20 = 25%. A
                            // grand average of 0 prints 0% instead of dividing by zero.
                            strHtml +=
                            @"         <td Align='Center'>" + total / 12 + @"</td>
                                            <td Align='Center'>" + (totalGeral == 0 ? 0 : total / 12 * 100 / totalGeral) + @"%</td>
                                        </tr>";
                            cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
                        }

                        // The footer row sums each month over all statuses; its average divides
                        // the yearly sum by 12.
                        strHtml +=
                            @"         <tr class='trDestaque'>
                                            <td Align='Center'>Total</td>";
                        total = 0;
                        for (int i = 1; i < 13; i++)
                        {
                            total += totalPorMes[i];
                            strHtml += @"         <td Align='Center'>" + totalPorMes[i] + "</td>";
                        }
                        // The share column of the total row is left blank.
                        strHtml +=
                            @"             <td Align='Center'>" + total / 12 + @"</td>
                                            <td> </td>
                                        </tr>
                                    </tbody>
                                </table>
                            </div>";
                    // Each non-empty page becomes one HTML block in the PDF.
                    data.Add(new HtmlString(strHtml));
                }

                
            }
            // Sets up a landscape PDF from the collected blocks. The header is the last title
            // seen, and the author is the filter's "login" value.
            PDF pdf = new PDF(data);
            pdf.setOrientation("landscape");
            pdf.AddCss(css);
            pdf.setFileName("ContestacaoEvolucaoMensal");
            pdf.setHeader(titulo);
            pdf.setAuthor(filtro.PegarValorCampo("login"));
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// The export flag is not read here, so both the screen and the export calls produce the
        /// same model.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> list = new List<IBaseViewModel>();
            string[] tipoAvaliacao = { "Não Definido", "Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.", "Coleta não avaliada. Aguardando avaliação." };
            string[] nomeMeses = { "Sem Nome",
                                   "Janeiro",
                                   "Fevereiro",
                                   "Março",
                                   "Abril",
                                   "Maio",
                                   "Junho",
                                   "Julho",
                                   "Agosto",
                                   "Setembro",
                                   "Outubro",
                                   "Novembro",
                                   "Dezembro"};
            string titulo = "Contestação - Evolucao Mensal";
            // Covers the calendar year of the start date, plus the company and status filters.
            string where = WhereDataExecucao();
            int total = 0;
            int j = 0;
            List<contestacaoDados> dadosContestacao = new List<contestacaoDados>();
            Dictionary<int, Dictionary<int, int>> dicQtdePorMesStatus = new Dictionary<int, Dictionary<int, int>>();
            // Truncates each DATA_COLETA to the first day of its month, then groups by that day
            // and status. The result is one row per month and status, with the count in QTDE.
            dadosContestacao = context.Database.SqlQuery<contestacaoDados>(@"SELECT STR_TO_DATE( CONCAT( YEAR( c.DATA_COLETA ) , '-', MONTH( c.DATA_COLETA ) , '-01' ) , '%Y-%m-%d' ) DATA_COLETA, c.STATUS_CONTESTACAO, count(1) as QTDE
                                                                                     FROM contestacao c
                                                                                     JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                                                                                     WHERE " + where + @"
                                                                                     GROUP BY 1,2").ToList();
            string whereNaoContestado;
            List<contestacaoDados> listDadosSetoresRealizados;
            bool calcularNaoContestado = false;
            // The status filter is a JSON array of strings. If it contains "5" (after trimming),
            // rows for status 5 are derived from realized sectors instead of coming only from the
            // contestation table.
            List<string> tmpTipoAvaliacao = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao"));
            foreach (string item in tmpTipoAvaliacao)
            {
                if (item.Trim().Equals("5"))
                {
                    calcularNaoContestado = true;
                    break;
                }
            }
            contestacaoDados newItem;
            if (calcularNaoContestado)
            {
                System.DateTime dataComparar;
                whereNaoContestado = WhereDataExecucaoNaoContestado();
                // Returns one row per sector and execution date, each with QTDE 1, for records
                // whose STATUS_ABERTURA is 0 or 4. It is filtered by year, companies and sectors,
                // but not by status.
                listDadosSetoresRealizados = context.Database.SqlQuery<contestacaoDados>(@"SELECT sr.CODIGOSETOR Codigo, sr.DATA_EXECUCAO Data_Coleta, 1 QTDE FROM setores_realizados sr
                                                                                                      JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                                      WHERE " + whereNaoContestado + @" AND sr.STATUS_ABERTURA IN (0,4)
                                                                                                      GROUP BY 1, 2").ToList();
                // Sorting ascending makes index 0 always the earliest month still left in the
                // list.
                listDadosSetoresRealizados = listDadosSetoresRealizados.OrderBy(x => x.Data_Coleta).ToList();
                // Applies the same year, company and sector filter to the contestation table by
                // swapping the date column name. It has no status clause, so it counts
                // contestations of every status.
                List<contestacaoDados> dadosTodasContestacoes = context.Database.SqlQuery<contestacaoDados>(@"SELECT STR_TO_DATE( CONCAT( YEAR( c.DATA_COLETA ) , '-', MONTH( c.DATA_COLETA ) , '-01' ) , '%Y-%m-%d' ) DATA_COLETA, c.STATUS_CONTESTACAO, count(1) as QTDE
                                                                                     FROM contestacao c
                                                                                     JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                                                                                     WHERE " + whereNaoContestado.Replace("sr.DATA_EXECUCAO", "c.DATA_COLETA") + @"
                                                                                     GROUP BY 1,2").ToList();
                List<contestacaoDados> tempSetoresRealizados;
                List<contestacaoDados> tempSetoresContestados;
                int totalRealizados;
                // Each pass handles one month and then removes that month's rows, so the loop ends
                // once every month has been handled.
                while (listDadosSetoresRealizados.Count > 0)
                {
                    dataComparar = listDadosSetoresRealizados[0].Data_Coleta.Value;
                    // Moves the date back to day 1 of its month; for example, day 17 minus 16 days
                    // gives day 1.
                    dataComparar = dataComparar.AddDays(-(dataComparar.Day - 1));
                    tempSetoresRealizados = listDadosSetoresRealizados.Where(x => x.Data_Coleta.Value.Month == dataComparar.Month && x.Data_Coleta.Value.Year == dataComparar.Year).ToList();
                    tempSetoresContestados = dadosTodasContestacoes.Where(x => x.Data_Coleta.Value.Month == dataComparar.Month && x.Data_Coleta.Value.Year == dataComparar.Year).ToList();
                    // Uses the row count rather than the QTDE values; each sector-and-date row
                    // counts as one.
                    totalRealizados = tempSetoresRealizados.Count;
                    j = 0;
                    // j becomes the negative sum of all contestations in the month.
                    foreach (contestacaoDados row2 in tempSetoresContestados)
                    {
                        j -= row2.Qtde.Value;
                    }
                    newItem = new contestacaoDados();
                    newItem.Data_Coleta = dataComparar;
                    newItem.Status_Contestacao = 5;
                    // The derived status-5 quantity is realized minus contested; for example, 10
                    // realized rows and 4 contestations give 6.
                    newItem.Qtde = totalRealizados + j;
                    dadosContestacao.Add(newItem);
                    listDadosSetoresRealizados = listDadosSetoresRealizados.Where(x => x.Data_Coleta.Value.Month != dataComparar.Month || !(x.Data_Coleta.Value.Year == dataComparar.Year)).ToList();
                }
            }

            // The grid mirrors the PDF table: a header row, one row per status, and a total row.
            Grid.Grid tb = new Grid.Grid();
            tb.gridName = "Contestação - Evolucao Mensal";
            tb.CssClass = "tablePersonalBorda";
            tb.addAttributes("width", "100%");
            GridRow row = new GridRow();
            row.CssClass = "trDestaque trDestaque1 trPersonalBorda1";
            // Header: a label cell, twelve month cells, the average, and the share.
            row.AddCell(new GridTd() { InnerHtml = "Tipo de Avaliação", Align = "Left", CssClass = "tdTitulo1" });
            for (int i = 1; i < 13; i++) 
            {
                row.AddCell(new GridTd() { InnerHtml = nomeMeses[i], Align = "Center" });
            }
            row.AddCell(new GridTd() { InnerHtml = "Média Geral", Align = "Center" });
            row.AddCell(new GridTd() { InnerHtml = "% Total", Align = "Center" });
            tb.addRow(row);
            // Builds the same status-to-month pivot as GeneratePDF, now including any derived
            // status-5 rows appended above.
            foreach (contestacaoDados item in dadosContestacao)
            {
                Dictionary<int, int> tempDic;
                if (dicQtdePorMesStatus.ContainsKey(item.Status_Contestacao.Value))
                {
                    tempDic = dicQtdePorMesStatus[item.Status_Contestacao.Value];
                }
                else
                {
                    tempDic = new Dictionary<int, int>();
                    dicQtdePorMesStatus.Add(item.Status_Contestacao.Value, tempDic);
                }
                if (!tempDic.ContainsKey(item.Data_Coleta.Value.Month))
                {
                    tempDic.Add(item.Data_Coleta.Value.Month, 0);
                }
                tempDic[item.Data_Coleta.Value.Month] += item.Qtde.Value;
            }
            string cor = "";
            Dictionary<int, int> totalPorMes = new Dictionary<int, int>();
            // Pre-filled so the total row can read every month directly.
            for (int m = 1; m < 13; m++) totalPorMes[m] = 0;
            int totalGeral = 0;
            foreach (int key in dicQtdePorMesStatus.Keys)
            {
                for (int i = 1; i < 13; i++)
                {
                    if (!totalPorMes.ContainsKey(i))
                    {
                        totalPorMes.Add(i, 0);
                    }
                    if (dicQtdePorMesStatus[key].ContainsKey(i))
                    {
                        Dictionary<int, int> temp = dicQtdePorMesStatus[key];
                        totalPorMes[i] += temp[i];
                        totalGeral += temp[i];
                    }
                }
            }
            // Integer monthly average of all quantities; this is the divisor for every share
            // below.
            totalGeral = totalGeral / 12;
            foreach (int key in dicQtdePorMesStatus.Keys)
            {
                row = new GridRow();
                // Rows alternate between no extra class and "trPersonalCinza", starting with none
                // for the first status.
                row.CssClass = "trPersonalBorda1 " + cor;
                row.AddCell(new GridTd() { InnerHtml = tipoAvaliacao[key], Align="Left", CssClass = "tdTitulo1" });
                total = 0;
                for (int i = 1; i < 13; i++)
                {
                    if (dicQtdePorMesStatus[key].ContainsKey(i))
                    {
                        Dictionary<int, int> temp = dicQtdePorMesStatus[key];
                        total += temp[i];
                        row.AddCell(new GridTd() { InnerHtml = temp[i].ToString(), Align = "Center" });
                    }
                    else
                    {
                        row.AddCell(new GridTd() { InnerHtml = "0", Align = "Center" });
                    }
                }
                row.AddCell(new GridTd() { InnerHtml = (total / 12).ToString(), Align = "Center" });
                // Same integer share as in the PDF. A status averaging 5 against a grand average
                // of 20 shows 25%, and a zero grand average shows 0%.
                row.AddCell(new GridTd() { InnerHtml = (totalGeral == 0 ? 0 : (total / 12 * 100) / totalGeral)+"%", Align = "Center" });
                tb.addRow(row);
                cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
            }

            row = new GridRow();
            // The total row takes the next class in the alternation after the last status row.
            row.CssClass = "trPersonalBorda1 " + cor;
            row.AddCell(new GridTd() { InnerHtml = "Total", Align = "Left", CssClass = "tdTitulo1" });
            total = 0;
            for (int i = 1; i < 13; i++)
            {
                total += totalPorMes[i];
                row.AddCell(new GridTd() { InnerHtml = totalPorMes[i].ToString(), Align = "Center" });
            }
            row.AddCell(new GridTd() { InnerHtml = (total/12).ToString(), Align = "Center" });
            // The share cell of the total row is left empty.
            row.AddCell(new GridTd() { InnerHtml = "", Align = "Center" });            
            tb.addRow(row);            

            // The page wraps the grid. Its "listContestacao" entry holds the raw and derived rows
            // that GeneratePDF pivots again.
            IBaseViewModel returnViewModel = new BaseViewModel(tb);
            returnViewModel.dados.Add("Titulo", titulo);
            returnViewModel.dados.Add("listContestacao", dadosContestacao);
            list.Add(returnViewModel);
            returnViewModel.indexPagina = 0;
            returnViewModel.ultimaPagina = true;
            // The outer paged model has one page (index 0, marked last) and carries the title
            // again for callers.
            IViewModel viewmodel = new PagesBaseViewModel(list);
            viewmodel.ultimaPagina = true;
            viewmodel.dados.Add("Titulo", titulo);
            return viewmodel;
        }
        /// <summary>
        /// Builds a single-month range on c.DATA_COLETA, from day 1 to DaysInMonth at 23:59:59,
        /// with the month zero-padded. In a leap year, February therefore ends on day 29. It then
        /// adds company and status clauses.
        /// </summary>
        private string WhereDataExecucaoExclude(DateTime data)
        {
            string where = string.Empty;

            where = "c.DATA_COLETA >= '" + data.Year.ToString() + "-" + (data.Month < 10 ? "0" + data.Month.ToString() : data.Month.ToString()) + "-01' AND c.DATA_COLETA <= '" + data.Year.ToString() + "-" + (data.Month < 10 ? "0" + data.Month.ToString() : data.Month.ToString()) + "-" + DateTime.DaysInMonth(data.Year, data.Month).ToString() + " 23:59:59'";
            string codigos = "";
            // Only entries that parse as integers are kept, joined with commas. If none parse, the
            // clause is omitted and no company filtering applies.
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio")))
            {
                int codigo;
                if (int.TryParse(item, out codigo))
                    codigos += (string.IsNullOrEmpty(codigos) ? "" : ",") + codigo;
            }
            if (!string.IsNullOrEmpty(codigos))
            {
                where += " AND s.CODIGOEMPRESA IN (" + codigos + ")";
            }
            string temp = "";
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao")))
            {
                int codigo;
                if (int.TryParse(item, out codigo))
                    temp += (string.IsNullOrEmpty(temp) ? "" : ",") + codigo;
            }
            if (!string.IsNullOrEmpty(temp))
            {
                where += " AND c.STATUS_CONTESTACAO IN (" + temp + ")";
            }
            return where;
        }

        /// <summary>
        /// Builds the yearly range on sr.DATA_EXECUCAO plus company and sector clauses. GetData
        /// relies on that exact column text when it swaps it for c.DATA_COLETA.
        /// </summary>
        private string WhereDataExecucaoNaoContestado()
        {
            string where = string.Empty;
            try
            {
                // The third '/'-separated part of the start date is parsed as the year. If there
                // are too few parts or the parse fails, the catch writes a comparison against
                // empty strings instead.
                string[] data = filtro.PegarValorCampo("data").Split('/');
                where = "sr.DATA_EXECUCAO >= '" + int.Parse(data[2]) + "-01-01' AND sr.DATA_EXECUCAO <= '" + int.Parse(data[2]) + "-12-31 23:59:59'";
            }
            catch
            {
                where = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
            }
            string codigos = "";
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio")))
            {
                int codigo;
                if (int.TryParse(item, out codigo))
                    codigos += (string.IsNullOrEmpty(codigos) ? "" : ",") + codigo;
            }
            if (!string.IsNullOrEmpty(codigos))
            {
                where += " AND s.CODIGOEMPRESA IN (" + codigos + ")";
            }
            string temp = "";
            // Sector codes filter on s.CODIGO. As with companies, an empty or non-numeric list
            // adds no clause.
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores")))
            {
                int codigo;
                if (int.TryParse(item, out codigo))
                    temp += (string.IsNullOrEmpty(temp) ? "" : ",") + codigo;
            }
            if (!string.IsNullOrEmpty(temp))
            {
                where += " AND s.CODIGO IN (" + temp + ")";
            }
            return where;
        }

        /// <summary>
        /// Builds the contestation WHERE clause: the whole calendar year of the start date (the end
        /// date is not read), the selected companies, and the selected status codes.
        /// </summary>
        private string WhereDataExecucao()
        {
            string where = string.Empty;
            try
            {                
                // The year comes from the third '/'-separated part. A malformed date falls back to
                // the empty-string comparison in the catch.
                string[] data = filtro.PegarValorCampo("data").Split('/');                
                where = "c.DATA_COLETA >= '" + int.Parse(data[2]) + "-01-01' AND c.DATA_COLETA <= '" + int.Parse(data[2]) + "-12-31 23:59:59'";                
            }
            catch
            {
                where = "c.DATA_COLETA >= '' AND c.DATA_COLETA <= ''";
            }
            string codigos = "";
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio")))
            {
                int codigo;
                if (int.TryParse(item, out codigo))
                    codigos += (string.IsNullOrEmpty(codigos) ? "" : ",") + codigo;
            }
            if (!string.IsNullOrEmpty(codigos))
            {
                where += " AND s.CODIGOEMPRESA IN (" + codigos + ")";
            }
            string temp = "";
            // Status codes are read from the same array that GetData checks for "5". This means
            // status 5 is also requested from the contestation table itself.
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao")))
            {
                int codigo;
                if (int.TryParse(item, out codigo))
                    temp += (string.IsNullOrEmpty(temp) ? "" : ",") + codigo;
            }
            if (!string.IsNullOrEmpty(temp))
            {
                where += " AND c.STATUS_CONTESTACAO IN (" + temp + ")";
            }
            return where;
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        public JsonResult GetFilter()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stores the given width minus 25; for example, 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Builds the select lists for the filter form: companies, the five status options, and
        /// sectors of the chosen companies.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel viewModel = new BaseViewModel();
            string codigos = "";
            // IN (NULL) matches no row, so without any numeric company in "empresas" both the
            // company and the sector lists come back empty.
            string where = " CODIGO IN (NULL)";
            string whereSetor = string.Empty;
            string whereEmpresa = " CODIGOEMPRESA IN (NULL)";
            // Reads "empresas", not "empresasRelatorio" as the report queries do, and joins codes
            // with ", ".
            List<string> empresasFiltro = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
            foreach (string item in empresasFiltro)
            {
                int codigo;
                if (int.TryParse(item, out codigo))
                    codigos += (string.IsNullOrEmpty(codigos) ? "" : ", ") + codigo;
            }
            if (!string.IsNullOrEmpty(codigos))
            {
                where = " CODIGO IN (" + codigos + ")";
                whereEmpresa = " CODIGOEMPRESA IN (" + codigos + ")";
            }
            List<SelectListItem> itemsEmpresa = new List<SelectListItem>();
            List<TabelaSelectGenerico> lista = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM empresas WHERE " + where).ToList();
            foreach (TabelaSelectGenerico item in lista)
            {
                itemsEmpresa.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }
            viewModel.dados.Add("empresas", itemsEmpresa);

            // Offers codes 1 to 5 only. Code 0 exists as a label in the report arrays but cannot
            // be selected here.
            List<SelectListItem> tipoAvaliacao = new List<SelectListItem>()
            {
                new SelectListItem{Value = "1", Text = "Rota contestada. Aguardando resposta."},
                new SelectListItem{Value = "2", Text = "Coleta respondida. Aguardando validação."},
                new SelectListItem{Value = "3", Text = "Rota aprovada."},
                new SelectListItem{Value = "4", Text = "Avaliação não satisfatória."},
                new SelectListItem{Value = "5", Text = "Coleta não avaliada. Aguardando avaliação."}
            };

            viewModel.dados.Add("tipoAvaliacao", tipoAvaliacao);

            List<SelectListItem> itemsCidade = new List<SelectListItem>();
            
            // Sector options are labelled APELIDO - DESCRICAO and limited to the chosen companies.
            List<TabelaSelectGenerico> listCidade = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(APELIDO, ' - ', DESCRICAO) DESCRICAO
                                                                                      FROM setores WHERE " + whereEmpresa).ToList();
            foreach (TabelaSelectGenerico item in listCidade)
            {
                itemsCidade.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }
            viewModel.dados.Add("setores", itemsCidade);

            return viewModel;
        }
    }
    /// <summary>
    /// Nullable row shape with collection date, sector, user, justification, observation and
    /// address fields, suited to mapping raw SQL results by column name.
    /// </summary>
    public class contestacaoDadosTrecho
    {
        public DateTime? Data_Coleta { get; set; }
        public int? Codigo_Setor { get; set; }
        public string ApelidoSetor { get; set; }
        public string DescricaoSetor { get; set; }
        public string Agenda { get; set; }
        public int? Codigo_Usuario { get; set; }
        public string NomeUsuario { get; set; }
        public int? Justificativa { get; set; }
        public string DescricaoJustificativa { get; set; }
        public string Observacao { get; set; }
        public string Endereco { get; set; }
    }
}
