/*
 * Builds a fuel-consumption ranking, either per vehicle or per line, from MySQL queries over
 * linhas_tabelas, linhas_terminais and veiculos, and returns it as grid view models or as a PDF.
 * Every query shares the date and weekday condition from WhereDataExecucao, which reads the filter
 * passed to the constructor. Each query also uses comma-separated quoted IN lists built from JSON
 * string arrays in that filter. GetParams supplies the first filter options, LoadSubTipo1 and
 * LoadSubTipo2 fill the dependent vehicle-type and vehicle-or-line lists, GetData runs the
 * ranking, and GeneratePDF renders GetData's pages as HTML tables through the PDF component.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// The filter's "tipo" field picks the report type. Only TIPO_RELATORIO_VEICULOS and
    /// TIPO_RELATORIO_LINHAS have branches in GetData, GeneratePDF and the subtype loaders, so any
    /// other value gives no ranking page and an empty second subtype list.
    /// </summary>
    public class RankingConsumoService : Interfaces.Services
    {
        /// <summary>
        /// These values are compared with the filter's "tipo" field and must match what the form
        /// sends, since a mismatch falls through every switch without an error.
        /// </summary>
        public const string TIPO_RELATORIO_TIPOS_VEICULOS = "tipo_veiculo";
        public const string TIPO_RELATORIO_VEICULOS = "veiculo";
        public const string TIPO_RELATORIO_LINHAS = "linhas";
        public const string TIPO_RELATORIO_MOTORISTAS = "motoristas";
        /// <summary>
        /// Grouping option values; GetParams offers TIPO_AGRUPAMENTO_LINHAS_TPVEICULOS as the
        /// single grouping choice.
        /// </summary>
        public const string TIPO_AGRUPAMENTO_LINHAS_TPVEICULOS = "agp_linhas_tpvei";
        public const string TIPO_AGRUPAMENTO_MOTORISTAS = "agp_mot";
        public const string TIPO_AGRUPAMENTO_LINHAS = "agp_linhas";
        public const string TIPO_AGRUPAMENTO_OPERACOES = "agp_op";


        /// <summary>
        /// Entity Framework context whose Database.SqlQuery runs every raw query in this class; it
        /// is received, not created, here, so its lifetime belongs to the caller.
        /// </summary>
        private System.Data.Entity.DbContext context;
        //Parametros de filtros
        private Interfaces.IFiltro filtro;
        private int totalWidth { get; set; }
        
        /// <summary>
        /// Both dependencies are stored as given. The filter must already hold the fields read
        /// later ("tipo", "data", "diaSemana", "empresas", "subtipo", "subtipo1", "subtipo2"),
        /// because each JSON field is deserialized and then iterated directly.
        /// </summary>
        public RankingConsumoService(System.Data.Entity.DbContext context, ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Doubles every backslash and every single quote so a filter value can be written between
        /// single quotes in the concatenated MySQL text. For example, a'b becomes a''b and a\b
        /// becomes a\\b. A null value is returned as null.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? valor : valor.Replace("\\", "\\\\").Replace("'", "''");
        }

        public string GenerateExcel()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Renders the same data GetData produces as a portrait PDF and returns the component's URL
        /// path. Each page from GetData becomes one HTML table, chosen by the page's "Tipo" entry,
        /// with rows from its already ranked "listConsumo" entry.
        /// </summary>
        public string GeneratePDF()
        {
            IBaseViewModel dados = (IBaseViewModel)this.GetData(true);
            List<IHtmlString> valores = new List<IHtmlString>();

            //String CSS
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
}";
            // Overwritten on each page, so the header set on the PDF is the last page's title;
            // with no pages it stays empty.
            String titulo = "";
            //Gerar o PDF a partir do HTML
            //A partir do HTML que nos temos
            PDF pdf;
            var tipoRelatorio = "";
            // Position counter starting at 1. It is declared outside the page loop, so numbering
            // carries on across pages instead of restarting.
            int cont = 1;

            foreach (var result in dados.getPages())
            {
                string html = string.Empty;
                titulo = (string)result.dados["Titulo"];
                tipoRelatorio = (string)result.dados["Tipo"];

                // This cast must match what GetData stored under "listConsumo", a
                // List<consumoDistancia>; changing that type in GetData breaks the cast at run
                // time.
                List<consumoDistancia> listConsumo = (List<consumoDistancia>)result.dados["listConsumo"];

                //cabeçalho da tabela
                html = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>";


                // The column set follows the report type, and the vehicle table has an extra
                // vehicle-type column. An unknown type produces only the table wrapper with no
                // rows.
                switch (tipoRelatorio)
                {
                    case TIPO_RELATORIO_VEICULOS:
                        html += @" <tr>
                                        <td Align='Center'>Posição</td>
                                        <td>Identificador do veículo</td>
                                        <td>Tipo do veículo</td>
                                        <td Align='Center'>KM percorrido</td>
                                        <td Align='Center'>Consumo médio veículo(km/l) </td>
                                    </tr>";

                        foreach (var item in listConsumo)
                        {
                            // Average consumption in km/l: distance divided by 1000 to get
                            // kilometres, then by summed consumption. For example, Distancia
                            // 150000 and Consumo 50 give 150 / 50, shown as "3.00 km/l". A zero
                            // consumption is shown as "Indisponível" instead of being divided.
                            String consumo = item.Consumo == 0 ? "Indisponível" : (((item.Distancia / 1000) / (item.Consumo == 0 ? 1 : item.Consumo))).ToString("0.00") + " km/l";
                            html += @" <tr>
                                            <td Align='Center'> " + (cont).ToString() + @"</td>
                                            <td> " + item.IdentificadorVeiculo + @"</td>
                                            <td> " + item.TipoVeiculo + @"</td>
                                            <td Align='Center'>" + ((item.Distancia / 1000)).ToString("#,##0.00") + @" km</td>
                                            <td Align='Center'>" + consumo + @"</td>
                                        </tr>";
                            cont++;
                        }
                        break;
                    case TIPO_RELATORIO_LINHAS:
                        html += @" <tr>
                                        <td Align='Center'>Posição</td>
                                        <td>Linha</td>
                                        <td Align='Center'>KM percorrido</td>
                                        <td Align='Center'>Consumo médio veículo(km/l) </td>
                                    </tr>";

                        foreach (var item2 in listConsumo)
                        {
                            String consumo = item2.Consumo == 0 ? "Indisponível" : (((item2.Distancia / 1000) / (item2.Consumo == 0 ? 1 : item2.Consumo))).ToString("0.00") + " km/l";
                            html += @" <tr>
                                            <td Align='Center'> " + (cont).ToString() + @"</td>
                                            <td> " + item2.Identificador + @"</td>
                                            <td Align='Center'>" + ((item2.Distancia / 1000)).ToString("#,##0.00") + @" km</td>
                                            <td Align='Center'>" + consumo + @"</td>
                                        </tr>";
                            cont++;
                        }
                        break;
                    default: break;
                }

                html += @"     </tbody>
                            </table>
                          </div>";

                // One HtmlString per page; the PDF component receives them in page order.
                valores.Add(new HtmlString(html));
            }

            //A partir do HTML que nos temos
            pdf = new Dashboard.Dominio.Components.PDF(valores);
            // The CSS above styles the tableAllBorders and divData classes used in the HTML
            // fragments, so the class names in both places must stay in step.
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("RankingConsumo");
            pdf.setHeader(titulo);
            pdf.GeneratePdf();

            // Read only after GeneratePdf has run on the configured component.
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Runs the ranking query for the selected report type and wraps it in a grid plus a
        /// dictionary that GeneratePDF reads back ("Tipo", "Titulo", "listConsumo"). The result
        /// holds one page for the vehicle or line report and none for any other type. The outer
        /// model always carries the title and is marked as the last page.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> collection = new List<IBaseViewModel>();

            var tipoRelatorio = filtro.PegarValorCampo("tipo");
            string titulo = string.Empty;

            // Same date and weekday condition the subtype loaders use, so the ranking covers the
            // period in which the user's options were found.
            var where = WhereDataExecucao();

            // subtipo1 holds the selected vehicle types as a JSON string array, turned into a
            // quoted IN list such as 'A', 'B'.
            List<String> subTipo = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo1"));

            String strSubTipo = "";
            foreach (string s in subTipo)
            {
                strSubTipo += (string.IsNullOrEmpty(strSubTipo) ? "'" : ", '") + EscaparSql(s) + "'";
            }

            // An empty selection becomes NULL, so IN (NULL) matches no row and the report comes
            // out empty, where a bare IN () would be a SQL syntax error.
            if (string.IsNullOrEmpty(strSubTipo))
                strSubTipo = "NULL";

            switch (tipoRelatorio)
            {
                case TIPO_RELATORIO_VEICULOS:
                    titulo = "Ranking de Consumo por Veículos";
                    // subtipo2 holds the chosen vehicle codes from LoadSubTipo2's vehicle list,
                    // built into its own IN list with the same NULL fallback.
                    List<string> subTipo2 = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo2"));
                    String strSubTipo2 = "";
                    foreach (string s in subTipo2)
                    {
                        strSubTipo2 += (string.IsNullOrEmpty(strSubTipo2) ? "'" : ", '") + EscaparSql(s) + "'";
                    }

                    if (string.IsNullOrEmpty(strSubTipo2))
                        strSubTipo2 = "NULL";

                    // Groups by vehicle code (GROUP BY 1 means the first selected column). For
                    // each row, consumption counts as 0 when distance is null or negative, and
                    // distance likewise. Rows with null or zero consumption are dropped, so each
                    // sum covers only trips with a recorded consumption.
                    var listConsumo = context.Database.SqlQuery<consumoDistancia>(@"SELECT v.CODIGO CODIGOVEICULO, MAX(v.IDENTIFICADOR) IDENTIFICADORVEICULO, MAX(v.TIPO_VEICULO) TIPOVEICULO, 
                                                                                sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, 
                                                                                SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                                LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                LEFT JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                WHERE " + where + @" 
                                                                                AND v.CODIGO IN (" + strSubTipo2 + @") 
                                                                                AND ltt.CONSUMO IS NOT NULL 
                                                                                AND ltt.CONSUMO <> 0
                                                                                GROUP BY 1").ToList();
                    // Ranks by km/l, highest first, using the same ratio as the displayed value; a
                    // group whose summed consumption is 0 gets key 0 and sorts after every
                    // positive ratio.
                    listConsumo = listConsumo.OrderByDescending(x => x.Consumo != 0 ? (((x.Distancia / 1000f) / (x.Consumo == 0 ? 1 : x.Consumo))) : 0).ToList();

                    Grid.Grid gridVeiculo = new Grid.Grid() { gridName = "Rankink de Consumo por Veiculo", CssClass = "tablePersonalBorda" };
                    gridVeiculo.addAttributes("width", "100%");

                    // Header row (class trDestaque1); the data rows below use trDestaque2, and
                    // their cell order must match these columns.
                    GridRow rowgd = new GridRow();
                    rowgd.CssClass = "trDestaque1";
                    rowgd.AddCell(new GridTd() { InnerHtml = "Posição", Align = "Center" });
                    rowgd.AddCell(new GridTd() { InnerHtml = "Identificador do veículo", Align = "Left" });
                    rowgd.AddCell(new GridTd() { InnerHtml = "Tipo do veículo", Align = "Left" });
                    rowgd.AddCell(new GridTd() { InnerHtml = "KM percorrido", Align = "Center" });
                    rowgd.AddCell(new GridTd() { InnerHtml = "Consumo médio veículo(km/l)", Align = "Center" });
                    gridVeiculo.addRow(rowgd);

                    // Position starts at 1 and follows the sort order above.
                    int posicao = 1;
                    foreach (var item in listConsumo)
                    {
                        String consumo = item.Consumo == 0 ? "Indisponível" : (((item.Distancia / 1000) / (item.Consumo == 0 ? 1 : item.Consumo))).ToString("0.00") + " km/l";
                        GridRow rowg = new GridRow();
                        rowg.CssClass = "trDestaque2";
                        rowg.AddCell(new GridTd() { InnerHtml = posicao.ToString(), Align = "Center" });
                        rowg.AddCell(new GridTd() { InnerHtml = item.IdentificadorVeiculo, Align = "Left" });
                        rowg.AddCell(new GridTd() { InnerHtml = item.TipoVeiculo, Align = "Left" });
                        // Metres shown as kilometres with thousands grouping under the current
                        // culture, e.g. 1234567 becomes 1,234.57 km with a comma-grouping culture.
                        rowg.AddCell(new GridTd() { InnerHtml = ((item.Distancia / 1000f)).ToString("#,##0.00") + " km", Align = "Center" });
                        rowg.AddCell(new GridTd() { InnerHtml = consumo, Align = "Center" });
                        gridVeiculo.addRow(rowg);
                        posicao++;
                    }

                    // The grid is what the page displays; the dados entries are what GeneratePDF
                    // reads, so their keys and the listConsumo type must stay as stored here.
                    IBaseViewModel model = new BaseViewModel(gridVeiculo);
                    model.dados.Add("Tipo", tipoRelatorio);
                    model.dados.Add("Titulo", titulo);
                    model.dados.Add("listConsumo", listConsumo);
                    collection.Add(model);
                    // Single-page result: index 0, marked as the last page.
                    model.indexPagina = 0;
                    model.ultimaPagina = true;

                    break;
                case TIPO_RELATORIO_LINHAS:
                    titulo = "Ranking de Consumo por Linhas";
                    // In the line report, subtipo2 holds the selected line codes, and the vehicle
                    // types from subtipo1 also restrict the query, so both selections must be
                    // non-empty to get rows.
                    List<string> subTipo2Linhas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo2"));
                    String strSubTiposubTipo2Linhas = "";
                    foreach (string s in subTipo2Linhas)
                    {
                        strSubTiposubTipo2Linhas += (string.IsNullOrEmpty(strSubTiposubTipo2Linhas) ? "'" : ",'") + EscaparSql(s) + "'";
                    }

                    if (string.IsNullOrEmpty(strSubTiposubTipo2Linhas))
                        strSubTiposubTipo2Linhas = "NULL";

                    // Groups by line code, with IDENTIFICADOR joining line identifier and
                    // description with a space. The same per-row rules as the vehicle query decide
                    // which consumption and distance values are summed.
                    var listConsumoLinhas = context.Database.SqlQuery<consumoDistancia>(@"SELECT ltt.CODIGO_LINHA CODIGOLINHA, MAX(CONCAT(lt.IDENTIFICADOR_LINHA, ' ', lt.DESCRICAO_LINHA)) IDENTIFICADOR,
                                                                                sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, 
                                                                                SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                                LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                LEFT JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                WHERE " + where + @" 
                                                                                AND ltt.CODIGO_LINHA IN(" + strSubTiposubTipo2Linhas + @") 
                                                                                AND v.TIPO_VEICULO IN (" + strSubTipo + @")
                                                                                AND ltt.CONSUMO IS NOT NULL 
                                                                                AND ltt.CONSUMO <> 0
                                                                                GROUP BY 1").ToList();
                    // Same descending km/l ranking as the vehicle report.
                    listConsumoLinhas = listConsumoLinhas.OrderByDescending(x => x.Consumo != 0 ? (((x.Distancia / 1000f) / (x.Consumo == 0 ? 1 : x.Consumo))) : 0).ToList();

                    Grid.Grid gridLinhas = new Grid.Grid() { gridName = "Rankink de Consumo por Veiculo", CssClass = "tablePersonalBorda" };
                    gridLinhas.addAttributes("width", "100%");

                    GridRow rowgdLinhas = new GridRow();
                    rowgdLinhas.CssClass = "trDestaque1";
                    rowgdLinhas.AddCell(new GridTd() { InnerHtml = "Posição", Align = "Center" });
                    rowgdLinhas.AddCell(new GridTd() { InnerHtml = "Linha", Align = "Left" });
                    rowgdLinhas.AddCell(new GridTd() { InnerHtml = "KM percorrido", Align = "Center" });
                    rowgdLinhas.AddCell(new GridTd() { InnerHtml = "Consumo médio veículo(km/l)", Align = "Center" });
                    gridLinhas.addRow(rowgdLinhas);

                    int posicaoLinhas = 1;
                    foreach (var item in listConsumoLinhas)
                    {
                        String consumo = item.Consumo == 0 ? "Indisponível" : (((item.Distancia / 1000) / (item.Consumo == 0 ? 1 : item.Consumo))).ToString("0.00") + " km/l";
                        GridRow rowg = new GridRow();
                        rowg.CssClass = "trDestaque2";
                        rowg.AddCell(new GridTd() { InnerHtml = posicaoLinhas.ToString(), Align = "Center" });
                        rowg.AddCell(new GridTd() { InnerHtml = item.Identificador, Align = "Left" });
                        rowg.AddCell(new GridTd() { InnerHtml = ((item.Distancia / 1000f)).ToString("#,##0.00") + " km", Align = "Center" });
                        rowg.AddCell(new GridTd() { InnerHtml = consumo, Align = "Center" });
                        gridLinhas.addRow(rowg);
                        posicaoLinhas++;
                    }

                    IBaseViewModel modelG = new BaseViewModel(gridLinhas);
                    modelG.dados.Add("Tipo", tipoRelatorio);
                    modelG.dados.Add("Titulo", titulo);
                    modelG.dados.Add("listConsumo", listConsumoLinhas);
                    collection.Add(modelG);
                    modelG.indexPagina = 0;
                    modelG.ultimaPagina = true;
                    break;
            }

            // Wraps the pages collection; for an unmatched report type the collection is empty but
            // the title entry is still added.
            ViewModel.PagesBaseViewModel retorno = new ViewModel.PagesBaseViewModel(collection)
            {
                ultimaPagina = true,
                dados = {
                    { "Titulo", titulo}
                }
            };
            return retorno;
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

        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Builds the first option lists for the filter form. The subtype lists start empty and are
        /// filled later by LoadSubTipo1 and LoadSubTipo2 once a period and report type are chosen.
        /// </summary>
        public IViewModel GetParams()
        {
            Dashboard.Dominio.ViewModel.BaseViewModel parametros = new Dashboard.Dominio.ViewModel.BaseViewModel();

            var agrupamento = new List<SelectListItem>(){
                new SelectListItem(){
                    Text = "Linhas e tipos de veiculos",
                    Value = TIPO_AGRUPAMENTO_LINHAS_TPVEICULOS
                }
            };

            parametros.dados.Add("agrupamento", agrupamento);



            // These are the values WhereDataExecucao recognises; "mes" is preselected, so the
            // default period is the current month.
            IEnumerable<SelectListItem> datasReferencia = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Text = "Igual",
                    Value = "igual"
                },
                new SelectListItem()
                {
                    Text = "Entre",
                    Value = "entre"
                },
                new SelectListItem()
                {
                    Text = "Hoje",
                    Value = "hoje"
                },
                new SelectListItem()
                {
                    Text = "Ontem",
                    Value = "ontem"
                },
                new SelectListItem()
                {
                    Text = "Esta Semana",
                    Value = "semana"
                },
                new SelectListItem()
                {
                    Text = "Este Mês",
                    Value = "mes",
                    Selected = true
                },
                new SelectListItem()
                {
                    Text = "Este Ano",
                    Value = "ano"
                }
            };
            parametros.dados.Add("tpfiltrodata", datasReferencia);

            // Comparison choices offered to the form under "tpVariacao".
            IEnumerable<SelectListItem> infosComparativas = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Text = "Menor",
                    Value = "menor"
                },
                new SelectListItem()
                {
                    Text = "Maior",
                    Value = "maior"
                }
            };
            parametros.dados.Add("tpVariacao", infosComparativas);


            // "titleSubtipo1" labels the first dependent list; LoadSubTipo1 returns the label for
            // the second.
            parametros.dados.Add("subtipo1", new List<SelectListItem>());
            parametros.dados.Add("titleSubtipo1", "Tipos de veículos");

            parametros.dados.Add("subtipo2", new List<SelectListItem>());
            parametros.dados.Add("subtipo3", new List<SelectListItem>());

            return parametros;
        }

        /// <summary>
        /// Builds the SQL condition on lt.DATA_EXECUCAO from the filter's "data" type and values,
        /// then appends one exclusion per listed weekday. Date input is expected as dd/MM/yyyy and
        /// is rewritten as yyyy-MM-dd. "ano" and any unrecognised type fall through to the
        /// current-year condition.
        /// </summary>
        public String WhereDataExecucao()
        {
            //Montar uma String where de acordo com os parametros
            var tpfiltrodata = filtro.PegarTipoFiltro("data");
            String where = "";


            if (tpfiltrodata == "igual")
            {
                try
                {
                    // The dd/MM/yyyy parts are reassembled in reverse order. Too few parts or a
                    // null value throws, and the catch puts a fixed far-future date in its place.
                    var datas = EscaparSql(filtro.PegarValorCampo("data")).Split('/');
                    where = "lt.DATA_EXECUCAO = '" + datas[2] + "-" + datas[1] + "-" + datas[0] + "'";
                }
                catch
                {
                    where = "lt.DATA_EXECUCAO = '2999-12-31'";
                }
            }
            else if (tpfiltrodata == "entre")
            {
                try
                {
                    // Start date comes from the first value and end date from the second. The end
                    // gets 23:59:59 so that rows later on the last day still fall inside the
                    // range.
                    var d1 = EscaparSql(filtro.PegarValorCampo("data")).Split('/');
                    var d2 = EscaparSql(filtro.PegarValor2Campo("data")).Split('/');
                    where = "lt.DATA_EXECUCAO >= '" + d1[2] + "-" + d1[1] + "-" + d1[0] + "' AND lt.DATA_EXECUCAO <= '" + d2[2] + "-" + d2[1] + "-" + d2[0] + " 23:59:59'";
                }
                catch
                {
                    where = "lt.DATA_EXECUCAO >= '' AND lt.DATA_EXECUCAO <= ''";
                }
            }
            else if (tpfiltrodata == "hoje")
            {
                where = "lt.DATA_EXECUCAO = '" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
            }
            else if (tpfiltrodata == "ontem")
            {
                where = "lt.DATA_EXECUCAO = '" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + "'";
            }
            else if (tpfiltrodata == "semana")
            {
                // DayOfWeek counts Sunday as 0, so ini is this week's Sunday and fim the next
                // Sunday. On a Wednesday (3), ini is 3 days back and fim 4 days ahead, and the
                // condition takes ini inclusive and fim exclusive.
                DateTime ini = DateTime.Now.AddDays(0 - (int)DateTime.Now.DayOfWeek);
                DateTime fim = DateTime.Now.AddDays(7 - (int)DateTime.Now.DayOfWeek);
                where = "lt.DATA_EXECUCAO >= '" + ini.ToString("yyyy-MM-dd") + "' AND lt.DATA_EXECUCAO < '" + fim.ToString("yyyy-MM-dd") + "'";
            }
            else if (tpfiltrodata == "mes")
            {
                where = "lt.DATA_EXECUCAO >= '" + DateTime.Now.ToString("yyyy-MM-01") + "'";
            }
            else
            {
                where = "YEAR(lt.DATA_EXECUCAO) = " + DateTime.Now.Year;
            }

            // diaSemana lists days to leave out, and each entry adds DAYOFWEEK <> n, where MySQL
            // numbers Sunday as 1 through Saturday as 7. Matching ignores case, and any value
            // other than DOM to SEX excludes 7.
            var diasSemama = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("diaSemana"));
            if (diasSemama.Count > 0)
            {
                foreach (var dia in diasSemama)
                {
                    if (dia.ToUpper().Equals("DOM"))
                        where += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 1";
                    else if (dia.ToUpper().Equals("SEG"))
                        where += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 2";
                    else if (dia.ToUpper().Equals("TER"))
                        where += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 3";
                    else if (dia.ToUpper().Equals("QUA"))
                        where += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 4";
                    else if (dia.ToUpper().Equals("QUI"))
                        where += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 5";
                    else if (dia.ToUpper().Equals("SEX"))
                        where += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 6";
                    else
                        where += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 7";

                }
            }

            return where;
        }

        /// <summary>
        /// Loads the distinct vehicle types used in the period and the selected companies for the
        /// first subtype list. It also returns the label for the second list, chosen by report
        /// type.
        /// </summary>
        public Dictionary<string, Object> LoadSubTipo1()
        {
            Dictionary<string, Object> retorno = new Dictionary<string, object>();
            List<SelectListItem> charts = new List<SelectListItem>();
            List<SelectListItem> subTipo1 = new List<SelectListItem>();
            String titleSubTipo2 = String.Empty;

            string where = WhereDataExecucao();

            String empresas = "";
            // Companies come from the "empresas" JSON array. The resulting condition restricts
            // both the line table and the vehicle table to those companies, and is left out when
            // none is selected.
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas")))
            {
                empresas += (string.IsNullOrEmpty(empresas) ? "'" : ", '") + EscaparSql(item) + "'";
            }

            String strwhereEmpresas = "";
            if (!string.IsNullOrEmpty(empresas))
                strwhereEmpresas = " AND lt.CODIGOEMPRESA IN (" + empresas + ") AND v.CODIGOEMPRESA IN (" + empresas + ")";

            // The inner JOIN on veiculos keeps only trips with an arrival vehicle; DISTINCT
            // returns each type once, used as both value and text.
            var elementos = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(@"SELECT DISTINCT v.TIPO_VEICULO AS CODIGO, v.TIPO_VEICULO as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                                            LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                            JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                            WHERE " + where + strwhereEmpresas).ToList();
            foreach (var item in elementos)
            {
                subTipo1.Add(new SelectListItem()
                {
                    Text = item.descricao,
                    Value = item.codigo
                });
            }

            // The label stays empty for report types other than vehicles or lines.
            var tipoRelatorio = filtro.PegarValorCampo("tipo");
            switch (tipoRelatorio)
            {
                case TIPO_RELATORIO_VEICULOS:
                    titleSubTipo2 = "Veículos";
                    break;
                case TIPO_RELATORIO_LINHAS:
                    titleSubTipo2 = "Linhas";
                    break;
            }


            retorno.Add("titleSubtipo2", titleSubTipo2);
            // Sorted by value, not text; the ordering runs only when the enumeration is read.
            retorno.Add("subtipo1", subTipo1.OrderBy(x => x.Value));

            return retorno;
        }

        /// <summary>
        /// Loads the second subtype list: lines or vehicles that appear in the period, the
        /// companies and the vehicle types chosen in the first list. Any other report type gives an
        /// empty list under "subtipo2".
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSubTipo2()
        {
            Dictionary<string, List<SelectListItem>> retorno = new Dictionary<string, List<SelectListItem>>();
            List<SelectListItem> charts = new List<SelectListItem>();

            string where = WhereDataExecucao();

            // Vehicle types here come from the "subtipo" field, not "subtipo1"; an empty selection
            // becomes NULL below, so no option is returned.
            List<String> subTipo = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo"));
            var tipoRelatorio = filtro.PegarValorCampo("tipo");

            String strSubTipo = "";
            String empresas = "";
            String strwhereEmpresas = "";
            foreach (string item in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas")))
            {
                empresas += (string.IsNullOrEmpty(empresas) ? "'" : ", '") + EscaparSql(item) + "'";
            }
            if (!string.IsNullOrEmpty(empresas))
                strwhereEmpresas = " AND lt.CODIGOEMPRESA IN (" + empresas + ") AND v.CODIGOEMPRESA IN (" + empresas + ")";
            foreach (string s in subTipo)
            {
                strSubTipo += (string.IsNullOrEmpty(strSubTipo) ? "'" : ", '") + EscaparSql(s) + "'";
            }
            if (string.IsNullOrEmpty(strSubTipo))
                strSubTipo = "NULL";
            switch (tipoRelatorio)
            {
                case TIPO_RELATORIO_LINHAS:
                    // Line options use the line code as value and the identifier and description
                    // joined with " - " as text.
                    var linhas = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(@"SELECT DISTINCT lt.CODIGO_LINHA AS CODIGO, CONCAT(lt.IDENTIFICADOR_LINHA, ' - ', lt.DESCRICAO_LINHA) as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                                                LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                                JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                                WHERE " + where + strwhereEmpresas + " AND v.TIPO_VEICULO IN (" + strSubTipo + ")").ToList();
                    foreach (var item in linhas)
                    {
                        charts.Add(new SelectListItem()
                        {
                            Text = item.descricao,
                            Value = item.codigo
                        });
                    }
                    break;
                case TIPO_RELATORIO_VEICULOS:
                    // Vehicle options use the vehicle code as value; GetData later matches these
                    // codes with v.CODIGO IN (...).
                    var veiculos = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(@"SELECT DISTINCT v.CODIGO AS CODIGO, CONCAT(v.IDENTIFICADOR, ' - ', v.DESCRICAO) as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                                                LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                                JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                                WHERE " + where + strwhereEmpresas + " AND v.TIPO_VEICULO IN (" + strSubTipo + ")").ToList();
                    foreach (var item in veiculos)
                    {
                        charts.Add(new SelectListItem()
                        {
                            Text = item.descricao,
                            Value = item.codigo
                        });
                    }
                    break;
            }
            // Sorted by value, which is a string, so codes sort as text ("10" before "9"), then
            // materialised with ToList.
            retorno.Add("subtipo2", charts.OrderBy(x => x.Value).ToList());
            return retorno;
        }
    }

}
