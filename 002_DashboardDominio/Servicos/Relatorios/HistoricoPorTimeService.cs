/*
 * Builds a per-project sprint history report: it loads projects, either all of them or those
 * matching the user's filter, and turns each one into a page. Each page has two grids and two
 * charts, built from the project's sprints in start-date order. For every kept sprint it sums the
 * points of done work items and counts returned items. These feed, index by index, a
 * capacity/executed grid and chart and a returns grid and chart. GeneratePDF reuses GetData and
 * renders each page's grids as HTML and its charts as images into one landscape PDF. The
 * repository and filter come from the two-argument constructor, and setTotalWidth should run
 * before GetData so the charts get a width.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class HistoricoPorTimeService : Dominio.Interfaces.Services
    {
        /// <summary>
        /// Source of the projects read by GetData; only the two-argument constructor sets it.
        /// </summary>
        IRepository<TfsProjetos> repositorio;
        /// <summary>
        /// Decides whether GetData filters projects and which name condition getEspecifications
        /// adds.
        /// </summary>
        IFiltro _filtro;

        /// <summary>
        /// Width given to both charts of every page; it stays 0 until setTotalWidth is called.
        /// </summary>
        private int totalWidth { get; set; }

        public HistoricoPorTimeService()
        {
        }

        public HistoricoPorTimeService(IRepository<TfsProjetos> repo, IFiltro filtro)

        {
            repositorio = repo;
            _filtro = filtro;

        }

        public void setTotalWidth(int width)
        {
            // Stores the given width minus 25, e.g. 1000 becomes 975, and it applies to charts
            // built by later GetData calls.
            totalWidth = width - 25;
        }

        #region Métodos da Interface

        /// <summary>
        /// Builds one IBaseViewModel per project, with grids and charts keyed "capacidade" and
        /// "devolucoes", and wraps them all in a PagesBaseViewModel.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IQueryable<TfsProjetos> projetos;

            // With filter values, the query uses the specification from getEspecifications;
            // otherwise every project is listed. Both are ordered by codigo, which fixes the page
            // order.
            if (_filtro.ContemValores())
                projetos = repositorio.Find(getEspecifications()).OrderBy(s => s.codigo);
            else
                projetos = repositorio.List().OrderBy(s => s.codigo);

            List<IBaseViewModel> listaRetornoPaginas = new List<IBaseViewModel>();

            // The query is materialized first, and each project gets fresh dictionaries and lists,
            // so no data leaks between pages.
            foreach (TfsProjetos projeto in projetos.ToList())
            {
                Dictionary<string, Grid.Grid> gridDictionary = new Dictionary<string, Grid.Grid>();
                Dictionary<string, JQChart> graphDictionary = new Dictionary<string, JQChart>();

                IBaseViewModel pagina = new BaseViewModel();

                // These lists are filled in step inside the sprint loop, so row i of each grid and
                // point i of each series belong to the same sprint.
                List<List<string>> listaRetornoCapabilitys = new List<List<string>>();
                List<List<string>> listaRetornoDevolucao = new List<List<string>>();

                List<string> sprints = new List<string>();
                List<decimal> capacidadePorSprint = new List<decimal>();
                List<decimal> executadoPorSprint = new List<decimal>();
                List<decimal> devolucaoPorSprint = new List<decimal>();

                #region Preenchimento de informações

                // Ordering by datainicio makes grid rows and chart categories chronological.
                foreach (TfsSprint sprint in projeto.TfsSprints.OrderBy(s => s.datainicio).ToList())
                {
                    // Status is trimmed and lowercased before comparing, so " Done " and "DONE"
                    // both count as done; any other status is ignored.
                    List<TfsWorkitem> concluidosOuResolvidos = sprint.TfsWorkitem.Where(wi => wi.status.Trim().ToLower().Equals("done")).ToList();

                    // Uses pontosganhos when present and falls back to estimado when it is null,
                    // e.g. items with pontosganhos 5 and with null/estimado 3 give 8.
                    decimal executado = concluidosOuResolvidos.Sum(i => i.pontosganhos == null ? i.estimado : i.pontosganhos.Value);

                    // A sprint is skipped only when it has already ended (datafim before now) and
                    // has zero executed points or zero capacity. Current or future sprints stay
                    // even with zeros.
                    if ((executado.Equals(0) || sprint.capacidadetotal.Equals(0)) && sprint.datafim < DateTime.Now)
                        continue;

                    List<string> capabilityPorSprint = new List<string>();

                    capabilityPorSprint.Add(sprint.sprint_release + "/" + sprint.nome);
                    capabilityPorSprint.Add(sprint.capacidadetotal.ToString("N"));
                    capabilityPorSprint.Add(executado.ToString("N"));
                    // Executed as a percentage of capacity, e.g. 8 of 10 gives 80 formatted with
                    // "N". Zero capacity yields the literal "0,00" instead of dividing by zero.
                    capabilityPorSprint.Add(sprint.capacidadetotal.Equals(0) ? "0,00" : ((executado / sprint.capacidadetotal) * 100).ToString("N"));

                    listaRetornoCapabilitys.Add(capabilityPorSprint);

                    List<string> listaPorDevolucao = new List<string>();

                    listaPorDevolucao.Add(sprint.sprint_release + "/" + sprint.nome);
                    // Counts items whose devolvido equals 1; the same count is recomputed as a
                    // number for the returns chart.
                    listaPorDevolucao.Add(sprint.TfsWorkitem.Where(wi => wi.devolvido.Equals(1)).Count().ToString());

                    listaRetornoDevolucao.Add(listaPorDevolucao);

                    // The "release/name" label becomes the x-axis categories of both charts,
                    // matching the grid's first column.
                    sprints.Add(sprint.sprint_release + "/" + sprint.nome);

                    capacidadePorSprint.Add(sprint.capacidadetotal);
                    executadoPorSprint.Add(executado);

                    devolucaoPorSprint.Add(sprint.TfsWorkitem.Where(wi => wi.devolvido.Equals(1)).Count());
                }

                #endregion

                #region Capabilitys

                Grid.Grid grid = new Grid.Grid();

                grid.CssClass = "tablePersonalBorda";
                grid.addAttributes("width", "100%");

                grid.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell> {
                                    new GridTd{InnerHtml = "Sprint"},
                                    new GridTd{InnerHtml = "Capacidade"},
                                    new GridTd{InnerHtml = "Executado" },
                                    new GridTd{InnerHtml = "Total executado (%)" }
                }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                // Toggles per row: the first data row gets no shading class, the second gets
                // trPersonalCinza, and so on; the header row is always shaded.
                string odd = "";

                foreach (var item in listaRetornoCapabilitys)
                {
                    GridRow row = new GridRow();

                    row.CssClass = odd + " trPersonalBorda1";

                    foreach (var cell in item)
                        row.AddCell(new GridTd { InnerHtml = cell });

                    odd = string.IsNullOrEmpty(odd) ? "trPersonalCinza" : string.Empty;

                    grid.addRow(row);
                }

                // These keys must match the lookups in GeneratePDF, which indexes the dictionaries
                // by "capacidade" and "devolucoes".
                gridDictionary.Add("capacidade", grid);

                #endregion

                #region Devolucoes

                Grid.Grid grid2 = new Grid.Grid();

                grid2.CssClass = "tablePersonalBorda";
                grid2.addAttributes("width", "100%");

                grid2.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell> {
                                    new GridTd{InnerHtml = "Sprint"},
                                    new GridTd{InnerHtml = "Devoluções"},
                }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                // Reset so the returns grid also starts with an unshaded row.
                odd = "";

                foreach (var item in listaRetornoDevolucao)
                {
                    GridRow row = new GridRow();

                    row.CssClass = odd + " trPersonalBorda1";

                    foreach (var cell in item)
                        row.AddCell(new GridTd { InnerHtml = cell });

                    odd = string.IsNullOrEmpty(odd) ? "trPersonalCinza" : string.Empty;

                    grid2.addRow(row);
                }

                gridDictionary.Add("devolucoes", grid2);

                #endregion

                #region Graficos

                JQChart jqchart = new JQChart();

                // The project code makes the chart ID distinct across pages when several projects
                // are shown together.
                jqchart.ID = "graph_executado_" + projeto.codigo.ToString();

                jqchart.XAxis = new List<ChartXAxisSettings> {
                    new ChartXAxisSettings {
                        Categories = sprints
                    }
                };

                jqchart.YAxis = new List<ChartYAxisSettings>()
                {
                    new ChartYAxisSettings()
                    {
                        Title = new ChartTitleSettings{ Text = "Pontos"},
                        Min = 0
                    }
                };

                jqchart.Title = new ChartTitleSettings { Text = "Capacidade X Executado por Sprint" };

                // Both series use the same category list; their different Stack values keep
                // capacity and executed in separate stack groups.
                jqchart.Series = new List<ChartSeriesSettings>
                    {
                        new ChartSeriesSettings{ Stack="0", Name = "Capacidade" ,Data =new List<ChartPoint>().FromCollection(capacidadePorSprint)},
                        new ChartSeriesSettings{ Stack="1", Name = "Executado",Data =new List<ChartPoint>().FromCollection(executadoPorSprint)}
                    };

                // The formatter is JavaScript passed to the client chart and shows the value with
                // two decimals.
                jqchart.ToolTip = new ChartToolTipSettings
                {
                    Formatter = @"function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'</b>' ;}"
                };

                jqchart.Width = totalWidth;
                // Uses the enum's default value rather than naming a chart type.
                jqchart.Type = default(ChartType);
                jqchart.ClassName = "graphCapacidadeExecutado";

                graphDictionary.Add("capacidade", jqchart);

                JQChart jqchart2 = new JQChart();

                jqchart2.ID = "graph_devolucao_" + projeto.codigo.ToString();

                jqchart2.XAxis = new List<ChartXAxisSettings> {
                    new ChartXAxisSettings {
                        Categories = sprints
                    }
                };

                jqchart2.YAxis = new List<ChartYAxisSettings>()
                {
                    new ChartYAxisSettings()
                    {
                        Title = new ChartTitleSettings{ Text = "Pontos"},
                        Min = 0
                    }
                };

                jqchart2.Title = new ChartTitleSettings { Text = "Devoluções" };

                jqchart2.Series = new List<ChartSeriesSettings>
                    {
                        new ChartSeriesSettings{ Stack="0", Name = "Devoluções", Data =new List<ChartPoint>().FromCollection(devolucaoPorSprint)}
                    };

                // Zero decimals here, since returns are whole counts.
                jqchart2.ToolTip = new ChartToolTipSettings
                {
                    Formatter = @"function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}"
                };

                jqchart2.Width = totalWidth;
                jqchart2.Type = default(ChartType);
                jqchart2.ClassName = "graphDevolucao";

                graphDictionary.Add("devolucoes", jqchart2);

                #endregion

                // Attaches both keyed collections and titles the page with the project name;
                // GeneratePDF reads these back.
                pagina.setGrids(gridDictionary);
                pagina.setGraphs(graphDictionary);

                pagina.Title = projeto.nome;

                listaRetornoPaginas.Add(pagina);
            }

            // With no matching projects this wraps an empty list.
            IViewModel pages = new PagesBaseViewModel(listaRetornoPaginas);

            return pages;
        }

        /// <summary>
        /// Offers one filter field, "projeto". FILTRAR carries the SQL that lists non-deleted
        /// project names, and the same field key is read back in getEspecifications.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson newFiltro = new FiltroJson();

            FiltroDisponivel campo1 = new FiltroDisponivel()
            {
                CAMPO = "projeto",
                NOMEAMIGAVEL = "Projeto",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT NOME FROM tfs_projetos WHERE DELETADO = 0 order by NOME"
            };
            newFiltro.AddFiltro(campo1);

            return newFiltro.GetJson();
        }

        public string GeneratePDF()
        {
            // Relies on the object returned by GetData also implementing IBaseViewModel so that
            // getPages can be called.
            IBaseViewModel pages = (IBaseViewModel)GetData(true);

            List<IHtmlString> lista = new List<IHtmlString>();

            // The converter's name is "HistoricoPorTime" plus the current time string with "/" and
            // ":" removed; other characters from the culture's format remain.
            ConvertChart converter = new ConvertChart("HistoricoPorTime" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

                foreach (IBaseViewModel pagina in pages.getPages())
                {
                string novoArquivo = string.Empty;

                // Each page becomes a title, capacity grid, capacity chart image, returns grid and
                // returns chart image. The img source is whatever ConvertToImage returns for that
                // chart, named with a prefix plus the page title.
                novoArquivo += @"<h1>" + pagina.Title + @"</h1>

<div class='divRow'>
    " + pagina.getGridsDictionary()["capacidade"].getHtml() + @"
</div>

<div class='divRow'>
    <img src='" + converter.ConvertToImage(pagina.getGraphs()["capacidade"], "capacidade_" + pagina.Title, 250, 900, true) + @"' />
</div>

<div class='divRow'>
    " + pagina.getGridsDictionary()["devolucoes"].getHtml() + @"
</div>

<div class='divRow'>
    <img src='" + converter.ConvertToImage(pagina.getGraphs()["devolucoes"], "devolucoes_" + pagina.Title, 250, 900, true) + @"' />
</div>";

                lista.Add(new HtmlString(novoArquivo));
            };

            // One HtmlString per project page goes into the PDF.
            PDF file = new PDF(lista);

            file.setOrientation("landscape");
            file.setFileName("Resumo de Sprint");
            file.setHeader("Resumo de Sprint");

            // The grid CSS classes set in GetData, such as tablePersonalBorda and trPersonalCinza,
            // are defined here so they are styled inside the PDF.
            file.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        h1 {
                            font-family: Verdana, Arial, Helvetica, sans-serif;
                            font-size: 24px;
                            font-weight: bold;
                            text-decoration: none;
                            border-width: 0 0 0 10px;
                            border-style: none none none solid;
                            border-color: #84b9E1;
                            padding-left: 5px;
                            text-transform: uppercase;
                            color: #888;
                            text-align: center;
                            margin-bottom: 20px;
                        }

                        .divRow {
                            width: 100%;
                            margin-bottom: 15px;
                        }

                        .rowGraph{
                            width: 40%;
                            float: left;
                        }

                        .rowGrid{
                            width: 60%;
                            float: left;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                            width:100%;
                            font-family:arial;
                            font-size:8px;
                        }

                        .tdData {
                            width: 79px;
                        }

                        .tablePersonalBorda tr {
                            height:20px;
                        }");

            // The PDF is generated before asking for its URL path, which is the method's result.
            file.GeneratePdf();

            return file.GetUrlPath();
        }

        public string GenerateExcel()
        {
            return "";
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Metodos Privados

        /// <summary>
        /// Builds the project specification from Active plus an optional name condition chosen by
        /// the filter type. An unrecognized type leaves only the Active condition.
        /// </summary>
        private IEspecificacao<TfsProjetos> getEspecifications()
        {
            IEspecificacao<TfsProjetos> especArea = EspecificacaoProjetos.CodigoNotNull();

            especArea = EspecificacaoProjetos.Active();

            // The name condition is added only when the "projeto" field has a value.
            if (_filtro.CampoContemValor("projeto"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("projeto");
                string valorFiltro = _filtro.PegarValorCampo("projeto");

                if (tipoFiltro.Equals("igual"))
                    especArea = especArea.And(EspecificacaoProjetos.NomeIgual(valorFiltro));
                else if (tipoFiltro.Equals("diferente"))
                    especArea = especArea.And(EspecificacaoProjetos.NomeDiferente(valorFiltro));
                else if (tipoFiltro.Equals("contem"))
                    especArea = especArea.And(EspecificacaoProjetos.ContemNome(valorFiltro));
                else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
                {
                    // Values are split on commas with no trimming, so "A,B" gives ["A","B"] but
                    // "A, B" gives ["A"," B"].
                    List<string> lps = valorFiltro.Split(',').ToList();

                    especArea = especArea.And(EspecificacaoProjetos.ListaNomes(lps));
                }
            }

            return especArea;
        }

        #endregion
    }
}
