/*
 * Builds the multi-line report "by line/vehicle" from linhas_tabelas rows joined to their
 * linhas_terminais entries and to the arrival and departure vehicles, narrowed by the date,
 * vehicle and line values held in the filter. GetData runs the query once and packs the rows two
 * ways into a single-page PagesBaseViewModel: a Grid for on-screen display, and the raw list under
 * the "listMultilinhas" key. GenerateExcel hands that model to Excel, while GeneratePDF reads the
 * raw list back from each page and writes its own HTML table. WhereDataExecucao builds the WHERE
 * text shared by GetData and LoadLinhas, and GetParams fills the vehicle options from the
 * "empresas" filter value.
 */
using Dapper;
using Dashboard.Contexto.Models;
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

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class FCVPorLinhaVeiculoService : Services
    {
        /// <summary>
        /// Used only for raw SQL through Database.SqlQuery; every query result here maps by column
        /// name onto FCVMultilinhasDetalhado or TabelaSelectGenerico.
        /// </summary>
        DbContext context;
        /// <summary>
        /// Read by WhereDataExecucao and GetParams on every call, so the filter's current values
        /// decide each query's result.
        /// </summary>
        IFiltro filtro;
        int totalWidth { get; set; }

        /// <summary>
        /// The concrete Filtro is stored through its IFiltro interface; both dependencies must be
        /// set before any other method runs.
        /// </summary>
        public FCVPorLinhaVeiculoService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Builds the same single-page model as the screen view and lets Excel write the file,
        /// returning the path Excel reports for it.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel data = (IBaseViewModel)GetData(true);
            Excel excel = new Excel(data, "FCVPorLinhaVeiculo", "", true, filtro, (JsonResult)null, true);
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        /// <summary>
        /// Renders each non-empty page's raw row list to an HTML table, then has PDF produce a
        /// landscape document from all tables with the CSS below.
        /// </summary>
        public string GeneratePDF()
        {
            IBaseViewModel data = (IBaseViewModel)GetData(true);
            List<IHtmlString> htmlDocs = new List<IHtmlString>();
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
            // Overwritten on every non-empty page, so the PDF header ends up as the title of the
            // last page that had data.
            string Header = "";
            foreach (IBaseViewModel page in data.getPages())
            {
                // Pages with an empty dados dictionary are skipped, since the casts below need
                // both the "Titulo" and "listMultilinhas" keys.
                if (page.dados.Count > 0)
                {
                    string html = string.Empty;
                    Header = (string)page.dados["Titulo"];
                    // Relies on GetData storing exactly this list type under this key; a different
                    // type here makes the cast throw.
                    List<FCVMultilinhasDetalhado> list = (List<FCVMultilinhasDetalhado>)page.dados["listMultilinhas"];

                    html = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td Align='Center'>Data de Execução</td>
                                        <td Align='Left'>Linha Origem</td>
                                        <td Align='Center'>Veículo Chegada</td>
                                        <td Align='Center'>Chegada Planejada</td>
                                        <td Align='Center'>Chegada Realizada</td>
                                        <td Align='Center'>Veículo Saida</td>
                                        <td Align='Center'>Saída Planejada</td>
                                        <td Align='Center'>Saída Realizada</td>
                                    </tr>";

                    string cssTr = "";
                    foreach (FCVMultilinhasDetalhado item in list)
                    {
                        // Text fields go through HtmlEncode; a null nullable time makes ?.ToString
                        // yield null, and string concatenation turns that into an empty cell.
                        html += @" <tr class='" + cssTr + @"'>
                                        <td Align = 'Center'>" + item.DATA_EXECUCAO.ToString("dd/MM/yyyy") + @"</td>
                                        <td Align = 'Left'>" + HttpUtility.HtmlEncode(item.IDENTIFICADOR_LINHA + " - " + item.DESCRICAO_LINHA) + @"</td>
                                        <td Align = 'Center'>" + HttpUtility.HtmlEncode(item.IDENTIFICADOR) + @"</td>
                                        <td Align = 'Center'>" + item.HORA_PREVISTA_CHEGADA?.ToString("dd/MM/yyyy HH:mm") + @"</td>
                                        <td Align = 'Center'>" + item.HORA_REALIZADA_CHEGADA?.ToString("dd/MM/yyyy HH:mm") + @"</td>
                                        <td Align = 'Center'>" + HttpUtility.HtmlEncode(item.IDENTIFICADOR_SAIDA) + @"</td>
                                        <td Align = 'Center'>" + item.HORA_PREVISTA_SAIDA?.ToString("dd/MM/yyyy HH:mm") + @"</td>
                                        <td Align = 'Center'>" + item.HORA_REALIZADA_SAIDA?.ToString("dd/MM/yyyy HH:mm") + @"</td>
                                    </tr>";
                        // Toggles between an empty class and "trPersonalCinza", so rows 1, 3, 5
                        // are plain and rows 2, 4, 6 are gray.
                        cssTr = string.IsNullOrEmpty(cssTr) ? "trPersonalCinza" : string.Empty;
                    }

                    html += @" </tbody>
                            </table>
                        </div>";
                    htmlDocs.Add(new HtmlString(html));
                }
            }

            PDF pdf = new PDF(htmlDocs);
            pdf.setOrientation("landscape");
            pdf.AddCss(css);
            pdf.setFileName("FCVPorLinhaVeiculo");
            pdf.setHeader(Header);
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Runs the report query, then builds a header row plus one grid row per record, and wraps
        /// the grid in one page flagged as both page 0 and the last page.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> pages = new List<IBaseViewModel>();
            string NomeTitulo = "Multilinha - Por Linha/Veiculo";
            // Passing true adds the line filter, unlike LoadLinhas, which must list every line for
            // the chosen dates.
            string where = this.WhereDataExecucao(true);



            // The LEFT JOINs keep table rows that have no terminal or vehicle match, so vehicle
            // names and times can be null. Any vehicle or line condition added to the WHERE tests
            // ltt columns, which drops those unmatched rows. Rows are sorted by line, then by
            // planned departure.
            List<FCVMultilinhasDetalhado> list = context.Database.SqlQuery<FCVMultilinhasDetalhado>(@"SELECT lt.CODIGO, lt.DATA_EXECUCAO, ltt.IDENTIFICADOR_LINHA, ltt.DESCRICAO_LINHA, ltt.CODIGO_VEICULO_SAIDA, ltt.CODIGO_VEICULO_CHEGADA, 
                                                                                                   v.IDENTIFICADOR, v1.IDENTIFICADOR IDENTIFICADOR_SAIDA, ltt.HORA_PREVISTA_CHEGADA, ltt.HORA_REALIZADA_CHEGADA, ltt.HORA_PREVISTA_SAIDA, 
                                                                                                   ltt.HORA_REALIZADA_SAIDA
                                                                                            FROM linhas_tabelas lt 
                                                                                            LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                            LEFT JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                            LEFT JOIN veiculos v1 ON v1.CODIGO = ltt.CODIGO_VEICULO_SAIDA
                                                                                            WHERE " + where + @" 
                                                                                            ORDER BY ltt.IDENTIFICADOR_LINHA, ltt.HORA_PREVISTA_SAIDA").ToList();

            Grid.Grid grid = new Grid.Grid()
            {
                gridName = "Multilinha - Por Linha/Veiculo",
                CssClass = "tablePersonalBorda"
            };
            grid.addAttributes("width", "100%");

            GridRow gridRow = new GridRow();
            gridRow.CssClass = "trDestaque trPersonalBorda1";
            gridRow.AddCell(new GridTd() { InnerHtml = "Data de Execução", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Linha Origem", Align = "Left" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Veículo Chegada", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Chegada Planejada", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Chegada Realizada", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Veículo Saida", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Saída Planejada", Align = "Center" });
            gridRow.AddCell(new GridTd() { InnerHtml = "Saída Realizada", Align = "Center" });
            grid.addRow(gridRow);

            string css = "";
            foreach (FCVMultilinhasDetalhado item in list)
            {
                GridRow row = new GridRow();
                // The alternating class goes first, so unstriped rows get a leading space before
                // "trPersonalBorda1".
                row.CssClass = css + " trPersonalBorda1";
                row.AddCell(new GridTd() { InnerHtml = item.DATA_EXECUCAO.ToString("dd/MM/yyyy"), Align = "Center" });
                row.AddCell(new GridTd() { InnerHtml = item.IDENTIFICADOR_LINHA + " - " + item.DESCRICAO_LINHA, Align = "Left" });
                // The ?? "" guards cover the nullable columns the LEFT JOINs can leave empty, so
                // the grid never gets a null InnerHtml.
                row.AddCell(new GridTd() { InnerHtml = item.IDENTIFICADOR ?? "", Align = "Center" });
                row.AddCell(new GridTd() { InnerHtml = item.HORA_PREVISTA_CHEGADA?.ToString("dd/MM/yyyy HH:mm") ?? "", Align = "Center" });
                row.AddCell(new GridTd() { InnerHtml = item.HORA_REALIZADA_CHEGADA?.ToString("dd/MM/yyyy HH:mm") ?? "", Align = "Center" });
                row.AddCell(new GridTd() { InnerHtml = item.IDENTIFICADOR_SAIDA ?? "", Align = "Center" });
                row.AddCell(new GridTd() { InnerHtml = item.HORA_PREVISTA_SAIDA?.ToString("dd/MM/yyyy HH:mm") ?? "", Align = "Center" });
                row.AddCell(new GridTd() { InnerHtml = item.HORA_REALIZADA_SAIDA?.ToString("dd/MM/yyyy HH:mm") ?? "", Align = "Center" });
                grid.addRow(row);
                css = string.IsNullOrEmpty(css) ? "trPersonalCinza" : string.Empty;
            }

            IBaseViewModel bodyModel = new BaseViewModel(grid);
            // This key and "listMultilinhas" are what GeneratePDF reads back, so renaming either
            // breaks the PDF export.
            bodyModel.dados.Add("Titulo", NomeTitulo); //Nome do grid
            bodyModel.dados.Add("listMultilinhas", list);

            pages.Add(bodyModel);
            bodyModel.indexPagina = 0;
            bodyModel.ultimaPagina = true;

            // The outer model also gets the title, so the whole report and its single grid carry
            // the same name.
            IBaseViewModel finalModel = new PagesBaseViewModel(pages);
            finalModel.ultimaPagina = true;
            finalModel.dados.Add("Titulo", NomeTitulo); //Nome de todo o relatorio

            return finalModel;
        }

        /// <summary>
        /// Returns SQL condition text built from the filter values; filtraLinhas decides whether
        /// the selected lines narrow the result.
        /// </summary>
        private string WhereDataExecucao(bool filtraLinhas)
        {
            // The fallback compares DATA_EXECUCAO with a far-future literal, so without a date
            // filter the query finds only rows later than that value.
            string where = "lt.DATA_EXECUCAO > '2999-01-01'";

            if (filtro.CampoContemValor("data"))
            {
                string dtIni = filtro.PegarValorCampo("data");
                DateTime data1 = DateTime.Now;
                DateTime data2 = DateTime.Now;
                string dtFim = filtro.PegarValor2Campo("data");
                // A failed TryParse sets the out value to DateTime.MinValue, replacing the
                // DateTime.Now start values.
                DateTime.TryParse(dtIni, out data1);
                DateTime.TryParse(dtFim, out data2);

                where = "lt.DATA_EXECUCAO >= '" + data1.ToString("yyyy-MM-dd 00:00:00") + "' AND lt.DATA_EXECUCAO <= '" + data2.ToString("yyyy-MM-dd 23:59:59") + "'";
            }

            if (filtro.CampoContemValor("veiculos"))
            {
                // The filter value is a JSON array of strings; only entries that parse as long are
                // kept, so ["12","x","40"] yields "12,40".
                List<string> veiculos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("veiculos"));
                string veiculosText = "";
                foreach (string item in veiculos)
                {
                    long codigo;
                    if (!long.TryParse(item, out codigo))
                        continue;
                    veiculosText += (string.IsNullOrEmpty(veiculosText) ? "" : ",") + codigo;
                }
                // If no entry parsed, no vehicle condition is added, and vehicles are not narrowed
                // at all.
                if (!string.IsNullOrEmpty(veiculosText))
                {
                    where += " AND ltt.CODIGO_VEICULO_SAIDA IN (" + veiculosText + ")";
                }
            }

            if (filtraLinhas)
            {
                if (filtro.CampoContemValor("linhas"))
                {
                    List<string> linhas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("linhas"));
                    string linhasText = "";
                    foreach (string item in linhas)
                    {
                        // Null entries become empty strings; backslashes and single quotes are
                        // doubled, so O'B becomes O''B inside the quoted literal.
                        string linha = (item ?? "").Replace("\\", "\\\\").Replace("'", "''");
                        // The first entry opens with a quote and each later one closes the
                        // previous one: "10" then "O'B" build '10', 'O''B, and the step below adds
                        // the final quote.
                        linhasText += (string.IsNullOrEmpty(linhasText) ? "'" : "', '") + linha;
                    }
                    if (!string.IsNullOrEmpty(linhasText))
                    {
                        linhasText += "'";
                        where += " AND ltt.IDENTIFICADOR_LINHA IN (" + linhasText + ")";
                    }
                }
            }

            return where;
        }

        /// <summary>
        /// Returns one dictionary entry, "linhas", whose option values are the IDENTIFICADOR_LINHA
        /// codes that the line filter compares against.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadLinhas()
        {
            Dictionary<string, List<SelectListItem>> result = new Dictionary<string, List<SelectListItem>>();

            string where = this.WhereDataExecucao(false);

            List<SelectListItem> listLinhas = new List<SelectListItem>();
            // DISTINCT on the line code and its "code - description" text gives one option per
            // line in the date range; a table row with no terminal match gives a null code.
            List<TabelaSelectGenerico> list = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT ltt.IDENTIFICADOR_LINHA CODIGO, CONCAT(ltt.IDENTIFICADOR_LINHA, ' - ', ltt.DESCRICAO_LINHA) DESCRICAO
                                                                                      FROM linhas_tabelas lt 
                                                                                      LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                      WHERE " + where + @" 
                                                                                      ORDER BY CODIGO").ToList();
            foreach (TabelaSelectGenerico item in list)
            {
                // Text shows the combined description and Value carries the bare line code.
                listLinhas.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }

            result.Add("linhas", listLinhas);

            return result;
        }

        /// <summary>
        /// Stores the given width less 25, so 1000 is stored as 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = width - 25;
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
        /// Builds the vehicle options for the filter screen, limited to the companies given in the
        /// "empresas" filter value.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel result = new BaseViewModel();

            /*VEICULOS*/
            string empresas = "";
            // "1 = 1" stays when no company code parses, so the query returns every vehicle.
            string where = "1 = 1";
            // Same parse rule as the vehicle filter: a JSON string array whose non-numeric entries
            // are skipped, joined with ", ".
            List<string> listEmpresas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
            foreach (string item in listEmpresas)
            {
                long codigo;
                if (!long.TryParse(item, out codigo))
                    continue;
                empresas += (string.IsNullOrEmpty(empresas) ? "" : ", ") + codigo;
            }
            if (!string.IsNullOrEmpty(empresas))
            {
                where = " CODIGOEMPRESA IN (" + empresas + ")";
            }
            List<SelectListItem> listVeiculos = new List<SelectListItem>();
            // Option values are vehicle CODIGO numbers, the same kind of value WhereDataExecucao
            // matches against CODIGO_VEICULO_SAIDA.
            List<TabelaSelectGenerico> list = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO
                                                                                       FROM veiculos WHERE " + where).ToList();
            foreach (TabelaSelectGenerico item in list)
            {
                listVeiculos.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }

            // The options are placed under "veiculos", the only key this method fills.
            result.dados.Add("veiculos", listVeiculos);

            return result;
        }
    }
}
