/*
 * Builds the "Contestação - Analítico" report from raw SQL run through the Entity Framework
 * context, with output as a grid view model, an Excel file or a landscape PDF. GetData turns the
 * filter into a WHERE clause through WhereDataExecucao and loads the contestations. When status 5
 * is selected it also adds executed sectors that have no contestation. For each row it loads the
 * history and spreads it over manager, driver and final-evaluation columns. GenerateExcel passes
 * that model to the Excel component, while GeneratePDF reads the model's contestation list back
 * and rebuilds the same 16-column table as encoded HTML. GetParams supplies the option lists the
 * filter form offers.
 */
using Dapper;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos;
using Dashboard.Dominio.ViewModel;
using Grid;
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
    /// <summary>
    /// Implements the dashboard Services contract for this report; the context and filter received
    /// by the constructor are shared by all the query and export methods.
    /// </summary>
    public class ContestacaoAnaliticoService : Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Its Database.SqlQuery maps result columns by name onto contestacaoDados,
        /// contestacaoHistoricoDados and TabelaSelectGenerico, so SQL aliases such as NOMEUSUARIO
        /// must match those properties.
        /// </summary>
        private DbContext context;
        /// <summary>
        /// Read by field name: PegarValorCampo gives the first value of a field and
        /// PegarValor2Campo the second, which the "data" field uses as the end of the date range.
        /// </summary>
        private Dashboard.Dominio.Interfaces.IFiltro filtro;
        /// <summary>
        /// Written only by setTotalWidth in this class.
        /// </summary>
        private int totalWidth { get; set; }

        public ContestacaoAnaliticoService(DbContext context, Dashboard.Dominio.ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// The Excel component receives the whole paged model from GetData, the report name
        /// "ContestacaoAnalitico" and the filter, and the method returns the URL path that the
        /// component reports after GenerateExcel has run.
        /// </summary>
        public string GenerateExcel()
        {
            // GetData declares its result as IBaseViewModel, a PagesBaseViewModel, so this cast
            // matches what it builds.
            IBaseViewModel viewModel = (IBaseViewModel)GetData(true);
            Dashboard.Dominio.Components.Excel excel = new Dashboard.Dominio.Components.Excel(viewModel, "ContestacaoAnalitico", "", true, filtro, null, true);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        /// <summary>
        /// Produces a PDF with one HTML table per non-empty page of GetData. The rows come from the
        /// "listContestacao" list stored in each page rather than from the grid, and the history of
        /// every contestation is queried again. Every text value is HTML-encoded before it goes
        /// into the markup.
        /// </summary>
        public string GeneratePDF()
        {
            // Labels indexed by Status_Contestacao, from 0 through 5; the same array appears in
            // GetData, so both outputs show the same status text.
            string[] status = { "Não Definido", "Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.", "Coleta não avaliada. Aguardando avaliação." };

            IBaseViewModel viewModel = (IBaseViewModel)GetData(true);

            List<IHtmlString> pages = new List<IHtmlString>();
            // The tableAllBorders rules draw the top and left edges on the table and the right and
            // bottom edges on each cell, so neighbouring cells share one line instead of doubling
            // it.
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
            // Kept outside the loop: after all pages are processed it holds the last non-empty
            // page's title, which becomes the PDF header.
            string header = "";
            foreach (Dashboard.Dominio.Interfaces.IBaseViewModel page in viewModel.getPages())
            {
                // A page with no dados entries produces no HTML, so it adds nothing to the PDF.
                if (page.dados.Count > 0)
                {
                    string htmlData = string.Empty;

                    // Both keys are filled by GetData; the cast to List<contestacaoDados> relies
                    // on that method storing exactly that type.
                    header = (String)page.dados["Titulo"];
                    List<contestacaoDados> listContestacao = (List<contestacaoDados>)page.dados["listContestacao"];

                    // The raw start and end strings of the "data" field are shown as typed, only
                    // HTML-encoded, whereas the SQL clauses reparse them.
                    var data = filtro.PegarValorCampo("data");
                    var data1 = filtro.PegarValor2Campo("data");

                    // The header totals 16 columns: 6 route + 3 contestation + 4 justification + 3
                    // evaluation, matching the ColSpan=16 title row, the 6 + 10 period row and the
                    // 16 cells of the column-name row.
                    htmlData = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=16 Align='Center'>Parametros:</td>
                                    </tr>
                                    <tr>
                                        <td ColSpan=6 Align='left'>Período:</td>
                                        <td ColSpan=10 Align='left'>De: " + HttpUtility.HtmlEncode(data) + " Ate: " + HttpUtility.HtmlEncode(data1) + @"</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td ColSpan=6 Align='Center'>Rota</td>
                                        <td ColSpan=3 Align='Center'>Contestação</td>
                                        <td ColSpan=4 Align='Center'>Justificativas</td>
                                        <td ColSpan=3 Align='Center'>Avaliação</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td Align='Center'>Data da Coleta</td>
                                        <td Align='Center'>Setor</td>
                                        <td Align='Center'>Agenda</td>
                                        <td Align='Center'>Descrição</td>
                                        <td Align='Center'>Veículo</td>
                                        <td Align='Center'>Motorista</td>
                                        <td Align='Center'>Observação</td>
                                        <td Align='Center'>Avaliador</td>
                                        <td Align='Center'>Data/hora da Avaliação</td>
                                        <td Align='Center'>Observação</td>
                                        <td Align='Center'>Categoria</td>
                                        <td Align='Center'>Responsável</td>
                                        <td Align='Center'>Data/hora da Resposta</td>
                                        <td Align='Center'>Status final</td>
                                        <td Align='Center'>Avaliador</td>
                                        <td Align='Center'>Data/hora Final</td>
                                    </tr>";
                    // Switches between "" and "trPersonalCinza" once per contestation, so all the
                    // rows of one contestation share a shade and the next one alternates.
                    string trClass = "";
                    foreach (contestacaoDados item in listContestacao)
                    {
                        // The number of table rows this contestation spans: at least 1, otherwise
                        // the larger count of the manager and driver history lists.
                        int maxRows = 1;
                        // Reused first as the index of the last history entry and later as the row
                        // counter.
                        int i = 0;

                        // Loads this contestation's history with the user's name and the
                        // justification description joined in. Rows added by the no-contestation
                        // query carry Codigo -1 here.
                        string sql = @"SELECT ch.*, u.NOME NOMEUSUARIO, aj.DESCRICAO DESCRICAOJUSTIFICATIVA FROM contestacao_historico ch
                               LEFT JOIN usuarios u ON u.CODIGO = ch.CODIGO_USUARIO
                               LEFT JOIN alarmes_justificativas aj ON aj.CODIGO = ch.JUSTIFICATIVA
                               WHERE CODIGO_CONTESTACAO = " + item.Codigo;
                        List<contestacaoHistoricoDados> listContestacaoHistorico = context.Database.SqlQuery<contestacaoHistoricoDados>(sql).ToList();
                        List<contestacaoHistoricoDados> listContestacaoHistoricoGestor = new List<contestacaoHistoricoDados>();
                        List<contestacaoHistoricoDados> listContestacaoHistoricoMotorista = new List<contestacaoHistoricoDados>();
                        List<contestacaoHistoricoDados> listContestacaoHistoricoAuxiliar = new List<contestacaoHistoricoDados>();

                        if (item.Status_Contestacao == 3 || item.Status_Contestacao == 4)
                        {
                            if (listContestacaoHistorico.Count > 0)
                            {
                                // With 4 entries, for example, index 3 moves out and 3 entries
                                // remain for the split below.
                                i = listContestacaoHistorico.Count - 1;
                                listContestacaoHistoricoAuxiliar.Add(listContestacaoHistorico[i]);
                                listContestacaoHistorico.RemoveAt(i);
                            }
                            else
                                listContestacaoHistoricoAuxiliar.Add(new contestacaoHistoricoDados { NomeUsuario = item.NomeUsuario, Observacao = "", Data_Cadastro = item.Data_Cadastro.Value });
                        }

                        // Entries whose Responsavel is "T" fill the Contestação columns and all
                        // others the Justificativas columns. Example: T, M, T gives 2 and 1
                        // entries, so maxRows becomes 2.
                        listContestacaoHistoricoGestor = listContestacaoHistorico.Where(x => x.Responsavel.Equals("T")).ToList();
                        if (listContestacaoHistoricoGestor.Count > maxRows)
                            maxRows = listContestacaoHistoricoGestor.Count;

                        listContestacaoHistoricoMotorista = listContestacaoHistorico.Where(x => !x.Responsavel.Equals("T")).ToList();
                        if (listContestacaoHistoricoMotorista.Count > maxRows)
                            maxRows = listContestacaoHistoricoMotorista.Count;
                        
                        // The six route cells open the first row and span maxRows rows, so the
                        // rows that follow carry only the 10 history cells. Data_Coleta is cast to
                        // DateTime and must be present.
                        htmlData += @" <tr class='" + trClass + @"'>
                                        <td rowspan='" + maxRows + "'>" + ((DateTime)item.Data_Coleta).ToString("dd-MM-yyyy") + @"</td>
                                        <td rowspan='" + maxRows + @"' Align = 'Center'>" + (String.IsNullOrEmpty(item.ApelidoSetor) ? "" : HttpUtility.HtmlEncode(item.ApelidoSetor)) + @"</td>
                                        <td rowspan='" + maxRows + @"'>" + (String.IsNullOrEmpty(item.Agenda) ? "" : HttpUtility.HtmlEncode(item.Agenda))  + @"</td>
                                        <td rowspan='" + maxRows + @"'>" + (String.IsNullOrEmpty(item.DescricaoSetor) ? "" : HttpUtility.HtmlEncode(item.DescricaoSetor)) + @"</td>
                                        <td rowspan='" + maxRows + @"' Align = 'Center'> " + (String.IsNullOrEmpty(item.IdentificadorVeiculo) ? "" : HttpUtility.HtmlEncode(item.IdentificadorVeiculo)) + @" </td> 
                                        <td rowspan='" + maxRows + @"'> " + (String.IsNullOrEmpty(item.Motorista) ? "" : HttpUtility.HtmlEncode(item.Motorista)) + (String.IsNullOrEmpty(item.NomeMotorista) ? "" : " " + HttpUtility.HtmlEncode(item.NomeMotorista)) + @" </td>";

                        // Row i takes the i-th manager, driver and final entries, with blank cells
                        // wherever a list runs short, so every row keeps 10 history cells. Example
                        // with maxRows 2, two manager, one driver and one final entry: row 0 is
                        // full, and row 1 has a manager entry, four blank driver cells and three
                        // blank final cells.
                        for (i = 0; i < maxRows; i++)
                        {
                            if (listContestacaoHistoricoGestor.Count > i)
                            {
                                htmlData += @"     <td>" + (String.IsNullOrEmpty(listContestacaoHistoricoGestor[i].Observacao) ? "" : HttpUtility.HtmlEncode(listContestacaoHistoricoGestor[i].Observacao)) + @"</td>
                                                <td> " + (String.IsNullOrEmpty(listContestacaoHistoricoGestor[i].NomeUsuario) ? "" : HttpUtility.HtmlEncode(listContestacaoHistoricoGestor[i].NomeUsuario)) + @" </td>
                                                <td Align = 'Center'> " + listContestacaoHistoricoGestor[i].Data_Cadastro.ToString("dd - MM - yyyy HH: mm: ss") + @" </td> ";
                            }
                            else
                            {
                                htmlData += @"     <td> </td>
                                                <td> </td>
                                                <td> </td>";
                            }


                            if (listContestacaoHistoricoMotorista.Count > i)
                            {
                                htmlData += @"     <td>" + (String.IsNullOrEmpty(listContestacaoHistoricoMotorista[i].Observacao) ? "" : HttpUtility.HtmlEncode(listContestacaoHistoricoMotorista[i].Observacao)) + @"</td>
                                                <td>" + (listContestacaoHistoricoMotorista[i].DescricaoJustificativa == null ? "" : HttpUtility.HtmlEncode(listContestacaoHistoricoMotorista[i].DescricaoJustificativa)) + @"</td>
                                                <td>" + (String.IsNullOrEmpty(listContestacaoHistoricoMotorista[i].NomeUsuario) ? "" : HttpUtility.HtmlEncode(listContestacaoHistoricoMotorista[i].NomeUsuario)) + @"</td>
                                                <td Align = 'Center'>" + listContestacaoHistoricoMotorista[i].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss") + @"</td>";
                            }
                            else
                            {
                                htmlData += @"     <td> </td>
                                                <td> </td>
                                                <td> </td>
                                                <td> </td>";
                            }

                            // The Auxiliar list holds at most one entry, so the final status,
                            // evaluator and date appear only on the first row. The status text
                            // comes from the contestation, not from the history entry.
                            if (listContestacaoHistoricoAuxiliar.Count > i)
                            {
                                htmlData += @"     <td>" + status[(int)item.Status_Contestacao] + @"</td>
                                                <td>" + (String.IsNullOrEmpty(listContestacaoHistoricoAuxiliar[i].NomeUsuario) ? "" : HttpUtility.HtmlEncode(listContestacaoHistoricoAuxiliar[i].NomeUsuario)) + @"</td>
                                                <td Align = 'Center'>" + listContestacaoHistoricoAuxiliar[i].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss") + @"</td>";
                            }
                            else
                            {
                                htmlData += @"     <td> </td>
                                                <td> </td>
                                                <td> </td>";
                            }

                            // A new <tr> opens only when another row follows, so every opened row
                            // is closed. With maxRows 3, rows open after i = 0 and i = 1 but not
                            // after i = 2.
                            htmlData += " </tr>";
                            if (i + 1 < maxRows)
                                htmlData += " <tr class='" + trClass + "'>";
                        }
                        // Toggled after all of a contestation's rows, not after each table row.
                        trClass = String.IsNullOrEmpty(trClass) ? "trPersonalCinza" : String.Empty;
                    }

                    // Closes the table and div begun in htmlData, making one complete HTML
                    // fragment per page.
                    htmlData += @" </tbody>
                            </table>
                        </div>";

                    pages.Add(new HtmlString(htmlData));
                }
            }

            // Sets landscape orientation, the shared CSS, the file name "ContestacaoResumo", the
            // last page's title as header and the "login" filter value as author. GetUrlPath is
            // read after GeneratePdf has run.
            Dashboard.Dominio.Components.PDF pdf = new Dashboard.Dominio.Components.PDF(pages);
            pdf.setOrientation("landscape");
            pdf.AddCss(css);
            pdf.setFileName("ContestacaoResumo");
            pdf.setHeader(header);
            pdf.setAuthor(filtro.PegarValorCampo("login"));
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Builds a single grid page with two header rows and then one group of rows per
        /// contestation, sorted by collection date. When status 5 is selected it first merges in
        /// executed sectors without a contestation. The merged list and the title are also stored
        /// in dados, where GeneratePDF reads them back.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> paginas = new List<IBaseViewModel>();
            string[] status = { "Não Definido", "Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.", "Coleta não avaliada. Aguardando avaliação." };
            string titulo = "Contestação - Analítico";
            
            // Limits contestations by collection date, company, status and sector, using the
            // filter.
            string WhereDataExecucaoContestado = WhereDataExecucao();
            // Every contestation must have its sector. The executed sector of that sector on the
            // same calendar day, its vehicle, its driver within the sector's company and the
            // registering user are LEFT JOINed, so missing matches leave those columns null rather
            // than dropping the row.
            List<contestacaoDados> listContestacao = context.Database.SqlQuery<contestacaoDados>(@"SELECT c.CODIGO, c.CODIGO_USUARIO, u.NOME NOMEUSUARIO, c.DATA_COLETA, c.DATA_CADASTRO, c.CODIGO_SETOR, s.CODIGOEMPRESA, s.APELIDO APELIDOSETOR, s.DESCRICAO DESCRICAOSETOR, c.STATUS_CONTESTACAO, sr.AGENDA, sr.MOTORISTA, m.NOME NOMEMOTORISTA, sr.CODIGOVEICULO, v.IDENTIFICADOR IDENTIFICADORVEICULO
                                                                                     FROM contestacao c
                                                                                     JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                                                                                     LEFT JOIN setores_realizados sr ON sr.CODIGOSETOR = c.CODIGO_SETOR AND sr.DATA_EXECUCAO = DATE(c.DATA_COLETA)
                                                                                     LEFT JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO
                                                                                     LEFT JOIN motoristas m ON m.CODIGO = sr.MOTORISTA AND m.CODIGOEMPRESA = s.CODIGOEMPRESA
                                                                                     LEFT JOIN usuarios u ON u.CODIGO = c.CODIGO_USUARIO
                                                                                     WHERE " + WhereDataExecucaoContestado + " ORDER BY c.DATA_COLETA").ToList();

            // The filter's "tipoAvaliacao" field is a JSON array of strings such as ["1","5"]; a
            // trimmed "5" anywhere in it turns on the no-contestation rows.
            Boolean semPresenca = false;
            List<string> codigosTipoAvaliacao = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao"));
            foreach (string item in codigosTipoAvaliacao)
            {
                if (item.Trim().Equals("5"))
                {
                    semPresenca = true;
                }
            }


            // The two header rows repeat the PDF layout: the group row with spans 6, 3, 4 and 3,
            // then 16 column names.
            Grid.Grid grid = new Grid.Grid() { gridName = "Contestação - Analítico", CssClass = "tablePersonalBorda" };
            grid.addAttributes("width", "100%");
            GridRow gridRow = new GridRow();

            gridRow.CssClass = "trDestaque trPersonalBorda1";
            gridRow.AddCell(new GridTd() { InnerHtml = "Rota", Align = "Center", ColSpan = 6 });
            gridRow.AddCell(new GridTd() { InnerHtml = "Contestação", Align = "Center", ColSpan = 3 });
            gridRow.AddCell(new GridTd() { InnerHtml = "Justificativas", Align = "Center", ColSpan = 4 });
            gridRow.AddCell(new GridTd() { InnerHtml = "Avaliação", Align = "Center", ColSpan = 3 });
            grid.addRow(gridRow);

            gridRow = new GridRow();
            gridRow.CssClass = "trDestaque trPersonalBorda1";
            gridRow.AddCell(new GridTd() { InnerHtml = "Data da Coleta", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Setor", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Agenda", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Descrição", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Veículo", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Motorista", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Observação", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Avaliador", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Data/hora da Avaliação", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Observação", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Categoria", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Responsável", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Data/hora da Resposta", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Status final", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Avaliador", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Data/hora Final", Align = "Center" });
            grid.addRow(gridRow);

            // Status 5 also covers executed sectors that have no contestation. First, the
            // executed-sector codes already linked to a contestation are gathered for the same
            // date, company and sector range, and then every other executed sector in that range
            // is added as a synthetic row.
            if (semPresenca)
            {
                string WhereDataExecucaoSemPresenca = WhereDataExecucaoNaoContestado();
                string apendice = "";
                // Selects sr.CODIGO, the executed sector's own code, not the contestation code;
                // contestations with no executed sector that day give a null Codigo, which the
                // loop below skips.
                List<contestacaoDados> listContestacaoTemp = context.Database.SqlQuery<contestacaoDados>(@"SELECT sr.CODIGO, c.CODIGO_USUARIO, u.NOME NOMEUSUARIO, c.DATA_COLETA, c.DATA_CADASTRO, c.CODIGO_SETOR, s.CODIGOEMPRESA, s.APELIDO APELIDOSETOR, s.DESCRICAO DESCRICAOSETOR, c.STATUS_CONTESTACAO, sr.AGENDA, sr.MOTORISTA, m.NOME NOMEMOTORISTA, sr.CODIGOVEICULO, v.IDENTIFICADOR IDENTIFICADORVEICULO
                                                                                     FROM contestacao c
                                                                                     JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                                                                                     LEFT JOIN setores_realizados sr ON sr.CODIGOSETOR = c.CODIGO_SETOR AND sr.DATA_EXECUCAO = DATE(c.DATA_COLETA)
                                                                                     LEFT JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO
                                                                                     LEFT JOIN motoristas m ON m.CODIGO = sr.MOTORISTA AND m.CODIGOEMPRESA = s.CODIGOEMPRESA
                                                                                     LEFT JOIN usuarios u ON u.CODIGO = c.CODIGO_USUARIO
                                                                                     WHERE " + WhereDataExecucaoSemPresenca + " ORDER BY c.DATA_COLETA").ToList();
                // Codes are stored with spaces around them so IndexOf matches whole codes only: "
                // 5 " is not found inside " 15 ". Example, codes 12, 5, 12: " 12 ", then " 12 , 5
                // ", the repeat is skipped, and Trim leaves "12 , 5".
                foreach (contestacaoDados item in listContestacaoTemp)
                {
                    if (item.Codigo != null)
                    {
                        if (apendice.IndexOf(" " + item.Codigo + " ") == -1)
                        {
                            apendice += (String.IsNullOrEmpty(apendice.Trim()) ? " " : ", ") + item.Codigo + " ";
                        }
                    }
                }
                apendice = apendice.Trim();

                if (!String.IsNullOrEmpty(apendice))
                {
                    // Only appended when at least one linked code was found, because an empty NOT
                    // IN list is not valid SQL.
                    WhereDataExecucaoSemPresenca += @" AND sr.CODIGO NOT IN (" + apendice + ")";
                }

                // Each executed sector left over becomes a row with Codigo -1, no user, a NULL
                // registration date, status 5 and its execution date as the collection date. It
                // therefore renders like a contestation with status 5.
                List<contestacaoDados> listContestacaoSemPresenca = context.Database.SqlQuery<contestacaoDados>(@"SELECT -1 CODIGO, 0 CODIGO_USUARIO, '' NOMEUSUARIO, sr.DATA_EXECUCAO DATA_COLETA, NULL DATA_CADASTRO, sr.CODIGOSETOR CODIGO_SETOR, s.CODIGOEMPRESA, s.APELIDO APELIDOSETOR, s.DESCRICAO DESCRICAOSETOR, 5 STATUS_CONTESTACAO, sr.AGENDA, sr.MOTORISTA, m.NOME NOMEMOTORISTA, sr.CODIGOVEICULO, v.IDENTIFICADOR IDENTIFICADORVEICULO
                                                                                         FROM setores_realizados sr
                                                                                         JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                         LEFT JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO
                                                                                         LEFT JOIN motoristas m ON m.CODIGO = sr.MOTORISTA AND m.CODIGOEMPRESA = s.CODIGOEMPRESA
                                                                                         WHERE " + WhereDataExecucaoSemPresenca + " ORDER BY sr.DATA_EXECUCAO, sr.CODIGOSETOR").ToList();
                // The added rows are ordered by their own query, so the merged list needs the sort
                // that follows.
                listContestacao.AddRange(listContestacaoSemPresenca);
            }

            // LINQ OrderBy is stable, so rows that share a date keep their merged order, with
            // contestations before synthetic rows.
            listContestacao = listContestacao.OrderBy(x => x.Data_Coleta).ToList();
            string trClass = "";
            foreach (contestacaoDados item in listContestacao)
            {
                // Each contestation starts a fresh grid row carrying the current shade plus the
                // border class.
                gridRow = new GridRow();
                gridRow.CssClass = trClass + " trPersonalBorda1";
                int maxRows = 1;
                int i = 0;

                // This is the same history query and the same split that GeneratePDF repeats for
                // its HTML.
                string sql = @"SELECT ch.*, u.NOME NOMEUSUARIO, aj.DESCRICAO DESCRICAOJUSTIFICATIVA FROM contestacao_historico ch
                               LEFT JOIN usuarios u ON u.CODIGO = ch.CODIGO_USUARIO
                               LEFT JOIN alarmes_justificativas aj ON aj.CODIGO = ch.JUSTIFICATIVA
                               WHERE CODIGO_CONTESTACAO = " + item.Codigo;
                List<contestacaoHistoricoDados> listContestacaoHistorico = context.Database.SqlQuery<contestacaoHistoricoDados>(sql).ToList();
                List<contestacaoHistoricoDados> listContestacaoHistoricoGestor = new List<contestacaoHistoricoDados>();
                List<contestacaoHistoricoDados> listContestacaoHistoricoMotorista = new List<contestacaoHistoricoDados>();
                List<contestacaoHistoricoDados> listContestacaoHistoricoAuxiliar = new List<contestacaoHistoricoDados>();

                if (item.Status_Contestacao == 3 || item.Status_Contestacao == 4)
                {
                    if (listContestacaoHistorico.Count > 0)
                    {
                        i = listContestacaoHistorico.Count - 1;
                        listContestacaoHistoricoAuxiliar.Add(listContestacaoHistorico[i]);
                        listContestacaoHistorico.RemoveAt(i);
                    }
                    else
                        listContestacaoHistoricoAuxiliar.Add(new contestacaoHistoricoDados { NomeUsuario = item.NomeUsuario, Observacao = "", Data_Cadastro = (DateTime)item.Data_Cadastro });
                }

                // A Responsavel of "T" sends an entry to the Contestação columns and any other
                // value to Justificativas; the larger count, or 1, sets the row span.
                listContestacaoHistoricoGestor = listContestacaoHistorico.Where(x => x.Responsavel.Equals("T")).ToList();
                if (listContestacaoHistoricoGestor.Count > maxRows)
                    maxRows = listContestacaoHistoricoGestor.Count;

                listContestacaoHistoricoMotorista = listContestacaoHistorico.Where(x => !x.Responsavel.Equals("T")).ToList();
                if (listContestacaoHistoricoMotorista.Count > maxRows)
                    maxRows = listContestacaoHistoricoMotorista.Count;

                // The six route cells are added only to the first grid row, with RowSpan maxRows,
                // so the following rows start directly at the history cells.
                gridRow.AddCell(new GridTd() { InnerHtml = ((DateTime)item.Data_Coleta).ToString("dd-MM-yyyy"), Align = "Left", RowSpan = maxRows });
                gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(item.ApelidoSetor) ? "" : item.ApelidoSetor), Align = "Center", RowSpan = maxRows });
                gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(item.Agenda) ? "" : item.Agenda), Align = "Left", RowSpan = maxRows });
                gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(item.DescricaoSetor) ? "" : item.DescricaoSetor), Align = "Left", RowSpan = maxRows });
                gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(item.IdentificadorVeiculo) ? "" : item.IdentificadorVeiculo), Align = "Center", RowSpan = maxRows });
                gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(item.Motorista) ? "" : item.Motorista) + (String.IsNullOrEmpty(item.NomeMotorista) ? "" : " " + item.NomeMotorista), Align = "Left", RowSpan = maxRows });

                // Each pass adds one finished row to the grid and starts a new one with the same
                // shade. The row started after the last pass is replaced at the next contestation
                // and never added.
                for (i = 0; i < maxRows; i++)
                {
                    if (listContestacaoHistoricoGestor.Count > i)
                    {
                        gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listContestacaoHistoricoGestor[i].Observacao) ? "" : listContestacaoHistoricoGestor[i].Observacao), Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listContestacaoHistoricoGestor[i].NomeUsuario) ? "" : listContestacaoHistoricoGestor[i].NomeUsuario), Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = listContestacaoHistoricoGestor[i].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss"), Align = "Center" });
                    }
                    else
                    {
                        // These three blanks keep the manager columns aligned when this row has no
                        // manager entry.
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                    }


                    if (listContestacaoHistoricoMotorista.Count > i)
                    {
                        gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listContestacaoHistoricoMotorista[i].Observacao) ? "" : listContestacaoHistoricoMotorista[i].Observacao), Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = (listContestacaoHistoricoMotorista[i].DescricaoJustificativa == null ? "" : listContestacaoHistoricoMotorista[i].DescricaoJustificativa), Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listContestacaoHistoricoMotorista[i].NomeUsuario) ? "" : listContestacaoHistoricoMotorista[i].NomeUsuario), Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = listContestacaoHistoricoMotorista[i].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss"), Align = "Center" });
                    }
                    else
                    {
                        // These four blanks match the four driver columns: observation, category,
                        // responsible and date.
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                    }

                    if (listContestacaoHistoricoAuxiliar.Count > i)
                    {
                        // The final status label is indexed by the contestation's own status code,
                        // for example 3 gives "Rota aprovada.".
                        gridRow.AddCell(new GridTd() { InnerHtml = status[(int)item.Status_Contestacao], Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = (String.IsNullOrEmpty(listContestacaoHistoricoAuxiliar[i].NomeUsuario) ? "" : listContestacaoHistoricoAuxiliar[i].NomeUsuario), Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = listContestacaoHistoricoAuxiliar[i].Data_Cadastro.ToString("dd-MM-yyyy HH:mm:ss"), Align = "Center" });
                    }
                    else
                    {
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                        gridRow.AddCell(new GridTd() { InnerHtml = "", Align = "Left" });
                    }

                    grid.addRow(gridRow);
                    gridRow = new GridRow();
                    gridRow.CssClass = trClass + " trPersonalBorda1";
                }
                // The shade flips once per contestation, after all of its rows.
                trClass = String.IsNullOrEmpty(trClass) ? "trPersonalCinza" : String.Empty;
            }

            // The only page gets the grid, the title and the merged, sorted list. GeneratePDF
            // reads these two dados keys, and the page is marked as index 0 and the last page.
            IBaseViewModel model = new BaseViewModel(grid);
            model.dados.Add("Titulo", titulo);
            model.dados.Add("listContestacao", listContestacao);
            paginas.Add(model);
            model.indexPagina = 0;
            model.ultimaPagina = true;


            // The page list is wrapped in a paged model that also carries the title, and this
            // wrapper is what both export methods receive.
            IBaseViewModel modelPages = new PagesBaseViewModel(paginas);
            modelPages.ultimaPagina = true;
            modelPages.dados.Add("Titulo", titulo);
            return modelPages;
        }


        /// <summary>
        /// Builds the WHERE clause for executed sectors: an execution-date range, then optional
        /// company and sector lists. It has no status condition, since it serves the status-5
        /// queries.
        /// </summary>
        private string WhereDataExecucaoNaoContestado()
        {
            string where = "";
            // The "data" values are split on '/' as day/month/year and reassembled as zero-padded
            // year-month-day. Day 5 and month 3, for example, end in "-03-05". The end bound gets
            // " 23:59:59" so the whole last day is included. Any parse or index failure falls back
            // to comparisons against empty strings.
            try
            {
                var data = filtro.PegarValorCampo("data").Split('/');
                var data1 = filtro.PegarValor2Campo("data").Split('/');
                where = "sr.DATA_EXECUCAO >= '" + int.Parse(data[2]).ToString("0000") + "-" + int.Parse(data[1]).ToString("00") + "-" + int.Parse(data[0]).ToString("00") + "' AND sr.DATA_EXECUCAO <= '" + int.Parse(data1[2]).ToString("0000") + "-" + int.Parse(data1[1]).ToString("00") + "-" + int.Parse(data1[0]).ToString("00") + " 23:59:59'";
            }
            catch
            {
                where = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
            }

            String codigosEmpresas = "";
            // "empresasRelatorio" is a JSON list of numeric strings, and each one goes through
            // int.Parse, so a non-numeric entry throws outside the try. Example: ["3","7"] gives
            // "3,7"; an empty list adds no condition.
            List<string> codigosEmpresasLista = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio"));
            foreach (string item in codigosEmpresasLista)
            {
                codigosEmpresas += (String.IsNullOrEmpty(codigosEmpresas) ? "" : ",") + int.Parse(item);
            }

            if (!String.IsNullOrEmpty(codigosEmpresas))
            {
                where += " AND s.CODIGOEMPRESA IN (" + codigosEmpresas + ")";
            }


            String codigosSetores = "";
            // Sector codes filter s.CODIGO, the sector joined to the executed sector, and follow
            // the same parse-and-join rule as companies.
            List<string> codigosSetoresLista = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores"));
            foreach (string item in codigosSetoresLista)
            {
                codigosSetores += (String.IsNullOrEmpty(codigosSetores) ? "" : ",") + int.Parse(item);
            }

            if (!String.IsNullOrEmpty(codigosSetores))
            {
                where += " AND s.CODIGO IN (" + codigosSetores + ")";
            }
            return where;
        }

        /// <summary>
        /// Builds the clause for the contestation query: a collection-date range, then optional
        /// company, status and sector lists. Dates are parsed as in WhereDataExecucaoNaoContestado,
        /// including the end-of-day bound and the fallback.
        /// </summary>
        private string WhereDataExecucao()
        {
            string where = "";
            try
            {
                var data = filtro.PegarValorCampo("data").Split('/');
                var data1 = filtro.PegarValor2Campo("data").Split('/');
                where = "c.DATA_COLETA >= '" + int.Parse(data[2]).ToString("0000") + "-" + int.Parse(data[1]).ToString("00") + "-" + int.Parse(data[0]).ToString("00") + "' AND c.DATA_COLETA <= '" + int.Parse(data1[2]).ToString("0000") + "-" + int.Parse(data1[1]).ToString("00") + "-" + int.Parse(data1[0]).ToString("00") + " 23:59:59'";
            }
            catch
            {
                where = "c.DATA_COLETA >= '' AND c.DATA_COLETA <= ''";
            }

            String codigosEmpresas = "";
            List<string> codigosEmpresasLista = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio"));
            foreach (string item in codigosEmpresasLista)
            {
                codigosEmpresas += (String.IsNullOrEmpty(codigosEmpresas) ? "" : ",") + int.Parse(item);
            }

            if (!String.IsNullOrEmpty(codigosEmpresas))
            {
                where += " AND s.CODIGOEMPRESA IN (" + codigosEmpresas + ")";
            }

            // Selected status codes restrict c.STATUS_CONTESTACAO; "5" is passed through here as
            // well, while GetData separately adds the no-contestation rows for it.
            String codigosTiposAvaliacao = "";
            List<string> codigosTiposAvaliacaoLista = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao"));
            foreach (string item in codigosTiposAvaliacaoLista)
            {
                codigosTiposAvaliacao += (String.IsNullOrEmpty(codigosTiposAvaliacao) ? "" : ",") + int.Parse(item);
            }

            if (!String.IsNullOrEmpty(codigosTiposAvaliacao))
            {
                where += " AND c.STATUS_CONTESTACAO IN (" + codigosTiposAvaliacao + ")";
            }

            // Here sectors filter c.CODIGO_SETOR on the contestation itself.
            String codigosSetores = "";
            List<string> codigosSetoresLista = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores"));
            foreach (string item in codigosSetoresLista)
            {
                codigosSetores += (String.IsNullOrEmpty(codigosSetores) ? "" : ",") + int.Parse(item);
            }

            if (!String.IsNullOrEmpty(codigosSetores))
            {
                where += " AND c.CODIGO_SETOR IN (" + codigosSetores + ")";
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
        /// Stores the given width minus 25, for example 1000 gives 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Builds the filter form's options: companies from the "empresas" field, the five fixed
        /// statuses, and the sectors of those companies. Each list is stored under the key the form
        /// field uses.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel result = new BaseViewModel();
            string codigoEmpresas = "";
            // The defaults use IN (NULL), which matches no row in SQL, so an empty company list
            // yields empty company and sector options.
            string where = " CODIGO IN (NULL)";
            string where2 = " CODIGOEMPRESA IN (NULL)";
            List<string> listEmpresas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
            // Each entry goes through int.Parse and the codes are joined with ", "; a non-numeric
            // entry throws.
            foreach (String empresa in listEmpresas)
            {
                codigoEmpresas += (String.IsNullOrEmpty(codigoEmpresas) ? "" : ", ") + int.Parse(empresa);
            }
            if (!String.IsNullOrEmpty(codigoEmpresas))
            {
                where = " CODIGO IN (" + codigoEmpresas + ")";
                where2 = " CODIGOEMPRESA IN (" + codigoEmpresas + ")";
            }


            List<SelectListItem> empresasView = new List<SelectListItem>();
            List<TabelaSelectGenerico> empresas = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM empresas WHERE " + where).ToList();
            // Each row's descricao becomes the option text and its codigo the value.
            foreach (TabelaSelectGenerico item in empresas)
            {
                empresasView.Add(new SelectListItem()
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            result.dados.Add("empresas", empresasView);


            // Status 0, "Não Definido", is left out. Value "5" is what GetData checks to add
            // executed sectors without a contestation.
            List<SelectListItem> tipoAvaliacaoView = new List<SelectListItem>(){
              new SelectListItem() { Value = "1", Text = "Rota contestada. Aguardando resposta."},
              new SelectListItem() { Value = "2", Text = "Coleta respondida. Aguardando validação."},
              new SelectListItem() { Value = "3", Text = "Rota aprovada."},
              new SelectListItem() { Value = "4", Text = "Avaliação não satisfatória."},
              new SelectListItem() { Value = "5", Text = "Coleta não avaliada. Aguardando avaliação."}
            };
            result.dados.Add("tipoAvaliacao", tipoAvaliacaoView);

            List<SelectListItem> setoresView = new List<SelectListItem>();
            // Sector options read "APELIDO - DESCRICAO" through CONCAT and include only sectors of
            // the allowed companies.
            List<TabelaSelectGenerico> setores = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(APELIDO, ' - ', DESCRICAO) DESCRICAO
                                                                                      FROM setores WHERE " + where2).ToList();
            foreach (TabelaSelectGenerico item in setores)
            {
                setoresView.Add(new SelectListItem()
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            result.dados.Add("setores", setoresView);

            return result;
        }
    }
}
