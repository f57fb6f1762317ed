/*
 * Builds a sprint summary report. GetData loads the sprints, either through the filter's
 * specification or all of them, ordered by project code and then start date. For each sprint it
 * builds four HTML grids and four charts (capacity against executed points, points per status,
 * executed points per person, task counts per level) and wraps them in one page of a paged view
 * model. GeneratePDF calls GetData, turns each page into an HTML block with the charts converted
 * to images, and returns the URL path of the PDF. GetFilter describes the "sprint" and "projeto"
 * filter fields, and getEspecifications turns their values into a chained specification. Chart
 * widths come from totalWidth, so call setTotalWidth before GetData or every chart width is 0.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using Trirand.Web.Mvc;


namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Implements the shared Services contract. Only GetData, GetFilter, GeneratePDF and
    /// setTotalWidth do work; GenerateExcel, GetDataDetalhamento and setGraphID throw
    /// NotSupportedException.
    /// </summary>
    public class ResumoSprintService : Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Sprint source for GetData. Each loaded sprint's TfsWorkitem, TfsPessoaSprint and
        /// TfsProjetos navigation properties are read later while its page is built.
        /// </summary>
        IRepository<TfsSprint> repositorio;
        /// <summary>
        /// Filter state. ContemValores picks between a filtered and an unfiltered query, and
        /// getEspecifications reads the "sprint" and "projeto" fields from it.
        /// </summary>
        IFiltro _filtro;

        /// <summary>
        /// Base width in pixels for every chart. It is written only by setTotalWidth and keeps its
        /// default of 0 until that method runs.
        /// </summary>
        int totalWidth { get; set; }

        ControllerBase _controller { get; set; }





        /// <summary>
        /// Leaves repositorio and _filtro null. GetData dereferences both, so an instance built
        /// this way cannot produce report data.
        /// </summary>
        public ResumoSprintService()
        {

        }

        public ResumoSprintService(IRepository<TfsSprint> repo, IFiltro filtro)
        {
            this.repositorio = repo;
            this._filtro = filtro;
        }

        public ResumoSprintService(IRepository<TfsSprint> repo, IFiltro filtro, ControllerBase controller)
        {
            this.repositorio = repo;
            this._filtro = filtro;
            this._controller = controller;
        }

        /// <summary>
        /// Reserves 25 pixels of the given width. For example, width 1000 gives totalWidth 975, so
        /// each pie chart is (int)(975 * 0.4) = 390 and the column chart is 975. A width under 25
        /// gives a negative value.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Returns a PagesBaseViewModel with one BaseViewModel per sprint, in query order. Each
        /// page holds grids and charts under the keys "capacidade", "status", "pessoa" and "nivel".
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IQueryable<TfsSprint> sprints;

            // Both branches sort by codigoprojeto and then datainicio, so the pages are grouped by
            // project and follow sprint start order.
            if (_filtro.ContemValores())
                sprints = repositorio.Find(getEspecifications()).OrderBy(s => s.codigoprojeto).ThenBy(s => s.datainicio);
            else
                sprints = repositorio.List().OrderBy(s => s.codigoprojeto).ThenBy(s => s.datainicio);

            List<IBaseViewModel> listaViewModel = new List<IBaseViewModel>();

            // ToList runs the query once. Every later read on a sprint goes through its navigation
            // collections.
            foreach (var sprint in sprints.ToList())
            {
                // GeneratePDF indexes these two dictionaries by literal key, so the key names used
                // below must stay in step with it or the PDF step throws KeyNotFoundException.
                Dictionary<string, Grid.Grid> tabelas = new Dictionary<string, Grid.Grid>();
                Dictionary<string, JQChart> graficos = new Dictionary<string, JQChart>();

                IBaseViewModel viewModel = new Dashboard.Dominio.ViewModel.BaseViewModel();

                // Only work items whose status, trimmed and lower-cased, equals "done" count as
                // executed. This list feeds the capacity grid and the per-person points.
                List<TfsWorkitem> workitemsFiltradas = sprint.TfsWorkitem.Where(wi => wi.status.Trim().ToLower().Equals("done")).ToList();


                // Capacity grid: one header row and one data row comparing the sprint capacity
                // with the points delivered.
                Grid.Grid gridCapacidade = new Grid.Grid();
                gridCapacidade.CssClass = "tablePersonalBorda";
                gridCapacidade.addAttributes("width", "100%");

                gridCapacidade.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml = "Capacidade"},
                                                      new GridTd{InnerHtml = "Pontos executados"},
                                                      new GridTd{InnerHtml = "Total executado (%)"}
                                                  })
                {
                    CssClass = "trPersonalCinza trPersonalBorda1 trHeader"
                });

                // An item's executed value is pontosganhos when present, otherwise estimado. For
                // example, done items with pontosganhos 5 and with null pontosganhos and estimado
                // 3 give 8.
                decimal totalExecutado = workitemsFiltradas.Sum(i => i.pontosganhos.HasValue ? i.pontosganhos.Value : (i.estimado));

                // Percentage is executed over capacity times 100. With 8 executed and capacity 10
                // the cell shows 80 formatted with "N". A zero capacity skips the division and
                // shows the literal "0,00".
                gridCapacidade.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml = sprint.capacidadetotal.ToString("N")},
                                                      new GridTd{InnerHtml = totalExecutado.ToString("N")},
                                                      new GridTd{InnerHtml = (!sprint.capacidadetotal.Equals(0)
                                                                                          ? ((totalExecutado / sprint.capacidadetotal) * 100).ToString("N")
                                                                                          : "0,00")}
                                                  })
                {
                    CssClass = "trPersonalBorda1"
                });

                tabelas.Add("capacidade", gridCapacidade);

                #region Criação das status
                // Denominator for the status percentages. It sums estimado over every work item
                // whatever its status, unlike totalExecutado, which uses done items only.
                decimal previsao = sprint.TfsWorkitem.Sum(wi => wi.estimado);

                Grid.Grid gridStatus = new Grid.Grid();
                gridStatus.CssClass = "tablePersonalBorda";
                gridStatus.addAttributes("width", "100%");

                gridStatus.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml = "Status"},
                                                      new GridTd{InnerHtml = "Quantidade de pontos"},
                                                      new GridTd{InnerHtml = "Total (%)"}
                                                  })
                {
                    CssClass = "trPersonalCinza trPersonalBorda1 trHeader"
                });

                List<ChartPoint> chartStatus = new List<ChartPoint>();
                // Row striping flag. It starts empty, so the first data row under the grey header
                // is plain, and it alternates with "trPersonalCinza" after each row. It is reset
                // before each later grid.
                string classHTML = "";

                // Groups on the raw status string, without the trim and lower-casing used for the
                // done filter, so "Done" and "done " form separate groups. Each group sums
                // estimado. For example, previsao 20 and a group summing 12 gives 60.
                var pontosPorTarefa = sprint.TfsWorkitem.GroupBy(wi => wi.status)
                                                        .Select(wi => new { quantidade = wi.Sum(i => i.estimado), status = wi.First().status });

                foreach (var tarefa in pontosPorTarefa)
                {
                    // A zero previsao gives 0 for every group instead of dividing by zero.
                    decimal percentual = (previsao.Equals(0)) ? 0 : ((tarefa.quantidade / previsao) * 100);
                    ChartPoint cPoint = new ChartPoint
                    {
                        X = tarefa.status,
                        Y = percentual,
                    };

                    // Each status becomes both a pie slice and a grid row with the same
                    // percentage, so the chart and the table agree.
                    chartStatus.Add(cPoint);

                    gridStatus.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml= tarefa.status},
                                                      new GridTd{InnerHtml= tarefa.quantidade.ToString("N")},
                                                      new GridTd{InnerHtml= percentual.ToString("N")},

                                                  })
                                        {
                                            CssClass = classHTML + " trPersonalBorda1"
                                        }
                    );

                    // Flips the stripe class for the next row.
                    classHTML = string.IsNullOrEmpty(classHTML)
                                    ? "trPersonalCinza"
                                    : string.Empty;
                }


                tabelas.Add("status", gridStatus);

                JQChart graphStatus = new JQChart();
                graphStatus.Type = ChartType.Pie;
                // The sprint codigo in the ID keeps chart element IDs distinct when several sprint
                // pages render together. The same pattern is used for the other three charts.
                graphStatus.ID = "graph_status_" + sprint.codigo.ToString();
                graphStatus.Title = new ChartTitleSettings { Text = "Pontos por status" };
                graphStatus.Series = new List<ChartSeriesSettings>
                                     {
                                         new ChartSeriesSettings()
                                         {
                                             Data = chartStatus,
                                             Type = ChartType.Pie
                                         }
                                     };
                // JavaScript text handed to the client charting script. It shows the slice name
                // and its y value with two decimals and a percent sign.
                graphStatus.ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                };

                // Pie charts take 40% of the base width, matching the 40% .rowGraph column used in
                // the PDF layout.
                graphStatus.Width = (int)(totalWidth * 0.4);

                graficos.Add("status", graphStatus);
                #endregion


                // Per-person grid: name, executed points and each person's share of the sprint's
                // executed total.
                Grid.Grid gridPessoaSprint = new Grid.Grid();
                gridPessoaSprint.CssClass = "tablePersonalBorda";
                gridPessoaSprint.addAttributes("width", "100%");

                gridPessoaSprint.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml = "Nome"},
                                                      new GridTd{InnerHtml = "Pontos executados"},
                                                      new GridTd{InnerHtml = "Total (%)"}
                                                  })
                {
                    CssClass = "trPersonalCinza trPersonalBorda1 trHeader"
                });

                List<ChartPoint> listaPontosPessoa = new List<ChartPoint>();
                classHTML = "";


                // Three parallel lists filled at the same index for each listed person. They
                // supply the column chart's categories and its two series, so they must be
                // appended together to stay aligned.
                List<string> nomesPessoas = new List<string>();
                List<decimal> capacidadePessoas = new List<decimal>();
                List<decimal> pontosPessoas = new List<decimal>();

                // Only sprint members with capacidade above zero get a row, a slice and a column.
                foreach (TfsPessoaSprint pessoa in sprint.TfsPessoaSprint.Where(p => p.capacidade > 0).ToList())
                {
                    // Members without a loaded Pessoa are skipped before anything is added,
                    // because the name is needed for every output and the parallel lists must keep
                    // equal lengths.
                    if (pessoa.Pessoa == null) continue;

                    // Uses the same rule as totalExecutado (pontosganhos, otherwise estimado) over
                    // done items assigned to this person's codigopessoa.
                    var pontosPessoa = workitemsFiltradas.Where(wi => wi.codigopessoa == pessoa.codigopessoa)
                                                            .Sum(wi => wi.pontosganhos ?? wi.estimado);

                    // Share of the sprint's executed total. For example, 3 of 8 gives 37.5. Done
                    // items of people skipped above still count in the total, so the listed shares
                    // can sum to less than 100.
                    decimal percentual = (totalExecutado.Equals(0)) ? 0 : (pontosPessoa / totalExecutado) * 100;

                    ChartPoint cPoint = new ChartPoint
                    {
                        X = pessoa.Pessoa.nome,
                        Y = percentual,
                    };
                    listaPontosPessoa.Add(cPoint);

                    gridPessoaSprint.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml = pessoa.Pessoa.nome},
                                                      new GridTd{InnerHtml = pontosPessoa.ToString("N")},
                                                      new GridTd{InnerHtml = percentual.ToString("N")}
                                                  })
                    {
                        CssClass = classHTML + " trPersonalBorda1"
                    });

                    classHTML = string.IsNullOrEmpty(classHTML)
                                    ? "trPersonalCinza"
                                    : string.Empty;

                    nomesPessoas.Add(pessoa.Pessoa.nome);
                    capacidadePessoas.Add(pessoa.capacidade);
                    pontosPessoas.Add(pontosPessoa);
                }




                tabelas.Add("pessoa", gridPessoaSprint);

                JQChart graphPontosPessoa = new JQChart();
                graphPontosPessoa.Type = ChartType.Pie;
                graphPontosPessoa.ID = "graph_pessoa_" + sprint.codigo.ToString();
                graphPontosPessoa.Title = new ChartTitleSettings { Text = "Pontos executados" };
                graphPontosPessoa.Series = new List<ChartSeriesSettings>
                                     {
                                         new ChartSeriesSettings()
                                         {
                                             Data = listaPontosPessoa,
                                             Type = ChartType.Pie
                                         }
                                     };
                graphPontosPessoa.ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                };

                graphPontosPessoa.Width = (int)(totalWidth * 0.4);

                graficos.Add("pessoa", graphPontosPessoa);





                // Column chart with one category per listed person and two series, capacity and
                // executed points. The series read capacidadePessoas and pontosPessoas in the same
                // index order as nomesPessoas.
                JQChart graphCapacidadeExecutado = new JQChart();
                graphCapacidadeExecutado.ID = "graph_capacidade_" + sprint.codigo.ToString();
                graphCapacidadeExecutado.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = nomesPessoas } };
                graphCapacidadeExecutado.YAxis = new List<ChartYAxisSettings> { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Pontos" },  Min = 0} };
                graphCapacidadeExecutado.Title = new ChartTitleSettings { Text = "Capacidade X Executado do Time" };
                graphCapacidadeExecutado.Series = new List<ChartSeriesSettings> { 
                    new ChartSeriesSettings { 
                        // The two series get different Stack ids, which places them in separate
                        // stack groups instead of one shared stack.
                        Stack = "0", 
                        Name = "Capacidade", 
                        Data = new List<ChartPoint>().FromCollection(capacidadePessoas)
                    },
                    new ChartSeriesSettings { 
                        Stack = "1", 
                        Name = "Executado", 
                        Data = new List<ChartPoint>().FromCollection(pontosPessoas)
                    }
                };
                graphCapacidadeExecutado.ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'</b>' ;}"
                };
                // The column chart uses the full base width, unlike the 40% pie charts.
                graphCapacidadeExecutado.Width = this.totalWidth;
                graphCapacidadeExecutado.Type = ChartType.Column;
                graphCapacidadeExecutado.ClassName = "graphCapacidade";
                graficos.Add("capacidade", graphCapacidadeExecutado);




                // Task-level grid: how many work items, of any status, fall in each level, plus a
                // total row.
                Grid.Grid gridNivelTarefa = new Grid.Grid();
                gridNivelTarefa.CssClass = "tablePersonalBorda";
                gridNivelTarefa.addAttributes("width", "100%");

                gridNivelTarefa.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml = "Nível da tarefa"},
                                                      new GridTd{InnerHtml = "Quantidade de tarefas"},
                                                      new GridTd{InnerHtml = "Total (%)"}
                                                  })
                {
                    CssClass = "trPersonalCinza trPersonalBorda1 trHeader"
                });
                // Counts every work item, so the level percentages cover the whole sprint, not
                // only done items.
                int totalWorkitens = sprint.TfsWorkitem.Count;
                List<ChartPoint> chartNivel = new List<ChartPoint>();
                classHTML = "";

                // Groups by the level name reached through each work item's TfsNiveisTarefa. Each
                // group yields its item count.
                var tarefasEmNiveis = sprint.TfsWorkitem.GroupBy(wi => wi.TfsNiveisTarefa.nome)
                                                        .Select(wi => new { quantidade = wi.Count(), nivel = wi.First().TfsNiveisTarefa.nome });

                foreach (var tarefaNivel in tarefasEmNiveis)
                {
                    // Both operands are cast to decimal before dividing. For example, 3 of 8 gives
                    // 37.5 instead of the 0 that int division would give. An empty sprint yields
                    // 0.
                    decimal percentual = (totalWorkitens.Equals(0)) ? 0 : (((decimal)tarefaNivel.quantidade / (decimal)totalWorkitens) * 100);

                    ChartPoint cPoint = new ChartPoint
                    {
                        X = tarefaNivel.nivel,
                        Y = percentual,
                    };

                    chartNivel.Add(cPoint);

                    gridNivelTarefa.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml= tarefaNivel.nivel},
                                                      new GridTd{InnerHtml= tarefaNivel.quantidade.ToString()},
                                                      new GridTd{InnerHtml= percentual.ToString("N")}
                                                  })
                    {
                        CssClass = classHTML + " trPersonalBorda1"
                    });

                    classHTML = string.IsNullOrEmpty(classHTML)
                                    ? "trPersonalCinza"
                                    : string.Empty;
                }


                // Closing total row. Its value cell spans the last two columns, and it takes the
                // current stripe class so the striping continues.
                gridNivelTarefa.addRow(new GridRow(new List<ICell>
                                                  {
                                                      new GridTd{InnerHtml= "Total"},
                                                      new GridTd{InnerHtml= totalWorkitens.ToString(),  ColSpan = 2, Align = "center"}
                                                  })
                {
                    CssClass = classHTML + " trPersonalBorda1"
                });

                tabelas.Add("nivel", gridNivelTarefa);

                JQChart graphTarefasPorNivel = new JQChart();
                graphTarefasPorNivel.Type = ChartType.Pie;
                graphTarefasPorNivel.ID = "graph_nivel_" + sprint.codigo.ToString();
                graphTarefasPorNivel.Title = new ChartTitleSettings { Text = "Nível das tarefas" };
                graphTarefasPorNivel.Series = new List<ChartSeriesSettings>
                                     {
                                         new ChartSeriesSettings()
                                         {
                                             Data = chartNivel,
                                             Type = ChartType.Pie
                                         }
                                     };
                graphTarefasPorNivel.ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                };

                graphTarefasPorNivel.Width = (int)(totalWidth * 0.4);

                graficos.Add("nivel", graphTarefasPorNivel);


                // The dictionaries are handed over whole. The keys set above are what GeneratePDF
                // and any view reading this model look up.
                viewModel.setGrids(tabelas);
                viewModel.setGraphs(graficos);

                // Page title is the project name and the sprint name joined by " - ". GeneratePDF
                // also uses it inside the image names.
                viewModel.Title = (sprint.TfsProjetos.nome) + " - " + (sprint.nome);
                listaViewModel.Add(viewModel);
            }


            IViewModel retorno = new Dashboard.Dominio.ViewModel.PagesBaseViewModel(listaViewModel);


            return retorno;
        }

        /// <summary>
        /// Describes the two filterable fields for the client. Each carries SQL text in FILTRAR:
        /// the sprint query returns CODIGO with a "project/sprint" label, and the project query
        /// returns NOME. These values line up with how getEspecifications reads "selecionar" as
        /// sprint codes and project values as names.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson retorno = new Dashboard.Dominio.ViewModel.FiltroJson();

            retorno.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel()
            {
                CAMPO = "sprint",
                NOMEAMIGAVEL = "Sprint",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT s.CODIGO, CONCAT(p.NOME, '/', s.NOME) AS nomeApresentar FROM tfs_sprint s inner join tfs_projetos p on p.CODIGO = s.CODIGOPROJETO  order by p.NOME, s.NOME"
            });

            retorno.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel()
            {
                CAMPO = "projeto",
                NOMEAMIGAVEL = "Projeto",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT NOME FROM tfs_projetos WHERE DELETADO = 0 order by NOME"
            });

            return retorno.GetJson();
        }

        /// <summary>
        /// Renders every sprint page into HTML, converts its charts to images and builds a
        /// landscape PDF. It returns the URL path the PDF object reports after generation.
        /// </summary>
        public string GeneratePDF()
        {
            string content = String.Empty;
            // Relies on the PagesBaseViewModel returned by GetData being usable as an
            // IBaseViewModel whose getPages yields the per-sprint models.
            IBaseViewModel data = (IBaseViewModel)this.GetData(true);

            List<IHtmlString> listaStringHTML = new List<IHtmlString>();

            // One converter is shared by all pages. Its name joins a prefix with the current time,
            // with '/' and ':' removed so those characters do not appear in it.
            ConvertChart convertGrafico = new ConvertChart("ResumoSprint" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            // For each page the block lays out the title, the capacity grid, the full-width
            // capacity chart, and then three rows that each pair a 40% chart image with a 60%
            // grid. The chart images are named from the chart key and the page title, with the
            // size arguments passed to ConvertToImage.
            foreach (IBaseViewModel viewModel in data.getPages())
            {
                var cabecalho = String.Empty;
                cabecalho += "<h1>" + viewModel.Title + @"</h1>
<div class='divRow'>
    " + viewModel.getGridsDictionary()["capacidade"].getHtml() + @"
</div>

<div class='divRow'>
    <img src='" + convertGrafico.ConvertToImage(viewModel.getGraphs()["capacidade"], "capacidade_" + viewModel.Title, 450, 900, true) + @"' />
</div>

<div class='divRow'>
    <div class='rowGraph'>
        <img src='" + convertGrafico.ConvertToImage(viewModel.getGraphs()["status"], "status_" + viewModel.Title, 160, null, true) + @"' />
    </div>
    <div class='rowGrid'>
        " + viewModel.getGridsDictionary()["status"].getHtml() + @"
    </div>
</div>

<div class='divRow'>
    <div class='rowGraph'>
        <img src='" + convertGrafico.ConvertToImage(viewModel.getGraphs()["pessoa"], "pessoa_" + viewModel.Title, 200, null, true) + @"' />
    </div>
    <div class='rowGrid'>
        " + viewModel.getGridsDictionary()["pessoa"].getHtml() + @"
    </div>
</div>

<div class='divRow'>
    <div class='rowGraph'>
        <img src='" + convertGrafico.ConvertToImage(viewModel.getGraphs()["nivel"], "nivel_" + viewModel.Title, 160, null, true) + @"' />
    </div>
    <div class='rowGrid'>
        " + viewModel.getGridsDictionary()["nivel"].getHtml() + @"
    </div>
</div>";

                // Each page's markup is wrapped as HtmlString, so the PDF builder receives it as
                // already formed HTML.
                listaStringHTML.Add(new HtmlString(cabecalho));
            }

            PDF pdf = new PDF(listaStringHTML);
            pdf.setOrientation("landscape");
            pdf.setFileName("Resumo de Sprint");
            pdf.setHeader("Resumo de Sprint");

            // Styles for the classes set on the grids and the page blocks. The 40/60 split of
            // .rowGraph and .rowGrid matches the chart and grid pairs built above.
            pdf.AddCss(@"td {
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
                            float: left;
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

            // Must run before GetUrlPath so that the returned path refers to a generated file.
            pdf.GeneratePdf();


            return pdf.GetUrlPath();

        }

        /// <summary>
        /// Not supported by this report. Callers of the Services contract get
        /// NotSupportedException.
        /// </summary>
        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported. This report has no detail view and throws NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported. Chart IDs here are built from the sprint codigo inside GetData instead.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts from CodigoNotNull and ANDs at most one condition per filled field. A filter type
        /// that matches no branch adds nothing for that field, so only the base condition and the
        /// other field apply.
        /// </summary>
        private IEspecificacao<TfsSprint> getEspecifications()
        {
            IEspecificacao<TfsSprint> retorno = EspecificacaoSprint.CodigoNotNull();

            if (_filtro.CampoContemValor("sprint"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("sprint");
                string valorFiltro = _filtro.PegarValorCampo("sprint");

                if (tipoFiltro.Equals("igual"))
                    retorno = retorno.And(EspecificacaoSprint.NomeIgual(valorFiltro));
                else if (tipoFiltro.Equals("diferente"))
                    retorno = retorno.And(EspecificacaoSprint.NomeDiferente(valorFiltro));
                else if (tipoFiltro.Equals("contem"))
                    retorno = retorno.And(EspecificacaoSprint.ContemNome(valorFiltro));
                else if (tipoFiltro.Equals("lista"))
                {
                    // Splits on commas without trimming. For example, "A,B" gives ["A","B"], but
                    // "A, B" gives ["A"," B"].
                    List<string> nomes = valorFiltro.Split(',').ToList();
                    retorno = retorno.And(EspecificacaoSprint.ListaNomes(nomes));
                }
                else if (tipoFiltro.Equals("selecionar"))
                {
                    // The comma-separated values are sprint codes, matching the CODIGO column
                    // returned by the sprint filter query.
                    List<string> codigos = valorFiltro.Split(',').ToList();
                    retorno = retorno.And(EspecificacaoSprint.ListaCodigos(codigos));
                }
            }

            if (_filtro.CampoContemValor("projeto"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("projeto");
                string valorFiltro = _filtro.PegarValorCampo("projeto");

                if (tipoFiltro.Equals("igual"))
                    retorno = retorno.And(EspecificacaoSprint.ProjetoIgual(valorFiltro));
                else if (tipoFiltro.Equals("diferente"))
                    retorno = retorno.And(EspecificacaoSprint.ProjetoDiferente(valorFiltro));
                else if (tipoFiltro.Equals("contem"))
                    retorno = retorno.And(EspecificacaoSprint.ContemProjeto(valorFiltro));
                else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
                {
                    List<string> nomes = valorFiltro.Split(',').ToList();
                    retorno = retorno.And(EspecificacaoSprint.ListaProjetos(nomes));
                }
            }

            return retorno;

        }
    }
}
