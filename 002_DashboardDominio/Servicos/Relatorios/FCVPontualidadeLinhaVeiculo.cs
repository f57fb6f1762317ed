/*
 * Builds a punctuality report of vehicle departures grouped by line. It queries departure terminal
 * rows that match the filter's date range, vehicle selection and line selection, and gives each
 * departure a status. The status is one of several not-performed or annulled states, or on time,
 * early or late against tolerances taken from a per-line, per-time-band average in
 * linhas_picos_atraso. GetData runs the query, builds the on-screen grid and stores the title and
 * raw rows in its single page. The Excel and PDF exports call GetData and reuse those stored
 * values. WhereDataExecucao writes the shared WHERE clause and appends its positional parameters
 * to the caller's list. LoadLinhas and GetParams fill the filter dropdowns. GeneratePDF and
 * GetData each hold their own copy of the status rules, so a change must be made in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MySql.Data.MySqlClient;
using System.Data.Entity;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Newtonsoft.Json;
using Dashboard.Contexto.Models;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class FCVPontualidadeLinhaVeiculoService : Services
    {
        /// <summary>
        /// Source of every raw SQL query in this class, run through Database.SqlQuery.
        /// </summary>
        private DbContext context;

        /// <summary>
        /// Read by WhereDataExecucao for the "data", "veiculos" and "linhas" fields and by
        /// GetParams for "empresas". The constructor takes the concrete Filtro and stores it under
        /// this interface.
        /// </summary>
        private IFiltro filtro;
        /// <summary>
        /// Set only through setTotalWidth, which stores the given width minus 25.
        /// </summary>
        private int totalWidth
        {
            get;
            set;
        }
        public FCVPontualidadeLinhaVeiculoService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }
        /// <summary>
        /// Gets the report pages from GetData with the export flag, passes them and the filter to
        /// Excel under the file name "FCVPontualidadeLinhaVeiculo", generates the file and returns
        /// the URL path that Excel reports.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel dados = (IBaseViewModel)GetData(true);
            Excel excel = new Excel(dados, "FCVPontualidadeLinhaVeiculo", "", true, filtro, null, true);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }
        /// <summary>
        /// Builds the PDF from the raw rows that GetData stored under "listMultilinhas", not from
        /// its grid. The HTML is rebuilt here with the same grouping and status rules, giving one
        /// HTML string per non-empty page.
        /// </summary>
        public string GeneratePDF()
        {
            IBaseViewModel dados = (IBaseViewModel)GetData(true);
            List<IHtmlString> paginas = new List<IHtmlString>();
            // Stylesheet handed to the PDF through AddCss. It defines the table, cell, wrapper and
            // header-row classes that the markup below uses.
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
            // Holds the title of the last non-empty page and becomes the PDF header. It stays
            // empty when no page has data.
            string titulo = "";
            foreach (IBaseViewModel pagina in dados.getPages())
            {
               // Pages whose dados dictionary is empty are skipped. GetData always adds "Titulo"
               // and "listMultilinhas" to its page, so that page is kept even when the query
               // returns no rows.
               if (pagina.dados.Count > 0)
                {
                    string table = string.Empty;
                    titulo = (string)pagina.dados["Titulo"];
                    // The rows arrive sorted by line, then execution date, then planned departure.
                    // That order lets the loop below emit one header block per line.
                    List<FCVMultilinhasDetalhado> listMultilinhas = (List<FCVMultilinhasDetalhado>)pagina.dados["listMultilinhas"];
                    table = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>";
                    string css1 = "";
                    // Starts at a marker string, so a first row whose line identifier differs from
                    // it opens a header block.
                    string linhaAux = "#@00@#";
                    foreach (var multilinha in listMultilinhas)
                    {
                        // A change of line identifier emits two header rows: the line label with
                        // "identifier - description" spanning five cells, then the six column
                        // titles.
                        if (!linhaAux.Equals(multilinha.IDENTIFICADOR_LINHA))
                        {
                            table += @" <tr class='trDestaque'>
                                        <td Align='Left'>Linha</td>
                                        <td colspan='5' Align='Left'>" + multilinha.IDENTIFICADOR_LINHA + " - " + multilinha.DESCRICAO_LINHA + @"</td>
                                    </tr>";
                            table += @" <tr class='trDestaque'>
                                        <td Align='Center'>Data de Execução</td>
                                        <td Align='Center'>Veículo</td>
                                        <td Align='Center'>Saída Planejada</td>
                                        <td Align='Center'>Saída Realizada</td>
                                        <td Align='Center'>Tolerância</td>
                                        <td Align='Center'>Status</td>
                                    </tr>";
                            linhaAux = multilinha.IDENTIFICADOR_LINHA;
                        }
                        // Both thresholds are in seconds. calculaTolerancia overwrites these
                        // starting values and the two label strings.
                        int ttAdto = 0;//tempo de toleranca adiantado
                        int ttAtso = 0;//tempo de toleranca atrasado
                        string tAdto = "";
                        string tAtso = "";
                        // Sets the early and late thresholds and their mm:ss labels for this line,
                        // execution date and planned departure hour.
                        calculaTolerancia(multilinha.DATA_EXECUCAO, multilinha.IDENTIFICADOR_LINHA, multilinha.HORA_PREVISTA_SAIDA, out ttAdto, out ttAtso, out tAdto, out tAtso);
                        // Status precedence: a missing realized departure comes first, then a
                        // departure annulled with "T". Only when a next terminal exists
                        // (CODIGOPROXIMO is not null) come a missing or annulled arrival. If none
                        // of these apply, the timing is checked against the tolerances.
                        string status = "No horário";
                        bool verificaAtraso = true;
                        if (multilinha.HORA_REALIZADA_SAIDA == null)
                        {
                            status = "Saída não Realizada";
                            verificaAtraso = false;
                        }
                        else if (multilinha.SAIDA_ANULADA != null &&  multilinha.SAIDA_ANULADA.Equals("T"))
                        {
                            status = "Saída anulada";
                            verificaAtraso = false;
                        }
                        else if (multilinha.CODIGOPROXIMO != null)
                        {
                            if (multilinha.HORA_REALIZADA_CHEGADA == null)
                            {
                                status = "Chegada não Realizada";
                                verificaAtraso = false;
                            }
                            else if (multilinha.CHEGADA_ANULADA != null && multilinha.CHEGADA_ANULADA.Equals("T"))
                            {
                                status = "Chegada anulada";
                                verificaAtraso = false;
                            }
                        }
                        if (verificaAtraso)
                        {
                            // Realized minus planned departure. With planned 08:00:00 and late
                            // tolerance 450, a realized 08:09:00 gives +540 s, which is Atrasado.
                            // With early tolerance 90, a realized 07:58:00 gives -120 s, which is
                            // Adiantado. Exactly -90 or +450 stays "No horário".
                            var diff = (multilinha.HORA_REALIZADA_SAIDA.Value - multilinha.HORA_PREVISTA_SAIDA.Value);
                            if (diff.TotalSeconds < ttAdto * -1)
                            {
                                //adiantado
                                status = "Adiantado";
                            }
                            else if (diff.TotalSeconds > ttAtso)
                            {
                                //atrasado
                                status = "Atrasado";
                            }
                        }
                        // The tolerance cell shows the early and late labels side by side, for
                        // example "01:30 07:30". Times use dd/MM/yyyy HH:mm here, without seconds.
                        // A null time concatenates as empty text.
                        table += @" <tr class='" + css1 + @"'>
                                        <td Align = 'Center'>" + multilinha.DATA_EXECUCAO.ToString("dd/MM/yyyy") + @"</td>
                                        <td Align = 'Center'>" + multilinha.IDENTIFICADOR + @"</td>
                                        <td Align = 'Center'>" + (multilinha.HORA_PREVISTA_SAIDA != null ? multilinha.HORA_PREVISTA_SAIDA.Value.ToString("dd/MM/yyyy HH:mm") : null) + @"</td>
                                        <td Align = 'Center'>" + (multilinha.HORA_REALIZADA_SAIDA != null ? multilinha.HORA_REALIZADA_SAIDA.Value.ToString("dd/MM/yyyy HH:mm") : null) + @"</td>
                                        <td Align = 'Center'>" + tAdto + @" " + tAtso + @"</td>
                                        <td Align = 'Center'>" + status + @"</td>
                                    </tr>";
                        // Alternates the row class between empty and trPersonalCinza on each data
                        // row. The alternation carries across line groups because header rows do
                        // not toggle it.
                        css1 = string.IsNullOrEmpty(css1) ? "trPersonalCinza" : string.Empty;
                    }
                    table += @" </tbody>
                            </table>
                        </div>";
                    // Closes the table and wrapper and adds the markup as one PDF page.
                    paginas.Add(new HtmlString(table));
                }
            }

            // Sends the PDF the pages, landscape orientation, the stylesheet, the file name and
            // the last title as header, generates it and returns its URL path.
            PDF pdf = new PDF(paginas);
            pdf.setOrientation("landscape");
            pdf.AddCss(css);
            pdf.setFileName("FCVPontualidadeLinhaVeiculo");
            pdf.setHeader(titulo);
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }
        /// <summary>
        /// Runs the report query, builds a six-column grid grouped by line and wraps it in a
        /// single-page view model. The raw rows are kept in that page for the exporters.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> iBase = new List<IBaseViewModel>();

            string titulo = "Multilinha - Por Linha/Veiculo";
            List<object> parametros = new List<object>();
            // The clause may refer to @p0, @p1 and so on by position. The same parametros list
            // must therefore be passed to SqlQuery, in the order WhereDataExecucao filled it.
            string dataSqlWhere = WhereDataExecucao(true, parametros);
            // Each departure terminal row (ltt) is joined to its vehicle and, through PK_PROXIMO,
            // to the next terminal (ltt1), which supplies arrival times and annulment.
            // CODIGOPROXIMO is null when there is no next terminal, and that null decides whether
            // arrival checks run. The ORDER BY drives the line grouping below.
            List<FCVMultilinhasDetalhado> lMultilinhas = context.Database.SqlQuery<FCVMultilinhasDetalhado>(@"SELECT lt.CODIGO, lt.DATA_EXECUCAO, ltt.IDENTIFICADOR_LINHA, ltt.DESCRICAO_LINHA, ltt.CODIGO_VEICULO_SAIDA, ltt1.CODIGO_VEICULO_CHEGADA, 
	                                                                                               v.IDENTIFICADOR, ltt1.HORA_PREVISTA_CHEGADA, ltt1.HORA_REALIZADA_CHEGADA, ltt.HORA_PREVISTA_SAIDA, 
	                                                                                               ltt.HORA_REALIZADA_SAIDA, ltt.SAIDA_ANULADA, ltt1.CHEGADA_ANULADA, ltt1.CODIGO CODIGOPROXIMO
                                                                                            FROM linhas_tabelas lt 
                                                                                            LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                            LEFT JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_SAIDA
                                                                                            LEFT JOIN linhas_terminais ltt1 ON ltt1.CODIGO = ltt.PK_PROXIMO
                                                                                            WHERE  " + dataSqlWhere + @" 
                                                                                            ORDER BY ltt.IDENTIFICADOR_LINHA, lt.DATA_EXECUCAO, ltt.HORA_PREVISTA_SAIDA", parametros.ToArray()).ToList();
            Grid.Grid g = new Grid.Grid();
            g.gridName = "Pontualidade Linha/Veiculo";
            g.CssClass = "tablePersonalBorda";
            g.addAttributes("width", "100%");

            // Same marker-based grouping as in GeneratePDF: a new line identifier triggers the two
            // header rows.
            string linhaAux = "#@00@#";
            string css = "";
            foreach (var multilinha in lMultilinhas)
            {
                if (!linhaAux.Equals(multilinha.IDENTIFICADOR_LINHA))
                {
                    // The first header row uses one label cell plus a five-column span, matching
                    // the six data columns that follow.
                    GridRow linha = new GridRow();
                    linha.CssClass = "trDestaque trPersonalBorda1";
                    linha.AddCell(new GridTd() { InnerHtml = "Linha", Align = "Left" });
                    linha.AddCell(new GridTd() { InnerHtml = multilinha.IDENTIFICADOR_LINHA + " - " + multilinha.DESCRICAO_LINHA, Align = "Left", ColSpan = 5 });
                    g.addRow(linha);

                    linha = new GridRow();
                    linha.CssClass = "trDestaque trPersonalBorda1";
                    linha.AddCell(new GridTd() { InnerHtml = "Data de Execução", Align = "Center" });
                    linha.AddCell(new GridTd() { InnerHtml = "Veículo", Align = "Center" });
                    linha.AddCell(new GridTd() { InnerHtml = "Saida Planejada", Align = "Center" });
                    linha.AddCell(new GridTd() { InnerHtml = "Saida Realizada", Align = "Center" });
                    linha.AddCell(new GridTd() { InnerHtml = "Tolerância", Align = "Center" });
                    linha.AddCell(new GridTd() { InnerHtml = "Status", Align = "Center" });
                    g.addRow(linha);
                    linhaAux = multilinha.IDENTIFICADOR_LINHA;
                }
                GridRow r = new GridRow();
                // The first data row gets " trPersonalBorda1", with a leading space. Later rows
                // alternate with trPersonalCinza prepended.
                r.CssClass = css + " trPersonalBorda1";

                int ttAdto = 0;//tempo de toleranca adiantado
                int ttAtso = 0;//tempo de toleranca atrasado
                string tAdto = "";
                string tAtso = "";
                // Same tolerance lookup and status precedence as in GeneratePDF.
                calculaTolerancia(multilinha.DATA_EXECUCAO, multilinha.IDENTIFICADOR_LINHA, multilinha.HORA_PREVISTA_SAIDA, out ttAdto, out ttAtso, out tAdto, out tAtso);
                string status = "No horário";
                bool verificaAtraso = true;
                if (multilinha.HORA_REALIZADA_SAIDA == null)
                {
                    status = "Saída não Realizada";
                    verificaAtraso = false;
                }
                else if (multilinha.SAIDA_ANULADA != null && multilinha.SAIDA_ANULADA.Equals("T"))
                {
                    status = "Saída anulada";
                    verificaAtraso = false;
                }
                else if(multilinha.CODIGOPROXIMO != null)
                {
                    if (multilinha.HORA_REALIZADA_CHEGADA == null)
                    {
                        status = "Chegada não Realizada";
                        verificaAtraso = false;
                    }
                    else if (multilinha.CHEGADA_ANULADA != null && multilinha.CHEGADA_ANULADA.Equals("T"))
                    {
                        status = "Chegada anulada";
                        verificaAtraso = false;
                    }
                }
                if (verificaAtraso)
                {
                    var diff = (multilinha.HORA_REALIZADA_SAIDA.Value - multilinha.HORA_PREVISTA_SAIDA.Value);
                    if (diff.TotalSeconds < ttAdto * -1)
                    {
                        //adiantado
                        status = "Adiantado";
                    }
                    else if (diff.TotalSeconds > ttAtso)
                    {
                        //atrasado
                        status = "Atrasado";
                    }
                }
                // Unlike the PDF, grid times include seconds, and a null vehicle identifier or
                // time shows as an empty string.
                r.AddCell(new GridTd() { InnerHtml = multilinha.DATA_EXECUCAO.ToString("dd/MM/yyyy"), Align = "Center" });
                r.AddCell(new GridTd() { InnerHtml = multilinha.IDENTIFICADOR ?? "", Align = "Center" });
                r.AddCell(new GridTd() { InnerHtml = multilinha.HORA_PREVISTA_SAIDA != null ? multilinha.HORA_PREVISTA_SAIDA.Value.ToString("dd/MM/yyyy HH:mm:ss") : "", Align = "Center" });
                r.AddCell(new GridTd() { InnerHtml = multilinha.HORA_REALIZADA_SAIDA != null ? multilinha.HORA_REALIZADA_SAIDA.Value.ToString("dd/MM/yyyy HH:mm:ss") : "", Align = "Center" });
                r.AddCell(new GridTd() { InnerHtml = tAdto + " " + tAtso, Align = "Center" });
                r.AddCell(new GridTd() { InnerHtml = status, Align = "Center" });
                g.addRow(r);
                css = string.IsNullOrEmpty(css) ? "trPersonalCinza" : string.Empty;
            }

            // Stores the title and raw row list alongside the grid, so GenerateExcel and
            // GeneratePDF get them without a second query.
            IBaseViewModel dashboard = new BaseViewModel(g);
            dashboard.dados.Add("Titulo", titulo);
            dashboard.dados.Add("listMultilinhas", lMultilinhas);
            iBase.Add(dashboard);
            // The report is a single page: index 0, marked as last both here and on the wrapping
            // view.
            dashboard.indexPagina = 0;
            dashboard.ultimaPagina = true;
            IViewModel view = new PagesBaseViewModel(iBase);
            view.ultimaPagina = true;
            view.dados.Add("Titulo", titulo);
            return view;
        }
        /// <summary>
        /// Defaults to a late tolerance of 450 s and an early tolerance of 90 s. It picks a time
        /// band from the planned departure hour and looks up MEDIA for the date, line and band. A
        /// found value of 900 or less gives late = MEDIA/2 and early = MEDIA/10 by integer
        /// division. For example, 755 gives late 377 s ("06:17") and early 75 s ("01:15"). A value
        /// above 900, or no row, keeps the defaults.
        /// </summary>
        private void calculaTolerancia(DateTime data_execucao, string identificador_linha, DateTime? hora_prevista_saida, out int ttAdto, out int ttAtso, out string tAdto, out string tAtso)
        {
            string dataAux = data_execucao.ToString("yyyy-MM-dd");
            int pico = 6;
            // A missing planned departure is treated as hour 0, which falls into band 1.
            int horasaida = hora_prevista_saida.HasValue ? hora_prevista_saida.Value.Hour : 0;
            ttAtso = 450;//7,5min
            ttAdto = 90;//1,5min
            tAtso = "07:30";
            tAdto = "01:30";
            // Hour bands: 0–4 → 1, 5–7 → 2, 8–15 → 3, 16–18 → 4, 19–20 → 5, 21–23 → 6.
            if (horasaida >= 0 && horasaida < 5)
            {
                pico = 1;
            }else if (horasaida >= 5 && horasaida < 8)
            {
                pico = 2;
            }
            else if (horasaida >= 8 && horasaida < 16)
            {
                pico = 3;
            }
            else if (horasaida >= 16 && horasaida < 19)
            {
                pico = 4;
            }
            else if (horasaida >= 19 && horasaida < 21)
            {
                pico = 5;
            }
            else
            {
                pico = 6;
            }

            // The date goes into the SQL as a yyyy-MM-dd literal and the band as an integer. The
            // line goes in as @p0, with null replaced by "". Only the first returned value is
            // used.
            List<int> media = context.Database.SqlQuery<int>(@"SELECT MEDIA FROM linhas_picos_atraso WHERE DATA = '"+ dataAux + @"' AND IDENTIFICADOR_LINHA = @p0 AND PICO = " + pico, identificador_linha ?? "").ToList();
            if(media.Count > 0)
            {
                int mediaAux = media[0];
                if (mediaAux <= 900)
                {
                    ttAtso = mediaAux / 2;
                    ttAdto = mediaAux / 10;
                    int mm = ttAdto / 60;
                    int ss = ttAdto % 60;
                    // Pads minutes and seconds to two digits. Since MEDIA is at most 900 on this
                    // path, the late value is at most 450 s, so minutes never exceed 7.
                    tAdto = (mm < 10 ? "0" : "") + mm.ToString() + ":" + (ss < 10 ? "0" : "") + ss.ToString();

                    mm = ttAtso / 60;
                    ss = ttAtso % 60;
                    tAtso = (mm < 10 ? "0" : "") + mm.ToString() + ":" + (ss < 10 ? "0" : "") + ss.ToString();
                }
            }
        }
        /// <summary>
        /// Returns the WHERE body over lt and ltt. It starts with a date condition, then ANDs a
        /// vehicle list and, when filtraLinhas is true, a parameterized line list. It appends one
        /// value to parametros for each line placeholder.
        /// </summary>
        private string WhereDataExecucao(bool filtraLinhas, List<object> parametros)
        {
            // Without a "data" value, the only date condition matches execution dates after
            // 2999-01-01.
            string dataSqlWhere = @"lt.DATA_EXECUCAO > '2999-01-01'";
            if (filtro.CampoContemValor("data"))
            {
                // The starting values of Now are overwritten. DateTime.TryParse sets its out value
                // to DateTime.MinValue on failure, so an unparsable bound becomes 0001-01-01.
                var dt1 = filtro.PegarValorCampo("data");
                DateTime dt1Aux = DateTime.Now;
                DateTime dt2Aux = DateTime.Now;
                var dt2 = filtro.PegarValor2Campo("data");
                DateTime.TryParse(dt1, out dt1Aux);
                DateTime.TryParse(dt2, out dt2Aux);

                // Covers whole days inclusively. A range of 05/03 to 07/03 becomes 00:00:00 of the
                // first day through 23:59:59 of the last.
                dataSqlWhere = @"lt.DATA_EXECUCAO >= '" + dt1Aux.ToString("yyyy-MM-dd 00:00:00") + @"' AND lt.DATA_EXECUCAO <= '" + dt2Aux.ToString("yyyy-MM-dd 23:59:59") + @"'";
            }
            if (filtro.CampoContemValor("veiculos"))
            {
                // The field holds a JSON array of strings. Only entries that parse as long are
                // kept and inlined as numbers. If none parse, no vehicle condition is added.
                List<String> veiculosAux = JsonConvert.DeserializeObject<List<String>>(filtro.PegarValorCampo("veiculos"));
                string sqlAux = @"";
                foreach (var veiculo in veiculosAux)
                {
                    long codVeiculo;
                    if (long.TryParse(veiculo, out codVeiculo))
                    {
                        sqlAux += (string.IsNullOrEmpty(sqlAux) ? "" : ",") + codVeiculo;
                    }
                }
                if (!string.IsNullOrEmpty(sqlAux))
                {
                    dataSqlWhere += @" AND ltt.CODIGO_VEICULO_SAIDA IN (" + sqlAux + @")";
                }
            }
            // LoadLinhas passes false, so the line dropdown is filtered by date and vehicles but
            // not by the line selection itself.
            if (filtraLinhas)
            {
                if (filtro.CampoContemValor("linhas"))
                {
                    List<String> linhasAux = JsonConvert.DeserializeObject<List<String>>(filtro.PegarValorCampo("linhas"));
                    string sqlAux = @"";
                    foreach (var linha in linhasAux)
                    {
                        // Placeholder numbers continue from the list's current count. With an
                        // empty list and ["101","202"], this gives "@p0, @p1" and the list holds
                        // both values. Null entries are sent as "".
                        sqlAux += (string.IsNullOrEmpty(sqlAux) ? "" : ", ") + "@p" + parametros.Count;
                        parametros.Add(linha ?? "");
                    }
                    if (!string.IsNullOrEmpty(sqlAux))
                    {
                        dataSqlWhere += @" AND ltt.IDENTIFICADOR_LINHA IN (" + sqlAux + @")";
                    }
                }
            }

            return dataSqlWhere;
        }
        /// <summary>
        /// Lists the distinct lines for the current date and vehicle filters under the key
        /// "linhas". The value is the line identifier and the text is "identifier - description".
        /// Identifier 09997 and identifiers containing "ESP" are excluded.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadLinhas()
        {
            Dictionary<string, List<SelectListItem>> lista = new Dictionary<string, List<SelectListItem>>();
            List<object> parametros = new List<object>();
            string dataSqlWhere = WhereDataExecucao(false, parametros);
            List<SelectListItem> linhas = new List<SelectListItem>();
            // parametros stays empty here because only the line branch adds values, and that
            // branch is off.
            List<TabelaSelectGenerico> tlinhas = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT ltt.IDENTIFICADOR_LINHA CODIGO, CONCAT(ltt.IDENTIFICADOR_LINHA, ' - ', ltt.DESCRICAO_LINHA) DESCRICAO
                                                                                      FROM linhas_tabelas lt 
                                                                                      LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                      WHERE " + dataSqlWhere + @" and ltt.IDENTIFICADOR_LINHA <> '09997' and ltt.IDENTIFICADOR_LINHA not like '%ESP%'
                                                                                      ORDER BY ltt.IDENTIFICADOR_LINHA, ltt.DESCRICAO_LINHA", parametros.ToArray()).ToList();
            foreach (TabelaSelectGenerico item in tlinhas)
            {
                linhas.Add(new SelectListItem
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            lista.Add("linhas", linhas);

            return lista;
        }
        public IViewModel GetDataDetalhamento()
        {
            return null;
        }
        public JsonResult GetFilter()
        {
            return null;
        }

        public void setGraphID(string id)
        {
        }

        /// <summary>
        /// Stores the given width minus 25; for example 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Builds the vehicle dropdown under the key "veiculos". Vehicles are limited to the
        /// companies in the filter's "empresas" JSON array; when no entry parses as a number, "1 =
        /// 1" lists every vehicle.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel dashboard = new BaseViewModel();
            string codempresa = "";
            string empresasStr = "1 = 1";
            List<String> empresasAux = JsonConvert.DeserializeObject<List<String>>(filtro.PegarValorCampo("empresas"));
            foreach (var codEmp in empresasAux)
            {
                long codEmpAux;
                if (long.TryParse(codEmp, out codEmpAux))
                {
                    codempresa += (string.IsNullOrEmpty(codempresa) ? "" : ", ") + codEmpAux;
                }
            }
            if (!string.IsNullOrEmpty(codempresa))
            {
                // For example, ["3","x","7"] gives "CODIGOEMPRESA IN (3, 7)", because "x" fails to
                // parse and is dropped.
                empresasStr = @" CODIGOEMPRESA IN (" + codempresa + ")";
            }

            List<SelectListItem> veiculos = new List<SelectListItem>();
            List<TabelaSelectGenerico> tVeiculos = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO
                                                                                       FROM veiculos WHERE " + empresasStr).ToList();
            foreach (TabelaSelectGenerico item in tVeiculos)
            {
                veiculos.Add(new SelectListItem
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            dashboard.dados.Add("veiculos", veiculos);
            return dashboard;
        }
    }
}
