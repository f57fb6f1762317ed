/*
 * Builds a summary report that counts contestation records by status, and the dropdown lists for
 * its filter screen. GetParams, LoadOperacoes and LoadSetores build raw SQL from numeric codes
 * taken from JSON lists and turn each result row into a SelectListItem. GetData counts
 * contestations per status within the filter's date range. When status 5 is selected, it adds a
 * derived row for executed sectors, renders the rows into a Grid, and wraps that in a one-page
 * view model. GenerateExcel and GeneratePDF both start from GetData(true), and the filter given to
 * the constructor feeds every query.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Grid;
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
    public class ContestacaoSinteticoService : Services
    {
        /// <summary>
        /// Runs every query in this class as raw SQL through Database.SqlQuery, mapping columns
        /// onto TabelaSelectGenerico or contestacaoDados by name.
        /// </summary>
        private DbContext context;
        /// <summary>
        /// Holds the filter values the queries read by key: "empresas", "empresasRelatorio",
        /// "setores", "tipoAvaliacao" and "login". For "data", the start comes from PegarValorCampo
        /// and the end from PegarValor2Campo.
        /// </summary>
        private IFiltro filtro;

        /// <summary>
        /// Holds the width passed to setTotalWidth, reduced by 25.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Accepts the concrete Filtro but keeps it as IFiltro, so later reads go only through the
        /// interface.
        /// </summary>
        public ContestacaoSinteticoService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Returns the initial filter options in viewModel.dados: companies and sectors limited to
        /// the codes in "empresas", plus the fixed list of evaluation types.
        /// </summary>
        public IViewModel GetParams()
        {
            IBaseViewModel viewModel = new BaseViewModel();

            string listaEmps = "";
            // Both defaults compare against NULL, which in SQL matches no row. If no code parses,
            // the company and sector lists come back empty rather than listing everything.
            string param = " CODIGO IN (NULL)";
            string paramSetor = " CODIGOEMPRESA IN (NULL)";

            // Expects a JSON array of strings. For ["3","x","7"], the loop skips "x" and listaEmps
            // ends as "3, 7".
            var empresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));

            foreach (var emp in empresas)
            {
                long codigo;
                if (!long.TryParse(emp, out codigo))
                    continue;

                listaEmps += (string.IsNullOrEmpty(listaEmps) ? "" : ", ") + codigo;
                // Reassigned on every accepted code, so after the loop it holds the full list, not
                // just the last code.
                paramSetor = " CODIGOEMPRESA IN (" + listaEmps + ")";
            }

            if (!string.IsNullOrEmpty(listaEmps))
            {
                param = " CODIGO IN (" + listaEmps + ")";
            }

            var listEmpresas = new List<SelectListItem>();

            // The column names CODIGO and DESCRICAO must match the properties of
            // TabelaSelectGenerico for SqlQuery to fill codigo and descricao.
            var listaEmpresa = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM empresas WHERE " + param).ToList();

            foreach (var item in listaEmpresa)
            {
                listEmpresas.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }

            viewModel.dados.Add("empresas", listEmpresas);

            var listSetores = new List<SelectListItem>();

            // The concatenated label is aliased DESCRICAO so it maps onto the same descricao
            // property as a plain description would.
            var listaSetores = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(APELIDO, ' - ', DESCRICAO) DESCRICAO
                                                                                      FROM setores WHERE " + paramSetor).ToList();
            foreach (var item in listaSetores)
            {
                listSetores.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }

            viewModel.dados.Add("setores", listSetores);

            // Values 1 to 5 match the indices of the TipoAvaliacao arrays in GetData and
            // GeneratePDF. Value 5 is the one GetData treats as the derived "not evaluated" row.
            var listTipoAvaliacao = new List<SelectListItem>()
            {
                new SelectListItem { Value = "1", Text = "Rota contestada. Aguardando resposta."},
                new SelectListItem { Value = "2", Text = "Coleta respondida. Aguardando validação."},
                new SelectListItem { Value = "3", Text = "Rota aprovada."},
                new SelectListItem { Value = "4", Text = "Avaliação não satisfatória."},
                new SelectListItem { Value = "5", Text = "Coleta não avaliada. Aguardando avaliação."}
            };

            viewModel.dados.Add("tipoAvaliacao", listTipoAvaliacao);

            return viewModel;
        }

        /// <summary>
        /// Lists operations for the companies in the given JSON array. Unlike GetParams, an empty
        /// or fully invalid list leaves only "1 = 1", so every operation is returned.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadOperacoes(string empresasRelatorio)
        {
            var resultado = new Dictionary<string, List<SelectListItem>>();

            // "1 = 1" is always true, which lets each later condition be appended with a leading
            // AND.
            var param = "1 = 1";
            var empresasSeleciondadas = Codigos(empresasRelatorio);

            if (!string.IsNullOrEmpty(empresasSeleciondadas))
            {
                param += " AND CODIGOEMPRESA IN (" + empresasSeleciondadas + ")";
            }

            var listOperacoes = new List<SelectListItem>();

            var listaOperacoes = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                      FROM operacoes WHERE " + param).ToList();
            foreach (var item in listaOperacoes)
            {
                listOperacoes.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }

            resultado.Add("operacoes", listOperacoes);

            return resultado;
        }

        /// <summary>
        /// Lists each sector that has at least one execution in setores_realizados within the
        /// filter's date range, optionally narrowed by company and operation codes. DISTINCT
        /// collapses the one row per execution that the join produces.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSetores(string empresasRelatorio, string operacoes)
        {
            var resultado = new Dictionary<string, List<SelectListItem>>();

            string where;

            try
            {
                // The dates are read as "dd/MM/yyyy". The end bound gets " 23:59:59" appended so
                // executions on the last day are included.
                var start = filtro.PegarValorCampo("data").Split('/');
                var end = filtro.PegarValor2Campo("data").Split('/');
                where = @"sr.DATA_EXECUCAO >= '" + DataSql(start) + "' AND sr.DATA_EXECUCAO <= '" + DataSql(end) + " 23:59:59'";
            }
            catch (Exception)
            {
                where = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
            }

            // Both code lists are optional. An empty JSON array adds no condition, so that
            // dimension is not restricted.
            var empresasSeleciondadas = Codigos(empresasRelatorio);

            if (!string.IsNullOrEmpty(empresasSeleciondadas))
            {
                where += @" AND s.CODIGOEMPRESA IN (" + empresasSeleciondadas + ")";
            }

            var operacoesSelecionadas = Codigos(operacoes);

            if (!string.IsNullOrEmpty(operacoesSelecionadas))
            {
                where += @" AND sr.CODIGOOPERACAO IN (" + operacoesSelecionadas + ")";
            }

            var listSetores = new List<SelectListItem>();

            var listaSetores = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT s.CODIGO, CONCAT(s.APELIDO, ' - ', s.DESCRICAO) DESCRICAO
                                                                                      FROM setores s
                                                                                      JOIN setores_realizados sr ON sr.CODIGOSETOR = s.CODIGO
                                                                                      WHERE " + where).ToList();
            foreach (var item in listaSetores)
            {
                listSetores.Add(new SelectListItem { Text = item.descricao, Value = item.codigo });
            }

            resultado.Add("setores", listSetores);

            return resultado;
        }

        /// <summary>
        /// Turns a JSON array of strings into a comma-separated list of the entries that parse as
        /// long. For ["10","a","12"] it returns "10,12", and for [] it returns an empty string,
        /// which callers use to skip the IN clause.
        /// </summary>
        private static string Codigos(string lista)
        {
            var codigos = "";

            foreach (var item in JsonConvert.DeserializeObject<List<string>>(lista))
            {
                long codigo;
                if (!long.TryParse(item, out codigo))
                    continue;

                codigos += (string.IsNullOrEmpty(codigos) ? "" : ",") + codigo;
            }

            return codigos;
        }

        /// <summary>
        /// Builds the report with GetData(true) and hands the view model to Excel under the name
        /// "ContestacaoResumo". Returns the path that Excel exposes after generating the file.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel listViewModel = (IBaseViewModel)GetData(true);

            var excel = new Excel(listViewModel, "ContestacaoResumo", "", true, filtro, null, true);

            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            // Index 0 is "Não Definido", so a status code can index the array directly. Every
            // status value in the data must lie between 0 and 5.
            var TipoAvaliacao = new string[] { "Não Definido", "Rota contestada. Aguardando resposta.",
                                                                      "Coleta respondida. Aguardando validação.",
                                                                      "Rota aprovada.",
                                                                      "Avaliação não satisfatória.",
                                                                      "Coleta não avaliada. Aguardando avaliação."};
            // Reuses the same data as the screen and Excel. Each page's dados must hold "Titulo"
            // and "listContestacao", which GetData adds.
            IBaseViewModel listViewModel = (IBaseViewModel)GetData(true);

            var listHtml = new List<IHtmlString>();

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
            // Ends up holding the title of the last non-empty page, and that title is used as the
            // PDF header.
            var header = "";

            foreach (IBaseViewModel tabela in listViewModel.getPages())
            {
                // Pages with no dados entries are skipped, so they add no HTML block.
                if (tabela.dados.Count > 0)
                {
                    var principal = string.Empty;
                    int totalAcomComunicacaoConta = 0;

                    header = (string)tabela.dados["Titulo"];

                    List<contestacaoDados> contestacao = (List<contestacaoDados>)tabela.dados["listContestacao"];

                    // The period is printed exactly as the filter holds it, not converted by
                    // DataSql.
                    var dataInicio = filtro.PegarValorCampo("data");
                    var dataFim = filtro.PegarValor2Campo("data");

                    principal = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=2 Align='Center'>Parametros:</td>
                                    </tr>
                                    <tr>
                                        <td Align='left'>Período:</td>
                                        <td Align='left'>De: " + dataInicio + " Ate: " + dataFim + @"</td>
                                    </tr>
                                    <tr class='trDestaque'>
                                        <td>Tipo de Avaliação</td>
                                        <td Align='Center'>Qtde</td>
                                    </tr>";

                    // Builds one table row per status from the same list GetData used, including
                    // the derived status 5 row when present. The running sum becomes the total
                    // row.
                    foreach (var tiporeclamacao in contestacao)
                    {
                        principal += @" <tr>
                                        <td> " + TipoAvaliacao[(int)tiporeclamacao.Status_Contestacao] + @"</td>
                                        <td Align='Center'>" + tiporeclamacao.Qtde.Value.ToString("0") + @"</td>
                                    </tr>";

                        totalAcomComunicacaoConta += tiporeclamacao.Qtde.Value;
                    }
                    principal += @"     <tr class='trDestaque1'>
                                        <td> Total de Avaliações do Periodo</td>
                                        <td Align='Center'>" + totalAcomComunicacaoConta.ToString("0") + @"</td>
                                    </tr>
                                </tbody>
                            </table>
                        </div>";

                    listHtml.Add(new HtmlString(principal));
                }
            }

            // The PDF gets one HTML block per page, the CSS above, the last page title as header,
            // and the "login" filter value as author. GeneratePdf must run before GetUrlPath
            // returns the file path.
            var pdf = new PDF(listHtml);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("ContestacaoResumo");
            pdf.setHeader(header);
            pdf.setAuthor(filtro.PegarValorCampo("login"));
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Builds the contestation summary. The WHERE clause comes from WhereDataExecucao, and the
        /// result is a Grid with one row per status plus a total row, wrapped in a
        /// PagesBaseViewModel. GenerateExcel and GeneratePDF read the page's "Titulo" and
        /// "listContestacao" entries.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var listViewModel = new List<IBaseViewModel>();

            var TipoAvaliacao = new string[] { "Não Definido", "Rota contestada. Aguardando resposta.",
                                                                      "Coleta respondida. Aguardando validação.",
                                                                      "Rota aprovada.",
                                                                      "Avaliação não satisfatória.",
                                                                      "Coleta não avaliada. Aguardando avaliação."};

            var title = "Contestação - Resumo";

            // Two clauses are needed because the main query uses the contestacao alias c, while
            // the not-evaluated count uses setores_realizados alias sr. Each alias's own date
            // column is filtered.
            var where = WhereDataExecucao(false);
            var whereNaoAvaliados = WhereDataExecucao(true);

            int total = 0;

            // GROUP BY 1 groups by the first selected column, so the result has one row per
            // STATUS_CONTESTACAO with its count.
            var listDados = context.Database.SqlQuery<contestacaoDados>(@"SELECT c.STATUS_CONTESTACAO, count(1) as QTDE
                                                                                     FROM contestacao c
                                                                                     JOIN setores s ON s.CODIGO = c.CODIGO_SETOR
                                                                                     WHERE " + where + @"
                                                                                     GROUP BY 1").ToList();

            bool exibirNaoAvaliados = false;
            // Only an entry equal to "5" after trimming turns on the derived row. Other selected
            // statuses only narrow the main query.
            var tipoAvaliacoes = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao"));

            foreach (string objet in tipoAvaliacoes)
            {
                if (objet.Trim().Equals("5"))
                    exibirNaoAvaliados = true;
            }

            // Derives the status 5 count as executed sector rows minus all contestations found.
            // For example, 12 executions with contestation counts of 3 and 4 give soma 7 and a
            // status 5 row of 5.
            if (exibirNaoAvaliados)
            {
                int soma = 0;

                foreach (var item in listDados)
                {
                    soma += item.Qtde.Value;
                }

                // Grouping by sector and execution date with a constant QTDE of 1 yields one row
                // per distinct pair. Summing Qtde therefore counts those pairs.
                List<contestacaoDados> setores = context.Database.SqlQuery<contestacaoDados>(@"SELECT sr.CODIGOSETOR Codigo, sr.DATA_EXECUCAO Data_Coleta, 1 QTDE FROM setores_realizados sr
                                                                                                      JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                                      WHERE " + whereNaoAvaliados + @" AND sr.STATUS_ABERTURA IN (0,4)
                                                                                                      GROUP BY 1, 2").ToList();


                // The derived row is appended only when the sector query returns something, so an
                // empty result adds no status 5 line.
                if (setores.Count > 0)
                {
                    var qtde_setores = 0;

                    foreach (var item in setores)
                    {
                        qtde_setores += item.Qtde.Value;
                    }

                    contestacaoDados dados = new contestacaoDados();
                    dados.Status_Contestacao = 5;
                    dados.Qtde = qtde_setores - soma;

                    listDados.Add(dados);
                }
            }

            Grid.Grid grid = new Grid.Grid { gridName = "Contestação - Resumo", CssClass = "tablePersonalBorda" };

            grid.addAttributes("width", "100%");

            GridRow linhaTitulo = new GridRow();
            linhaTitulo.CssClass = "trDestaque trDestaque1 trPersonalBorda1";

            linhaTitulo.AddCell(new GridTd { InnerHtml = "Tipo de Avaliação", Align = "Left", CssClass = "tdTitulo1" });
            linhaTitulo.AddCell(new GridTd { InnerHtml = "Qtde", Align = "Center" });

            grid.addRow(linhaTitulo);

            // Toggles between empty and "trPersonalCinza" after each row: the first data row gets
            // no extra class, the second gets the grey class, and so on.
            var styleAlternate = "";

            foreach (var item in listDados)
            {
                GridRow linhaTabela = new GridRow();
                linhaTabela.CssClass = styleAlternate + " trPersonalBorda1";
                linhaTabela.AddCell(new GridTd { InnerHtml = TipoAvaliacao[(int)item.Status_Contestacao], Align = "Left" });
                linhaTabela.AddCell(new GridTd { InnerHtml = item.Qtde.Value.ToString("0"), Align = "Center" });

                grid.addRow(linhaTabela);

                styleAlternate = string.IsNullOrEmpty(styleAlternate) ? "trPersonalCinza" : string.Empty;

                // The total includes the derived status 5 row, so it matches the sum of every row
                // shown.
                total += item.Qtde.Value;
            }
            // Reuses the title variable for a new footer row, which is added after all data rows.
            linhaTitulo = new GridRow();
            linhaTitulo.CssClass = "trDestaque1 trPersonalBorda1";

            linhaTitulo.AddCell(new GridTd { InnerHtml = "Total de Avaliações do Periodo", Align = "Left" });
            linhaTitulo.AddCell(new GridTd { InnerHtml = total.ToString("0"), Align = "Center" });

            grid.addRow(linhaTitulo);

            // The page carries both the rendered grid and the raw list. The list lets GeneratePDF
            // rebuild its own table without parsing the grid.
            IBaseViewModel newBase = new BaseViewModel(grid);

            newBase.dados.Add("Titulo", title);
            newBase.dados.Add("listContestacao", listDados);

            listViewModel.Add(newBase);

            newBase.indexPagina = 0;
            newBase.ultimaPagina = true;

            // Wraps the single page, marked as index 0 and last page, in a paged view model.
            // GeneratePDF walks it with getPages.
            IBaseViewModel viewBase = new PagesBaseViewModel(listViewModel);
            viewBase.ultimaPagina = true;

            viewBase.dados.Add("Titulo", title);

            return viewBase;
        }

        /// <summary>
        /// Expects three parts in the order day, month, year and returns them as yyyy-MM-dd. Fewer
        /// parts, non-numeric text or an impossible date throw, and each caller catches that
        /// exception.
        /// </summary>
        private static string DataSql(string[] partes)
        {
            return new DateTime(int.Parse(partes[2]), int.Parse(partes[1]), int.Parse(partes[0])).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the WHERE clause for the two GetData queries. With true, it targets
        /// setores_realizados (sr) and sectors (s), filtering by date, company and sector. With
        /// false, it targets contestacao (c) and sectors (s), filtering by date, company, status
        /// and sector.
        /// </summary>
        private string WhereDataExecucao(bool filtroSetoresRealizados)
        {
            string where = "";

            if (filtroSetoresRealizados)
            {
                try
                {
                    var start = filtro.PegarValorCampo("data").Split('/');
                    var end = filtro.PegarValor2Campo("data").Split('/');
                    where = @"sr.DATA_EXECUCAO >= '" + DataSql(start) + "' AND sr.DATA_EXECUCAO <= '" + DataSql(end) + " 23:59:59'";
                }
                catch (Exception)
                {
                    where = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
                }

                var empresasSeleciondadas = "";

                // Reads "empresasRelatorio" rather than "empresas", so the report is limited by
                // that key's codes, not by the list GetParams loaded.
                foreach (var item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio")))
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo))
                        continue;

                    empresasSeleciondadas += (string.IsNullOrEmpty(empresasSeleciondadas) ? "" : ",") + codigo;
                }

                if (!string.IsNullOrEmpty(empresasSeleciondadas))
                {
                    where += @" AND s.CODIGOEMPRESA IN (" + empresasSeleciondadas + ")";
                }

                var codigoSetoresSelecionados = "";

                // Sector codes come from the same "setores" key in both branches but apply to
                // different columns: sr.CODIGOSETOR here and c.CODIGO_SETOR below.
                foreach (var item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores")))
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo))
                        continue;

                    codigoSetoresSelecionados += (string.IsNullOrEmpty(codigoSetoresSelecionados) ? "" : ",") + codigo;
                }

                if (!string.IsNullOrEmpty(codigoSetoresSelecionados))
                {
                    where += @" AND sr.CODIGOSETOR IN (" + codigoSetoresSelecionados + ")";
                }
            }
            else
            {
                try
                {
                    var start = filtro.PegarValorCampo("data").Split('/');
                    var end = filtro.PegarValor2Campo("data").Split('/');
                    where = @"c.DATA_COLETA >= '" + DataSql(start) + "' AND c.DATA_COLETA <= '" + DataSql(end) + " 23:59:59'";
                }
                catch (Exception)
                {
                    where = "c.DATA_COLETA >= '' AND c.DATA_COLETA <= ''";
                }

                var empresasSeleciondadas = "";

                foreach (var item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresasRelatorio")))
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo))
                        continue;

                    empresasSeleciondadas += (string.IsNullOrEmpty(empresasSeleciondadas) ? "" : ",") + codigo;
                }

                if (!string.IsNullOrEmpty(empresasSeleciondadas))
                {
                    where += @" AND s.CODIGOEMPRESA IN (" + empresasSeleciondadas + ")";
                }

                var tipoAvaliacoesSelecionadas = "";

                // Selected statuses go straight into the IN list. When "5" is selected, it is also
                // included here, even though GetData builds that row separately.
                foreach (var item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tipoAvaliacao")))
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo))
                        continue;

                    tipoAvaliacoesSelecionadas += (string.IsNullOrEmpty(tipoAvaliacoesSelecionadas) ? "" : ",") + codigo;
                }

                if (!string.IsNullOrEmpty(tipoAvaliacoesSelecionadas))
                {
                    where += @" AND c.STATUS_CONTESTACAO IN (" + tipoAvaliacoesSelecionadas + ")";
                }

                var codigoSetoresSelecionados = "";

                foreach (var item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores")))
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo))
                        continue;

                    codigoSetoresSelecionados += (string.IsNullOrEmpty(codigoSetoresSelecionados) ? "" : ",") + codigo;
                }

                if (!string.IsNullOrEmpty(codigoSetoresSelecionados))
                {
                    where += @" AND c.CODIGO_SETOR IN (" + codigoSetoresSelecionados + ")";
                }
            }

            return where;
        }

        /// <summary>
        /// The remaining interface members are not supported by this report and throw
        /// NotSupportedException when called.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stores 25 less than the given width. For example, 1000 is stored as 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }
    }
}
