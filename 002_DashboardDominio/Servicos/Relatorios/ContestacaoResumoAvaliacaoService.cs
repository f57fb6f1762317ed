/*
 * Builds a one-page "contestation evaluation summary" report from the shared filter's date range,
 * company list and sector list. GetData runs raw SQL queries and sums five counts: planned
 * circuits, executed circuits, approved contestations, all contestations, and executions left
 * unevaluated. It stores those counts both as a grid and as integer entries in the page's dados
 * dictionary. GenerateExcel and GeneratePDF both call GetData and then render its result, the PDF
 * reading the dados entries back by key. WhereDataExecucao supplies the WHERE text for each query,
 * and GetParams fills the company and sector option lists for the filter form.
 */
using Dapper;
using Dashboard.Contexto;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Infraestrutura;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Every query and header comes from filtro: the first and second values of "data" are the
    /// period in dd/MM/yyyy form, "empresasRelatorio" and "setores" are JSON string lists of ids,
    /// and "login" becomes the PDF author.
    /// </summary>
    public class ContestacaoResumoAvaliacaoService : global::Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Used only for context.Database.SqlQuery, which maps result columns onto contestacaoDados
        /// or TabelaSelectGenerico properties.
        /// </summary>
        private DbContext context { get; set; }
        private IFiltro filtro { get; set; }

        /// <summary>
        /// Written only by setTotalWidth; nothing else shown here reads it.
        /// </summary>
        private int totalWidth { get; set; }

        public ContestacaoResumoAvaliacaoService(DbContext context, ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Uses the same data as the screen report: it builds the view model through GetData(true),
        /// lets Components.Excel write the file, and returns the URL where that file can be
        /// fetched.
        /// </summary>
        public string GenerateExcel()
        {
            var viewModel = this.GetData(true) as IBaseViewModel;
            var excel = new Components.Excel(viewModel, "ContestacaoPontosJustificados", String.Empty, true, this.filtro, null, true);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        /// <summary>
        /// Renders the totals that GetData stored in each page's dados as an HTML table, one HTML
        /// page per view-model page, then hands the pages to the PDF component and returns its URL.
        /// </summary>
        public string GeneratePDF()
        {
            // Trata campos antes de gerar dados. 
            var viewModel = this.GetData(true) as IBaseViewModel;

            // Cria lista para add paginas
            List<IHtmlString> pages = new List<IHtmlString>();

            String css = @"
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
            string headerTitle = "";

            // Pages with an empty dados dictionary are skipped. headerTitle keeps the title of the
            // last page that is rendered, and that title becomes the PDF header.
            foreach (var page in viewModel.getPages())
            {
                if (page.dados.Count > 0)
                {
                    string dataTableView = string.Empty;

                    // These keys and the int unboxing must match what GetData puts into
                    // page.dados; a renamed key or a value of another type throws here.
                    headerTitle = (string)page.dados["Titulo"];
                    int totalPrevistos = (int)page.dados["totalPrevistos"];
                    int totalRealizados = (int)page.dados["totalRealizados"];
                    int totalSatisfatoria = (int)page.dados["totalSatisfatoria"];
                    int totalInsatisfatoria = (int)page.dados["totalInsatisfatoria"];
                    int totalNaoAvaliadas = (int)page.dados["totalNaoAvaliadas"];

                    // The period comes from raw filter text and is concatenated into HTML, so it
                    // is encoded. The counts are ints formatted with "0" and need no encoding.
                    string DataInicial = HttpUtility.HtmlEncode(filtro.PegarValorCampo("data"));
                    string DataFinal = HttpUtility.HtmlEncode(filtro.PegarValor2Campo("data"));

                    dataTableView = "<div class='divData'>" +
                                "<table class='tableAllBorders' width='100%'>" +
                                    "<tbody>" +
                                    "   <tr class='trDestaque'>" +
                                    "        <td ColSpan=3 Align='Center'>Parametros:</td>" +
                                    "   </tr>" +
                                    "   <tr>" +
                                    "        <td ColSpan=1 Align='left'>Período:</td>" +
                                    "        <td ColSpan=2 Align='left'>De: " + DataInicial + " Ate: " + DataFinal + "</td>" +
                                    "   </tr>";

                    dataTableView += "     <tr>" +
                                        "<td class='trDestaque' Align = 'Center'>No de Circuitos Previstos</td>" +
                                        "<td colspan='2'  Align = 'Center'>" + totalPrevistos.ToString("0") + "</td>" +
                                     "</tr>";

                    dataTableView += "     <tr>" +
                                        "<td class='trDestaque' Align = 'Center'>No de Circuitos Realizados</td>" +
                                        "<td colspan='2' Align = 'Center'>" + totalRealizados.ToString("0") + "</td>" +
                                     "</tr>";

                    // The divisor falls back to 1 when nothing is planned, so there is no division
                    // by zero. With 0 planned and 5 executed the index reads 500%.
                    int total = 1;

                    if (totalPrevistos != 0)
                        total = totalPrevistos;

                    // Integer arithmetic truncates: 7 executed of 9 planned gives 700 / 9 = 77,
                    // shown as "77%".
                    dataTableView += "     <tr>" +
                                        "<td class='trDestaque' Align = 'Center'>Índice de Avaliação</td>" +
                                        "<td colspan='2' Align = 'Center'>" + (100 * totalRealizados / total).ToString("0") + "%</td>" +
                                     "</tr>";

                    dataTableView += "     <tr>" +
                                        "<td colspan='2' Align = 'Center'> &nbsp; </td>" +
                                     "</tr>";

                    // rowspan=3 joins this label cell with the two rows that follow, which is why
                    // those rows have only two cells.
                    dataTableView += "     <tr>" +
                                        "<td rowspan='3' class='trDestaque' Align = 'Center'>Avaliação das Coletas</td>" +
                                        "<td Align = 'Center'>Satisfatória</td>" +
                                        "<td Align = 'Center'>" + totalSatisfatoria.ToString("0") + "</td>" +
                                     "</tr>";

                    dataTableView += "     <tr>" +
                                        "<td Align = 'Center'>Contestada</td>" +
                                        "<td Align = 'Center'>" + totalInsatisfatoria.ToString("0") + "</td>" +
                                     "</tr>";

                    dataTableView += "     <tr>" +
                                        "<td Align = 'Center'>Não Avaliadas</td>" +
                                        "<td Align = 'Center'>" + totalNaoAvaliadas.ToString("0") + "</td>" +
                                     "</tr>";

                    dataTableView = dataTableView + " </tbody>" +
                        "</table>" +
                    "</div>";

                    // Add Pages
                    pages.Add(new HtmlString(dataTableView));
                }
            }

            // Create PDF
            PDF generatePDF = new PDF(pages);

            // Add Css
            generatePDF.setOrientation("landscape");
            // The class names in this stylesheet (tableAllBorders, divData, trDestaque) are the
            // ones written into the HTML above, so renaming either side loses the styling.
            generatePDF.AddCss(css);
            // Add File Name
            generatePDF.setFileName("ContestacaoResumo");
            // Add Header Title
            generatePDF.setHeader(headerTitle);
            // Add Footer Author                
            generatePDF.setAuthor(filtro.PegarValorCampo("login"));
            // Generate
            generatePDF.GeneratePdf();
            // Return the pdf file path
            return generatePDF.GetUrlPath();

        }

        /// <summary>
        /// Runs the queries, builds a single grid page, and returns it wrapped in a
        /// PagesBaseViewModel. The export flag is not read.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {

            List<IBaseViewModel> pages = new List<IBaseViewModel>();

            string titulo = "Contestação - Resumo de Avaliação";
            // Each query needs its own clause. Type 1 filters setores only, type 2 filters
            // setores_realizados by execution date, and type 3 filters contestacao by collection
            // date.
            string WhereClauseGeral = WhereDataExecucao(1);
            string WhereClauseDataExecu = WhereDataExecucao(2);
            string WhereClauseDataColeta = WhereDataExecucao(3);

            int totalPrevistos = 0;
            int totalRealizados = 0;
            int totalSatisfatoria = 0;
            int totalInsatisfatoria = 0;
            int totalNaoAvaliadas = 0;

            DateTime DataInicial = DateTime.Now;
            DateTime DataFinal = DateTime.Now;

            // The filter dates are dd/MM/yyyy text, reordered into yyyy-MM-dd before conversion.
            // If either one is missing or malformed, both fall back to the current time, and the
            // day loop below then runs once.
            try
            {
                // Convert para DateTime
                string[] arrD1 = filtro.PegarValorCampo("data").Split('/');
                string[] arrD2 = filtro.PegarValor2Campo("data").Split('/');

                DataInicial = Convert.ToDateTime(arrD1[2] + "-" + arrD1[1] + "-" + arrD1[0]);
                DataFinal = Convert.ToDateTime(arrD2[2] + "-" + arrD2[1] + "-" + arrD2[0]);
            }
            catch
            {
                DataInicial = DateTime.Now;
                DataFinal = DateTime.Now;
            }

            // The order must follow DayOfWeek, where Sunday is 0, because the names double as
            // per-weekday column names in setores.
            String[] dias = new String[] { "DOMINGO", "SEGUNDA", "TERCA", "QUARTA", "QUINTA", "SEXTA", "SABADO" };

            // TOTAL PREVISTOS //
            while (DataInicial <= DataFinal)
            {
                // Picks the weekday column for this day. A Monday-to-Wednesday period reads
                // SEGUNDA, then TERCA, then QUARTA.
                var indexSomaTotalPrevistos = dias[(int)DataInicial.DayOfWeek];

                // For each sector, the planned quantity for this weekday is MAX of that column.
                // These are summed over all sectors and then over every day of the period, so
                // planned circuits scale with both the period length and the number of matching
                // sectors.
                var dataTotalPrevistos = context.Database.SqlQuery<contestacaoDados>
                    (@"SELECT CODIGO, MAX(" + indexSomaTotalPrevistos + @") QTDE FROM setores s
                       WHERE " + WhereClauseGeral + @"
                       GROUP BY 1").ToList();

                foreach (var item in dataTotalPrevistos)
                    totalPrevistos += item.Qtde.Value;

                // Advances a whole day at a time. Any time component of DataInicial is kept, and
                // the loop ends once it passes DataFinal.
                DataInicial = DataInicial.AddDays(1.0);

            }

            // TOTAL REALIZADOS //
            var dataTotalRealizados = context.Database.SqlQuery<contestacaoDados>
                (@"SELECT sr.CODIGOSETOR Codigo, sr.DATA_EXECUCAO Data_Coleta, 1 QTDE FROM setores_realizados sr
                    JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                    WHERE " + WhereClauseDataExecu + @" AND sr.STATUS_ABERTURA IN (0,4)
                    GROUP BY 1, 2").ToList();

            // Each returned row is one distinct sector/execution pair whose opening status is 0 or
            // 4, with QTDE fixed at 1, so this sum counts those pairs.
            foreach (var item in dataTotalRealizados)
                totalRealizados += item.Qtde.Value;

            var dataContestacao = context.Database.SqlQuery<contestacaoDados>
                (@"SELECT c.STATUS_CONTESTACAO, c.CODIGO_SETOR, count(1) as QTDE
                     FROM contestacao c
                     JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                     WHERE " + WhereClauseDataColeta + @"
                     GROUP BY 1, 2").ToList();

            // Rows are grouped by contestation status and sector, with QTDE holding the row count
            // for that group.
            foreach (var item in dataContestacao)
            {
                // Only status 3 feeds totalSatisfatoria; other statuses have no case.
                switch (item.Status_Contestacao)
                {
                    // APROVADA
                    case 3:
                        totalSatisfatoria += item.Qtde.Value;
                        break;
                }

                // Every row, whatever its status, is also added here, so this total counts all
                // contestations in the period, status 3 included. Rows {status 3: 2, status 1: 5}
                // give satisfatória 2 and contestada 7.
                totalInsatisfatoria += item.Qtde.Value;
            }

            // This is the same query as the executed-circuits count, so the sum below equals
            // totalRealizados.
            var dataRealizadosSemContestacao = context.Database.SqlQuery<contestacaoDados>
                                                (@"SELECT sr.CODIGOSETOR Codigo, sr.DATA_EXECUCAO Data_Coleta, 1 QTDE FROM setores_realizados sr
                                                   JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                   WHERE " + WhereClauseDataExecu + @" AND sr.STATUS_ABERTURA IN (0,4)
                                                   GROUP BY 1, 2").ToList();

            if (dataRealizadosSemContestacao.Count > 0)
            {
                foreach (var item in dataRealizadosSemContestacao)
                    totalNaoAvaliadas += item.Qtde.Value;

                // Unevaluated means executions minus all contestations. For example, 10 executions
                // and 7 contestations give 3. The result goes below zero when contestations
                // outnumber executions, and it stays 0 when there are no executions at all.
                totalNaoAvaliadas -= totalInsatisfatoria;
            }

            // The grid mirrors the PDF table row for row: planned, executed, index, a spacer, then
            // the three evaluation rows.
            var data = new Grid.Grid()
            {
                gridName = "Contestação - Resumo Avaliação",
                CssClass = "tablePersonalBorda"
            };
            data.addAttributes("width", "100%");

            var gridRow = new GridRow();
            gridRow.CssClass = "trPersonalBorda1";
            gridRow.AddCell(new GridTd() { CssClass = "trDestaque", InnerHtml = "No de Circuitos Previstos", Align = "Center" });
            gridRow.AddCell(new GridTd() { ColSpan = 2, InnerHtml = totalPrevistos.ToString("0"), Align = "Center" });
            data.addRow(gridRow);

            gridRow = new GridRow();
            gridRow.CssClass = "trPersonalBorda1";
            gridRow.AddCell(new GridTd() { CssClass = "trDestaque", InnerHtml = "No de Circuitos Realizados", Align = "Center" });
            gridRow.AddCell(new GridTd() { ColSpan = 2, InnerHtml = totalRealizados.ToString("0"), Align = "Center" });
            data.addRow(gridRow);

            // This uses the same zero guard and truncating percentage as GeneratePDF, so both
            // outputs show identical numbers.
            int total = 1;

            if (totalPrevistos != 0)
                total = totalPrevistos;

            gridRow = new GridRow();
            gridRow.CssClass = "trPersonalBorda1";
            gridRow.AddCell(new GridTd() { CssClass = "trDestaque", InnerHtml = "Índice de Avaliação", Align = "Center" });
            gridRow.AddCell(new GridTd() { ColSpan = 2, InnerHtml = (100 * totalRealizados / total).ToString("0") + "%", Align = "Center" });
            data.addRow(gridRow);

            // The spacer has three cells so that it fills the same three columns as the evaluation
            // rows.
            gridRow = new GridRow();
            gridRow.AddCell(new GridTd() { useHtml = true, InnerHtml = "&nbsp;", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "  ", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "  ", Align = "Center" });
            data.addRow(gridRow);

            gridRow = new GridRow();
            gridRow.CssClass = "trPersonalBorda1";
            // RowSpan 3 covers this row and the next two, which therefore add only a label cell
            // and a value cell.
            gridRow.AddCell(new GridTd() { RowSpan = 3, CssClass = "trDestaque", InnerHtml = "Avaliação das Coletas", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Satisfatória", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = totalSatisfatoria.ToString("0"), Align = "Center" });
            data.addRow(gridRow);

            gridRow = new GridRow();
            gridRow.CssClass = "trPersonalBorda1";
            gridRow.AddCell(new GridTd() { InnerHtml = "Contestada", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = totalInsatisfatoria.ToString("0"), Align = "Center" });
            data.addRow(gridRow);

            gridRow = new GridRow();
            gridRow.CssClass = "trPersonalBorda1";
            gridRow.AddCell(new GridTd() { InnerHtml = "Não Avaliadas", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = totalNaoAvaliadas.ToString("0"), Align = "Center" });
            data.addRow(gridRow);

            var page = new BaseViewModel(data);

            // GeneratePDF reads these exact keys back and unboxes them as int, so the totals must
            // stay int here.
            page.dados.Add("Titulo", titulo);
            page.dados.Add("totalPrevistos", totalPrevistos);
            page.dados.Add("totalRealizados", totalRealizados);
            page.dados.Add("totalSatisfatoria", totalSatisfatoria);
            page.dados.Add("totalInsatisfatoria", totalInsatisfatoria);
            page.dados.Add("totalNaoAvaliadas", totalNaoAvaliadas);

            pages.Add(page);
            // The report always has exactly one page, so it is both index 0 and the last page.
            page.indexPagina = 0;
            page.ultimaPagina = true;

            // The wrapper carries the title in its own dados as well as the last-page flag.
            var pagesBase = new PagesBaseViewModel(pages);

            pagesBase.ultimaPagina = true;
            pagesBase.dados.Add("Titulo", titulo);

            return pagesBase;
        }

        /// <summary>
        /// Builds WHERE text for the three query shapes. Ids reach the SQL only after
        /// long.TryParse, so only numeric values are concatenated. Any tipo other than 1, 2 or 3
        /// returns an empty string.
        /// </summary>
        private String WhereDataExecucao(int tipo)
        {
            string whereData = "";

            if (tipo == 1)
            {
                // ----------EMPRESA
                var empresasId = "";

                // The filter value is a JSON array of strings. Entries that do not parse as long
                // are dropped: ["12","x","7"] becomes "12,7".
                List<String> empresas = (List<String>)JsonConvert.DeserializeObject(filtro.PegarValorCampo("empresasRelatorio"), typeof(List<String>));
                foreach (var item in empresas)
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo)) continue;
                    empresasId += (String.IsNullOrEmpty(empresasId) ? "" : ",") + codigo;
                }

                if (!String.IsNullOrEmpty(empresasId))
                {
                    // In type 1 the company test opens the clause, so it has no leading AND,
                    // unlike the sector test that follows.
                    whereData += "s.CODIGOEMPRESA IN (" + empresasId + ")";
                }

                // ----------SETORES
                var setoresId = "";

                List<String> setores = (List<String>)JsonConvert.DeserializeObject(filtro.PegarValorCampo("setores"), typeof(List<String>));
                foreach (var item in setores)
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo)) continue;
                    setoresId += (String.IsNullOrEmpty(setoresId) ? "" : ",") + codigo;
                }

                if (!String.IsNullOrEmpty(setoresId))
                {
                    whereData += " AND s.CODIGO IN (" + setoresId + ")";
                }

            }
            else if (tipo == 2)
            {

                // The dates are rebuilt with new DateTime(year, month, day) from the dd/MM/yyyy
                // parts, which rejects impossible days such as a 31st of February.
                try
                {
                    // Convert para DateTime
                    string[] arrD1 = filtro.PegarValorCampo("data").Split('/');
                    string[] arrD2 = filtro.PegarValor2Campo("data").Split('/');

                    DateTime dataInicial = new DateTime(Convert.ToInt32(arrD1[2]), Convert.ToInt32(arrD1[1]), Convert.ToInt32(arrD1[0]));
                    DateTime dataFinal = new DateTime(Convert.ToInt32(arrD2[2]), Convert.ToInt32(arrD2[1]), Convert.ToInt32(arrD2[0]));

                    // The end bound is compared against 23:59:59 of the final day, so executions
                    // at any time on that day are included.
                    whereData = "sr.DATA_EXECUCAO >= '" + dataInicial.ToString("yyyy-MM-dd") + "' AND sr.DATA_EXECUCAO <= '" + dataFinal.ToString("yyyy-MM-dd") + " 23:59:59'";
                }
                catch
                {
                    // On a parse failure both bounds compare against empty strings.
                    whereData = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
                }

                // ----------EMPRESA
                var empresasId = "";

                List<String> empresas = (List<String>)JsonConvert.DeserializeObject(filtro.PegarValorCampo("empresasRelatorio"), typeof(List<String>));
                foreach (var item in empresas)
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo)) continue;
                    empresasId += (String.IsNullOrEmpty(empresasId) ? "" : ",") + codigo;
                }

                if (!String.IsNullOrEmpty(empresasId))
                {
                    // This test names the s alias, so it only works in queries that join setores
                    // as s, as both queries using type 2 and type 3 do.
                    whereData += " AND s.CODIGOEMPRESA IN (" + empresasId + ")";
                }

                var setoresId = "";

                List<String> setores = (List<String>)JsonConvert.DeserializeObject(filtro.PegarValorCampo("setores"), typeof(List<String>));
                foreach (var item in setores)
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo)) continue;
                    setoresId += (String.IsNullOrEmpty(setoresId) ? "" : ",") + codigo;
                }

                if (!String.IsNullOrEmpty(setoresId))
                {
                    // In type 2 the sector list filters the executed sector column directly.
                    whereData += " AND sr.CODIGOSETOR IN (" + setoresId + ")";
                }
            }
            else if (tipo == 3)
            {
                // Same structure as type 2, but the range applies to the contestation collection
                // date.
                try
                {
                    // Convert para DateTime
                    string[] arrD1 = filtro.PegarValorCampo("data").Split('/');
                    string[] arrD2 = filtro.PegarValor2Campo("data").Split('/');

                    DateTime dataInicial = new DateTime(Convert.ToInt32(arrD1[2]), Convert.ToInt32(arrD1[1]), Convert.ToInt32(arrD1[0]));
                    DateTime dataFinal = new DateTime(Convert.ToInt32(arrD2[2]), Convert.ToInt32(arrD2[1]), Convert.ToInt32(arrD2[0]));

                    whereData = "c.DATA_COLETA >= '" + dataInicial.ToString("yyyy-MM-dd") + "' AND c.DATA_COLETA <= '" + dataFinal.ToString("yyyy-MM-dd") + " 23:59:59'";
                }
                catch
                {
                    whereData = "c.DATA_COLETA >= '' AND c.DATA_COLETA <= ''";
                }

                // ----------EMPRESA
                var empresasId = "";

                List<String> empresas = (List<String>)JsonConvert.DeserializeObject(filtro.PegarValorCampo("empresasRelatorio"), typeof(List<String>));
                foreach (var item in empresas)
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo)) continue;
                    empresasId += (String.IsNullOrEmpty(empresasId) ? "" : ",") + codigo;
                }

                if (!String.IsNullOrEmpty(empresasId))
                {
                    whereData += " AND s.CODIGOEMPRESA IN (" + empresasId + ")";
                }

                var setoresId = "";

                List<String> setores = (List<String>)JsonConvert.DeserializeObject(filtro.PegarValorCampo("setores"), typeof(List<String>));
                foreach (var item in setores)
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo)) continue;
                    setoresId += (String.IsNullOrEmpty(setoresId) ? "" : ",") + codigo;
                }

                if (!String.IsNullOrEmpty(setoresId))
                {
                    // In type 3 the sector list filters the contestation's sector column.
                    whereData += " AND c.CODIGO_SETOR IN (" + setoresId + ")";
                }

            }

            return whereData;
        }

        /// <summary>
        /// Returns null; this report has no detail view.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            return null;
        }

        /// <summary>
        /// Returns null; no filter definition is provided through this method.
        /// </summary>
        public JsonResult GetFilter()
        {
            return null;
        }

        public void setGraphID(string id)
        {
        }

        /// <summary>
        /// Stores the width minus a fixed 25, so 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }
        /// <summary>
        /// Fills the "empresas" and "setores" option lists for the filter form, limited to the ids
        /// in the filter's "empresas" value.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel data = new BaseViewModel();


            var empresasId = "";
            // These defaults compare against NULL, which never matches in SQL, so both lists come
            // back empty when no valid company id is given.
            var where = " CODIGO IN (NULL)";
            var whereSetor = " CODIGOEMPRESA IN (NULL)";


            // This reads the "empresas" key, not the "empresasRelatorio" key used when building
            // the report queries.
            List<String> empresas = (List<String>)JsonConvert.DeserializeObject(filtro.PegarValorCampo("empresas"), typeof(List<String>));
            foreach (var item in empresas)
            {
                long codigo;
                if (!long.TryParse(item, out codigo)) continue;
                empresasId += (String.IsNullOrEmpty(empresasId) ? "" : ", ") + codigo;
            }

            if (!String.IsNullOrEmpty(empresasId))
            {
                where = " CODIGO IN (" + empresasId + ")";
                whereSetor = " CODIGOEMPRESA IN (" + empresasId + ")";
            }


            List<SelectListItem> _valuesList = new List<SelectListItem>();
            // Each row becomes a select option whose value is the company code and whose text is
            // its description.
            var valuesList = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                               FROM empresas WHERE " + where).ToList();

            foreach (var item in valuesList)
            {
                _valuesList.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }

            data.dados.Add("empresas", _valuesList);

            _valuesList = new List<SelectListItem>();
            // Only sectors that belong to the listed companies are returned, labelled "APELIDO -
            // DESCRICAO".
            valuesList = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(APELIDO, ' - ', DESCRICAO) DESCRICAO
                                                                              FROM setores WHERE " + whereSetor).ToList();

            foreach (var item in valuesList)
            {
                _valuesList.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }

            data.dados.Add("setores", _valuesList);

            return data;
        }
    }

    /// <summary>
    /// Row type for every SqlQuery in the report. Columns are matched to these properties by name,
    /// which is why the queries alias columns as Codigo, Data_Coleta and QTDE. Properties a query
    /// does not select stay null.
    /// </summary>
    public class contestacaoDados
    {
        public Nullable<int> Codigo { get; set; }
        public Nullable<DateTime> Data_Coleta { get; set; }
        public Nullable<int> Codigo_Setor { get; set; }
        public Nullable<int> CodigoEmpresa { get; set; }
        public string DescricaoSetor { get; set; }
        public string ApelidoSetor { get; set; }
        public Nullable<int> Status_Contestacao { get; set; }
        public string Agenda { get; set; }
        public string Motorista { get; set; }
        public string NomeMotorista { get; set; }
        public Nullable<int> CodigoVeiculo { get; set; }
        public string IdentificadorVeiculo { get; set; }
        /// <summary>
        /// The quantity each query returns; all the totals are summed from it through .Value.
        /// </summary>
        public Nullable<int> Qtde { get; set; }
        public Nullable<DateTime> Data_Cadastro { get; set; }
        public Nullable<int> Codigo_Usuario { get; set; }
        public string NomeUsuario { get; set; }
    }
}
