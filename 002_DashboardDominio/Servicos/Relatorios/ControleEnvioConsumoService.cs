/*
 * Builds a vehicle consumption report that gives, per day and vehicle, the total distance
 * travelled and the part of that distance on records with a nonzero consumption. WhereDataExecucao
 * turns the filter's date range into a SQL condition. GetData and ExportJSon splice that condition
 * into the same MySQL aggregate query, run as raw SQL through the injected DbContext. GetData
 * wraps the rows in a Grid inside a one-page paged view model. GeneratePDF calls GetData, reads
 * the raw row list back from each page to build its own HTML table, and renders a PDF, while
 * GetParams supplies the option lists for the filter form.
 */
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dapper;
using Grid;
using MySql.Data.MySqlClient;
using System.Web.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using System.Data.OleDb;
using System.Web;
using System.IO.Compression;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ControleEnvioConsumoService : Services
    {
        /// <summary>
        /// Used only through Database.SqlQuery, which maps each result column to the
        /// DadosControleConsumo property with the same name as its SQL alias.
        /// </summary>
        private System.Data.Entity.DbContext context;
        /// <summary>
        /// Source of the "data" range read by WhereDataExecucao; the constructor receives a
        /// ViewModel.Filtro and keeps it through the IFiltro interface.
        /// </summary>
        private IFiltro filtro;

        private int totalWidth { get; set; }

        public ControleEnvioConsumoService(System.Data.Entity.DbContext context, ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Builds the PDF from each page's "listControleConsumo" entry, not from its grid, so that
        /// entry must hold a List&lt;DadosControleConsumo&gt; or the cast throws; returns the URL
        /// path of the generated file.
        /// </summary>
        public string GeneratePDF()
        {
            var dados = (IBaseViewModel)GetData(true);
            List<IHtmlString> htmls = new List<IHtmlString>();

            string html = "";
            // The outer table draws only top and left borders and each cell only right and bottom,
            // so neighbouring cells share a single line instead of doubling it.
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
}";
            string titulo = "";
            Dashboard.Dominio.Components.PDF pdf;

            foreach (IBaseViewModel modelHtml in dados.getPages()) { 
                string graph = String.Empty;
                // Reassigned on every page, so the header set on the PDF below carries the title
                // of the last page.
                titulo = (string)modelHtml.dados["Titulo"];
                var listData = (List<DadosControleConsumo>)modelHtml.dados["listControleConsumo"];

                // Header cells follow the same column order as the grid built in GetData.
                graph = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr>
                                        <td Align='Center'>Data</td>
                                        <td Align='Center'>Veiculo</td>
                                        <td>Identificador Veiculo</td>
                                        <td Align='Right'>Total Percorrido</ td >
                                        <td Align='Right'>Total Com Consumo</td>
                                    </tr>";
                foreach (DadosControleConsumo dados1 in listData)
                {
                    // One row per record; dates print as dd/MM/yyyy and totals with two decimals
                    // and group separators from the current culture, e.g. 1234.5 as 1,234.50 under
                    // an English culture.
                    graph += @"     <tr>
                                        <td Align='Center'>" + dados1.Data.ToString("dd/MM/yyyy") + @"</td>
                                        <td Align='Center'>" + dados1.Veiculo.ToString() + @"</td>
                                        <td>" + dados1.IdentificadorVeiculo + @"</td>
                                        <td Align='Right'>" + dados1.TotalPercorrido.ToString("#,##0.00") + @"</ td >
                                        <td Align='Right'>" + dados1.TotalComConsumo.ToString("#,##0.00") + @"</td>
                                    </tr>";
                }

                graph += @"     </tbody>
                            </table>
                          </div>";

                htmls.Add(new HtmlString(graph));
            }

            // Orientation, CSS, file name and header are all set before GeneratePdf, which comes
            // last so the output uses them.
            pdf = new PDF(htmls);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("ControleEnvioConsumo");
            pdf.setHeader(titulo);
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Runs the aggregate query for the filtered range, builds a grid with a five-column header
        /// and one body row per record, and returns it as the only page of a PagesBaseViewModel,
        /// with the raw list kept beside the grid for GeneratePDF.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> listRetorno = new List<IBaseViewModel>();
            string titulo = "Controle de consumo de Veiculos (Consumo Divergente ou Faltante)";

            // Inserted verbatim after WHERE, so it must be a complete boolean condition on
            // lt.HORA_PREVISTA_CHEGADA.
            string wData = WhereDataExecucao();

            // Groups by arrival date and vehicle code; TotalComConsumo counts a row's distance
            // only when CONSUMO is non-null and nonzero, e.g. distances 10 (consumo 5), 20
            // (consumo 0) and 30 (consumo null) give TotalPercorrido 60 and TotalComConsumo 10.
            // USE INDEX tells MySQL to consider only the HORA_PREVISTA_CHEGADA index for the
            // date-range scan.
            List<DadosControleConsumo> listData = context.Database.SqlQuery<DadosControleConsumo>(
                @"SELECT DATE(lt.HORA_PREVISTA_CHEGADA) Data, lt.CODIGO_VEICULO_CHEGADA Veiculo, v.IDENTIFICADOR IdentificadorVeiculo, 
                                                                                                SUM(IF(DISTANCIA_PERCORRIDA IS NULL, 0, DISTANCIA_PERCORRIDA)) TotalPercorrido,
                                                                                                SUM(IF(CONSUMO IS NULL OR CONSUMO = 0, 0, IF(DISTANCIA_PERCORRIDA IS NULL, 0, DISTANCIA_PERCORRIDA))) TotalComConsumo 
                                                                                         FROM linhas_terminais lt USE INDEX (HORA_PREVISTA_CHEGADA)
                                                                                         JOIN veiculos v ON v.CODIGO = lt.CODIGO_VEICULO_CHEGADA
                                                                                         WHERE " + wData + @"
                                                                                         AND lt.DISTANCIA_PERCORRIDA > 0
                                                                                         GROUP BY 1, 2"
            ).ToList();


            // The grid becomes the page's main content in BaseViewModel; its header and body cells
            // share column order and alignment.
            Grid.Grid grid = new Grid.Grid();
            grid.gridName = "Controle de Consumo de Veiculos";
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");

            Dashboard.Dominio.Components.Grid.GridRow row = new Dashboard.Dominio.Components.Grid.GridRow();

            row.AddCell(new Dashboard.Dominio.Components.Grid.GridTh
            {
                InnerHtml = "Data",
                Align = "Left"
            });

            row.AddCell(new Dashboard.Dominio.Components.Grid.GridTh
            {
                InnerHtml = "Veiculo",
                Align = "Center"
            });

            row.AddCell(new Dashboard.Dominio.Components.Grid.GridTh
            {
                InnerHtml = "Identificador Veiculo",
                Align = "Left"
            });

            row.AddCell(new Dashboard.Dominio.Components.Grid.GridTh
            {
                InnerHtml = "Total Percorrido",
                Align = "Right"
            });

            row.AddCell(new Dashboard.Dominio.Components.Grid.GridTh
            {
                InnerHtml = "Total Com Consumo",
                Align = "Right"
            });

            grid.addHeader(row);

            // An empty result still yields a grid with its header row and no body rows.
            foreach (DadosControleConsumo d in listData)
            {
                Dashboard.Dominio.Components.Grid.GridRow rowBody = new Dashboard.Dominio.Components.Grid.GridRow();
                rowBody.AddCell(new Dashboard.Dominio.Components.Grid.GridTd
                {
                    InnerHtml = d.Data.ToString("dd/MM/yyyy"),
                    Align = "Left"
                });

                rowBody.AddCell(new Dashboard.Dominio.Components.Grid.GridTd
                {
                    InnerHtml = d.Veiculo.ToString(),
                    Align = "Center"
                });

                rowBody.AddCell(new Dashboard.Dominio.Components.Grid.GridTd
                {
                    InnerHtml = d.IdentificadorVeiculo,
                    Align = "Left"
                });

                rowBody.AddCell(new Dashboard.Dominio.Components.Grid.GridTd
                {
                    InnerHtml = d.TotalPercorrido.ToString("#,##0.00"),
                    Align = "Right"
                });

                rowBody.AddCell(new Dashboard.Dominio.Components.Grid.GridTd
                {
                    InnerHtml = d.TotalComConsumo.ToString("#,##0.00"),
                    Align = "Right"
                });

                grid.addRow(rowBody);
            }


            // GeneratePDF reads the "Titulo" and "listControleConsumo" keys back, so renaming them
            // breaks the PDF path.
            IBaseViewModel model = new BaseViewModel(grid);
            model.dados.Add("Titulo", titulo);
            model.dados.Add("listControleConsumo", listData);
            listRetorno.Add(model);
            model.indexPagina = 0;
            model.ultimaPagina = true;
            // The wrapper also gets the title and the last-page flag, which apply to the whole set
            // of pages and not just the single inner page.
            IBaseViewModel modelback = (IBaseViewModel)(new PagesBaseViewModel(listRetorno));
            modelback.ultimaPagina = true;
            modelback.dados.Add("Titulo", titulo);
            return modelback;
        }

        /// <summary>
        /// Keeps 25 less than the given width, e.g. 800 is stored as 775.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        public string GenerateExcel()
        {
            throw new NotImplementedException();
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
        /// Returns the option lists for the filter form in dados, keyed by the names the form
        /// reads: grouping, date filter type, variation direction and three subtype lists.
        /// </summary>
        public IViewModel GetParams()
        {
            IBaseViewModel model = new BaseViewModel();
            List<SelectListItem> groupList = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Text = "Linhas e tipos de veiculos",
                    Value = "123"
                }
            };

            model.dados.Add("agrupamento", groupList);

            // "mes" is marked Selected, so the form starts filtering by the current month.
            List<SelectListItem> orderList = new List<SelectListItem>()
            {
                new SelectListItem{
                    Text = "Igual",
                    Value = "igual"
                },
                new SelectListItem{
                    Text = "Entre",
                    Value = "entre"
                },
                new SelectListItem{
                    Text = "Hoje",
                    Value = "hoje"
                },
                new SelectListItem{
                    Text = "Ontem",
                    Value = "ontem"
                },
                new SelectListItem{
                    Text = "Esta Semana",
                    Value = "semana"
                },
                new SelectListItem{
                    Text = "Este Mês",
                    Value = "mes",
                    Selected = true
                },
                new SelectListItem{
                    Text = "Este Ano",
                    Value = "ano"
                }
            };
            model.dados.Add("tpfiltrodata", orderList);

            List<SelectListItem> listVariacaoComp = new List<SelectListItem>()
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
            model.dados.Add("tpVariacao", listVariacaoComp);

            // The subtype lists are empty, and only the first has a caption.
            model.dados.Add("subtipo1", new List<SelectListItem>());
            model.dados.Add("titleSubtipo1", "Tipos de veículos");

            model.dados.Add("subtipo2", new List<SelectListItem>());

            model.dados.Add("subtipo3", new List<SelectListItem>());
            return model;
        }

        /// <summary>
        /// Converts the filter's dd/MM/yyyy start and end values into a SQL range over
        /// lt.HORA_PREVISTA_CHEGADA.
        /// </summary>
        public string WhereDataExecucao()
        {
            string data = "";
            try
            {
                // Each value is expected as day/month/year separated by slashes; a value with
                // fewer than three parts makes the index access below throw, which the catch
                // handles.
                string[] dtIni = filtro.PegarValorCampo("data").Split('/');
                string[] dtEnd = filtro.PegarValor2Campo("data").Split('/');
                // Each of the six parts must consist only of digits before it is placed inside the
                // SQL text.
                if (!new[] { dtIni[0], dtIni[1], dtIni[2], dtEnd[0], dtEnd[1], dtEnd[2] }.All(p => p.All(char.IsDigit)))
                    throw new FormatException();
                // Reorders the parts into year-month-day, e.g. start "DD/MM/YYYY" becomes
                // 'YYYY-MM-DD'. The end bound gets " 23:59:59" appended so records from any time
                // on the last day are included.
                data = "lt.HORA_PREVISTA_CHEGADA >= '" + dtIni[2] + "-" + dtIni[1] + "-" + dtIni[0] + "' AND lt.HORA_PREVISTA_CHEGADA <= '" + dtEnd[2] + "-" + dtEnd[1] + "-" + dtEnd[0] + " 23:59:59'";
            }
            catch
            {
                // Any failure while reading or checking the dates falls back to this fixed
                // condition, so the query still runs instead of throwing.
                data = "lt.HORA_PREVISTA_CHEGADA >= '' AND lt.HORA_PREVISTA_CHEGADA <= ''";
            }

            return data;
        }

        /// <summary>
        /// Runs the same aggregate query as GetData and returns the raw rows without a grid, under
        /// the single key "ControleDeConsumo".
        /// </summary>
        public Dictionary<string, object> ExportJSon()
        {
            Dictionary<string, object> listRetorno = new Dictionary<string, object>();
            List<IBaseViewModel> listBaseModel = new List<IBaseViewModel>();

            string wData = WhereDataExecucao();

            List<DadosControleConsumo> listData = context.Database.SqlQuery<DadosControleConsumo>(
                @"SELECT DATE(lt.HORA_PREVISTA_CHEGADA) Data, lt.CODIGO_VEICULO_CHEGADA Veiculo, v.IDENTIFICADOR IdentificadorVeiculo, 
                                                                                                SUM(IF(DISTANCIA_PERCORRIDA IS NULL, 0, DISTANCIA_PERCORRIDA)) TotalPercorrido,
                                                                                                SUM(IF(CONSUMO IS NULL OR CONSUMO = 0, 0, IF(DISTANCIA_PERCORRIDA IS NULL, 0, DISTANCIA_PERCORRIDA))) TotalComConsumo 
                                                                                         FROM linhas_terminais lt USE INDEX (HORA_PREVISTA_CHEGADA)
                                                                                         JOIN veiculos v ON v.CODIGO = lt.CODIGO_VEICULO_CHEGADA
                                                                                         WHERE " + wData + @"
                                                                                         AND lt.DISTANCIA_PERCORRIDA > 0
                                                                                         GROUP BY 1, 2"
            ).ToList();

            listRetorno.Add("ControleDeConsumo", listData);

            return listRetorno;
        }

    }
}
