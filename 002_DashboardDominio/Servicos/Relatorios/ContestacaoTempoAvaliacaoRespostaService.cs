/*
 * Builds a report of contestations whose answer came back late, as a web grid, an Excel file or a
 * PDF. GetData selects contestations by collection date, company and sector through
 * WhereDataExecucao, then loads each one's history. It pairs entries whose Responsavel is "T" with
 * the other entries by position and measures the time between each pair. A contestation is kept
 * only if one of these measures reaches the hour threshold in the filter field "temporesposta".
 * GenerateExcel hands the GetData result to the Excel component. GeneratePDF reads the raw list
 * that GetData stores on its page, repeats the history queries and filtering, and writes the HTML
 * itself.
 */
using Dapper;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// The database context and filter come in through the constructor and are read by every
    /// method, so each call runs fresh queries against the current filter values.
    /// </summary>
    public class ContestacaoTempoAvaliacaoRespostaService : Services
    {
        /// <summary>
        /// Every query in this class goes through Database.SqlQuery, which fills model classes by
        /// matching column names and aliases, such as NOMEUSUARIO, to their properties.
        /// </summary>
        DbContext context;
        /// <summary>
        /// All user input is read from here: "data" (start date via PegarValorCampo, end date via
        /// PegarValor2Campo), "temporesposta", "empresasRelatorio", "setores", "empresas" and
        /// "login".
        /// </summary>
        IFiltro filtro;
        /// <summary>
        /// Only setTotalWidth writes this value.
        /// </summary>
        int totalWidth { get; set; }

        public ContestacaoTempoAvaliacaoRespostaService(DbContext context, ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        public string GenerateExcel()
        {
            // GetData returns a PagesBaseViewModel, so this cast only works if that type also
            // implements IBaseViewModel.
            IBaseViewModel data = (IBaseViewModel)GetData(true);

            Components.Excel e = new Components.Excel(data, "ContestacaoTempoAvaliacaoResposta", "", true, filtro, null, true);

            e.GenerateExcel();

            return e.GetUrlPath();
        }

        public string GeneratePDF()
        {
            // The same status texts are declared in GetData.
            string[] status = new string[] { "Não Definido", "Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.", "Coleta não avaliada. Aguardando avaliação." };
            IBaseViewModel data = (IBaseViewModel)GetData(true);
            List<IHtmlString> htmls = new List<IHtmlString>();

            // These CSS classes are the ones the HTML below uses: tableAllBorders for the table,
            // divData for the wrapper and trDestaque for the title and header rows. They are
            // attached to the PDF through AddCss.
            string styleHeader = @"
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

            // This is reassigned on each non-empty page, so the last such page sets the PDF
            // header. GetData builds only one page, so the header is the report title.
            string headerTitle = "";
            Components.PDF p;
            string html;
            
            foreach (IBaseViewModel page in data.getPages())
            {
                
                // A page with no entries in dados has no "Titulo" or "listContestacao" key, so it
                // is skipped instead of failing on the lookups below.
                if (page.dados.Count > 0)
                {
                    html = string.Empty;
                    headerTitle = (string)page.dados["Titulo"];

                    // This is the unfiltered contestation list that GetData stored, not its grid.
                    // The history lookup, pairing and threshold test are therefore repeated below
                    // for each item.
                    List<contestacaoDados> lista = (List<contestacaoDados>) page.dados["listContestacao"];
                    
                    // The dates are HTML-encoded because they go straight into the markup string.
                    string periodoInicio = HttpUtility.HtmlEncode(filtro.PegarValorCampo("data"));
                    string periodoFinal = HttpUtility.HtmlEncode(filtro.PegarValor2Campo("data"));
                    // The table has 11 columns: four describe the contestation, three the "T"
                    // entry, three the other entry, and the last is the elapsed time. That is why
                    // the title rows use ColSpan 11 and 3 + 8.
                    html = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=11 Align='Center'>Parametros:</td>
                                    </tr>
                                    <tr>
                                        <td ColSpan=3 Align='left'>Período:</td>
                                        <td ColSpan=8 Align='left'>De: " + periodoInicio + " Ate: " + periodoFinal + @"</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td Align='Center'>Data da Coleta</td>
                                        <td Align='Center'>Setor</td>
                                        <td Align='Center'>Agenda</td>
                                        <td Align='Center'>Descrição</td>
                                        <td Align='Center'>Avaliador</td>
                                        <td Align='Center'>Data Horas</td>
                                        <td Align='Center'>Parecer</td>
                                        <td Align='Center'>Responsável</td>
                                        <td Align='Center'>Data hora</td>
                                        <td Align='Center'>Justificativa</td>
                                        <td Align='Center'>Tempo de Retorno</td>
                                    </tr>";

                    string trClass = "";


                    // Each contestation becomes a block of rows in html2. The block is added to
                    // html only if the threshold test below sets mostraTr.
                    foreach (contestacaoDados item in lista)
                    {
                        GridRow row = new GridRow();
                        row.CssClass = (trClass + " trPersonalBorda1");
                        bool mostraTr = false;
                        string html2 = "";
                        int ultimoId = 1;
                        int i = 0;

                        // This runs one query per contestation, with its Codigo placed in the
                        // WHERE clause. The query has no ORDER BY, so "last entry" and the pairing
                        // by index follow the row order the database returns.
                        string sql2 = @"SELECT ch.*, u.NOME NOMEUSUARIO, aj.DESCRICAO DESCRICAOJUSTIFICATIVA FROM contestacao_historico ch
                               LEFT JOIN usuarios u ON u.CODIGO = ch.CODIGO_USUARIO
                               LEFT JOIN alarmes_justificativas aj ON aj.CODIGO = ch.JUSTIFICATIVA
                               WHERE CODIGO_CONTESTACAO = " + item.Codigo;

                        List<contestacaoHistoricoDados> listaModificada = context.Database.SqlQuery<contestacaoHistoricoDados>(sql2).ToList();
                        List<contestacaoHistoricoDados> listaCliente = new List<contestacaoHistoricoDados>();
                        List<contestacaoHistoricoDados> listaTrans = new List<contestacaoHistoricoDados>();

                        // For status 3 or 4, the last history row is dropped before the split. An
                        // empty history is left alone, so RemoveAt never gets -1.
                        if (item.Status_Contestacao == 3 || item.Status_Contestacao == 4)
                        {
                            if (listaModificada.Count > 0)
                            {
                                i = listaModificada.Count - 1;
                                listaModificada.RemoveAt(i);
                            }
                        }



                        // Entries whose Responsavel is "T" go to listaCliente and all others to
                        // listaTrans. ultimoId becomes the larger count, with at least 1. For
                        // example, 2 and 3 entries give 3 rows, and an empty history still gives
                        // one row.
                        listaCliente = listaModificada.Where(x => x.Responsavel.Equals("T")).ToList();
                        if (listaCliente.Count > ultimoId)
                        {
                            ultimoId = listaCliente.Count;
                        }
                        listaTrans = listaModificada.Where(x => !x.Responsavel.Equals("T")).ToList();
                        if (listaTrans.Count > ultimoId)
                        {
                            ultimoId = listaTrans.Count;
                        }

                        // The four contestation cells span all ultimoId rows. The first row's tr
                        // is opened here and finished by the j == 0 pass below. This date uses
                        // dd-MM-yyyy, while the grid in GetData uses dd/MM/yyyy.
                        html2 += @" <tr class='" + trClass + @"'>
                                        <td rowspan='" + ultimoId + @"'>" + item.Data_Coleta.Value.ToString("dd-MM-yyyy") + @"</td>
                                        <td rowspan='" + ultimoId + @"' Align='Center'>" + (String.IsNullOrEmpty(item.ApelidoSetor) ? "" : HttpUtility.HtmlEncode(item.ApelidoSetor)) + @"</td>
                                        <td rowspan='" + ultimoId + @"'>" + (String.IsNullOrEmpty(item.Agenda) ? "" : HttpUtility.HtmlEncode(item.Agenda)) + @"</td>
                                        <td rowspan='" + ultimoId + @"'>" + (String.IsNullOrEmpty(item.DescricaoSetor) ? "" : HttpUtility.HtmlEncode(item.DescricaoSetor)) + "</td>";

                        i = 0;

                        // The first pass only decides whether to show the block. Each index i
                        // pairs listaTrans[i] with listaCliente[i]. If either side is missing, the
                        // time stays at zero.
                        while (i < ultimoId)
                        {
                            TimeSpan ts = TimeSpan.FromSeconds(0);

                            if (listaTrans.Count > i)
                            {
                                if (listaCliente.Count > i)
                                {
                                    ts = listaTrans[i].Data_Cadastro - listaCliente[i].Data_Cadastro;
                                }
                            }

                            int tempoPadrao = 0;
                            // A missing or non-numeric "temporesposta" leaves tempoPadrao at 0.
                            int.TryParse(filtro.PegarValorCampo("temporesposta"), out tempoPadrao);

                            // With a threshold of 3, a pair 3h05 apart gives TotalHours of about
                            // 3.08, so the block is shown. With a threshold of 0 or less, any
                            // unpaired index also passes, because its zero time meets the test.
                            if (ts.TotalHours >= tempoPadrao)
                            {
                                mostraTr = true;
                            }

                            i++;
                        }

                        int j = 0;

                        while (j < ultimoId)
                        {
                            // Row 0 continues the tr opened with the spanning cells. Later rows
                            // open their own tr and fill only the 7 columns not covered by the
                            // rowspan.
                            if (j > 0)
                            {
                                html2 += @" <tr class='" + trClass + @"'>";
                            }

                            // When listaCliente is shorter than ultimoId, three empty cells keep
                            // the columns aligned.
                            if (listaCliente.Count > j)
                            {
                                html2 += @"     <td> " + (String.IsNullOrEmpty(listaCliente[j].NomeUsuario) ? "" : HttpUtility.HtmlEncode(listaCliente[j].NomeUsuario)) + @" </td>
                                                <td Align='Center'> " + listaCliente[j].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss") + @" </td> 
                                                <td>" + (String.IsNullOrEmpty(listaCliente[j].Observacao) ? "" : HttpUtility.HtmlEncode(listaCliente[j].Observacao)) + @"</td>";
                            }
                            else
                            {
                                html2 += @"     <td> </td>
                                                <td> </td>
                                                <td> </td>";
                            }

                            if (listaTrans.Count > j)
                            {
                                TimeSpan ts = TimeSpan.FromSeconds(0);

                                if (listaCliente.Count > j)
                                {
                                    ts = listaTrans[j].Data_Cadastro - listaCliente[j].Data_Cadastro;
                                }

                                // Elapsed time is shown as whole hours, a colon and two-digit
                                // minutes. For example, 27 h 5 min becomes "27:05". A listaTrans
                                // entry with no partner shows "0:00".
                                html2 += @"     <td>" + (String.IsNullOrEmpty(listaTrans[j].NomeUsuario) ? "" : HttpUtility.HtmlEncode(listaTrans[j].NomeUsuario)) + @"</td>
                                                <td Align='Center'>" + listaTrans[j].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss") + @"</td>
                                                <td>" + (String.IsNullOrEmpty(listaTrans[j].Observacao) ? "" : HttpUtility.HtmlEncode(listaTrans[j].Observacao)) + @"</td>
                                                <td Align='Center'>" + ((int)ts.TotalHours) + ":" + (ts.Minutes >= 10 ? ts.Minutes + "" : "0" + ts.Minutes) + @"</td>";
                            }
                            else
                            {
                                html2 += @"     <td> </td>
                                                <td> </td>
                                                <td> </td>
                                                <td> </td>";
                            }

                            html2 += " </tr>";

                            j++;
                        }

                        // The whole block for a contestation is appended or dropped together,
                        // since mostraTr is fixed before any row is written.
                        if (mostraTr)
                        {
                            html += html2;
                        }

                        // The stripe class flips once per contestation, including contestations
                        // whose block was not shown.
                        trClass = String.IsNullOrEmpty(trClass) ? "trPersonalCinza" : string.Empty;
                    }

                    html += @" </tbody>
                            </table>
                        </div>";

                    // Each page's table becomes one HtmlString, and all of them go into a single
                    // landscape PDF.
                    htmls.Add(new HtmlString(html));
                }
            }

            p = new Components.PDF(htmls);
            p.setOrientation("landscape");
            p.AddCss(styleHeader);
            p.setFileName("ContestacaoTempoAvaliacaoResposta");
            p.setHeader(headerTitle);
            // The PDF author is taken from the filter's "login" field.
            p.setAuthor(filtro.PegarValorCampo("login"));
            p.GeneratePdf();

            return p.GetUrlPath();
        }

        /// <summary>
        /// Builds the grid, plus a page dados entry that holds the title and the raw contestation
        /// list for GeneratePDF. The export flag is not read here.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> myPage = new List<IBaseViewModel>();

            string[] status = new string[] { "Não Definido", "Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.", "Coleta não avaliada. Aguardando avaliação." };
            string tituloRelatorio = "Contestação - Tempo de Avaliação/Resposta";

            string where = WhereDataExecucao();
            // Contestations are ordered by collection date. setores_realizados is matched on
            // sector and on execution date equal to the collection date. With no match, Agenda and
            // the driver and vehicle fields come back null. With several matches, the contestation
            // appears once per match.
            List<contestacaoDados> lista = context.Database.SqlQuery<contestacaoDados>(@"SELECT c.CODIGO, c.CODIGO_USUARIO, u.NOME NOMEUSUARIO, c.DATA_COLETA, c.DATA_CADASTRO, c.CODIGO_SETOR, s.CODIGOEMPRESA, s.APELIDO APELIDOSETOR, s.DESCRICAO DESCRICAOSETOR, c.STATUS_CONTESTACAO, sr.AGENDA, sr.MOTORISTA, m.NOME NOMEMOTORISTA, sr.CODIGOVEICULO, v.IDENTIFICADOR IDENTIFICADORVEICULO
                                                                                           FROM contestacao c
                                                                                           JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                                                                                           LEFT JOIN setores_realizados sr ON sr.CODIGOSETOR = c.CODIGO_SETOR AND sr.DATA_EXECUCAO = c.DATA_COLETA
                                                                                           LEFT JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO
                                                                                           LEFT JOIN motoristas m ON m.CODIGO = sr.MOTORISTA AND m.CODIGOEMPRESA = s.CODIGOEMPRESA
                                                                                           LEFT JOIN usuarios u ON u.CODIGO = c.CODIGO_USUARIO
                                                                                           WHERE " + where + " ORDER BY c.DATA_COLETA").ToList();


            Grid.Grid g = new Grid.Grid();
            g.gridName = "Contestação - Pontos Justificados";
            g.CssClass = "tablePersonalBorda";
            g.addAttributes("width", "100%");


            // The header has the same 11 columns as the PDF table. Only the first four cells of
            // the first data row carry RowSpan.
            GridRow head = new GridRow();
            head.CssClass = "trDestaque trPersonalBorda1";
            head.AddCell(new GridTd() { InnerHtml = "Data da Coleta", Align = "Center" });
            head.AddCell(new GridTd() { InnerHtml = "Setor", Align = "Center" });
            head.AddCell(new GridTd() { InnerHtml = "Agenda", Align = "Center" });
            head.AddCell(new GridTd() { InnerHtml = "Descrição", Align = "Center" });
            head.AddCell(new GridTd() { InnerHtml = "Avaliador", Align = "Left" });
            head.AddCell(new GridTd() { InnerHtml = "Data Hora", Align = "Center" });
            head.AddCell(new GridTd() { InnerHtml = "Parecer", Align = "Left" });
            head.AddCell(new GridTd() { InnerHtml = "Responsável", Align = "Left" });
            head.AddCell(new GridTd() { InnerHtml = "Data Hora", Align = "Center" });
            head.AddCell(new GridTd() { InnerHtml = "Justificativa", Align = "Center" });
            head.AddCell(new GridTd() { InnerHtml = "Tempo de Retorno", Align = "Center" });

            g.addRow(head);

            string trClass = "";

            foreach (contestacaoDados item in lista)
            {
                // The first GridRow of each contestation holds the four spanning cells plus pair
                // 0. Later rows are created at the bottom of the j loop and hold only pair cells.
                GridRow row = new GridRow();
                row.CssClass = (trClass + " trPersonalBorda1");
                bool mostraTr = false;
                int ultimoId = 1;
                int i = 0;

                string sql2 = @"SELECT ch.*, u.NOME NOMEUSUARIO, aj.DESCRICAO DESCRICAOJUSTIFICATIVA FROM contestacao_historico ch
                               LEFT JOIN usuarios u ON u.CODIGO = ch.CODIGO_USUARIO
                               LEFT JOIN alarmes_justificativas aj ON aj.CODIGO = ch.JUSTIFICATIVA
                               WHERE CODIGO_CONTESTACAO = " + item.Codigo;

                List<contestacaoHistoricoDados> listaModificada = context.Database.SqlQuery<contestacaoHistoricoDados>(sql2).ToList();
                List<contestacaoHistoricoDados> listaCliente = new List<contestacaoHistoricoDados>();
                List<contestacaoHistoricoDados> listaTrans = new List<contestacaoHistoricoDados>();

                // For status 3 or 4, the last history row is dropped, as in GeneratePDF. Both
                // methods must change together or the PDF and the grid will differ.
                if (item.Status_Contestacao == 3 || item.Status_Contestacao == 4)
                {
                    if (listaModificada.Count > 0)
                    {
                        i = listaModificada.Count - 1;
                        listaModificada.RemoveAt(i);
                    }
                }

                // The split into "T" and other entries sets ultimoId to max(1, count of "T"
                // entries, count of the others). That is both the RowSpan and the number of grid
                // rows.
                listaCliente = listaModificada.Where(x => x.Responsavel.Equals("T")).ToList();
                if (listaCliente.Count > ultimoId)
                {
                    ultimoId = listaCliente.Count;
                }
                listaTrans = listaModificada.Where(x => !x.Responsavel.Equals("T")).ToList();
                if (listaTrans.Count > ultimoId)
                {
                    ultimoId = listaTrans.Count;
                }

                row.AddCell(new GridTd() { RowSpan = ultimoId, InnerHtml = item.Data_Coleta.Value.ToString("dd/MM/yyyy"), Align = "Left" });
                row.AddCell(new GridTd() { RowSpan = ultimoId, InnerHtml = (String.IsNullOrEmpty(item.ApelidoSetor) ? "" : item.ApelidoSetor), Align = "Center" });
                row.AddCell(new GridTd() { RowSpan = ultimoId, InnerHtml = (String.IsNullOrEmpty(item.Agenda) ? "" : item.Agenda), Align = "Left" });
                row.AddCell(new GridTd() { RowSpan = ultimoId, InnerHtml = (String.IsNullOrEmpty(item.DescricaoSetor) ? "" : item.DescricaoSetor), Align = "Left" });

                i = 0;

                // This pass only sets mostraTr. Any index whose pair time, or zero when unpaired,
                // is at least the "temporesposta" hours marks the whole contestation as shown.
                while (i < ultimoId)
                {
                    TimeSpan ts = TimeSpan.FromSeconds(0);

                    if (listaTrans.Count > i)
                    {
                        if (listaCliente.Count > i)
                        {
                            ts = listaTrans[i].Data_Cadastro - listaCliente[i].Data_Cadastro;
                        }
                    }

                    int tempoPadrao = 0;
                    int.TryParse(filtro.PegarValorCampo("temporesposta"), out tempoPadrao);

                    if (ts.TotalHours >= tempoPadrao)
                    {
                        mostraTr = true;
                    }

                    i++;
                }

                int j = 0;

                // Each pass emits the "T" entry's name, date and note, then the other entry's
                // name, date, note and elapsed time. Missing sides become empty cells.
                while (j < ultimoId)
                {
                    if (listaCliente.Count > j)
                    {
                        row.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listaCliente[j].NomeUsuario) ? "" : listaCliente[j].NomeUsuario), Align = "Left" });
                        row.AddCell(new GridTd() { InnerHtml = listaCliente[j].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss"), Align = "Center" });
                        row.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listaCliente[j].Observacao) ? "" : listaCliente[j].Observacao), Align = "Left" });
                    }
                    else
                    {
                        row.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        row.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        row.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                    }

                    if (listaTrans.Count > j)
                    {
                        TimeSpan ts = TimeSpan.FromSeconds(0);

                        if (listaCliente.Count > j)
                        {
                            ts = listaTrans[j].Data_Cadastro - listaCliente[j].Data_Cadastro;
                        }
                        

                        row.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listaTrans[j].NomeUsuario) ? "" : listaTrans[j].NomeUsuario), Align = "Left" });
                        row.AddCell(new GridTd() { InnerHtml = listaTrans[j].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss"), Align = "Center" });
                        row.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listaTrans[j].Observacao) ? "" : listaTrans[j].Observacao), Align = "Left" });

                        // Hours are truncated to an integer and minutes are padded to two digits.
                        // For example, 1 h 7 min becomes "1:07".
                        row.AddCell(new GridTd() { InnerHtml = (Int32)ts.TotalHours + ":" + (ts.Minutes >= 10 ? ts.Minutes + "" : "0" + ts.Minutes), Align = "center" });
                    }
                    else
                    {
                        row.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        row.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        row.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        row.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                    }

                    // Rows are added only when mostraTr is true. Otherwise every row of this
                    // contestation, including the one with the spanning cells, is left out.
                    if (mostraTr)
                    {
                        g.addRow(row);
                    }

                    // A new row is needed after each pass, so the next pair does not append cells
                    // to a row that is already in the grid.
                    row = new GridRow();
                    row.CssClass = (trClass + " trPersonalBorda1");

                    j++;
                }

                // The stripe class alternates once per contestation, not once per displayed row.
                trClass = String.IsNullOrEmpty(trClass) ? "trPersonalCinza" : string.Empty;
            }

            // GeneratePDF reads the "Titulo" and "listContestacao" keys from this page.
            IBaseViewModel page1 = new BaseViewModel(g);
            page1.dados.Add("Titulo", tituloRelatorio);
            page1.dados.Add("listContestacao", lista);
            myPage.Add(page1);
            page1.indexPagina = 0;
            page1.ultimaPagina = true;
            // The wrapper is marked as the last page and also carries the title.
            IViewModel retorno = new PagesBaseViewModel(myPage);
            retorno.ultimaPagina = true;
            retorno.dados.Add("Titulo", tituloRelatorio);
            return retorno;
        }

        /// <summary>
        /// Builds the WHERE text for the main query: a collection date range, then optional company
        /// and sector lists. Only numbers are inserted from the list fields.
        /// </summary>
        private string WhereDataExecucao()
        {
            string where = "";

            try
            {
                // Both dates are expected as day/month/year separated by '/'. Index 0 is the day,
                // 1 the month and 2 the year.
                String[] data_inicial = filtro.PegarValorCampo("data").Split('/');
                String[] data_final = filtro.PegarValor2Campo("data").Split('/');

                // A missing part, non-numeric text or an impossible date throws. The catch
                // swallows it and uses a fixed fallback clause. The end bound goes up to 23:59:59,
                // so the whole final day is included.
                DateTime inicio = new DateTime(int.Parse(data_inicial[2]), int.Parse(data_inicial[1]), int.Parse(data_inicial[0]));
                DateTime fim = new DateTime(int.Parse(data_final[2]), int.Parse(data_final[1]), int.Parse(data_final[0]));

                where = "c.DATA_COLETA >= '" + inicio.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "' AND c.DATA_COLETA <= '" + fim.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " 23:59:59'";
            }
            catch
            {

                where = "c.DATA_COLETA >= '' AND c.DATA_COLETA <= ''";
            }

            string empresas = "";
            // "empresasRelatorio" holds a JSON array of strings.
            var IdEmpresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio"));

            foreach (var item in IdEmpresas)
            {
                long id;
                // Entries that do not parse as long are skipped. For example, ["3","x","7"] gives
                // "3,7" and then " AND s.CODIGOEMPRESA IN (3,7)".
                if (long.TryParse(item, out id))
                {
                    empresas += (String.IsNullOrEmpty(empresas) ? "" : ",") + id;
                }
            }

            // If no entry parses, no company condition is added at all.
            if (!String.IsNullOrEmpty(empresas))
            {
                where += (" AND s.CODIGOEMPRESA IN (" + empresas + ")");
            }

            string setores = "";
            // Sectors follow the same rule. Ids from "setores" become "c.CODIGO_SETOR IN (...)"
            // only if at least one parses.
            var IdSetores = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores"));

            foreach (var item in IdSetores)
            {
                long id;
                if (long.TryParse(item, out id))
                {
                    setores += (String.IsNullOrEmpty(setores) ? "" : ",") + id;
                }
            }

            if (!String.IsNullOrEmpty(setores))
            {
                where += " AND c.CODIGO_SETOR IN (" + setores + ")";
            }

            return where;
        }

        /// <summary>
        /// Detail data is not offered by this report. Calling it throws NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Filter JSON is not produced here. Calling it throws NotSupportedException.
        /// </summary>
        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// There is no chart, so calling this throws NotSupportedException.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The value is stored 25 less than given. For example, 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Fills the companies and sectors option lists for the report's filter form, both limited
        /// to the companies listed in the "empresas" field.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel param = new BaseViewModel();
            string idsEmpresas = "";
            // The defaults compare with IN (NULL), which matches no row in SQL. With no valid id,
            // both lists come back empty.
            string whereEmpresa = " CODIGO IN (NULL)";
            string whereSetores = " CODIGOEMPRESA IN (NULL)";



            // This reads "empresas", not "empresasRelatorio" as WhereDataExecucao does.
            // Non-numeric entries are skipped, and the valid ids are joined with ", ".
            var Empresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));

            foreach (var item in Empresas)
            {
                long id;
                if (long.TryParse(item, out id))
                {
                    idsEmpresas += (String.IsNullOrEmpty(idsEmpresas) ? "" : ", ") + id;
                }
            }

            if (!String.IsNullOrEmpty(idsEmpresas))
            {
                // The same ids limit companies by CODIGO and sectors by their CODIGOEMPRESA, so
                // only sectors of the allowed companies are offered.
                whereEmpresa = " CODIGO IN (" + idsEmpresas + ")";
                whereSetores = " CODIGOEMPRESA IN (" + idsEmpresas + ")";
            }

            List<SelectListItem> empresas = new List<SelectListItem>();
            List<TabelaSelectGenerico> empresa = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM empresas WHERE " + whereEmpresa).ToList();
            foreach (var item in empresa)
            {
                // Each option shows the description and submits the code. These are the values
                // that later come back in the filter fields.
                empresas.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            param.dados.Add("empresas", empresas);

            List<SelectListItem> setores = new List<SelectListItem>();
            // Sector labels join nickname and description as "APELIDO - DESCRICAO".
            List<TabelaSelectGenerico> setor = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(APELIDO, ' - ', DESCRICAO) DESCRICAO
                                                                                      FROM setores WHERE " + whereSetores).ToList();

            foreach (var item in setor)
            {
                setores.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            param.dados.Add("setores", setores);


            return param;
        }

    }
}
