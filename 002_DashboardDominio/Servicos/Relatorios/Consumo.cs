/*
 * Builds fuel-consumption reports that compare km/l figures against a line-level average over a
 * chosen period. The detail rows are per vehicle type, per single vehicle or per driver. GetData
 * reads the report kind and the selections from the shared filter and gets a date, weekday and
 * hour condition from WhereDataExecucao. It then runs two aggregate SQL queries through the
 * DbContext (a baseline and a finer detail set), applies the variation and average thresholds to
 * the detail rows, and lays the survivors out as a grouped grid in one page view model.
 * GeneratePDF and GenerateExcel call GetData and turn that page into a file; the PDF path
 * re-renders the two raw lists stored in the page's dados as HTML. GetParams and the three Load
 * methods feed the filter form's option lists. ParametrosIn and SomenteNumeros are the helpers
 * that put selected values into SQL as named parameters and reduce date and hour text to digits
 * and colons.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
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
    /// Report service for the consumption reports. It keeps the DbContext and the filter of one
    /// request. The data methods read tipo, data, hora, diaSemana, the subtipo selections and the
    /// thresholds from that filter each time they run, so those fields must be set before GetData,
    /// the exports or any Load method is called.
    /// </summary>
    public class ConsumoService : Services
    {
        /// <summary>
        /// Context whose Database.SqlQuery runs every raw SQL query of this service; each result is
        /// materialised with ToList at the call.
        /// </summary>
        private DbContext context;
        /// <summary>
        /// Filter of the current request: PegarValorCampo and PegarValor2Campo return a field's
        /// first and second values, and PegarTipoFiltro returns its comparison kind such as
        /// "igual", "entre" or "maior".
        /// </summary>
        private IFiltro filtro;
        /// <summary>
        /// Report kinds matched against the filter's "tipo" field by GetData, GeneratePDF and the
        /// Load methods; the same value is stored under "Tipo" in the page data so the PDF renderer
        /// picks the matching layout.
        /// </summary>
        public const string TIPO_RELATORIO_TIPOS_VEICULOS = "tipo_veiculo";
        public const string TIPO_RELATORIO_VEICULOS = "veiculo";
        public const string TIPO_RELATORIO_LINHAS = "linhas";
        public const string TIPO_RELATORIO_MOTORISTAS = "motoristas";

        /// <summary>
        /// Grouping values offered in the "agrupamento" option lists built by GetParams and
        /// LoadAgrupamento.
        /// </summary>
        public const string TIPO_AGRUPAMENTO_LINHAS_TPVEICULOS = "agp_linhas_tpvei";
        public const string TIPO_AGRUPAMENTO_MOTORISTAS = "agp_mot";
        public const string TIPO_AGRUPAMENTO_LINHAS = "agp_linhas";
        public const string TIPO_AGRUPAMENTO_OPERACOES = "agp_op";

        /// <summary>
        /// Only stores the two references; nothing is queried and no filter field is read until a
        /// data method runs.
        /// </summary>
        public ConsumoService(DbContext context, ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Width set through setTotalWidth, stored with a 25-unit margin already removed.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Renders the report as a PDF and returns the generated file's URL path. It calls
        /// GetData(true), then for each page rebuilds a bordered HTML table from the raw lists in
        /// the page's dados rather than from the grid. It mirrors the grouping, the km/l arithmetic
        /// and the "Indisponível" rules of the matching GetData branch, so a change to one layout
        /// needs the same change in the other.
        /// </summary>
        public string GeneratePDF()
        {
            // GetData returns a PagesBaseViewModel; casting it to IBaseViewModel is what exposes
            // getPages below.
            IBaseViewModel viewModel = (IBaseViewModel)this.GetData(true);
            List<IHtmlString> viewHTML = new List<IHtmlString>();

            // Styles for the tables built below. The table draws only its top and left borders and
            // each cell only its right and bottom ones, which with border-collapse gives a single
            // grid line between neighbouring cells. Cell text is kept at 8px to fit the portrait
            // page.
            string style = @"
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
            // Declared outside the loop so that, once the loop ends, Titulo holds the last page's
            // title, which becomes the PDF header; GetData produces at most one page, so this is
            // that page's title.
            string Titulo = "";
            string Tipo = "";
            foreach (IBaseViewModel view in viewModel.getPages())
            {
                string html = string.Empty;
                // Tipo and Titulo are stored by every branch of GetData; Tipo decides which table
                // layout is written for this page.
                Titulo = (string)view.dados["Titulo"];
                Tipo = (string)view.dados["Tipo"];

                // listConsumoLinha holds the baseline rows per line (per line and vehicle type for
                // the vehicle report). listConsumoTipo holds the detail rows after the threshold
                // pass. Both are the List instances GetData stored.
                var listConsumoLinha = (List<consumoDistancia>)view.dados["listConsumoLinha"];
                var listConsumoTipo = (List<consumoDistancia>)view.dados["listConsumoTipo"];

                // Each page gets its own div and table; the case blocks only append rows, and the
                // closing tags are added after the switch.
                html = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>";
                // There is no default case, so an unrecognised Tipo leaves the table with no rows.
                switch (Tipo)
                {
                    case TIPO_RELATORIO_TIPOS_VEICULOS:

                        // Placeholder start value for the previous vehicle type, so the first row
                        // opens a group unless its type equals this text. Later a header is
                        // written whenever the type differs from the previous row's, so rows of
                        // one type form a single group only when they arrive one after another.
                        string tipoVeiculo = "@@-#-@@";
                        foreach (var itemConsumo in listConsumoTipo)
                        {
                            // The title row spans five cells to match the five data cells written
                            // per item below.
                            if (!tipoVeiculo.Equals(itemConsumo.TipoVeiculo))
                            {
                                html += @"<tr>
                                            <td colspan='5'> Tipo do Veiculo: " + itemConsumo.TipoVeiculo + @"</td>
                                        </tr>
                                        <tr>
                                            <td>Linha </td>
                                            <td Align='Center'>KM percorrido</td>
                                            <td Align='Center'>Consumo médio linha(km/l)</td>
                                            <td Align='Center'>Consumo médio tipo de veículo(km/l) </ td >
                                            <td Align='Center'>Variação (%)</td>
                                        </tr>";
                                // Remembering the type after writing its header keeps later rows
                                // of the same type under it.
                                tipoVeiculo = itemConsumo.TipoVeiculo;
                            }

                            // Baseline for this detail row's line, matched on line code only; the
                            // first match is used.
                            var consumo = listConsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                            // km/l is the distance divided by 1000 (shown as km) over the summed
                            // consumption, with 1 used as divisor when consumption is zero.
                            // Example: Distancia 150000 and Consumo 50 give 150 / 50 = 3.00 km/l.
                            var consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                            // Same formula for the type's aggregate on this line: Distancia 99000
                            // and Consumo 30 give 3.30 km/l.
                            var consumoTipoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);

                            // Variation is the detail km/l relative to the line km/l, in percent:
                            // 3.30 against 3.00 gives (3.30 / 3.00 − 1) × 100 = 10.00 %, and a
                            // zero line value divides by 1. The km column uses the "#,##0.00"
                            // pattern, so large distances get the current culture's group
                            // separator.
                            html += @" <tr>
                                            <td> " + itemConsumo.Identificador + @"</td>
                                            <td Align='Center'>" + (itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + @" km</td>
                                            <td Align='Center'>" + consumoLinha.ToString("0.00") + @" km/l</td>
                                            <td Align='Center'>" + consumoTipoVeiculo.ToString("0.00") + @" km/l</td>
                                            <td Align='Center'>" + (((consumoTipoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f).ToString("0.00") + @" %</td>
                                        </tr>";
                        }

                        break;

                    // Analytic vehicle layout: one header per vehicle type and, inside it, one row
                    // per vehicle on each line, with the line label printed only on the first row
                    // of that line.
                    case TIPO_RELATORIO_VEICULOS:
                        // Reuses the tipoVeiculo variable declared in the first case. All sections
                        // of a C# switch share one scope, so it is reassigned here rather than
                        // declared again.
                        tipoVeiculo = "@@-#-@@";
                        // grpVeiculo holds the Identificador of the current line group, and
                        // identvei holds the label to print on the current row.
                        string grpVeiculo = "";
                        string identvei = "";
                        foreach (var itemConsumo in listConsumoTipo)
                        {
                            if (!tipoVeiculo.Equals(itemConsumo.TipoVeiculo))
                            {
                                html += @"<tr>
                                            <td colspan='6'> Tipo do Veiculo: " + itemConsumo.TipoVeiculo + @"</td>
                                        </tr>
                                        <tr>
                                            <td>Linha</td>
                                            <td>Veículo(Identificador)</td>
                                            <td Align='Center'>KM percorrido</td>
                                            <td Align='Center'>Consumo médio linha(km/l)</td>
                                            <td Align='Center'>Consumo médio veículo(km/l) </ td >
                                            <td Align='Center'>Variação (%)</td>
                                        </tr>";
                                tipoVeiculo = itemConsumo.TipoVeiculo;
                                // Clearing grpVeiculo on a type change makes the first line in the
                                // new type print its label again, even when it is the same line as
                                // just before.
                                grpVeiculo = "";
                            }
                            // When the Identificador differs from the group's, the label is shown
                            // on this row; later rows of the same line leave identvei empty.
                            if (!grpVeiculo.Equals(itemConsumo.Identificador))
                            {
                                grpVeiculo = itemConsumo.Identificador;
                                identvei = itemConsumo.Identificador;
                            }

                            // This match needs both line code and vehicle type, because this
                            // report's baseline is aggregated per line and type.
                            var consumo = listConsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha && x.TipoVeiculo.Equals(itemConsumo.TipoVeiculo)).FirstOrDefault();

                            // Both values stay 0 when no baseline matches; a line value of 0 is
                            // printed as "Indisponível" in the row below.
                            float consumoLinha = 0;
                            float consumoVeiculo = 0;
                            if (consumo != null)
                            {
                                consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                                consumoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                            }

                            // The vehicle km/l and the variation cells read "Indisponível" when
                            // the item's own Consumo is 0; otherwise the variation divides by 1
                            // when the line value is 0.
                            html += @" <tr>
                                            <td> " + identvei + @"</td>
                                            <td> " + itemConsumo.IdentificadorVeiculo + @"</td>
                                            <td Align='Center'>" + (itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + @" km</td>
                                            <td Align='Center'>" + (consumoLinha == 0 ? "Indisponível" : consumoLinha.ToString("0.00") + @" km/l") + @"</td>
                                            <td Align='Center'>" + (itemConsumo.Consumo == 0 ? "Indisponível" : consumoVeiculo.ToString("0.00") + @" km/l") + @"</td>
                                            <td Align='Center'>" + (itemConsumo.Consumo == 0 ? "Indisponível" : (((consumoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f).ToString("0.00") + @" %") + @"</td>
                                        </tr>";
                            // Blanking the label after each row means only the first row of a line
                            // group shows it.
                            identvei = "";
                        }
                        break;

                    // Layout for the lines-by-driver report: grouped by driver, with one row for
                    // each line the driver ran.
                    case TIPO_RELATORIO_LINHAS:
                        string motorista = "@@-#-@@";
                        foreach (var itemConsumo in listConsumoTipo)
                        {
                            // A new driver header is written whenever CodigoMotorista differs from
                            // the previous row's value, starting from the placeholder in
                            // motorista.
                            if (!motorista.Equals(itemConsumo.CodigoMotorista))
                            {
                                html += @"<tr>
                                            <td colspan='5'> Motorista: " + itemConsumo.Motorista + @"</td>
                                        </tr>
                                        <tr>
                                            <td>Linha</td>
                                            <td Align='Center'>KM percorrido</td>
                                            <td Align='Center'>Consumo médio linha(km/l)</td>
                                            <td Align='Center'>Consumo médio motorista(km/l) </ td >
                                            <td Align='Center'>Variação (%)</td>
                                        </tr>";
                                // Saved so the following rows of the same driver are added under
                                // this header.
                                motorista = itemConsumo.CodigoMotorista;
                            }

                            // Line baseline found by line code alone; this report's baseline query
                            // has no driver or vehicle dimension.
                            var consumo = listConsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                            // Cells are built as text so that a missing value can be written as
                            // "Indisponível" instead of a number.
                            string consumoLinha = "";
                            string consumoMotorista = "";
                            string consumoVariacao = "";
                            if (consumo != null)
                            {
                                var consumov2 = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                                var consumoTipoVeiculo = (itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                                consumoLinha = consumov2.ToString("0.00");
                                // A driver with zero summed Consumo would get km/l from a divisor
                                // of 1, so text replaces the number and the variation.
                                if (itemConsumo.Consumo == 0)
                                {
                                    consumoMotorista = "Indisponível";
                                    consumoVariacao = "Indisponível";
                                }
                                else
                                {
                                    consumoMotorista = consumoTipoVeiculo.ToString("0.00");
                                    consumoVariacao = (((consumoTipoVeiculo / (consumov2 == 0 ? 1 : consumov2)) - 1) * 100.0f).ToString("0.00");
                                }
                            }
                            else
                            {
                                // Without a baseline neither the line value nor a variation can be
                                // computed, so only the driver's km/l may still be shown.
                                consumoLinha = "Indisponível";
                                consumoVariacao = "Indisponível";
                                if (itemConsumo.Consumo == 0)
                                {
                                    consumoMotorista = "Indisponível";
                                }
                                else
                                {
                                    var consumoTipoVeiculo = (itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                                    consumoMotorista = consumoTipoVeiculo.ToString("0.00");
                                }
                            }

                            // The km/l and % suffixes are appended to whatever text was chosen
                            // above.
                            html += @" <tr>
                                            <td> " + itemConsumo.Identificador + @"</td>
                                            <td Align='Center'>" + (itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + @" km</td>
                                            <td Align='Center'>" + consumoLinha + @" km/l</td>
                                            <td Align='Center'>" + consumoMotorista + @" km/l</td>
                                            <td Align='Center'>" + consumoVariacao + @" %</td>
                                        </tr>";
                        }

                        break;

                    // Layout for the drivers-by-line report: grouped by line, with one row per
                    // driver on that line.
                    case TIPO_RELATORIO_MOTORISTAS:
                        // −1 as the starting previous line code makes the first row open a group
                        // unless its code is −1. After that, a header is written whenever
                        // CodigoLinha changes between consecutive rows.
                        int linha = -1;
                        foreach (var itemConsumo in listConsumoTipo)
                        {
                            // The title row spans five cells, the number of data cells per row in
                            // this layout.
                            if (linha != itemConsumo.CodigoLinha)
                            {
                                html += @"<tr>
                                            <td colspan='5'> Linha: " + itemConsumo.Identificador + @"</td>
                                        </tr>
                                        <tr>
                                            <td>Motorista</td>
                                            <td Align='Center'>KM percorrido</td>
                                            <td Align='Center'>Consumo médio linha(km/l)</td>
                                            <td Align='Center'>Consumo médio motorista(km/l) </ td >
                                            <td Align='Center'>Variação (%)</td>
                                        </tr>";
                                linha = itemConsumo.CodigoLinha;
                            }

                            // Same baseline lookup and text rules as the lines-by-driver layout,
                            // with the driver's name as the first cell instead of the line label.
                            var consumo = listConsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                            string consumoLinha = "";
                            string consumoMotorista = "";
                            string consumoVariacao = "";
                            if (consumo != null)
                            {
                                // consumov2 is the line's km/l and consumoMotoristav2 the
                                // driver's, both with 1 in place of a zero consumption.
                                var consumov2 = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                                var consumoMotoristav2 = (itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                                consumoLinha = consumov2.ToString("0.00");
                                if (itemConsumo.Consumo == 0)
                                {
                                    consumoMotorista = "Indisponível";
                                    consumoVariacao = "Indisponível";
                                }
                                else
                                {
                                    consumoMotorista = consumoMotoristav2.ToString("0.00");
                                    consumoVariacao = (((consumoMotoristav2 / (consumov2 == 0 ? 1 : consumov2)) - 1) * 100.0f).ToString("0.00");
                                }
                            }
                            else
                            {
                                consumoLinha = "Indisponível";
                                consumoVariacao = "Indisponível";
                                if (itemConsumo.Consumo == 0)
                                {
                                    consumoMotorista = "Indisponível";
                                }
                                else
                                {
                                    consumoMotorista = ((itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo)).ToString("0.00");
                                }
                            }

                            // The first cell is the driver's name, since the rows already sit
                            // under a line header.
                            html += @" <tr>
                                            <td> " + itemConsumo.Motorista + @"</td>
                                            <td Align='Center'>" + (itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + @" km</td>
                                            <td Align='Center'>" + consumoLinha + @" km/l</td>
                                            <td Align='Center'>" + consumoMotorista + @" km/l</td>
                                            <td Align='Center'>" + consumoVariacao + @" %</td>
                                        </tr>";
                        }
                        break;
                }
                // Closes the tags opened before the switch, so every page's HTML is a complete
                // div.
                html += @"     </tbody>
                            </table>
                          </div>";

                // HtmlString marks the markup as already encoded, so the PDF component receives it
                // as raw HTML; there is one entry per page.
                viewHTML.Add(new HtmlString(html));
            }

            // The PDF component is configured before GeneratePdf runs: orientation, the shared
            // CSS, the file name and the header text taken from the last page's title.
            var Pdf = new Dashboard.Dominio.Components.PDF(viewHTML);
            Pdf.setOrientation("portrait");
            Pdf.AddCss(style);
            Pdf.setFileName("ConsumoLinhasTabelas");
            Pdf.setHeader(Titulo);
            Pdf.GeneratePdf();

            // The URL path of the generated file is returned to the caller.
            return Pdf.GetUrlPath();
        }

        /// <summary>
        /// Builds the Excel file from the same GetData(true) result. The view model with its grid
        /// and the filter are handed to the Excel component, which writes the file, and its URL
        /// path is returned.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel viewModel = (IBaseViewModel)this.GetData(true);

            Excel excel = new Excel(viewModel, "ConsumoLinhasTabelas", "", true, filtro, null, true);
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        /// <summary>
        /// Retorno do dados
        /// </summary>
        /// <returns></returns>
        public IViewModel GetData(bool export = false)
        {
            // Builds the report data for the kind in the filter's "tipo" field. Each known kind
            // runs a baseline query and a detail query under the shared date condition, removes
            // detail rows that fail the variation and average thresholds, and lays the rest out as
            // a grouped Grid. That grid is stored together with the raw lists in one BaseViewModel
            // page. The pages are wrapped in a PagesBaseViewModel carrying the report title; an
            // unknown kind yields no pages and an empty title.
            List<IBaseViewModel> listPages = new List<IBaseViewModel>();
            // Report kind; it must equal one of the TIPO_RELATORIO constants for any page to be
            // produced.
            string tipo = filtro.PegarValorCampo("tipo");
            string Title = string.Empty;

            //Monta Filtro de Data
            string WHERE_DT_EXECUCAO = this.WhereDataExecucao();

            // Each case uses its own variable names (listConsumoLinhaT, lconsumoLinha,
            // mlconsumoLinha and so on) because all sections of a switch share a single scope.
            switch (tipo)
            {
                case TIPO_RELATORIO_TIPOS_VEICULOS:

                    // Title stored on the page and on the returned wrapper; GeneratePDF uses it as
                    // the PDF header.
                    Title = "Performance de Consumo dos Tipos de Veículos por Linha (Sintético)";
                    // subtipo3 and subtipo1 arrive as JSON string arrays: here they are the
                    // selected line codes and the selected vehicle types.
                    List<string> listLinhas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo3"));

                    List<string> listTipo = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo1"));

                    // Each query gets its own parameter list, so the @p names that ParametrosIn
                    // writes into that query's text start at @p0 and match exactly the parameters
                    // passed with it.
                    var parametrosLinhaTipo = new List<MySqlParameter>();
                    var parametrosTipo = new List<MySqlParameter>();

                    // Baseline per line, covering all vehicles of the selected lines in the
                    // period. Inside the sums, consumption counts as 0 when distance is null or
                    // negative, and distance counts as 0 when it is null or negative, so a row
                    // with an invalid distance adds to neither total. Rows with null or zero
                    // consumption are excluded in WHERE. The aliases CODIGOLINHA, CONSUMO and
                    // DISTANCIA fill CodigoLinha, Consumo and Distancia of consumoDistancia.
                    List<consumoDistancia> listConsumoLinha = context.Database.SqlQuery<consumoDistancia>(
                                                                                @"SELECT ltt.CODIGO_LINHA CODIGOLINHA, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                WHERE " + WHERE_DT_EXECUCAO + @" 
                                                                                AND ltt.CODIGO_LINHA IN (" + ParametrosIn(listLinhas, parametrosLinhaTipo) + @") 
                                                                                AND ltt.CONSUMO IS NOT NULL 
                                                                                AND ltt.CONSUMO <> 0
                                                                                GROUP BY 1",
                                    parametrosLinhaTipo.ToArray()).ToList();

                    // Detail per vehicle type and line. The two ParametrosIn calls share
                    // parametrosTipo, so the names continue: two lines and three types give "@p0,
                    // @p1" for the lines and "@p2, @p3, @p4" for the types. MAX(CONCAT(...)) picks
                    // one "identifier description" label per group as Identificador.
                    List<consumoDistancia> listConsumoTipo = context.Database.SqlQuery<consumoDistancia>(
                                                                                @"SELECT v.TIPO_VEICULO TIPOVEICULO, ltt.CODIGO_LINHA CODIGOLINHA, MAX(CONCAT(lt.IDENTIFICADOR_LINHA, ' ', lt.DESCRICAO_LINHA)) IDENTIFICADOR, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                WHERE " + WHERE_DT_EXECUCAO + @"
                                                                                  AND ltt.CODIGO_LINHA IN(" + ParametrosIn(listLinhas, parametrosTipo) + @") 
                                                                                  AND v.TIPO_VEICULO IN(" + ParametrosIn(listTipo, parametrosTipo) + @") 
                                                                                  AND ltt.CONSUMO IS NOT NULL 
                                                                                  AND ltt.CONSUMO <> 0
                                                                                GROUP BY 1, 2",
                                    parametrosTipo.ToArray()).ToList();

                    // Threshold pass. The index only advances when the row is kept, because
                    // RemoveAt shifts the next row into position i. The filter values are read and
                    // parsed again on every iteration.
                    for (int i = 0; i < listConsumoTipo.Count; )
                    {
                        // The row this iteration either keeps or removes.
                        var itemConsumo = listConsumoTipo[i];

                        // Baseline for this row's line; the first row with the same line code is
                        // used.
                        var consumo = listConsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                        var consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                        var consumoTipoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                        var variacao = ((consumoTipoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f;

                        float tmpVariacao = 0;
                        // TryParse uses the current culture and leaves the value at 0 when the
                        // text is not a number, so an unparsable threshold acts as 0.
                        float.TryParse(filtro.PegarValorCampo("variacao"), out tmpVariacao);

                        float tmpMedia = 0;

                        float.TryParse(filtro.PegarValorCampo("media"), out tmpMedia);

                        // A row is dropped if it fails either active check; the two checks are
                        // independent and each can set remove.
                        bool remove = false;

                        // The variation check applies only when a variation value was entered.
                        // "maior" keeps rows strictly above the threshold, and any other kind
                        // keeps rows strictly below it. With a threshold of 10 and "maior", a
                        // variation of exactly 10 is removed.
                        if (!filtro.PegarValorCampo("variacao").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("variacao").Equals("maior"))
                            {
                                if (variacao <= tmpVariacao)
                                    remove = true;
                            }
                            else
                            {
                                if (variacao >= tmpVariacao)
                                    remove = true;
                            }
                        }

                        // Same rule on the type's average km/l against the "media" threshold: with
                        // "maior" and 3, a row at 3.00 is removed and one at 3.10 is kept.
                        if (!filtro.PegarValorCampo("media").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("media").Equals("maior"))
                            {
                                if (consumoTipoVeiculo <= tmpMedia)
                                    remove = true;
                            }
                            else
                            {
                                if (consumoTipoVeiculo >= tmpMedia)
                                    remove = true;
                            }
                        }

                        if (remove)
                            listConsumoTipo.RemoveAt(i);
                        else
                            i++;
                    }

                    // Grid the page view model renders; CssClass and the width attribute style the
                    // on-screen table.
                    Grid.Grid consumoPorTipoVeiculos = new Grid.Grid()
                    {
                        gridName = "Consumo por Tipo de Veiculo",
                        CssClass = "tablePersonalBorda"
                    };

                    consumoPorTipoVeiculos.addAttributes("width", "100%");
                    // Placeholder previous type, as in the PDF layout. A title row spanning five
                    // cells and a column-heading row are added each time the vehicle type changes
                    // between consecutive rows.
                    var tipoVeiculo = "@@-#-@@";
                    foreach (var itemConsumo in listConsumoTipo)
                    {
                        if (!tipoVeiculo.Equals(itemConsumo.TipoVeiculo))
                        {
                            // trDestaque and tdTitulo style the group title row; trDestaque1 and
                            // tdTitulo1 style the column-heading row beneath it.
                            GridRow gridRow = new GridRow();
                            gridRow.CssClass = "trDestaque";
                            gridRow.AddCell(new GridTd()
                            {
                                InnerHtml = "Tipo do Veiculo: " + itemConsumo.TipoVeiculo,
                                Align = "Left",
                                ColSpan = 5,
                                CssClass = "tdTitulo"
                            });
                            // The title row is added before the heading row, so each group reads
                            // title, headings, data.
                            consumoPorTipoVeiculos.addRow(gridRow);
                            GridRow gridRowDestaque = new GridRow();
                            gridRowDestaque.CssClass = "trDestaque1";
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Linha",
                                Align = "Left",
                                CssClass = "tdTitulo1"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "KM percorrido",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio linha(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio tipo de veículo(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Variação (%)",
                                Align = "Center"
                            });
                            consumoPorTipoVeiculos.addRow(gridRowDestaque);
                            // Set after the headers so the next row of the same type adds no new
                            // header.
                            tipoVeiculo = itemConsumo.TipoVeiculo;
                        }

                        // The line baseline is looked up again here; the filter pass computed it
                        // too but did not keep it.
                        var consumo = listConsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                        // Same km/l arithmetic as the filter pass: Distancia / 1000 over Consumo,
                        // with 1 in place of a zero divisor.
                        var consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                        var consumoTipoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);

                        // Five data cells per row, matching the five headings: line label, km,
                        // line km/l, type km/l and variation.
                        GridRow gridrow = new GridRow();
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = itemConsumo.Identificador,
                            Align = "Left"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = ((itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + " km"),
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoLinha.ToString("0.00") + " km/l",
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoTipoVeiculo.ToString("0.00") + " km/l",
                            Align = "Center"
                        });
                        // Variation cell: 10.00 % when the type runs 3.30 km/l on a line averaging
                        // 3.00.
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = (((consumoTipoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f).ToString("0.00") + " %",
                            Align = "Center"
                        });
                        consumoPorTipoVeiculos.addRow(gridrow);
                    }
                    // The grid becomes the page content; the raw lists go into dados so
                    // GeneratePDF can rebuild the table without the grid.
                    BaseViewModel viewModel = new BaseViewModel(consumoPorTipoVeiculos);

                    // These four keys are what GeneratePDF reads back, so renaming one here
                    // requires the same change there.
                    viewModel.dados.Add("Tipo", tipo);
                    viewModel.dados.Add("Titulo", Title);
                    viewModel.dados.Add("listConsumoLinha", listConsumoLinha);
                    viewModel.dados.Add("listConsumoTipo", listConsumoTipo);

                    listPages.Add(viewModel);

                    // Each report is a single page: index 0 and marked as the last.
                    viewModel.indexPagina = 0;
                    viewModel.ultimaPagina = true;

                    break;

                // Analytic vehicle report: the baseline is per line and vehicle type, and the
                // detail is per line, type and single vehicle.
                case TIPO_RELATORIO_VEICULOS:

                    Title = "Performance de Consumo dos Tipos de Veículos por Linha (Analítico)";
                    // subtipo3 and subtipo1 again carry line codes and vehicle types.
                    List<string> listLinhasVeiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo3"));

                    List<string> listTipoVeiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo1"));

                    List<string> subtipo2 = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo2"));

                    var parametrosLinhaT = new List<MySqlParameter>();
                    var parametrosVeiculo = new List<MySqlParameter>();

                    // Baseline grouped by type and line, so each vehicle is compared against the
                    // average of its own type on its line rather than against all vehicles of the
                    // line.
                    var listConsumoLinhaT = context.Database.SqlQuery<consumoDistancia>(
                                                                @"SELECT v.TIPO_VEICULO TIPOVEICULO, ltt.CODIGO_LINHA CODIGOLINHA, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                WHERE " + WHERE_DT_EXECUCAO + @" 
                                                                AND ltt.CODIGO_LINHA IN (" + ParametrosIn(listLinhasVeiculos, parametrosLinhaT) + @") 
                                                                AND v.TIPO_VEICULO IN (" + ParametrosIn(listTipoVeiculos, parametrosLinhaT) + @") 
                                                                AND ltt.CONSUMO IS NOT NULL 
                                                                AND ltt.CONSUMO <> 0
                                                                GROUP BY 1, 2",
                                                                parametrosLinhaT.ToArray()).ToList();

                    // Detail per type, line and vehicle code (CODIGO_VEICULO_CHEGADA).
                    // IDENTIFICADORVEICULO is the vehicle's identifier and IDENTIFICADOR the line
                    // label. The two IN lists number their parameters in one shared sequence, as
                    // in the other detail queries.
                    var listConsumoVeiculo = context.Database.SqlQuery<consumoDistancia>(
                                                                @"SELECT v.TIPO_VEICULO TIPOVEICULO, ltt.CODIGO_LINHA CODIGOLINHA, ltt.CODIGO_VEICULO_CHEGADA CODIGOVEICULO, MAX(CONCAT(lt.IDENTIFICADOR_LINHA, ' ', lt.DESCRICAO_LINHA)) IDENTIFICADOR, max(v.IDENTIFICADOR) IDENTIFICADORVEICULO, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                WHERE " + WHERE_DT_EXECUCAO + @" 
                                                                AND ltt.CODIGO_LINHA IN (" + ParametrosIn(listLinhasVeiculos, parametrosVeiculo) + @") 
                                                                AND v.TIPO_VEICULO IN (" + ParametrosIn(listTipoVeiculos, parametrosVeiculo) + @") 
                                                                AND ltt.CONSUMO IS NOT NULL 
                                                                AND ltt.CONSUMO <> 0
                                                                GROUP BY 1, 2, 3",
                                    parametrosVeiculo.ToArray()).ToList();

                    for (int i = 0; i < listConsumoVeiculo.Count; )
                    {
                        var itemConsumo = listConsumoVeiculo[i];

                        // Matches on line code and type; when no row matches, both km/l values
                        // stay 0.
                        var consumo = listConsumoLinhaT.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha && x.TipoVeiculo.Equals(itemConsumo.TipoVeiculo)).FirstOrDefault();

                        // Defaults used when no baseline row exists for this line and type.
                        float consumoLinha = 0;
                        float consumoVeiculo = 0;
                        if (consumo != null)
                        {
                            consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                            consumoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                        }

                        // Without a baseline both values are 0, so the variation becomes (0 / 1 −
                        // 1) × 100 = −100. A "maior" threshold at or above −100 therefore removes
                        // such rows, and any other kind with a threshold above −100 keeps them.
                        var variacao = ((consumoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f;

                        float tmpVariacao = 0;
                        float.TryParse(filtro.PegarValorCampo("variacao"), out tmpVariacao);

                        float tmpMedia = 0;

                        float.TryParse(filtro.PegarValorCampo("media"), out tmpMedia);

                        bool remove = false;

                        // The variation and average thresholds behave as in the vehicle-type
                        // report: "maior" keeps strictly greater values, and any other kind keeps
                        // strictly smaller ones.
                        if (!filtro.PegarValorCampo("variacao").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("variacao").Equals("maior"))
                            {
                                if (variacao <= tmpVariacao)
                                    remove = true;
                            }
                            else
                            {
                                if (variacao >= tmpVariacao)
                                    remove = true;
                            }
                        }

                        if (!filtro.PegarValorCampo("media").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("media").Equals("maior"))
                            {
                                // The average check compares the vehicle's km/l, which is 0 when
                                // no baseline matched.
                                if (consumoVeiculo <= tmpMedia)
                                    remove = true;
                            }
                            else
                            {
                                if (consumoVeiculo >= tmpMedia)
                                    remove = true;
                            }
                        }

                        if (remove)
                            listConsumoVeiculo.RemoveAt(i);
                        else
                            i++;
                    }

                    // Six columns in this grid: line label, vehicle identifier, km, line km/l,
                    // vehicle km/l and variation.
                    Grid.Grid consumoPorTipoVeiculosA = new Grid.Grid()
                    {
                        gridName = "Consumo por Tipo de Veiculo",
                        CssClass = "tablePersonalBorda"
                    };

                    consumoPorTipoVeiculosA.addAttributes("width", "100%");
                    var tipoVeiculoA = "@@-#-@@";
                    // grpVeiculo tracks the current line label within a type, and identvei holds
                    // the label to print on the current row.
                    var grpVeiculo = "";
                    var identvei = "";
                    foreach (var itemConsumo in listConsumoVeiculo)
                    {
                        if (!tipoVeiculoA.Equals(itemConsumo.TipoVeiculo))
                        {
                            GridRow gridRow = new GridRow();
                            gridRow.CssClass = "trDestaque";
                            gridRow.AddCell(new GridTd()
                            {
                                InnerHtml = "Tipo do Veiculo: " + itemConsumo.TipoVeiculo,
                                Align = "Left",
                                ColSpan = 6,
                                CssClass = "tdTitulo"
                            });
                            consumoPorTipoVeiculosA.addRow(gridRow);
                            GridRow gridRowDestaque = new GridRow();
                            gridRowDestaque.CssClass = "trDestaque1";
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Linha",
                                Align = "Left",
                                CssClass = "tdTitulo1"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Veiculo(identificador)",
                                Align = "Left"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "KM percorrido",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio linha(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio veículo(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Variação (%)",
                                Align = "Center"
                            });
                            consumoPorTipoVeiculosA.addRow(gridRowDestaque);
                            tipoVeiculoA = itemConsumo.TipoVeiculo;
                            // Reset on a type change so the first line of the new type prints its
                            // label again.
                            grpVeiculo = "";
                        }
                        // On the first row of a new line label within the type, the label is shown
                        // on this row.
                        if (!grpVeiculo.Equals(itemConsumo.Identificador))
                        {
                            grpVeiculo = itemConsumo.Identificador;
                            identvei = itemConsumo.Identificador;
                        }

                        // Looked up again for display, with the same line-and-type match as the
                        // filter pass.
                        var consumo = listConsumoLinhaT.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha && x.TipoVeiculo.Equals(itemConsumo.TipoVeiculo)).FirstOrDefault();

                        float consumoLinha = 0;
                        float consumoVeiculo = 0;
                        if (consumo != null)
                        {
                            consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                            consumoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                        }

                        // trDestaque2 styles every data row of this grid.
                        GridRow gridrow = new GridRow();
                        gridrow.CssClass = "trDestaque2";
                        // The tdTitulo2 class is applied only when the row carries a line label,
                        // which marks the first row of each line group.
                        if (string.IsNullOrEmpty(identvei))
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = identvei,
                                Align = "Left"
                            });
                        else
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = identvei,
                                Align = "Left",
                                CssClass = "tdTitulo2"
                            });
                        // Vehicle identifier column, filled on every row.
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = itemConsumo.IdentificadorVeiculo,
                            Align = "Left"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = ((itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + " km"),
                            Align = "Center"
                        });
                        // A line km/l of 0 (no baseline, or a baseline with zero distance) is
                        // shown as "Indisponível".
                        if (consumoLinha == 0)
                        {
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = "Indisponível",
                                Align = "Center"
                            });
                        }
                        else
                        {
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = consumoLinha.ToString("0.00") + " km/l",
                                Align = "Center"
                            });
                        }

                        // When the vehicle's own Consumo is 0, both the vehicle km/l cell and the
                        // variation cell read "Indisponível", so the row still has six cells.
                        if (itemConsumo.Consumo == 0)
                        {
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = "Indisponível",
                                Align = "Center"
                            });
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = "Indisponível",
                                Align = "Center"
                            });
                        }
                        else
                        {
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = consumoVeiculo.ToString("0.00") + " km/l",
                                Align = "Center"
                            });
                            // Variation of the vehicle against its type's line average: 2.85 km/l
                            // against 3.00 gives −5.00 %.
                            gridrow.AddCell(new GridTd()
                            {
                                InnerHtml = (((consumoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f).ToString("0.00") + " %",
                                Align = "Center"
                            });
                        }
                        consumoPorTipoVeiculosA.addRow(gridrow);
                        // Cleared after the row, so the following rows of the same line leave the
                        // first cell empty.
                        identvei = "";
                    }
                    // Stored like the other reports, with the per-type baseline under
                    // listConsumoLinha and the vehicle rows under listConsumoTipo.
                    BaseViewModel viewModelA = new BaseViewModel(consumoPorTipoVeiculosA);

                    viewModelA.dados.Add("Tipo", tipo);
                    viewModelA.dados.Add("Titulo", Title);
                    viewModelA.dados.Add("listConsumoLinha", listConsumoLinhaT);
                    viewModelA.dados.Add("listConsumoTipo", listConsumoVeiculo);

                    listPages.Add(viewModelA);

                    viewModelA.indexPagina = 0;
                    viewModelA.ultimaPagina = true;

                    break;

                // Lines-by-driver report.
                case TIPO_RELATORIO_LINHAS:

                    Title = "Performance de Consumo das Linhas por Motorista";
                    // subtipo3 carries line codes and subtipo1 carries driver codes, which are
                    // matched against m.CODIGO.
                    List<string> subtipo3 = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo3"));
                    List<string> subtipo1 = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo1"));

                    var parametrosLinhaL = new List<MySqlParameter>();
                    var parametrosConsumo = new List<MySqlParameter>();

                    // Baseline per line without joining vehicles or drivers, so it covers every
                    // row of the line in the period.
                    var lconsumoLinha = context.Database.SqlQuery<consumoDistancia>(
                                                                @"SELECT ltt.CODIGO_LINHA CODIGOLINHA, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                WHERE " + WHERE_DT_EXECUCAO + @" 
                                                                AND ltt.CODIGO_LINHA IN (" + ParametrosIn(subtipo3, parametrosLinhaL) + @") 
                                                                AND ltt.CONSUMO IS NOT NULL 
                                                                AND ltt.CONSUMO <> 0
                                                                GROUP BY 1",
                                                                parametrosLinhaL.ToArray()).ToList();

                    // Detail per driver and line, joining drivers on ltt.IDENTIFICADOR_MOTORISTA;
                    // MOTORISTA is the driver's name and IDENTIFICADOR the line label.
                    var listConsumo = context.Database.SqlQuery<consumoDistancia>(
                                                                @"SELECT m.CODIGO CODIGOMOTORISTA, ltt.CODIGO_LINHA CODIGOLINHA, MAX(m.NOME) MOTORISTA, MAX(CONCAT(lt.IDENTIFICADOR_LINHA, ' ', lt.DESCRICAO_LINHA)) IDENTIFICADOR, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                JOIN motoristas m ON m.CODIGO = ltt.IDENTIFICADOR_MOTORISTA
                                                                WHERE " + WHERE_DT_EXECUCAO + @"
                                                                  AND ltt.CODIGO_LINHA IN(" + ParametrosIn(subtipo3, parametrosConsumo) + @") 
                                                                  AND m.CODIGO IN(" + ParametrosIn(subtipo1, parametrosConsumo) + @")
                                                                  AND ltt.CONSUMO IS NOT NULL 
                                                                  AND ltt.CONSUMO <> 0
                                                                GROUP BY 1, 2",
                                    parametrosConsumo.ToArray()).ToList();

                    // The loop condition also requires a variation value. When none was entered,
                    // the whole pass, including the average check, is skipped and no rows are
                    // removed.
                    for (int i = 0; i < listConsumo.Count && !filtro.PegarValorCampo("variacao").Equals(""); )
                    {
                        var itemConsumo = listConsumo[i];

                        // Baseline row found by line code, first match.
                        var consumo = lconsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                        float consumoLinha = 0;
                        float consumoVeiculo = 0;
                        if (consumo != null)
                        {
                            consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                            // consumoVeiculo here is the driver's km/l on the line; both values
                            // stay 0 without a baseline.
                            consumoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                        }

                        // Driver variation against the line; without a baseline it is −100,
                        // because both values stay 0.
                        var variacao = ((consumoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f;

                        float tmpVariacao = 0;
                        float.TryParse(filtro.PegarValorCampo("variacao"), out tmpVariacao);

                        float tmpMedia = 0;

                        float.TryParse(filtro.PegarValorCampo("media"), out tmpMedia);

                        bool remove = false;

                        if (!filtro.PegarValorCampo("variacao").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("variacao").Equals("maior"))
                            {
                                if (variacao <= tmpVariacao)
                                    remove = true;
                            }
                            else
                            {
                                if (variacao >= tmpVariacao)
                                    remove = true;
                            }
                        }

                        if (!filtro.PegarValorCampo("media").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("media").Equals("maior"))
                            {
                                if (consumoVeiculo <= tmpMedia)
                                    remove = true;
                            }
                            else
                            {
                                if (consumoVeiculo >= tmpMedia)
                                    remove = true;
                            }
                        }

                        if (remove)
                            listConsumo.RemoveAt(i);
                        else
                            i++;
                    }

                    // Grid for this report; header rows are added whenever the driver code changes
                    // between consecutive rows.
                    Grid.Grid consumoPorLinha = new Grid.Grid()
                    {
                        gridName = "Consumo por Tipo de Veiculo",
                        CssClass = "tablePersonalBorda"
                    };

                    consumoPorLinha.addAttributes("width", "100%");
                    // Placeholder previous driver code, so the first row opens a group.
                    var mot = "@@-#-@@";
                    foreach (var itemConsumo in listConsumo)
                    {
                        if (!mot.Equals(itemConsumo.CodigoMotorista))
                        {
                            GridRow gridRow = new GridRow();
                            gridRow.CssClass = "trDestaque";
                            gridRow.AddCell(new GridTd()
                            {
                                InnerHtml = "Motorista: " + itemConsumo.Motorista,
                                Align = "Left",
                                ColSpan = 6,
                                CssClass = "tdTitulo"
                            });
                            consumoPorLinha.addRow(gridRow);
                            GridRow gridRowDestaque = new GridRow();
                            gridRowDestaque.CssClass = "trDestaque1";
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Linha",
                                Align = "Left",
                                CssClass = "tdTitulo1"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "KM percorrido",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio linha(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio motorista(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Variação (%)",
                                Align = "Center"
                            });
                            consumoPorLinha.addRow(gridRowDestaque);
                            // Saved after the header rows so the rest of this driver's rows attach
                            // to them.
                            mot = itemConsumo.CodigoMotorista;
                        }

                        // Display values are text so that missing ones can read "Indisponível";
                        // the rules match the PDF layout for this report.
                        var consumo = lconsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                        string consumoLinha = "";
                        string consumoMotorista = "";
                        string consumoVariacao = "";
                        if (consumo != null)
                        {
                            var consumov2 = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                            var consumoTipoVeiculo = (itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                            consumoLinha = consumov2.ToString("0.00");
                            if (itemConsumo.Consumo == 0)
                            {
                                consumoMotorista = "Indisponível";
                                consumoVariacao = "Indisponível";
                            }
                            else
                            {
                                consumoMotorista = consumoTipoVeiculo.ToString("0.00");
                                consumoVariacao = (((consumoTipoVeiculo / (consumov2 == 0 ? 1 : consumov2)) - 1) * 100.0f).ToString("0.00");
                            }
                        }
                        else
                        {
                            consumoLinha = "Indisponível";
                            consumoVariacao = "Indisponível";
                            if (itemConsumo.Consumo == 0)
                            {
                                consumoMotorista = "Indisponível";
                            }
                            else
                            {
                                var consumoTipoVeiculo = (itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                                consumoMotorista = consumoTipoVeiculo.ToString("0.00");
                            }
                        }

                        // Five data cells: line label, km, line km/l, driver km/l and variation,
                        // each with its unit suffix.
                        GridRow gridrow = new GridRow();
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = itemConsumo.Identificador,
                            Align = "Left"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = ((itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + " km"),
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoLinha + " km/l",
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoMotorista + " km/l",
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoVariacao + " %",
                            Align = "Center"
                        });
                        consumoPorLinha.addRow(gridrow);
                    }
                    // Stored under the same keys as the other reports so GeneratePDF can read it.
                    BaseViewModel viewModelL = new BaseViewModel(consumoPorLinha);
                    viewModelL.dados.Add("Tipo", tipo);
                    viewModelL.dados.Add("Titulo", Title);
                    // The line baseline goes under listConsumoLinha and the driver rows under
                    // listConsumoTipo, where GeneratePDF expects them.
                    viewModelL.dados.Add("listConsumoLinha", lconsumoLinha);
                    viewModelL.dados.Add("listConsumoTipo", listConsumo);

                    listPages.Add(viewModelL);

                    viewModelL.indexPagina = 0;
                    viewModelL.ultimaPagina = true;

                    break;

                // Drivers-by-line report: same selections and queries as the lines-by-driver
                // report, grouped by line instead of by driver.
                case TIPO_RELATORIO_MOTORISTAS:
                    Title = "Performance de Consumo dos Motoristas por Linha";
                    // Line codes and driver codes, read as JSON arrays as in the other driver
                    // report.
                    List<string> subtipo3Motorista = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo3"));
                    List<string> subtipo1Motorista = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo1"));

                    var parametrosLinhaM = new List<MySqlParameter>();
                    var parametrosMotorista = new List<MySqlParameter>();

                    // Per-line baseline, the same shape as in the lines-by-driver report.
                    var mlconsumoLinha = context.Database.SqlQuery<consumoDistancia>(
                                                                @"SELECT ltt.CODIGO_LINHA CODIGOLINHA, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                WHERE " + WHERE_DT_EXECUCAO + @" 
                                                                AND ltt.CODIGO_LINHA IN (" + ParametrosIn(subtipo3Motorista, parametrosLinhaM) + @") 
                                                                AND ltt.CONSUMO IS NOT NULL 
                                                                AND ltt.CONSUMO <> 0
                                                                GROUP BY 1",
                                                                parametrosLinhaM.ToArray()).ToList();

                    // Detail per line and driver. The column order differs from the
                    // lines-by-driver query, which has no effect since SqlQuery maps columns to
                    // properties by name.
                    var mconsumoTipo = context.Database.SqlQuery<consumoDistancia>(
                                                                @"SELECT ltt.CODIGO_LINHA CODIGOLINHA, m.CODIGO CODIGOMOTORISTA, MAX(m.NOME) MOTORISTA, MAX(CONCAT(lt.IDENTIFICADOR_LINHA, ' ', lt.DESCRICAO_LINHA)) IDENTIFICADOR, sum(IF(ltt.CONSUMO IS NULL OR ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.CONSUMO)) CONSUMO, SUM(IF(ltt.DISTANCIA_PERCORRIDA IS NULL OR ltt.DISTANCIA_PERCORRIDA < 0, 0, ltt.DISTANCIA_PERCORRIDA)) DISTANCIA
                                                                FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                JOIN motoristas m ON m.CODIGO = ltt.IDENTIFICADOR_MOTORISTA
                                                                WHERE " + WHERE_DT_EXECUCAO + @"
                                                                  AND ltt.CODIGO_LINHA IN(" + ParametrosIn(subtipo3Motorista, parametrosMotorista) + @") 
                                                                  AND m.CODIGO IN(" + ParametrosIn(subtipo1Motorista, parametrosMotorista) + @")
                                                                  AND ltt.CONSUMO IS NOT NULL 
                                                                  AND ltt.CONSUMO <> 0
                                                                GROUP BY 1, 2",
                                    parametrosMotorista.ToArray()).ToList();

                    // As in the lines-by-driver report, the threshold pass runs only when a
                    // variation value was entered.
                    for (int i = 0; i < mconsumoTipo.Count && !filtro.PegarValorCampo("variacao").Equals(""); )
                    {

                        var itemConsumo = mconsumoTipo[i];

                        var consumo = mlconsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                        float consumoLinha = 0;
                        float consumoVeiculo = 0;
                        if (consumo != null)
                        {
                            consumoLinha = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                            consumoVeiculo = itemConsumo.Distancia / 1000.0f / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                        }

                        // Driver's km/l relative to the line's, in percent.
                        var variacao = ((consumoVeiculo / (consumoLinha == 0 ? 1 : consumoLinha)) - 1) * 100.0f;

                        float tmpVariacao = 0;
                        float.TryParse(filtro.PegarValorCampo("variacao"), out tmpVariacao);

                        float tmpMedia = 0;

                        float.TryParse(filtro.PegarValorCampo("media"), out tmpMedia);

                        bool remove = false;

                        if (!filtro.PegarValorCampo("variacao").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("variacao").Equals("maior"))
                            {
                                if (variacao <= tmpVariacao)
                                    remove = true;
                            }
                            else
                            {
                                if (variacao >= tmpVariacao)
                                    remove = true;
                            }
                        }

                        if (!filtro.PegarValorCampo("media").Equals(""))
                        {
                            if (filtro.PegarTipoFiltro("media").Equals("maior"))
                            {
                                if (consumoVeiculo <= tmpMedia)
                                    remove = true;
                            }
                            else
                            {
                                if (consumoVeiculo >= tmpMedia)
                                    remove = true;
                            }
                        }

                        if (remove)
                            mconsumoTipo.RemoveAt(i);
                        else
                            i++;
                    }

                    Grid.Grid consumoPorMotorista = new Grid.Grid()
                    {
                        gridName = "Consumo por Tipo de Veiculo",
                        CssClass = "tablePersonalBorda"
                    };

                    consumoPorMotorista.addAttributes("width", "100%");
                    // −1 as the starting line code, so the first row opens a group; CodigoLinha is
                    // compared as a number here.
                    var linhaAtual = -1;
                    foreach (var itemConsumo in mconsumoTipo)
                    {
                        // A title row with the line label and a column-heading row are added each
                        // time the line changes.
                        if (linhaAtual != itemConsumo.CodigoLinha)
                        {
                            GridRow gridRow = new GridRow();
                            gridRow.CssClass = "trDestaque";
                            gridRow.AddCell(new GridTd()
                            {
                                InnerHtml = "Linha: " + itemConsumo.Identificador,
                                Align = "Left",
                                ColSpan = 6,
                                CssClass = "tdTitulo"
                            });
                            consumoPorMotorista.addRow(gridRow);
                            GridRow gridRowDestaque = new GridRow();
                            gridRowDestaque.CssClass = "trDestaque1";
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Motorista",
                                Align = "Left",
                                CssClass = "tdTitulo1"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "KM percorrido",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio linha(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Consumo médio motorista(km/l)",
                                Align = "Center"
                            });
                            gridRowDestaque.AddCell(new GridTd()
                            {
                                InnerHtml = "Variação (%)",
                                Align = "Center"
                            });
                            consumoPorMotorista.addRow(gridRowDestaque);
                            // Saved after the headers so the following rows of the same line
                            // attach to this group.
                            linhaAtual = itemConsumo.CodigoLinha;
                        }

                        // Same text rules as the other driver report, with the driver's name in
                        // the first cell.
                        var consumo = mlconsumoLinha.Where(x => x.CodigoLinha == itemConsumo.CodigoLinha).FirstOrDefault();

                        string consumoLinha = "";
                        string consumoMotorista = "";
                        string consumoVariacao = "";
                        if (consumo != null)
                        {
                            var consumov2 = consumo.Distancia / 1000.0f / (consumo.Consumo == 0 ? 1 : consumo.Consumo);
                            var consumoMotoristav2 = (itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo);
                            consumoLinha = consumov2.ToString("0.00");
                            if (itemConsumo.Consumo == 0)
                            {
                                consumoMotorista = "Indisponível";
                                consumoVariacao = "Indisponível";
                            }
                            else
                            {
                                consumoMotorista = consumoMotoristav2.ToString("0.00");
                                // Example: a driver at 3.15 km/l on a line averaging 3.00 gives
                                // 5.00 %.
                                consumoVariacao = (((consumoMotoristav2 / (consumov2 == 0 ? 1 : consumov2)) - 1) * 100.0f).ToString("0.00");
                            }
                        }
                        else
                        {
                            // No baseline for the line: only the driver's own km/l can still be
                            // printed.
                            consumoLinha = "Indisponível";
                            consumoVariacao = "Indisponível";
                            if (itemConsumo.Consumo == 0)
                            {
                                consumoMotorista = "Indisponível";
                            }
                            else
                            {
                                consumoMotorista = ((itemConsumo.Distancia / 1000.0f) / (itemConsumo.Consumo == 0 ? 1 : itemConsumo.Consumo)).ToString("0.00");
                            }
                        }

                        GridRow gridrow = new GridRow();
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = itemConsumo.Motorista,
                            Align = "Left"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = ((itemConsumo.Distancia / 1000.0f).ToString("#,##0.00") + " km"),
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoLinha + " km/l",
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoMotorista + " km/l",
                            Align = "Center"
                        });
                        gridrow.AddCell(new GridTd()
                        {
                            InnerHtml = consumoVariacao + " %",
                            Align = "Center"
                        });
                        consumoPorMotorista.addRow(gridrow);
                    }
                    // Page stored under the shared keys; the TIPO_RELATORIO_MOTORISTAS case of
                    // GeneratePDF reads it.
                    BaseViewModel viewModelMt = new BaseViewModel(consumoPorMotorista);

                    viewModelMt.dados.Add("Tipo", tipo);
                    viewModelMt.dados.Add("Titulo", Title);
                    viewModelMt.dados.Add("listConsumoLinha", mlconsumoLinha);
                    viewModelMt.dados.Add("listConsumoTipo", mconsumoTipo);

                    listPages.Add(viewModelMt);

                    viewModelMt.indexPagina = 0;
                    viewModelMt.ultimaPagina = true;

                    break;
            }

            // Wrapper holding the pages; its own dados carries only the title, and ultimaPagina
            // marks the set as complete.
            return new PagesBaseViewModel(listPages)
            {
                ultimaPagina = true,
                dados = {
                    { "Titulo", Title }
                }
            };
        }

        /// <summary>
        /// Stores the given width minus 25, so 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = (width - 25);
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
        /// Default option lists for the report's filter form, built without querying. The subtipo
        /// lists start empty and are filled later by LoadAgrupamento, LoadSubTipoVeiculos and
        /// LoadSubTipo.
        /// </summary>
        public IViewModel GetParams()
        {
            BaseViewModel bvm = new BaseViewModel();

            // Only one grouping is offered by default; LoadAgrupamento returns the grouping that
            // fits the chosen report kind.
            var agrupamento = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Text = "Linhas e tipos de veiculos",
                    Value = TIPO_AGRUPAMENTO_LINHAS_TPVEICULOS
                }
            };

            bvm.dados.Add("agrupamento", agrupamento);

            // Values match the branches of WhereDataExecucao, with "mes" preselected. "ano" has no
            // branch of its own and is served by the final else, which filters on the current
            // year.
            var tpFiltroDt = new List<SelectListItem>()
            {
                new SelectListItem(){ Text = "Igual", Value = "igual" },
                new SelectListItem(){ Text = "Entre", Value = "entre" },

                new SelectListItem(){ Text = "Hoje", Value = "hoje" },
                new SelectListItem(){ Text = "Ontem", Value = "ontem" },
                new SelectListItem(){ Text = "Esta Semana", Value = "semana" },
                new SelectListItem(){ Text = "Este Mês", Value = "mes", Selected = true },
                new SelectListItem(){ Text = "Este Ano", Value = "ano" }
            };

            bvm.dados.Add("tpfiltrodata", tpFiltroDt);

            // Comparison kinds for the thresholds: GetData treats "maior" as keep strictly above
            // and any other value, including "menor", as keep strictly below.
            var tpVariacao = new List<SelectListItem>()
            {
                new SelectListItem(){ Text = "Menor", Value = "menor" },
                new SelectListItem(){ Text = "Maior", Value = "maior" }
            };

            bvm.dados.Add("tpVariacao", tpVariacao);

            // Empty placeholders for the three selection lists, plus the heading of the first.
            bvm.dados.Add("subtipo1", new List<SelectListItem>());
            bvm.dados.Add("titleSubtipo1", "Tipos de veículos");
            bvm.dados.Add("subtipo2", new List<SelectListItem>());
            bvm.dados.Add("subtipo3", new List<SelectListItem>());

            return bvm;
        }

        /// <summary>
        /// Builds the SQL condition shared by every query here. It uses the aliases lt and ltt, so
        /// any query that appends it must name linhas_tabelas lt and linhas_terminais ltt. It
        /// combines a date range chosen by the "data" comparison kind, weekday exclusions from
        /// "diaSemana" and, unless the full day is selected, an hour window. Filter text enters the
        /// fragment only after SomenteNumeros has reduced it to digits and colons.
        /// </summary>
        public string WhereDataExecucao()
        {
            // The comparison kind of the "data" field selects the branch below.
            string tpFiltroExecucao = filtro.PegarTipoFiltro("data");

            string WHERE_DT_EXECUCAO = "";

            // The value is read as day/month/year and rewritten as year-month-day, taking parts
            // [2], [1] and [0] of the split.
            if (tpFiltroExecucao == "igual")
            {
                try
                {
                    var dataBusca = filtro.PegarValorCampo("data").Split('/');
                    WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO = '" + SomenteNumeros(dataBusca[2]) + "-" + SomenteNumeros(dataBusca[1]) + "-" + SomenteNumeros(dataBusca[0]) + "'";
                }
                catch
                {
                    // A value with fewer than three parts throws on the index, and the catch
                    // substitutes a fixed literal date so the query still runs.
                    WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO = '2999-12-31'";
                }
            }
            else if (tpFiltroExecucao == "entre")
            {
                try
                {
                    var dataBusca1 = filtro.PegarValorCampo("data").Split('/');
                    // The range ends at the second value of "data". The end literal gets "
                    // 23:59:59", so values on the end day with a time part up to that moment still
                    // fall inside.
                    var dataBusca2 = filtro.PegarValor2Campo("data").Split('/');
                    WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO >= '" + SomenteNumeros(dataBusca1[2]) + "-" + SomenteNumeros(dataBusca1[1]) + "-" + SomenteNumeros(dataBusca1[0]) + "' AND lt.DATA_EXECUCAO <= '" + SomenteNumeros(dataBusca2[2]) + "-" + SomenteNumeros(dataBusca2[1]) + "-" + SomenteNumeros(dataBusca2[0]) + " 23:59:59'";
                }
                catch
                {
                    WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO >= '' AND lt.DATA_EXECUCAO <= ''";
                }
            }
            else if (tpFiltroExecucao == "hoje")
            {
                // Today and yesterday are taken from the server's local clock through DateTime.Now
                // and formatted as yyyy-MM-dd.
                WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO = '" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
            }
            else if (tpFiltroExecucao == "ontem")
            {
                WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO = '" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + "'";
            }
            else if (tpFiltroExecucao == "semana")
            {
                // DayOfWeek counts Sunday as 0, so subtracting it gives this week's Sunday and
                // adding 7 minus it gives the next Sunday. On a Wednesday (3), the range starts
                // three days back and ends, exclusive, four days ahead.
                DateTime primeiroDiaSemana = DateTime.Now.AddDays(0 - (int)DateTime.Now.DayOfWeek);
                DateTime ultimoDiaSemana = DateTime.Now.AddDays(7 - (int)DateTime.Now.DayOfWeek);
                WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO >= '" + primeiroDiaSemana.ToString("yyyy-MM-dd") + "' AND lt.DATA_EXECUCAO < '" + ultimoDiaSemana.ToString("yyyy-MM-dd") + "'";
            }
            else if (tpFiltroExecucao == "mes")
            {
                // From the first day of the current month, with no upper bound.
                WHERE_DT_EXECUCAO = "lt.DATA_EXECUCAO >= '" + DateTime.Now.ToString("yyyy-MM-01") + "'";
            }
            else
            {
                // Any other kind, including "ano", filters on the current calendar year.
                WHERE_DT_EXECUCAO = "YEAR(lt.DATA_EXECUCAO) = " + DateTime.Now.Year;
            }

            // Each day listed in diaSemana is excluded rather than included. MySQL's DAYOFWEEK
            // counts Sunday as 1 through Saturday as 7; DOM to SEX map to 1 to 6, and any other
            // text excludes 7. Selecting SEG and TER appends "<> 2" and "<> 3".
            var listDiasSemana = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("diaSemana"));
            if (listDiasSemana.Count > 0)
            {
                foreach (var dia in listDiasSemana)
                {
                    if (dia.ToUpper().Equals("DOM")) { WHERE_DT_EXECUCAO += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 1"; }
                    else if (dia.ToUpper().Equals("SEG")) { WHERE_DT_EXECUCAO += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 2"; }
                    else if (dia.ToUpper().Equals("TER")) { WHERE_DT_EXECUCAO += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 3"; }
                    else if (dia.ToUpper().Equals("QUA")) { WHERE_DT_EXECUCAO += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 4"; }
                    else if (dia.ToUpper().Equals("QUI")) { WHERE_DT_EXECUCAO += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 5"; }
                    else if (dia.ToUpper().Equals("SEX")) { WHERE_DT_EXECUCAO += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 6"; }
                    else { WHERE_DT_EXECUCAO += " AND DAYOFWEEK(lt.DATA_EXECUCAO) <> 7"; }
                }
            }
            // The hour window is added unless the range is exactly 00:00 to 23:59. Seconds are
            // padded, so 06:30 to 18:45 becomes >= '06:30:00' and <= '18:45:59', compared as text
            // against the formatted HORA_PREVISTA_SAIDA.
            var hora1 = filtro.PegarValorCampo("hora");
            var hora2 = filtro.PegarValor2Campo("hora");
            if (!hora1.Equals("00:00") || !hora2.Equals("23:59"))
            {
                WHERE_DT_EXECUCAO += " AND DATE_FORMAT(ltt.HORA_PREVISTA_SAIDA,'%H:%i:%s') >= '" + SomenteNumeros(hora1) + ":00' AND DATE_FORMAT(ltt.HORA_PREVISTA_SAIDA,'%H:%i:%s') <= '" + SomenteNumeros(hora2) + ":59'";
            }

            // The fragment has no leading WHERE or AND; callers place it directly after WHERE.
            return WHERE_DT_EXECUCAO;
        }

        /// <summary>
        /// Fills the first selection list for the chosen report kind with values present in the
        /// period, optionally narrowed to the selected companies. The two driver reports get
        /// drivers and the two vehicle reports get vehicle types. It also returns the grouping to
        /// preselect and the list's heading; an unknown kind returns empty lists and an empty
        /// heading.
        /// </summary>
        public Dictionary<string, object> LoadAgrupamento()
        {
            // Returned keys: agrupamento, titleSubtipo1 and subtipo1.
            var dados = new Dictionary<string, object>();

            var agrupamento = new List<SelectListItem>();
            var empresasSelect = new List<SelectListItem>();
            string titleAgrupamento = string.Empty;

            // Same date condition as the reports, so the options reflect the period the user has
            // chosen.
            string WHERE_DT_EXECUCAO = this.WhereDataExecucao();

            //Monta String de Busca com as Empresas Selecionadas
            List<string> empresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));

            //Realiza interação para buscar apenas tipo de agrupmaneto
            string tipo = filtro.PegarValorCampo("tipo");

            // The kind decides both which list is queried and which grouping is preselected.
            switch (tipo)
            {

                // Lines-by-driver report: the first list offers the drivers that ran in the
                // period.
                case TIPO_RELATORIO_LINHAS:

                    var parametrosL = new List<MySqlParameter>();
                    string wEmpresaL = "";
                    // The company condition is appended only when at least one company is
                    // selected; otherwise no company restriction applies.
                    if (empresas.Count > 0)
                    {
                        wEmpresaL = " AND lt.CODIGOEMPRESA IN (" + ParametrosIn(empresas, parametrosL) + ")";
                    }

                    // DISTINCT returns each code-and-name pair once; Text takes the name and Value
                    // the code.
                    var listLinhas = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                                                                        @"SELECT DISTINCT m.CODIGO AS CODIGO, m.NOME AS DESCRICAO
                                                                            FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                            JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                            JOIN motoristas m ON m.CODIGO = ltt.IDENTIFICADOR_MOTORISTA
                                                                            WHERE " + WHERE_DT_EXECUCAO + wEmpresaL,
                                                                parametrosL.ToArray()).ToList();

                    foreach (var linha in listLinhas)
                    {
                        empresasSelect.Add(new SelectListItem()
                        {
                            Text = linha.descricao,
                            Value = linha.codigo
                        });
                    }
                    // The grouping added here is marked Selected so the form preselects it.
                    agrupamento.Add(new SelectListItem()
                    {
                        Text = "Motoristas",
                        Value = TIPO_AGRUPAMENTO_MOTORISTAS,
                        Selected = true
                    });
                    titleAgrupamento = "Motoristas";

                    break;

                // Drivers-by-line report: the same driver list, preselecting the lines grouping.
                case TIPO_RELATORIO_MOTORISTAS:

                    var parametrosM = new List<MySqlParameter>();
                    string wEmpresaM = "";
                    if (empresas.Count > 0)
                    {
                        wEmpresaM = " AND lt.CODIGOEMPRESA IN (" + ParametrosIn(empresas, parametrosM) + ")";
                    }

                    var listMotoristas = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                                                                        @"SELECT DISTINCT m.CODIGO AS CODIGO, m.NOME AS DESCRICAO
                                                                            FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                            JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                            JOIN motoristas m ON m.CODIGO = ltt.IDENTIFICADOR_MOTORISTA
                                                                            WHERE " + WHERE_DT_EXECUCAO + wEmpresaM,
                                                                parametrosM.ToArray()).ToList();

                    foreach (var linha in listMotoristas)
                    {
                        empresasSelect.Add(new SelectListItem()
                        {
                            Text = linha.descricao,
                            Value = linha.codigo
                        });
                    }

                    agrupamento.Add(new SelectListItem()
                    {
                        Text = "Linhas",
                        Value = TIPO_AGRUPAMENTO_LINHAS,
                        Selected = true
                    });
                    titleAgrupamento = "Motoristas";
                    break;

                // Both vehicle reports offer the vehicle types seen in the period, with the type
                // text used as both value and label.
                case TIPO_RELATORIO_TIPOS_VEICULOS:
                case TIPO_RELATORIO_VEICULOS:

                    var parametrosC = new List<MySqlParameter>();
                    string wEmpresaC = "";
                    if (empresas.Count > 0)
                    {
                        wEmpresaC = " AND lt.CODIGOEMPRESA IN (" + ParametrosIn(empresas, parametrosC) + ")";
                    }

                    var listVeiculos = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                                                                        @"SELECT DISTINCT v.TIPO_VEICULO AS CODIGO, v.TIPO_VEICULO as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                            JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                            JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                            WHERE " + WHERE_DT_EXECUCAO + wEmpresaC,
                                                                parametrosC.ToArray()).ToList();

                    foreach (var linha in listVeiculos)
                    {
                        empresasSelect.Add(new SelectListItem()
                        {
                            Text = linha.descricao,
                            Value = linha.codigo
                        });
                    }

                    titleAgrupamento = "Tipos de veículos";
                    agrupamento.Add(new SelectListItem()
                    {
                        Text = "Linhas e tipos de veículos",
                        Value = TIPO_AGRUPAMENTO_LINHAS_TPVEICULOS,
                        Selected = true
                    });

                    break;
            }

            dados.Add("agrupamento", agrupamento);
            // Heading for the first list, set per branch.
            dados.Add("titleSubtipo1", titleAgrupamento);
            // Options are sorted by Value as text, so "10" comes before "9"; OrderBy leaves a
            // lazily ordered sequence, not a List.
            dados.Add("subtipo1", empresasSelect.OrderBy(x => x.Value));

            return dados;
        }

        /// <summary>
        /// Fills the second selection list with the vehicles whose type is among the types selected
        /// in "subtipo", under the date and company conditions. Each option pairs the vehicle code
        /// with "identifier - description". The query runs only for the four known report kinds;
        /// otherwise the list is empty.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSubTipoVeiculos()
        {
            // The only key returned is subtipo2.
            var dados = new Dictionary<string, List<SelectListItem>>();
            var subtipo2 = new List<SelectListItem>();
            string WHERE_DT_EXECUCAO = this.WhereDataExecucao();

            string tipo = filtro.PegarValorCampo("tipo");

            //Monta String de Busca com as Empresas Selecionadas
            List<string> empresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));

            if (tipo == TIPO_RELATORIO_LINHAS || tipo == TIPO_RELATORIO_MOTORISTAS || tipo == TIPO_RELATORIO_VEICULOS || tipo == TIPO_RELATORIO_TIPOS_VEICULOS)
            {
                // Selected vehicle types, read as a JSON string array.
                List<string> listTipoVeiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo"));
                var parametros = new List<MySqlParameter>();

                string wEmpresa = "";
                if (empresas.Count > 0)
                {
                    wEmpresa = " AND lt.CODIGOEMPRESA IN (" + ParametrosIn(empresas, parametros) + ")";
                }

                // The company parameters are created first, and the type parameters continue the
                // same numbering in the same list.
                var listVeiculos = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                                                                @"SELECT DISTINCT v.CODIGO AS CODIGO, CONCAT(v.IDENTIFICADOR, ' - ', v.DESCRICAO) as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                    JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                    JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                    WHERE " + WHERE_DT_EXECUCAO + wEmpresa + @" AND v.TIPO_VEICULO IN (" + ParametrosIn(listTipoVeiculos, parametros) + @")",
                                                        parametros.ToArray()).ToList();

                // The vehicle code becomes the option value and the combined identifier and
                // description its text.
                foreach (var linha in listVeiculos)
                {
                    subtipo2.Add(new SelectListItem()
                    {
                        Text = linha.descricao,
                        Value = linha.codigo
                    });
                }
            }

            // Sorted by vehicle code as text and materialised with ToList to fit the dictionary's
            // value type.
            dados.Add("subtipo2", subtipo2.OrderBy(x => x.Value).ToList());

            return dados;
        }

        /// <summary>
        /// Fills the third selection list with the lines that ran in the period, narrowed by what
        /// was chosen in "subtipo". Driver codes narrow it for the two driver reports, vehicle
        /// codes for the analytic vehicle report and vehicle types for the type report. Each branch
        /// may add the company condition; an unknown kind gives an empty list.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSubTipo()
        {
            // The only key returned is subtipo3.
            var dados = new Dictionary<string, List<SelectListItem>>();
            var subtipo = new List<SelectListItem>();
            string WHERE_DT_EXECUCAO = this.WhereDataExecucao();

            string tipo = filtro.PegarValorCampo("tipo");

            //Monta String de Busca com as Empresas Selecionadas
            List<string> empresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));

            switch (tipo)
            {
                case TIPO_RELATORIO_LINHAS:
                case TIPO_RELATORIO_MOTORISTAS:
                    // For both driver reports, subtipo carries driver codes.
                    List<string> listMotoristas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo"));
                    var parametrosM = new List<MySqlParameter>();

                    string wEmpresaM = "";
                    if (empresas.Count > 0)
                    {
                        wEmpresaM = " AND lt.CODIGOEMPRESA IN (" + ParametrosIn(empresas, parametrosM) + ")";
                    }

                    // Lines whose rows list one of the selected drivers in
                    // IDENTIFICADOR_MOTORISTA; no join to the drivers table is needed.
                    var listLinhasM = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                                                                        @"SELECT DISTINCT lt.CODIGO_LINHA AS CODIGO, CONCAT(lt.IDENTIFICADOR_LINHA, ' - ', lt.DESCRICAO_LINHA) as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                            JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                            WHERE " + WHERE_DT_EXECUCAO + wEmpresaM + @" AND ltt.IDENTIFICADOR_MOTORISTA IN (" + ParametrosIn(listMotoristas, parametrosM) + @")",
                                                                parametrosM.ToArray()).ToList();

                    foreach (var linha in listLinhasM)
                    {
                        subtipo.Add(new SelectListItem()
                        {
                            Text = linha.descricao,
                            Value = linha.codigo
                        });
                    }
                    break;

                case TIPO_RELATORIO_VEICULOS:
                    // For the analytic vehicle report, subtipo carries vehicle codes.
                    List<string> listVeiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo"));
                    var parametrosV = new List<MySqlParameter>();

                    string wEmpresaV = "";
                    if (empresas.Count > 0)
                    {
                        wEmpresaV = " AND lt.CODIGOEMPRESA IN (" + ParametrosIn(empresas, parametrosV) + ")";
                    }

                    // Lines on which one of the selected vehicles arrived, matched on
                    // CODIGO_VEICULO_CHEGADA without joining vehicles.
                    var listLinhas = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                                                                        @"SELECT DISTINCT lt.CODIGO_LINHA AS CODIGO, CONCAT(lt.IDENTIFICADOR_LINHA, ' - ', lt.DESCRICAO_LINHA) as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                          JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                          WHERE " + WHERE_DT_EXECUCAO + wEmpresaV + @" AND ltt.CODIGO_VEICULO_CHEGADA IN (" + ParametrosIn(listVeiculos, parametrosV) + @")",
                                                                parametrosV.ToArray()).ToList();

                    foreach (var linha in listLinhas)
                    {
                        subtipo.Add(new SelectListItem()
                        {
                            Text = linha.descricao,
                            Value = linha.codigo
                        });
                    }
                    break;

                case TIPO_RELATORIO_TIPOS_VEICULOS:
                    // For the vehicle-type report, subtipo carries vehicle type texts.
                    List<string> listTipoVeiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("subtipo"));
                    var parametrosC = new List<MySqlParameter>();

                    string wEmpresaC = "";
                    if (empresas.Count > 0)
                    {
                        wEmpresaC = " AND lt.CODIGOEMPRESA IN (" + ParametrosIn(empresas, parametrosC) + ")";
                    }

                    // Here vehicles are joined so that the selection can be matched on
                    // TIPO_VEICULO.
                    var listLinhasTipos = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                                                                        @"SELECT DISTINCT lt.CODIGO_LINHA AS CODIGO, CONCAT(lt.IDENTIFICADOR_LINHA, ' - ', lt.DESCRICAO_LINHA) as DESCRICAO FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO)
                                                                            JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                            JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                            WHERE " + WHERE_DT_EXECUCAO + wEmpresaC + @" AND v.TIPO_VEICULO IN (" + ParametrosIn(listTipoVeiculos, parametrosC) + @")",
                                                                parametrosC.ToArray()).ToList();

                    foreach (var linha in listLinhasTipos)
                    {
                        subtipo.Add(new SelectListItem()
                        {
                            Text = linha.descricao,
                            Value = linha.codigo
                        });
                    }
                    break;
            }

            // Sorted by line code as text, like the other option lists.
            dados.Add("subtipo3", subtipo.OrderBy(x => x.Value).ToList());

            return dados;
        }

        private static string ParametrosIn(IEnumerable<string> valores, List<MySqlParameter> parametros)
        {
            var nomes = new List<string>();
            foreach (string valor in valores)
            {
                // The name comes from the list's size before the add, so the first parameter of an
                // empty list is @p0.
                string nome = "@p" + parametros.Count;
                parametros.Add(new MySqlParameter(nome, valor ?? ""));
                nomes.Add(nome);
            }
            // Joined with ", " so the result drops straight into the parentheses of an IN clause.
            return string.Join(", ", nomes);
        }

        /// <summary>
        /// Keeps only the characters 0–9 and ':' and treats null as empty, so "18:45" stays "18:45"
        /// and "1a2" becomes "12". WhereDataExecucao passes every date part and hour through it
        /// before quoting them into SQL.
        /// </summary>
        private static string SomenteNumeros(string valor)
        {
            return new string((valor ?? "").Where(c => (c >= '0' && c <= '9') || c == ':').ToArray());
        }
    }
}
