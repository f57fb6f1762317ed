/*
 * Builds an analytic report of route contestations inside a date range, either as an on-screen
 * grid, an Excel file or a landscape PDF. GetData turns the filter into a WHERE clause, loads each
 * contestation with its sector and agenda, then loads that contestation's history and lays it out
 * in three column groups: entries whose Responsavel is "T", all other entries, and, for statuses 3
 * and 4, one final evaluation entry. Each contestation occupies as many rows as its longest group
 * needs. GenerateExcel passes GetData's result to Excel, while GeneratePDF reads the contestation
 * list stored in that result and rebuilds the same table as HTML with rowspans, querying the
 * history again. GetParams supplies the company, status and sector option lists, and every query
 * runs through the DbContext and Filtro given to the constructor.
 */
namespace Dashboard.Dominio.Servicos.Relatorios
{
    using Dominio.ViewModel;
    using Dominio.Interfaces;
    using System.Data.Entity;
    using Dominio.Components;
    using System.Web;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Newtonsoft.Json;
    using Contexto.Models;
    using System.Web.Mvc;
    using Dominio.Components.Grid;

    /// <summary>
    /// The DbContext and Filtro are assigned only in the constructor, so every output of one
    /// instance uses the same filter selection.
    /// </summary>
    public class ContestacaoAnaliticoPrefeituraService : Services
    {
        /// <summary>
        /// Used only for raw SQL through Database.SqlQuery, in GetData, GeneratePDF and GetParams.
        /// </summary>
        DbContext context { get; set; }
        /// <summary>
        /// Holds the width given to setTotalWidth minus 25.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Supplies the "data" range, the "empresasRelatorio", "tipoAvaliacao", "setores" and
        /// "empresas" JSON lists, and the "login" value used as PDF author.
        /// </summary>
        Filtro filtro { get; set; }
        public ContestacaoAnaliticoPrefeituraService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;

        }

        /// <summary>
        /// Builds the export through GetData and returns the path that Excel reports for the
        /// generated file, not the file contents.
        /// </summary>
        public string GenerateExcel()
        {
            // GetData returns IViewModel, so the result is cast to the IBaseViewModel that Excel
            // takes.
            IBaseViewModel model = (IBaseViewModel)this.GetData(true);
            Excel retorno = new Excel(model, "ContestacaoAnalitico", "", true, filtro, null, true);
            retorno.GenerateExcel();
            return retorno.GetUrlPath();
        }

        /// <summary>
        /// Renders the report as a landscape PDF and returns the path reported by the PDF
        /// component.
        /// </summary>
        public string GeneratePDF()
        {
            // Indexed by Status_Contestacao. Position 0 is a placeholder label, and positions 1 to
            // 5 carry the same labels as the values 1 to 5 listed in GetParams.
            string[] arrStatus = new string[]{
                "Não Definido","Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.",
                "Coleta não avaliada. Aguardando avaliação."
            };
            // From each page only dados "Titulo" and "listContestacao" are read; the grid that
            // GetData built is not used here, and the rows are rebuilt as HTML.
            IBaseViewModel retorno = (IBaseViewModel)this.GetData(true);
            List<IHtmlString> pages = new List<IHtmlString>();
            string cssMain = @"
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
            // Ends up holding the title of the last page that has data; if no page has data, the
            // PDF header is set to an empty string.
            string header = "";
            foreach (IBaseViewModel page in retorno.getPages())
            {
                // Pages whose dados is empty are skipped. GetData's single page always carries two
                // keys, so it is rendered.
                if (page.dados.Count > 0)
                {
                    string divContent = string.Empty;
                    header = (string)page.dados["Titulo"];
                    List<contestacaoDados> list = (List<contestacaoDados>)page.dados["listContestacao"];
                    // The period is printed exactly as the user typed it in the filter,
                    // HTML-encoded, not as the parsed dates used by the query.
                    string data = filtro.PegarValorCampo("data");
                    string data2 = filtro.PegarValor2Campo("data");

                    // Opens the table and its header rows. The header mirrors GetData's grid:
                    // group spans of 4+2+2+3 over 11 column titles, in the same column order as
                    // the data cells below.
                    divContent = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=11 Align='Center'>Parametros:</td>
                                    </tr>
                                    <tr>
                                        <td ColSpan=3 Align='left'>Período:</td>
                                        <td ColSpan=8 Align='left'>De: " + HttpUtility.HtmlEncode(data) + " Ate: " + HttpUtility.HtmlEncode(data2) + @"</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td ColSpan=4 Align='Center'>Rota</td>
                                        <td ColSpan=2 Align='Center'>Orgão Fiscalizador</td>
                                        <td ColSpan=2 Align='Center'>Concessionária</td>
                                        <td ColSpan=3 Align='Center'>Poder Concedente</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td Align='Center'>Data da Coleta</td>
                                        <td Align='Center'>Circuito</td>
                                        <td Align='Center'>Frequência</td>
                                        <td Align='Center'>Observação</td>
                                        <td Align='Center'>Observação</td>
                                        <td Align='Center'>Avaliador</td>
                                        <td Align='Center'>Justificativa</td>
                                        <td Align='Center'>Responsável</td>
                                        <td Align='Center'>Status final</td>
                                        <td Align='Center'>Avaliador</td>
                                        <td Align='Center'>Observação Final</td>
                                    </tr>";
                    // Toggles between empty and "trPersonalCinza" once per contestation, so all
                    // rows of one contestation share the same shading.
                    string clsTr = "";
                    foreach (var item in list)
                    {
                        // Starts at 1 so that a contestation with no history still produces one
                        // row.
                        int linha = 1;
                        int i = 0;
                        // Runs one history query per contestation, joining the user name and the
                        // justification description onto each entry.
                        string sql = @"SELECT ch.*, u.NOME NOMEUSUARIO, aj.DESCRICAO DESCRICAOJUSTIFICATIVA FROM contestacao_historico ch
                               LEFT JOIN usuarios u ON u.CODIGO = ch.CODIGO_USUARIO
                               LEFT JOIN alarmes_justificativas aj ON aj.CODIGO = ch.JUSTIFICATIVA
                               WHERE CODIGO_CONTESTACAO = " + item.Codigo;
                        List<contestacaoHistoricoDados> lst = context.Database.SqlQuery<contestacaoHistoricoDados>(sql).ToList();
                        List<contestacaoHistoricoDados> lstMotorista = new List<contestacaoHistoricoDados>();
                        List<contestacaoHistoricoDados> lstSupervisor = new List<contestacaoHistoricoDados>();
                        List<contestacaoHistoricoDados> lstSintesePlanejamento = new List<contestacaoHistoricoDados>();
                        // For statuses 3 and 4, the last entry of the history list becomes the
                        // final-evaluation entry and is removed from lst, so it is not also
                        // counted in the two groups built below.
                        if (item.Status_Contestacao == 3 || item.Status_Contestacao == 4)
                        {
                            if (lst.Count > 0)
                            {
                                i = lst.Count - 1;

                                // A stored observation of "undefined", ignoring surrounding
                                // spaces, is shown as empty.
                                if (lst[i].Observacao.Trim().Equals("undefined"))
                                {
                                    lst[i].Observacao = "";
                                }

                                lstSintesePlanejamento.Add(lst[i]);
                                lst.RemoveAt(i);
                            }
                            else
                            {
                                contestacaoHistoricoDados model = new contestacaoHistoricoDados();
                                model.NomeUsuario = item.NomeUsuario;
                                model.Observacao = "";
                                model.Data_Cadastro = item.Data_Cadastro.Value;
                                lstSintesePlanejamento.Add(model);
                            }
                        }

                        // Entries with Responsavel "T" fill the first pair of columns, and all
                        // others fill the second pair. linha becomes the larger group count, never
                        // less than 1. For example, 6 history entries with status 3 leave 5 after
                        // the final entry is removed; a 2/3 split gives linha 3.
                        lstMotorista = lst.Where(x => x.Responsavel.Equals("T")).ToList();
                        if (lstMotorista.Count > linha)
                        {
                            linha = lstMotorista.Count;
                        }

                        lstSupervisor = lst.Where(x => !x.Responsavel.Equals("T")).ToList();
                        if (lstSupervisor.Count > linha)
                        {
                            linha = lstSupervisor.Count;
                        }

                        // The first four cells carry rowspan=linha, so they are written only once
                        // and the following rows omit them. The shading class is set only on this
                        // first <tr>.
                        divContent += @" <tr class='" + clsTr + "'>" +
                                        "<td rowspan='" + linha + "'>" + (item.Data_Coleta.Value.ToString("dd-MM-yyyy")) + @"</td>
                                        <td rowspan='" + linha + "' Align = 'Center'>" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(item.ApelidoSetor) ? "" : item.ApelidoSetor) + @"</td>
                                        <td rowspan='" + linha + "'>" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(item.Agenda) ? "" : item.Agenda) + @"</td>
                                        <td rowspan='" + linha + "'>" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(item.DescricaoSetor) ? "" : item.DescricaoSetor) + "</td>";

                        // Each pass writes one table row: the i-th entry of each group, or empty
                        // cells where a group has fewer than i+1 entries.
                        i = 0;
                        while (i < linha)
                        {
                            // The first row's <tr> was already opened together with the rowspan
                            // cells above, so only later passes open a new one.
                            if (i >= 1)
                            {
                                divContent += " <tr>";
                            }
                            if (lstMotorista.Count > i)
                            {
                                divContent += " <td>" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(lstMotorista[i].Observacao) ? "" : lstMotorista[i].Observacao) + @"</td>
                                                <td> " + HttpUtility.HtmlEncode(string.IsNullOrEmpty(lstMotorista[i].NomeUsuario) ? "" : lstMotorista[i].NomeUsuario) + " </td>";
                            }
                            else
                            {
                                divContent += "     <td> </td>" +
                                                "<td> </td>";
                            }

                            if (lstSupervisor.Count > i)
                            {
                                divContent += "     <td>" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(lstSupervisor[i].Observacao) ? "" : lstSupervisor[i].Observacao) + "</td>" +
                                                "<td>" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(lstSupervisor[i].NomeUsuario) ? "" : lstSupervisor[i].NomeUsuario) + "</td>";
                            }
                            else
                            {
                                divContent += "     <td> </td>" +
                                                "<td> </td>";
                            }

                            // This list holds at most one entry, so only the first pass writes
                            // these three cells, each spanning all linha rows. For statuses other
                            // than 3 and 4 the list is empty, and no cells are written for these
                            // columns.
                            if (lstSintesePlanejamento.Count > i)
                            {
                                divContent += "     <td rowspan='" + linha + "'>" + arrStatus[item.Status_Contestacao.Value] + "</td>" +
                                                "<td rowspan='" + linha + "'>" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(lstSintesePlanejamento[i].NomeUsuario) ? "" : lstSintesePlanejamento[i].NomeUsuario) + @"</td>
                                                <td rowspan='" + linha + "'>" +
                                                HttpUtility.HtmlEncode(string.IsNullOrEmpty(lstSintesePlanejamento[i].Observacao) ? "" : lstSintesePlanejamento[i].Observacao) + " </td> ";

                            }
                            divContent += " </tr>";
                            i++;
                        }

                        // The shading switches only after every row of the contestation has been
                        // written.
                        clsTr = string.IsNullOrEmpty(clsTr) ? "trPersonalCinza" : string.Empty;
                    }

                    divContent += @" </tbody>
                            </table>
                        </div>";

                    // Each report page becomes one HtmlString page of the PDF.
                    pages.Add(new HtmlString(divContent));
                }
            }
            // Orientation, CSS, file name, header and author are set before GeneratePdf, which
            // produces the file whose path is returned.
            PDF pdf = new PDF(pages);

            pdf.setOrientation("landscape");
            pdf.AddCss(cssMain);
            pdf.setFileName("ContestacaoResumo");
            pdf.setHeader(header);
            // The author is taken from the filter's "login" value.
            pdf.setAuthor(filtro.PegarValorCampo("login"));
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }



        /// <summary>
        /// Builds the grid model used on screen and by both exports, as a single page wrapped in
        /// PagesBaseViewModel.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> retorno = new List<IBaseViewModel>();
            string[] arrStatus = new string[]{
                "Não Definido","Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.",
                "Coleta não avaliada. Aguardando avaliação."
            };
            //Monta o titulo do relatorio

            string titulo = "Contestação - Analítico";

            // Must be built before the query, because it is concatenated as the query's whole
            // WHERE clause and uses the aliases c and s defined there.
            string whereDataExec = WhereDataExecucao();

            // AGENDA joins the distinct agendas of the same sector executed on the calendar day of
            // the collection, because DATE() drops the time. The inner JOIN on setores drops
            // contestations without a matching sector, while the LEFT JOIN on usuarios keeps those
            // without a user, leaving NOMEUSUARIO null.
            List<contestacaoDados> listContestacao = context.Database.SqlQuery<contestacaoDados>(@"SELECT c.CODIGO, c.CODIGO_USUARIO, u.NOME NOMEUSUARIO, c.DATA_COLETA, c.DATA_CADASTRO, c.CODIGO_SETOR, s.CODIGOEMPRESA, 
	                                                                                        s.APELIDO APELIDOSETOR, s.DESCRICAO DESCRICAOSETOR, c.STATUS_CONTESTACAO, (SELECT GROUP_CONCAT(DISTINCT sr.AGENDA) FROM setores_realizados sr WHERE sr.CODIGOSETOR = c.CODIGO_SETOR AND sr.DATA_EXECUCAO = DATE(c.DATA_COLETA)) AGENDA   
                                                                                     FROM contestacao c
                                                                                     JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                                                                                     LEFT JOIN usuarios u ON u.CODIGO = c.CODIGO_USUARIO                                                                                    
                                                                                     WHERE " + whereDataExec + " ORDER BY c.DATA_COLETA").ToList();

            // The grid is built as two header rows followed by the data rows, with 11 cells in
            // each data row.
            Grid.Grid grid = new Grid.Grid
            {
                gridName = "Contestação - Analítico",
                CssClass = "tablePersonalBorda"
            };
            grid.addAttributes("width", "100%");
            // First header row: the group titles span 4, 2, 2 and 3 columns, 11 in total, matching
            // the column titles in the second row.
            GridRow gridRow = new GridRow();
            gridRow.CssClass = "trDestaque trPersonalBorda1";
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Rota",
                Align = "Center",
                ColSpan = 4
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Orgão Fiscalizador",
                Align = "Center",
                ColSpan = 2
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Concessionária",
                Align = "Center",
                ColSpan = 2
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Poder Concedente",
                Align = "Center",
                ColSpan = 3
            });
            grid.addRow(gridRow);
            // Second header row: one title per column, in the order the data cells are appended
            // below.
            gridRow = new GridRow();
            gridRow.CssClass = "trDestaque trPersonalBorda1";
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Data da Coleta",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Circuito",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Frequência",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Observação",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Observação",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Avaliador",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Justificativa",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Responsável",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Status final",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Avaliador",
                Align = "Center"
            });
            gridRow.AddCell(new GridTd
            {
                InnerHtml = "Observação Final",
                Align = "Center"
            });
            grid.addRow(gridRow);
            // Sorts again in memory by Data_Coleta. OrderBy is stable, so contestations with equal
            // dates keep the order the SQL returned.
            listContestacao = listContestacao.OrderBy(x => x.Data_Coleta).ToList();



            #region [ LINHAS ]
            // Toggles between empty and "trPersonalCinza" per contestation, so every grid row of
            // one contestation shares the same shading.
            var class2 = ""; // class linhas impares
            foreach (contestacaoDados item in listContestacao)
            {

                gridRow = new GridRow();
                // The leading space keeps the two class names apart when class2 is
                // "trPersonalCinza".
                gridRow.CssClass = class2 + " trPersonalBorda1";

                int linha = 1;
                int i = 0;
                string sql = @"SELECT ch.*, u.NOME NOMEUSUARIO, aj.DESCRICAO DESCRICAOJUSTIFICATIVA FROM contestacao_historico ch
                               LEFT JOIN usuarios u ON u.CODIGO = ch.CODIGO_USUARIO
                               LEFT JOIN alarmes_justificativas aj ON aj.CODIGO = ch.JUSTIFICATIVA
                               WHERE CODIGO_CONTESTACAO = " + item.Codigo;
                List<contestacaoHistoricoDados> lst = context.Database.SqlQuery<contestacaoHistoricoDados>(sql).ToList();
                List<contestacaoHistoricoDados> lstMotorista = new List<contestacaoHistoricoDados>();
                List<contestacaoHistoricoDados> lstSupervisor = new List<contestacaoHistoricoDados>();
                List<contestacaoHistoricoDados> lstSintesePlanejamento = new List<contestacaoHistoricoDados>();
                if (item.Status_Contestacao == 3 || item.Status_Contestacao == 4)
                {
                    if (lst.Count > 0)
                    {
                        i = lst.Count - 1;

                        if (lst[i].Observacao.Trim().Equals("undefined"))
                        {
                            lst[i].Observacao = "";
                        }

                        lstSintesePlanejamento.Add(lst[i]);
                        lst.RemoveAt(i);
                    }
                    else
                    {
                        contestacaoHistoricoDados modelHistorico = new contestacaoHistoricoDados();
                        modelHistorico.NomeUsuario = item.NomeUsuario;
                        modelHistorico.Observacao = "";
                        modelHistorico.Data_Cadastro = item.Data_Cadastro.Value;
                        lstSintesePlanejamento.Add(modelHistorico);
                    }
                }

                // linha is the largest of 1, the "T" count and the other count, and gives the
                // number of grid rows for this contestation.
                lstMotorista = lst.Where(x => x.Responsavel.Equals("T")).ToList();
                if (lstMotorista.Count > linha)
                {
                    linha = lstMotorista.Count;
                }

                lstSupervisor = lst.Where(x => !x.Responsavel.Equals("T")).ToList();
                if (lstSupervisor.Count > linha)
                {
                    linha = lstSupervisor.Count;
                }

                // These four cells appear only on the first row. Later rows get blank cells in
                // their place, because this grid uses no rowspan.
                gridRow.AddCell(new GridTd
                {
                    InnerHtml = item.Data_Coleta.Value.ToString("dd-MM-yyyy"),
                    Align = "Left"
                });
                gridRow.AddCell(new GridTd
                {
                    InnerHtml = string.IsNullOrEmpty(item.ApelidoSetor) ? "" : item.ApelidoSetor,
                    Align = "Center"
                });
                gridRow.AddCell(new GridTd
                {
                    InnerHtml = string.IsNullOrEmpty(item.Agenda) ? "" : item.Agenda,
                    Align = "Left"
                });
                gridRow.AddCell(new GridTd
                {
                    InnerHtml = string.IsNullOrEmpty(item.DescricaoSetor) ? "" : item.DescricaoSetor,
                    Align = "Left"
                });

                // Each pass appends 2+2+3 cells after the 4 leading ones, giving 11 cells, adds
                // the row, then starts the next row with four blank leading cells. With linha 3,
                // the contestation yields three grid rows, and only the first shows its date,
                // circuit, frequency and description.
                i = 0;
                while (i < linha)
                {
                    if (lstMotorista.Count > i)
                    {
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = string.IsNullOrEmpty(lstMotorista[i].Observacao) ? "" : lstMotorista[i].Observacao,
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = string.IsNullOrEmpty(lstMotorista[i].NomeUsuario) ? "" : lstMotorista[i].NomeUsuario,
                            Align = "Left"
                        });
                    }
                    else
                    {
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = "",
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = "",
                            Align = "Left"
                        });
                    }

                    if (lstSupervisor.Count > i)
                    {
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = string.IsNullOrEmpty(lstSupervisor[i].Observacao) ? "" : lstSupervisor[i].Observacao,
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = string.IsNullOrEmpty(lstSupervisor[i].NomeUsuario) ? "" : lstSupervisor[i].NomeUsuario,
                            Align = "Left"
                        });
                    }
                    else
                    {
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = "",
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = "",
                            Align = "Left"
                        });
                    }

                    // True only when i is 0 and the status is 3 or 4. Otherwise the status,
                    // evaluator and final observation cells are blank.
                    if (lstSintesePlanejamento.Count > i)
                    {
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = arrStatus[item.Status_Contestacao.Value],
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = string.IsNullOrEmpty(lstSintesePlanejamento[i].NomeUsuario) ? "" : lstSintesePlanejamento[i].NomeUsuario,
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = string.IsNullOrEmpty(lstSintesePlanejamento[i].Observacao) ? "" : lstSintesePlanejamento[i].Observacao,
                            Align = "Left"
                        });
                    }
                    else
                    {
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = "",
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = "",
                            Align = "Left"
                        });
                        gridRow.AddCell(new GridTd
                        {
                            InnerHtml = "",
                            Align = "Left"
                        });
                    }

                    // The new row reuses the same shading so the contestation's rows look grouped;
                    // its four blank cells stand in for the leading columns.
                    grid.addRow(gridRow);
                    gridRow = new GridRow();
                    gridRow.CssClass = class2 + " trPersonalBorda1";

                    gridRow.AddCell(new GridTd
                    {
                        InnerHtml = "",
                        Align = "Left"
                    });
                    gridRow.AddCell(new GridTd
                    {
                        InnerHtml = "",
                        Align = "Center"
                    });
                    gridRow.AddCell(new GridTd
                    {
                        InnerHtml = "",
                        Align = "Left"
                    });
                    gridRow.AddCell(new GridTd
                    {
                        InnerHtml = "",
                        Align = "Left"
                    });
                    i++;
                }

                // The shading is toggled once per contestation, after all of its rows have been
                // added.
                class2 = string.IsNullOrEmpty(class2) ? "trPersonalCinza" : string.Empty;
            }
            #endregion


            // "Titulo" and "listContestacao" are the keys GeneratePDF reads back; the list is the
            // in-memory sorted one.
            BaseViewModel model = new BaseViewModel(grid);
            model.dados.Add("Titulo", titulo);
            model.dados.Add("listContestacao", listContestacao);
            retorno.Add(model);
            model.indexPagina = 0;
            model.ultimaPagina = true;

            // The single page is marked both as index 0 and as the last page, and the wrapper also
            // carries the title.
            var ret = new PagesBaseViewModel(retorno);
            ret.ultimaPagina = true;
            ret.dados.Add("Titulo", titulo);
            return ret;
        }

        /// <summary>
        /// Builds the same date, company and sector conditions, but against sr.DATA_EXECUCAO and
        /// s.CODIGO and without a status condition, so the query that receives it must define the
        /// aliases sr and s.
        /// </summary>
        private string WhereDataExecucaoNaoContestado()
        {
            string where = "";

            try
            {
                // Dates are expected as day/month/year. A start of 7/3 with year Y becomes
                // 'Y-03-07', and the end date gets " 23:59:59" so that its whole day is included.
                string[] data1 = filtro.PegarValorCampo("data").Split('/');
                string[] data2 = filtro.PegarValor2Campo("data").Split('/');

                where = "sr.DATA_EXECUCAO >= '" + int.Parse(data1[2]) + "-" + int.Parse(data1[1]).ToString("00") + "-" + int.Parse(data1[0]).ToString("00") + "' AND sr.DATA_EXECUCAO <= '" + int.Parse(data2[2]) + "-" + int.Parse(data2[1]).ToString("00") + "-" + int.Parse(data2[0]).ToString("00") + " 23:59:59'";
            }
            catch
            {
                where = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
            }

            string empresas = "";
            // Each element of the JSON list is kept only if it parses as a long. For example,
            // ["12","x","40"] gives "12,40", and if nothing parses, no company condition is added.
            var relEmpresasFilter = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio"));
            foreach (var empresa in relEmpresasFilter)
            {
                long codigoEmpresa;
                if (long.TryParse(empresa, out codigoEmpresa))
                {
                    empresas += (string.IsNullOrEmpty(empresas) ? "" : ",") + codigoEmpresa;
                }
            }
            if (!string.IsNullOrEmpty(empresas))
            {
                where += " AND s.CODIGOEMPRESA IN (" + empresas + ")";
            }

            string setores = "";
            var relSetoresFilter = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores"));
            foreach (var setor in relSetoresFilter)
            {
                long codigoSetor;
                if (long.TryParse(setor, out codigoSetor))
                {
                    setores += (string.IsNullOrEmpty(setores) ? "" : ",") + codigoSetor;
                }
            }
            if (!string.IsNullOrEmpty(setores))
            {
                where += " AND s.CODIGO IN (" + setores + ")";
            }

            return where;
        }

        /// <summary>
        /// Builds the WHERE clause for GetData's query over contestations, using that query's
        /// aliases c and s.
        /// </summary>
        private string WhereDataExecucao()
        {
            string where = "";

            // Any failure while splitting or parsing, such as a missing part or a non-numeric
            // piece, replaces the date condition with comparisons against empty strings; the other
            // filters are still appended.
            try
            {
                // Parts are read as day, month and year, so 5/3 with year Y becomes 'Y-03-05'. The
                // upper bound adds " 23:59:59", so collections during the final day are included.
                string[] data1 = filtro.PegarValorCampo("data").Split('/');
                string[] data2 = filtro.PegarValor2Campo("data").Split('/');

                where = "c.DATA_COLETA >= '" + int.Parse(data1[2]) + "-" + int.Parse(data1[1]).ToString("00") + "-" + int.Parse(data1[0]).ToString("00") + "' AND c.DATA_COLETA <= '" + int.Parse(data2[2]) + "-" + int.Parse(data2[1]).ToString("00") + "-" + int.Parse(data2[0]).ToString("00") + " 23:59:59'";
            }
            catch
            {
                where = "c.DATA_COLETA >= '' AND c.DATA_COLETA <= ''";
            }

            // The company list comes from "empresasRelatorio". Values that do not parse as a long
            // are dropped, and the condition is added only when at least one remains.
            string empresas = "";
            var relEmpresasFilter = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio"));
            foreach (var empresa in relEmpresasFilter)
            {
                long codigoEmpresa;
                if (long.TryParse(empresa, out codigoEmpresa))
                {
                    empresas += (string.IsNullOrEmpty(empresas) ? "" : ",") + codigoEmpresa;
                }
            }
            if (!string.IsNullOrEmpty(empresas))
            {
                where += " AND s.CODIGOEMPRESA IN (" + empresas + ")";
            }

            // Status codes are matched against c.STATUS_CONTESTACAO. The key "tipoAvaliacao" is
            // the same one under which GetParams publishes its status options.
            string tipoAvaliacao = "";
            var relTipoAvaliacaoFilter = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao"));
            foreach (var tipo in relTipoAvaliacaoFilter)
            {
                long codigoTipo;
                if (long.TryParse(tipo, out codigoTipo))
                {
                    tipoAvaliacao += (string.IsNullOrEmpty(tipoAvaliacao) ? "" : ",") + codigoTipo;
                }
            }
            if (!string.IsNullOrEmpty(tipoAvaliacao))
            {
                where += " AND c.STATUS_CONTESTACAO IN (" + tipoAvaliacao + ")";
            }

            // Restricts by the contestation's own sector code. The sector alias s is filtered by
            // company above, not by code.
            string setores = "";
            var relSetoresFilter = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores"));
            foreach (var setor in relSetoresFilter)
            {
                long codigoSetor;
                if (long.TryParse(setor, out codigoSetor))
                {
                    setores += (string.IsNullOrEmpty(setores) ? "" : ",") + codigoSetor;
                }
            }
            if (!string.IsNullOrEmpty(setores))
            {
                where += " AND c.CODIGO_SETOR IN (" + setores + ")";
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
        /// For example, a width of 1000 is stored as 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = width - 25;
        }



        /// <summary>
        /// Returns the option lists under the dados keys "empresas", "tipoAvaliacao" and "setores".
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel retorno = new BaseViewModel();
            string listaEmpresas = "";
            // These defaults stay in place when no company code parses. IN (NULL) matches no row
            // in SQL, so the company and sector lists then come back empty.
            string whereEmp1 = " CODIGO IN (NULL)";
            string whereEmp2 = " CODIGOEMPRESA IN (NULL)";

            // Reads the "empresas" key, which is a different key from the "empresasRelatorio" list
            // used by the report filters.
            List<String> empresas = JsonConvert.DeserializeObject<List<String>>(filtro.PegarValorCampo("empresas"));
            foreach (var empresa in empresas)
            {
                long codigoEmpresa;
                if (long.TryParse(empresa, out codigoEmpresa))
                {
                    // Codes are joined with ", "; for example, ["3","8"] yields "CODIGO IN (3, 8)"
                    // for companies and "CODIGOEMPRESA IN (3, 8)" for sectors.
                    listaEmpresas += (string.IsNullOrEmpty(listaEmpresas) ? "" : ", ") + codigoEmpresa;
                }
            }
            if (!string.IsNullOrEmpty(listaEmpresas))
            {
                whereEmp1 = " CODIGO IN (" + listaEmpresas + ")";
                whereEmp2 = " CODIGOEMPRESA IN (" + listaEmpresas + ")";
            }


            // Only the companies whose codes passed parsing are listed, each with its description
            // as the text and its code as the value.
            List<SelectListItem> retEmpresas = new List<SelectListItem>();
            //Busca todas as empresas
            List<TabelaSelectGenerico> listEmpresas = this.context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM empresas WHERE " + whereEmp1).ToList();
            foreach (TabelaSelectGenerico item in listEmpresas)
            {
                retEmpresas.Add(new SelectListItem
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            retorno.dados.Add("empresas", retEmpresas);

            // The values 1 to 5 are the status codes compared with c.STATUS_CONTESTACAO, and their
            // labels equal arrStatus positions 1 to 5. The placeholder at position 0 is not
            // offered.
            List <SelectListItem> retStatus = new List<SelectListItem>
            {
                new SelectListItem
                {
                    Value = "1",
                    Text = "Rota contestada. Aguardando resposta."
                },
                new SelectListItem
                {
                    Value = "2",
                    Text = "Coleta respondida. Aguardando validação."
                },
                new SelectListItem
                {
                    Value = "3",
                    Text = "Rota aprovada."
                },
                new SelectListItem
                {
                    Value = "4",
                    Text = "Avaliação não satisfatória."
                },
                new SelectListItem
                {
                    Value = "5",
                    Text = "Coleta não avaliada. Aguardando avaliação."
                }
            };

            retorno.dados.Add("tipoAvaliacao", retStatus);

            List<SelectListItem> retSetores = new List<SelectListItem>();
            // Sector options are limited to the chosen companies and labeled "APELIDO - DESCRICAO"
            // through CONCAT.
            List<TabelaSelectGenerico> listSetores = this.context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(APELIDO, ' - ', DESCRICAO) DESCRICAO
                                                                                      FROM setores WHERE " + whereEmp2).ToList();
            foreach (TabelaSelectGenerico item in listSetores)
            {
                retSetores.Add(new SelectListItem
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            retorno.dados.Add("setores", retSetores);

            return retorno;
        }




    }
}
