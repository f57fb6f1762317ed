/*
 * Builds the "Contestação - Pontos Justificados" report from contestation records and exports it
 * to screen, PDF or Excel. GetData runs a single SQL query whose WHERE text comes from
 * WhereDataExecucao, which reads the date range and the company and sector codes from the filter.
 * It turns each row into a grid row and wraps the grid plus the raw row list in a one-page view
 * model. GeneratePDF and GenerateExcel both start from GetData(true): the PDF path rebuilds its
 * own HTML tables from the stored "listContestacao" list, while the Excel path hands the whole
 * model to the Excel component. GetParams separately loads the company and sector dropdown
 * options, limited to the company codes held in the filter.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dapper;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ContestacaoPontosJustificadosService : Services
    {
        DbContext context;
        int totalWidth { get; set; }
        /// <summary>
        /// Filter values read by this class: "data" (both bounds), "empresasRelatorio", "setores",
        /// "empresas" and "login".
        /// </summary>
        IFiltro filtro;

        public ContestacaoPontosJustificadosService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// The cast to IBaseViewModel succeeds only if the PagesBaseViewModel returned by GetData
        /// implements that interface; otherwise it throws InvalidCastException. The method returns
        /// whatever URL the Excel component reports for the generated file.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel teste = (IBaseViewModel)GetData(true);
            Excel xlsx = new Excel(teste, "ContestacaoPontosJustificados", "", true, filtro, null, true);
            xlsx.GenerateExcel();
            return xlsx.GetUrlPath();
        }

        public string GeneratePDF()
        {
            IBaseViewModel paginas = (IBaseViewModel)GetData(true);
            List<IHtmlString> listaPaginas = new List<IHtmlString>();

            // string.Format is called with no arguments, so every literal brace is doubled to
            // escape it. A single brace added here would make Format throw FormatException.
            string style = string.Format(@"
.tableAllBorders {{
    border-collapse: collapse;
    border-spacing: 0;
    border-top-color: black;
    border-top-width: 1px;
    border-top-style: solid;
    border-left-color: black;
    border-left-width: 1px;
    border-left-style: solid;
    width: 100%;
}}

.tableAllBorders td {{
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
}}

.divData {{
    margin-top: 2px;
    margin-bottom: 10px;
    font-size: 10px;
}}
.trDestaque {{
    font-family: Verdana, Arial, Helvetica, sans-serif;
    font-weight: bold;
    font-size: 14px;
    height: 32px;
    background-color: #AECEE5;
}}
.trDestaque1 {{
    font-family: Verdana, Arial, Helvetica, sans-serif;
    font-weight: bold;
    font-size: 12px;
}}
");

            // Declared outside the loop, so the PDF header uses the title of the last page that
            // had data. It stays empty when no page did.
            string tituloPagina = "";

            foreach (IBaseViewModel conteudoPagina in paginas.getPages())
            {

                if (conteudoPagina.dados.Count > 0)
                {
                    string pagina = string.Empty;

                    // Both keys are the ones GetData adds to each page model; a missing key or a
                    // value of another type fails here at runtime.
                    tituloPagina = (string)conteudoPagina.dados["Titulo"];
                    List<contestacaoDadosTrecho> dadosContestacao = (List<contestacaoDadosTrecho>)conteudoPagina.dados["listContestacao"];

                    // The raw filter strings are shown as typed, not in the reordered
                    // year-month-day form that WhereDataExecucao puts into the SQL.
                    string dataColetaDe = filtro.PegarValorCampo("data");
                    string dataColetaAte = filtro.PegarValor2Campo("data");

                    // The parameter rows span 3 + 5 = 8 columns, matching the eight header cells
                    // below, so every row of the table has the same width.
                    pagina = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=8 Align='Center'>Parametros:</td>
                                    </tr>
                                    <tr>
                                        <td ColSpan=3 Align='left'>Período:</td>
                                        <td ColSpan=5 Align='left'>De: " + dataColetaDe + " Ate: " + dataColetaAte +
                                      @"</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td Align='Center'>Data da Coleta</td>
                                        <td Align='Center'>Setor</td>
                                        <td Align='Center'>Agenda</td>
                                        <td Align='Center'>Descrição</td>
                                        <td Align='Center'>Endereço do Ponto</td>
                                        <td Align='Center'>Justificativa</td>
                                        <td Align='Center'>Observação</td>
                                        <td Align='Center'>Usuário</td>
                                    </tr>";
                    string trClass = "";
                    foreach (contestacaoDadosTrecho dados in dadosContestacao)
                    {

                        // Data_Coleta must hold a value, because .Value on an empty Nullable
                        // throws InvalidOperationException. The PDF prints dates as dd-MM-yyyy,
                        // while the on-screen grid uses dd/MM/yyyy.
                        pagina += $@" <tr class='{trClass}'>
                                        <td Align = 'Center'>{dados.Data_Coleta.Value.ToString("dd-MM-yyyy")}</td>
                                        <td Align = 'Center'>{(string.IsNullOrEmpty(dados.ApelidoSetor) ? "" : dados.ApelidoSetor)}</td>
                                        <td Align = 'Center'>{(string.IsNullOrEmpty(dados.Agenda) ? "" : dados.Agenda)}</td>
                                        <td>{(string.IsNullOrEmpty(dados.DescricaoSetor) ? "" : dados.DescricaoSetor)}</td>
                                        <td>{(string.IsNullOrEmpty(dados.Endereco) ? "" : dados.Endereco )} </td> 
                                        <td>{(dados.DescricaoJustificativa == null ? "" :  dados.DescricaoJustificativa )} </td>
                                        <td>{(string.IsNullOrEmpty(dados.Observacao) ? "" :  dados.Observacao)}</td>
                                        <td>{(string.IsNullOrEmpty(dados.NomeUsuario) ? "" : dados.NomeUsuario)}</td>
                                    </tr>";

                        // Alternates the row class: the first row gets "", the second
                        // "trPersonalCinza", the third "" again, and so on, giving striped rows.
                        trClass = string.IsNullOrEmpty(trClass) ? "trPersonalCinza" : string.Empty;
                    }

                    pagina += @" </tbody>
                            </table>
                        </div>";

                    listaPaginas.Add(new HtmlString(pagina));
                }
            }
            // Every page with data is rendered in landscape with the CSS above. The author is the
            // filter's "login" value.
            PDF pdf = new PDF(listaPaginas);
            pdf.setOrientation("landscape");
            pdf.AddCss(style);
            pdf.setFileName("ContestacaoResumo");
            pdf.setHeader(tituloPagina);
            pdf.setAuthor(filtro.PegarValorCampo("login"));

            pdf.GeneratePdf();
            return pdf.GetUrlPath();

        }

        /// <summary>
        /// Returns a PagesBaseViewModel holding exactly one page (index 0, marked as the last
        /// page), whose dados carry both the title and the unrendered row list.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> paginas = new List<IBaseViewModel>();
            string[] alertaMedicoesByIndex = new string[] { "Não Definido", "Rota contestada. Aguardando resposta.", "Coleta respondida. Aguardando validação.", "Rota aprovada.", "Avaliação não satisfatória.", "Coleta não avaliada. Aguardando avaliação." };
            string tituloPagina = "Contestação - Pontos Justificados";
            // The filter clause goes first, so the fixed condition ch.RESPONSAVEL <> 'T' can
            // always be appended with AND.
            string where = WhereDataExecucao();

            // The correlated subquery takes one AGENDA from setores_realizados for the same sector
            // and execution date; LIMIT 1 keeps it scalar when several rows match. The inner joins
            // drop contestations without history, trecho or sector rows. The LEFT JOINs keep rows
            // with no user or justification, leaving those fields null, which the row builders
            // below turn into empty strings. Results are ordered by collection date.
            List<contestacaoDadosTrecho> dadosContestacao = context.Database.SqlQuery<contestacaoDadosTrecho>(
                                                                                          @"SELECT c.DATA_COLETA, c.CODIGO_SETOR, (SELECT sr.AGENDA FROM setores_realizados sr WHERE sr.CODIGOSETOR = c.CODIGO_SETOR AND sr.DATA_EXECUCAO = c.DATA_COLETA LIMIT 1) AGENDA, s.APELIDO APELIDOSETOR, s.DESCRICAO DESCRICAOSETOR, ct.ENDERECO, aj.DESCRICAO DESCRICAOJUSTIFICATIVA, cht.JUSTIFICATIVA, cht.OBSERVACAO, u.NOME NOMEUSUARIO
                                                                                           FROM contestacao c
                                                                                           JOIN contestacao_historico ch ON ch.CODIGO_CONTESTACAO = c.CODIGO
                                                                                           JOIN contestacao_hist_trecho cht ON cht.CODIGO_HISTORICO = ch.CODIGO
                                                                                           JOIN contestacao_trecho ct ON ct.CODIGO = cht.CODIGO_CONT_TRECHO
                                                                                           JOIN setores s ON s.CODIGO = c.CODIGO_SETOR                                                                                           
                                                                                           LEFT JOIN usuarios u ON u.CODIGO = ch.CODIGO_USUARIO
                                                                                           LEFT JOIN alarmes_justificativas aj ON aj.CODIGO = ch.JUSTIFICATIVA
                                                                                           WHERE " + where + @" AND ch.RESPONSAVEL <> 'T'  ORDER BY c.DATA_COLETA"
                                                                                        ).ToList();
            Grid.Grid grid = new Grid.Grid() { gridName = "Contestação - Pontos Justificados", CssClass = "tablePersonalBorda" };
            grid.addAttributes("width", "100%");

            // The header cells are in the same order as the data cells added per row and as the
            // PDF header, so the columns stay aligned.
            GridRow headerRow = new GridRow();
            headerRow.CssClass = "trDestaque trPersonalBorda1";
            headerRow.AddCell(new GridTd() { InnerHtml = "Data da Coleta", Align = "Center" });
            headerRow.AddCell(new GridTd() { InnerHtml = "Setor", Align = "Center" });
            headerRow.AddCell(new GridTd() { InnerHtml = "Agenda", Align = "Center" });
            headerRow.AddCell(new GridTd() { InnerHtml = "Descrição", Align = "Center" });
            headerRow.AddCell(new GridTd() { InnerHtml = "Endereço do Ponto", Align = "Center" });
            headerRow.AddCell(new GridTd() { InnerHtml = "Justificativa", Align = "Center" });
            headerRow.AddCell(new GridTd() { InnerHtml = "Observação", Align = "Center" });
            headerRow.AddCell(new GridTd() { InnerHtml = "Usuário", Align = "Center" });
            grid.addRow(headerRow);
            string trClass = "";
            foreach (contestacaoDadosTrecho dados in dadosContestacao)
            {

                GridRow rowHeader2 = new GridRow();
                // On unstriped rows the class string starts with a space (" trPersonalBorda1").
                // The alternation works the same way as in GeneratePDF.
                rowHeader2.CssClass = $"{trClass} trPersonalBorda1";
                rowHeader2.AddCell(new GridTd() { InnerHtml = dados.Data_Coleta.Value.ToString("dd/MM/yyyy"), Align = "Left" });
                rowHeader2.AddCell(new GridTd() { InnerHtml = string.IsNullOrEmpty(dados.ApelidoSetor) ? "" : dados.ApelidoSetor, Align = "Center" });
                rowHeader2.AddCell(new GridTd() { InnerHtml = string.IsNullOrEmpty(dados.Agenda) ? "" : dados.Agenda, Align = "Left" });
                rowHeader2.AddCell(new GridTd() { InnerHtml = string.IsNullOrEmpty(dados.DescricaoSetor) ? "" : dados.DescricaoSetor, Align = "Left" });
                rowHeader2.AddCell(new GridTd() { InnerHtml = string.IsNullOrEmpty(dados.Endereco) ? "" : dados.Endereco, Align = "Center" });
                rowHeader2.AddCell(new GridTd() { InnerHtml = dados.DescricaoJustificativa == null ? "" : dados.DescricaoJustificativa, Align = "Left" });
                rowHeader2.AddCell(new GridTd() { InnerHtml = dados.Observacao == null ? "" : dados.Observacao, Align = "Left" });
                rowHeader2.AddCell(new GridTd() { InnerHtml = dados.NomeUsuario == null ? "" : dados.NomeUsuario, Align = "Left" });
                grid.addRow(rowHeader2);
                trClass = string.IsNullOrEmpty(trClass) ? "trPersonalCinza" : string.Empty;
            }

            // Keeps the raw list next to the grid so the PDF export can build its own markup
            // instead of reusing the grid.
            IBaseViewModel paginaModel = new BaseViewModel(grid);
            paginaModel.dados.Add("Titulo", tituloPagina);
            paginaModel.dados.Add("listContestacao", dadosContestacao);
            paginas.Add(paginaModel);
            paginaModel.indexPagina = 0;
            paginaModel.ultimaPagina = true;

            IViewModel model;
            // The outer model repeats the title and is also marked as the last page, so callers
            // that read only the outer model still get both.
            model = new PagesBaseViewModel(paginas);
            model.ultimaPagina = true;
            model.dados.Add("Titulo", tituloPagina);

            return model;
        }

        /// <summary>
        /// Builds the WHERE text by concatenation. The date bounds come first, so the optional
        /// company and sector conditions can always be joined with AND. Only digit strings that
        /// pass ParteData or CodigoValido are spliced into the SQL.
        /// </summary>
        string WhereDataExecucao()
        {
            string where = "";
            try
            {
                // Expects dd/MM/yyyy. The parts are re-emitted in reverse as yyyy-MM-dd, and the
                // upper bound gets " 23:59:59" so that rows from the whole last day fall inside
                // the range.
                string[] dataExecucaoDe = filtro.PegarValorCampo("data").Split('/');
                string[] dataExecucaoAte = filtro.PegarValor2Campo("data").Split('/');

                where = @"c.DATA_COLETA >= '" + ParteData(dataExecucaoDe[2]) + "-" + ParteData(dataExecucaoDe[1]) + "-" + ParteData(dataExecucaoDe[0]) + @"' AND c.DATA_COLETA <= '" + ParteData(dataExecucaoAte[2]) + "-" + ParteData(dataExecucaoAte[1]) + "-" + ParteData(dataExecucaoAte[0]) + @" 23:59:59'";
            }
            catch
            {
                where = @"c.DATA_COLETA >= '' AND c.DATA_COLETA <= ''";
            }
            // "empresasRelatorio" is a JSON string array. Invalid entries are skipped and the rest
            // are comma-joined, e.g. ["3","x","7"] gives "3,7". If none survive, no company
            // condition is added at all. Exceptions from deserializing are not caught here.
            string empresas = "";
            //Obtendo empresas de acordo com a configuração da tela de relatórios
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio")))
            {
                if (!CodigoValido(item)) continue;
                empresas += (string.IsNullOrEmpty(empresas) ? "" : ",") + item;
            }

            if (!string.IsNullOrEmpty(empresas))
            {
                where += @" AND s.CODIGOEMPRESA IN (" + empresas + ")";
            }
            // Same pattern as the companies, applied to c.CODIGO_SETOR; an empty result again
            // means no sector restriction.
            string setores = "";
            //Obtendo setores
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores")))
            {
                if (!CodigoValido(item)) continue;
                setores += (String.IsNullOrEmpty(setores) ? "" : ",") + item;
            }
            if (!String.IsNullOrEmpty(setores))
            {
                where += @" AND c.CODIGO_SETOR IN (" + setores + ")";
            }
            return where;
        }

        /// <summary>
        /// Trims the part and throws FormatException unless what remains is one or more ASCII
        /// digits. WhereDataExecucao relies on that exception to fall back to its default clause.
        /// </summary>
        static string ParteData(string parte)
        {
            string valor = parte == null ? "" : parte.Trim();
            if (valor.Length == 0 || !valor.All(c => c >= '0' && c <= '9'))
                throw new FormatException();
            return valor;
        }

        /// <summary>
        /// Same digit test as ParteData, but returns false instead of throwing. Callers append the
        /// untrimmed item, so surrounding spaces can reach the IN list, which SQL ignores there.
        /// </summary>
        static bool CodigoValido(string codigo)
        {
            string valor = codigo == null ? "" : codigo.Trim();
            return valor.Length > 0 && valor.All(c => c >= '0' && c <= '9');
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
        /// Stores the width minus a fixed 25, e.g. 800 becomes 775.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Fills dados["empresas"] and dados["setores"] with dropdown items. Both lists are driven
        /// by the same "empresas" code list: companies match on CODIGO, sectors on CODIGOEMPRESA.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel view = new BaseViewModel();

            string codigos = "";
            // The IN (NULL) defaults match no rows under SQL null comparison. With no valid codes,
            // both queries return empty lists instead of every company or sector.
            string whereConfEmpresa = " CODIGO IN (NULL)";
            string whereConfSetor = " CODIGOEMPRESA IN (NULL)";
            List<string> listEmpresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
            //Select de Empresas
            foreach (string codigo in listEmpresas)
            {
                if (!CodigoValido(codigo)) continue;
                // Uses ", " as the separator, unlike the "," in WhereDataExecucao; either form is
                // valid inside IN.
                codigos += (string.IsNullOrEmpty(codigos) ? "" : ", ") + codigo;
            }
            if (!string.IsNullOrEmpty(codigos))
            {
                whereConfEmpresa = " CODIGO IN (" + codigos + ")";
                whereConfSetor = " CODIGOEMPRESA IN (" + codigos + ")";
            }

            List<SelectListItem> listResultEmpresas = new List<SelectListItem>();
            List<TabelaSelectGenerico> sqlResultEmp = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM empresas WHERE " + whereConfEmpresa
                                                                                   ).ToList();
            // Each row becomes a SelectListItem with the description as visible text and the code
            // as the posted value.
            foreach (var item in sqlResultEmp)
            {
                listResultEmpresas.Add(new SelectListItem()
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            view.dados.Add("empresas", listResultEmpresas);


            List<SelectListItem> listResultSetor = new List<SelectListItem>();
            // In MySQL, CONCAT returns NULL if APELIDO or DESCRICAO is NULL, so such sectors get a
            // null display text.
            List<TabelaSelectGenerico> sqlResultSetor = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(APELIDO, ' - ', DESCRICAO) DESCRICAO
                                                                                      FROM setores WHERE " + whereConfSetor
                                                                               ).ToList();
            foreach (var item in sqlResultSetor)
            {
                listResultSetor.Add(new SelectListItem()
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }
            view.dados.Add("setores", listResultSetor);


            return view;
        }
    }
}
