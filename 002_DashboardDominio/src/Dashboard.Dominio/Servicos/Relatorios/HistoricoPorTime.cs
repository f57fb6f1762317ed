/*
 * Builds a sprint-history report per project: projects are loaded from the repository (narrowed by
 * the filter when it holds values), and each one becomes a page with two tables and two column
 * charts of capacity versus executed points and returned work items per sprint. GetData produces
 * those pages as a PagesBaseViewModel, and GeneratePDF calls it, then turns each page into HTML
 * with the charts rendered as images before building a landscape PDF. setTotalWidth must be called
 * before GetData for the charts to get a width. getEspecifications converts the "projeto" filter
 * field into a combined specification, and GetFilter describes that same field to the filter
 * component.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Grid;
using Newtonsoft.Json;
using Trirand.Web.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service whose state is the repository, the filter and the chart width; all three are
    /// read by GetData on each call.
    /// </summary>
    public class HistoricoPorTime : Interfaces.Services
    {
       /// <summary>
       /// Source of the projects; each project carries its sprints, and each sprint carries its
       /// work items.
       /// </summary>
       private IRepository<TfsProjetos> repositorio;

       /// <summary>
       /// Decides in GetData whether the query is filtered, and provides the type and value of the
       /// "projeto" field to getEspecifications.
       /// </summary>
       private IFiltro _filtro;

       /// <summary>
       /// Width given to both charts of every page; it stays 0 until setTotalWidth is called.
       /// </summary>
       private int totalWidth { get; set; }

       public HistoricoPorTime() { }

       /// <summary>
       /// Construtor com repositório
       /// </summary>
       /// <param name="repo"></param>
       /// <param name="filtro"></param>
       public HistoricoPorTime(IRepository<TfsProjetos> repo, IFiltro filtro)
       {
             repositorio = repo;
             _filtro = filtro;
       }

       /// <summary>
       /// Área de analise, ajusta a largura dos gráficos (*dimensão da página)
       /// </summary>
       /// <param name="width"></param>
       public void setTotalWidth(int width)
       {
            // Keeps a 25-pixel margin, so a width of 1000 gives charts 975 wide.
            totalWidth = width - 25;
       }

       /// <summary>
       /// Obtém o resumo por sprint das equipes
       /// </summary>
       /// <param name="export"></param>
       /// <returns></returns>
       public IViewModel GetData(bool export = false)
       {
            IEnumerable<TfsProjetos> projetos;
            // With filter values, the projects come from the specification; without them, every
            // project in the repository is listed and the Active specification is not applied.
            // Both paths sort by codigo.
            if (_filtro.ContemValores())
                projetos = repositorio.Find(getEspecifications()).OrderBy(s => s.codigo);
            else
                projetos = repositorio.List().OrderBy(s => s.codigo);


            var paginasViewModel = new List<IBaseViewModel>();

            // Each project becomes exactly one page, even when all of its sprints are skipped;
            // that page then has tables with only a header row and charts with no categories.
            foreach (var projeto in projetos.ToList())
            {
                var dicGrids = new Dictionary<string, Grid.Grid>();
                var dicGraficos = new Dictionary<string, JQChart>();
                var viewModel = new BaseViewModel();

                // One row of cells per kept sprint, in the same column order as the header rows
                // added further down.
                var capacidade = new List<List<string>>();
                var devolucoes = new List<List<string>>();

                List<string> sprints = new List<string>();
                List<decimal> listCapacidadeGrafico = new List<decimal>();
                List<decimal> listExecutadoGrafico = new List<decimal>();
                List<decimal> listDevolucaoGrafico = new List<decimal>();

                // Sorting by start date puts table rows and chart categories in chronological
                // order.
                var sprintsPaginados = projeto.TfsSprints.OrderBy(s => s.datainicio).ToList();
                foreach (var sprint in sprintsPaginados)
                {
                    // Executed points are the sum over work items whose trimmed, lower-cased
                    // status is "done", taking pontosganhos when it has a value and estimado
                    // otherwise. For example, done items with pontosganhos 5 and with no
                    // pontosganhos but estimado 3 give 8.
                    decimal finalizado = sprint.TfsWorkitem.Where(wi => wi.status.Trim().ToLower().Equals("done")).ToList().Sum(i => (i.pontosganhos.HasValue) ? i.pontosganhos.Value : i.estimado);

                    // A sprint that has already ended is dropped when it has no executed points or
                    // no capacity. Sprints still running or not yet finished are kept even with
                    // zeros, so a current sprint with 0 executed still shows up.
                    if ((finalizado.Equals(0) || sprint.capacidadetotal.Equals(0)) && sprint.datafim < DateTime.Now)
                        continue;

                    #region Capacidade

                    var listaCapacidade = new List<string>();
                    listaCapacidade.Add(sprint.sprint_release + "/" + sprint.nome);
                    listaCapacidade.Add(sprint.capacidadetotal.ToString("N"));
                    listaCapacidade.Add(finalizado.ToString("N"));
                    // Percentage executed is finalizado / capacidadetotal * 100 in "N" format (two
                    // decimals, current culture); 8 of 10 gives 80 formatted with two decimals.
                    // When capacity is zero, the literal "0,00" is written instead, which avoids a
                    // division by zero.
                    listaCapacidade.Add((!sprint.capacidadetotal.Equals(0)) ? ((finalizado / sprint.capacidadetotal) * 100).ToString("N") : "0,00");

                    capacidade.Add(listaCapacidade);
                    #endregion

                    #region Devoluções

                    var listaDevolucoes = new List<string>();
                    listaDevolucoes.Add(sprint.sprint_release + "/" + sprint.nome);
                    // Counts the work items of the sprint whose devolvido equals 1.
                    listaDevolucoes.Add(sprint.TfsWorkitem.Where(wi => wi.devolvido.Equals(1)).Count().ToString());

                    devolucoes.Add(listaDevolucoes);
                    #endregion

                    // The category list and the three series lists gain one entry per kept sprint
                    // in the same iteration, so index i of each refers to the same sprint in the
                    // charts.
                    sprints.Add(sprint.sprint_release + "/" + sprint.nome);
                    listCapacidadeGrafico.Add(sprint.capacidadetotal);
                    listExecutadoGrafico.Add((finalizado));
                    listDevolucaoGrafico.Add((decimal)sprint.TfsWorkitem.Where(wi => wi.devolvido.Equals(1)).Count());
                }

                #region Facetas e Tabelas
                Grid.Grid gridCapacidade = new Grid.Grid();
                gridCapacidade.CssClass = "tablePersonalBorda";
                gridCapacidade.addAttributes("width", "100%");

                //---- Header ----//
                gridCapacidade.addRow(new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml = "Sprint"},
                        new GridTd(){InnerHtml = "Capacidade"},
                        new GridTd(){InnerHtml = "Executado"},
                        new GridTd(){InnerHtml = "Total executado (%)"}

                    }){ CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });
                //---- Estilos para o corpo da tabela ----//
                string trOdd = "";
                // Body rows alternate shading: trOdd starts empty, so the first row has only "
                // trPersonalBorda1", the second also gets "trPersonalCinza", and so on, following
                // the gray header row.
                foreach (var caps in capacidade)
                {
                    GridRow row = new GridRow();
                    row.CssClass = trOdd + " trPersonalBorda1";
                    foreach (var elements in caps)
                    {
                        row.AddCell(new GridTd() { InnerHtml = elements });
                    }
                    trOdd = string.IsNullOrEmpty(trOdd) ? "trPersonalCinza" : string.Empty;
                    gridCapacidade.addRow(row);
                }
                
                // GeneratePDF looks up the tables by the keys "capacidade" and "devolucoes", so
                // these keys must stay in sync with it.
                dicGrids.Add("capacidade", gridCapacidade);

                Grid.Grid gridDevolucoes = new Grid.Grid();
                gridDevolucoes.CssClass = "tablePersonalBorda";
                gridDevolucoes.addAttributes("width", "100%");

                //---- Header ----//
                gridDevolucoes.addRow(new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml = "Sprint"},
                        new GridTd(){InnerHtml = "Devoluções"}
                    }){ CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });
                //---- Estilos para o corpo da tabela ----//
                trOdd = "";
                foreach (var caps in devolucoes)
                {
                    GridRow row = new GridRow();
                    row.CssClass = trOdd + " trPersonalBorda1";
                    foreach (var elements in caps)
                    {
                        row.AddCell(new GridTd() { InnerHtml = elements });
                    }
                    trOdd = string.IsNullOrEmpty(trOdd) ? "trPersonalCinza" : string.Empty;
                    gridDevolucoes.addRow(row);
                }

                dicGrids.Add("devolucoes", gridDevolucoes);
                #endregion

                #region Gráficos

                // The chart ID includes the project code so each page's chart element gets its own
                // ID.
                var grafico = new JQChart
                {
                    ID="graph_executado_"+projeto.codigo,
                    XAxis = new List<ChartXAxisSettings>() { 
                        new ChartXAxisSettings
                        { 
                             // The same sprints list is shared by both charts as x-axis
                             // categories.
                             Categories = sprints
                        } 
                    },
                    YAxis = new List<ChartYAxisSettings>() 
                    { 
                        new ChartYAxisSettings 
                        {
                            Title = new ChartTitleSettings { Text = "Pontos"},
                            Min = 0
                        } 
                    },
                    Title = new ChartTitleSettings { Text = "Capacidade X Executado por Sprint" },
                    Series = new List<ChartSeriesSettings>()
                    {
                        new ChartSeriesSettings()
                        {
                            // The two series carry different Stack keys, placing them in separate
                            // stacks so capacity and executed appear as side-by-side columns for
                            // each sprint.
                            Stack = "0",
                            Name = "Capacidade",
                            Data = new List<ChartPoint>().FromCollection(listCapacidadeGrafico)
                        },
                        new ChartSeriesSettings
                        {
                             Stack ="1",
                             Name = "Executado",
                             Data = new List<ChartPoint>().FromCollection(listExecutadoGrafico)
                        }
                    },
                    ToolTip = new ChartToolTipSettings { Formatter = "function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'</b>' ;}" },
                    Width = totalWidth,
                    Type = ChartType.Column,
                    ClassName = "graphCapacidadeExecutado"
                };

                // GeneratePDF reads this chart through the "capacidade" key, the same key as the
                // matching table.
                dicGraficos.Add("capacidade", grafico);

                var graficoDevolucoes = new JQChart
                {
                    ID = "graph_devolucao_" + projeto.codigo,
                    XAxis = new List<ChartXAxisSettings>() { 
                        new ChartXAxisSettings
                        { 
                             Categories = sprints
                        } 
                    },
                    YAxis = new List<ChartYAxisSettings>() 
                    { 
                        new ChartYAxisSettings 
                        {
                            Title = new ChartTitleSettings { Text = "Pontos"},
                            Min = 0
                        } 
                    },
                    Title = new ChartTitleSettings { Text = "Devoluções" },
                    Series = new List<ChartSeriesSettings>()
                    {
                        new ChartSeriesSettings
                        {
                             Stack ="0",
                             Name = "Devoluções",
                             Data = new List<ChartPoint>().FromCollection(listDevolucaoGrafico)
                        }
                    },
                    ToolTip = new ChartToolTipSettings { Formatter = "function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}" },
                    Width = totalWidth,
                    Type = ChartType.Column,
                    ClassName = "graphDevolucao"
                };

                // The "devolucoes" key is read back by GeneratePDF along with the matching table.
                dicGraficos.Add("devolucoes", graficoDevolucoes);


                #endregion

                viewModel.setGrids(dicGrids);
                viewModel.setGraphs(dicGraficos);
                // The project name becomes the page title, and GeneratePDF uses it as the h1
                // heading and as part of the chart image names.
                viewModel.Title = projeto.nome;
                paginasViewModel.Add(viewModel);


            }

            // Pages keep the sorted project order.
            var dataToPaginate = new PagesBaseViewModel(paginasViewModel);

            return dataToPaginate;
       }


       /// <summary>
       /// Obtém o filtro para setar no componente
       /// </summary>
       /// <returns></returns>
       public JsonResult GetFilter()
       {

           FiltroJson Json = new FiltroJson();

           // Exposes a single text field, "projeto"; FILTRAR holds a SQL query that returns the
           // distinct names of tfs_projetos rows with DELETADO = 0, ordered by name.
           Json.AddFiltro(new FiltroDisponivel()
           {
               CAMPO = "projeto",
               NOMEAMIGAVEL = "Projeto",
               TIPO = "texto",
               FILTRAR = "SELECT DISTINCT NOME FROM tfs_projetos WHERE DELETADO = 0 order by NOME"
           });

           return Json.GetJson();
       }


       /// <summary>
       /// Gera o pdf do relatório
       /// </summary>
       /// <returns></returns>
       public string GeneratePDF()
       {
           // The cast relies on GetData returning the PagesBaseViewModel, which is read here
           // through IBaseViewModel.getPages.
           IBaseViewModel viewModel = (IBaseViewModel)GetData(true);

           List<IHtmlString> lista = new List<IHtmlString>();

           // The converter name is "HistoricoPorTime" followed by the current date and time as
           // text, with "/" and ":" removed.
           ConvertChart converter = new ConvertChart("HistoricoPorTime" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

           // Each page becomes one HTML block in this order: title, capacity table, capacity chart
           // image, returns table, returns chart image. Each chart is converted to a 900 by 250
           // image named from its key and the page title.
           foreach (var item in viewModel.getPages())
           {
               string html = string.Empty;
               html += @"<h1>" + item.Title + @"</h1>

<div class='divRow'>
    " + item.getGridsDictionary()["capacidade"].getHtml() + @"
</div>

<div class='divRow'>
    <img src='" + converter.ConvertToImage(item.getGraphs()["capacidade"], "capacidade_" + item.Title, heightImage: 250, widthImage: 900) + @"' />
</div>

<div class='divRow'>
    " + item.getGridsDictionary()["devolucoes"].getHtml() + @"
</div>

<div class='divRow'>
    <img src='" + converter.ConvertToImage(item.getGraphs()["devolucoes"], "devolucoes_" + item.Title, heightImage : 250, widthImage : 900) + @"' />
</div>";

               lista.Add(new HtmlString(html));
           }

           // The PDF receives one HTML fragment per project, in page order.
           PDF pdf = new PDF(lista);

           pdf.setOrientation(OrientationPageEnum.landscape.ToString());
           pdf.setFileName("Resumo de Sprint");
           pdf.setHeader("Resumo de Sprint");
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
           // GeneratePdf is called before GetUrlPath, so the returned path points to the generated
           // file.
           pdf.GeneratePdf();

           return pdf.GetUrlPath();
       }

       /// <summary>
       /// Gera relatório em excel (ainda não está implementado)
       /// </summary>
       /// <returns></returns>
       public string GenerateExcel()
       {
           string path = "";

           return path;
       }

       /// <summary>
       /// Obtém as especificações do filtro
       /// </summary>
       /// <returns></returns>
       private IEspecificacao<TfsProjetos> getEspecifications()
       {
             // Specification building starts here; the filter clauses below are then ANDed onto
             // the Active specification.
             IEspecificacao<TfsProjetos> especification = EspecificacaoProjetos.CodigoNotNull();

             especification = EspecificacaoProjetos.Active();

             // When the "projeto" field has no value, or its type matches none of the branches,
             // only the Active specification is returned.
             if (_filtro.CampoContemValor("projeto"))
             {
               string tipoFiltro = _filtro.PegarTipoFiltro("projeto");
               string valorFiltro = _filtro.PegarValorCampo("projeto");

               // Type names are compared exactly and case-sensitively: "igual" matches the name
               // exactly, "diferente" excludes it, and "contem" matches names containing the
               // value.
               if (tipoFiltro.Equals("igual"))
               {
                   especification = especification.And(EspecificacaoProjetos.NomeIgual(valorFiltro));
               }
               else if (tipoFiltro.Equals("diferente"))
               {
                   especification = especification.And(EspecificacaoProjetos.NomeDiferente(valorFiltro));
               }
               else if (tipoFiltro.Equals("contem"))
               {
                   especification = especification.And(EspecificacaoProjetos.ContemNome(valorFiltro));
               }
               else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
               {
                   // Splits on commas without trimming, so "A,B" gives "A" and "B", while "A, B"
                   // gives "A" and " B" with a leading space.
                   List<string> listaNomes = valorFiltro.Split(',').ToList();
                   if (listaNomes != null && listaNomes.Count > 0)
                       especification = especification.And(EspecificacaoProjetos.ListaNomes(listaNomes));
               }
             }

             return especification;
       }


       public Dashboard.Dominio.Interfaces.IViewModel GetDataDetalhamento()
       {
           throw new NotImplementedException();
       }


       public void setGraphID(string id)
       {
           throw new NotImplementedException();
       }
    }


}
