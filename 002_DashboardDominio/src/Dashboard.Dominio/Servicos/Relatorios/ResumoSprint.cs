/*
 * Builds a per-sprint summary report from sprints loaded through the repository, either filtered
 * by a specification built from IFiltro or unfiltered. For each sprint, GetData fills four grids
 * and four charts (capacity, status, person, task level) under fixed dictionary keys, and collects
 * one page per sprint into a PagesBaseViewModel. GeneratePDF calls GetData and reads those same
 * keys to turn each page into HTML with chart images, then writes a landscape PDF and returns its
 * URL path. GetFilter advertises the "sprint" and "projeto" fields that getEspecifications reads
 * back. Call setTotalWidth before GetData, since every chart width is derived from totalWidth.
 */
using System.Collections.Generic;
using System;
using System.Web.Mvc;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using System.Linq;
using Grid;
using Trirand.Web.Mvc;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.Components;
using System.Web;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ResumoSprint : Services
    {
        /// <summary>
        /// Repository GetData queries. It is assigned by the two constructors that take parameters.
        /// </summary>
        private IRepository<TfsSprint> repositorio = null;
        /// <summary>
        /// Filter state read by GetData and getEspecifications to decide which sprints to load.
        /// </summary>
        private IFiltro _filtro = null;

        /// <summary>
        /// Width basis for charts, in pixels. Pie charts use 40% of it and the capacity column
        /// chart uses all of it. It stays 0 until setTotalWidth is called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Controller given to the three-argument constructor.
        /// </summary>
        private ControllerBase _controller { get; set; }

        public ResumoSprint()
        {

        }

        /// <summary>
        /// Wires the repository and filter that GetData needs.
        /// </summary>
        public ResumoSprint(IRepository<TfsSprint> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// Same as the two-argument constructor, and also stores the controller.
        /// </summary>
        public ResumoSprint(IRepository<TfsSprint> repo, IFiltro filtro, ControllerBase controller)
        {
            repositorio = repo;
            _filtro = filtro;
            _controller = controller;
        }

        /// <summary>
        /// Seta o tamanho a ser utilizado nos gráficos, dependendo da tela em que será mostrado
        /// </summary>
        /// <param name="width">Tamanho</param>
        public void setTotalWidth(int width)
        {
            // Keeps a 25-pixel margin. For example, width 1000 gives totalWidth 975, so each pie
            // chart gets (Int32)(975 * 0.4) = 390.
            totalWidth = width - 25;
        }

        /// <summary>
        /// Runs the query, then builds one page per sprint from its work items and people. Each
        /// page holds grids and charts under the keys "capacidade", "status", "pessoa" and "nivel".
        /// Grid rows carry culture-formatted ("N") numbers.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IQueryable<TfsSprint> sprints = null;

            // When the filter has values, only sprints matching the combined specification are
            // loaded. Both branches order by project code and then start date, so pages come
            // grouped by project in chronological order.
            if(_filtro.ContemValores())
            {
                sprints = repositorio.Find(getEspecifications()).OrderBy(s => s.codigoprojeto).ThenBy(s => s.datainicio);
            }
            else
            {
                sprints = repositorio.List().OrderBy(s => s.codigoprojeto).ThenBy(s => s.datainicio);
            }

            List<IBaseViewModel> pages = new List<IBaseViewModel>();

            // ToList runs the query once before the loop. Each resulting sprint produces exactly
            // one page.
            foreach (TfsSprint sprint in (sprints.ToList()))
            {
                #region variaveis
                // The keys added to these dictionaries are looked up by name in GeneratePDF.
                // Renaming a key here means GeneratePDF must change too.
                Dictionary<string, Grid.Grid> grids = new Dictionary<string, Grid.Grid>();
                Dictionary<string, JQChart> graphs = new Dictionary<string, JQChart>();
                IBaseViewModel page = new BaseViewModel();
                #endregion

                #region Totais
                // Status is trimmed and lower-cased before comparison, so "Done" and " DONE " both
                // count as finished. This list feeds both the totals grid and the per-person
                // figures.
                List<TfsWorkitem> workitemsconcluido = sprint.TfsWorkitem.Where(wi => wi.status.Trim().ToLower().Equals("done")).ToList();
                Grid.Grid capacidade = new Grid.Grid() { CssClass = "tablePersonalBorda" };
                capacidade.addAttributes("width", "100%");
                capacidade.addRow(new GridRow(new List<ICell>() { new GridTd { InnerHtml = "Capacidade" }, new GridTd { InnerHtml = "Pontos executados" }, new GridTd { InnerHtml = "Total executado (%)" } }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });
                // Uses pontosganhos when present, otherwise falls back to estimado. Example: one
                // done item with estimado 5 and no pontosganhos, plus one with estimado 3 and
                // pontosganhos 2, gives 5 + 2 = 7.
                decimal valorexecutado = workitemsconcluido.Sum(i => i.pontosganhos == null ? i.estimado : Convert.ToDecimal(i.pontosganhos));
                // Third cell is executed points over total capacity times 100. For example,
                // capacity 40 and 30 executed give 75. A zero capacity shows a fixed text instead
                // of dividing.
                capacidade.addRow(new GridRow(new List<ICell>()
                {
                    new GridTd {InnerHtml = sprint.capacidadetotal.ToString("N")},
                    new GridTd {InnerHtml = valorexecutado.ToString("N") },
                    new GridTd {InnerHtml = sprint.capacidadetotal != 0 ? ((valorexecutado / Convert.ToDecimal(sprint.capacidadetotal)) * 100).ToString("N") : "0,00"},
                }) { CssClass = "trPersonalBorda1" });
                grids.Add("capacidade", capacidade);
                #endregion

                #region Por status
                // Sum of estimates across all work items, whatever their status. It is the
                // denominator for the status percentages.
                decimal totalpontos = sprint.TfsWorkitem.Sum(wi => wi.estimado);
                Grid.Grid status = new Grid.Grid() { CssClass = "tablePersonalBorda" };
                status.addAttributes("width", "100%");
                status.addRow(new GridRow(new List<ICell>() { new GridTd { InnerHtml = "Status" }, new GridTd { InnerHtml = "Quantidade de pontos" }, new GridTd { InnerHtml = "Total (%)" } }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                List<ChartPoint> statahgp = new List<ChartPoint>();
                // Holds the stripe class for the next row. It alternates between empty and
                // "trPersonalCinza", so the first data row under the gray header is unshaded.
                string corlinha = "";
                // Groups on the raw status value without trimming or lower-casing, unlike the done
                // filter above. Each group reports the sum of estimado for its status.
                foreach (var wi in sprint.TfsWorkitem.GroupBy(wi => wi.status).Select(wi => new { quantidade = wi.Sum(i => i.estimado), status = wi.First().status }))
                {
                    // Share of estimated points in this status. For example, 5 of 20 total gives
                    // 25. When the total is zero, 0 is used.
                    var porcentagem = (totalpontos.Equals(0)) ? 0 : (wi.quantidade / totalpontos) * 100;
                    ChartPoint pontos = new ChartPoint()
                    {
                        X = wi.status,
                        Y = porcentagem
                    };
                    statahgp.Add(pontos);
                    status.addRow(new GridRow(new List<ICell>()
                    {
                        new GridTd { InnerHtml = wi.status },
                        new GridTd { InnerHtml = wi.quantidade.ToString("N")},
                        new GridTd { InnerHtml = porcentagem.ToString("N") }
                    }) { CssClass = (corlinha + " trPersonalBorda1") });

                    // Flips the stripe class for the next row.
                    corlinha = string.IsNullOrEmpty(corlinha) ? "trPersonalCinza" : string.Empty;
                }
                grids.Add("status", status);

                // The ID includes the sprint code so charts from different sprint pages get
                // distinct IDs. The tooltip formatter is JavaScript that prints the point name and
                // the value to two decimals with a percent sign.
                JQChart graphPorStatus = new JQChart()
                {
                    Type = ChartType.Pie,
                    ID = "graph_status_" + sprint.codigo.ToString(),
                    Title = new ChartTitleSettings { Text = "Pontos por status" },
                    Series = new List<ChartSeriesSettings>
                    {
                        new ChartSeriesSettings {
                            Data = statahgp,
                            Type = ChartType.Pie,
                        },
                    },
                    ToolTip = new ChartToolTipSettings()
                    {
                        Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                    },
                    Width = (Int32)(totalWidth * 0.4)
                };
                graphs.Add("status", graphPorStatus);
                #endregion

                #region Por pessoa
                // Points for the per-person pie chart, one per listed person.
                List<ChartPoint> pessoahgp = new List<ChartPoint>();
                Grid.Grid pessoas = new Grid.Grid() { CssClass = "tablePersonalBorda" };
                pessoas.addAttributes("width", "100%");
                pessoas.addRow(new GridRow(new List<ICell>() { new GridTd { InnerHtml = "Nome" }, new GridTd { InnerHtml = "Pontos executados" }, new GridTd { InnerHtml = "Total (%)" } }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });
                // Resets striping so this grid starts unshaded like the status grid.
                corlinha = "";

                // These three lists are filled together with one entry per listed person. Index i
                // in each refers to the same person and feeds the capacity chart's categories and
                // its two series.
                List<string> categories = new List<string>();
                List<decimal> valorCapacidade = new List<decimal>();
                List<decimal> valorExecutado = new List<decimal>();

                // Only people with capacity above zero are considered.
                foreach (TfsPessoaSprint pessoa in sprint.TfsPessoaSprint.Where(p => p.capacidade > 0).ToList())
                {
                    // Entries without a loaded Pessoa are skipped entirely, so they add no grid
                    // row, chart point or list entry.
                    if (pessoa.Pessoa != null)
                    {
                        // Executed points for this person: done items whose codigopessoa matches,
                        // with the same pontosganhos/estimado fallback as the sprint total.
                        decimal total = workitemsconcluido.Where(wi => (wi.codigopessoa == pessoa.codigopessoa)).Sum(wi => (wi.pontosganhos == null ? wi.estimado : Convert.ToDecimal(wi.pontosganhos)));
                        // Share of the sprint's executed points. For example, 6 of 30 gives 20.
                        // Done items belonging to people who are not listed still count in the
                        // denominator, so the listed rows can total under 100.
                        var porcentagem = (valorexecutado.Equals(0)) ? 0 : ((total / valorexecutado) * 100);
                        ChartPoint pontos = new ChartPoint()
                        {
                            X = pessoa.Pessoa.nome,
                            Y = porcentagem
                        };
                        pessoahgp.Add(pontos);
                        pessoas.addRow(new GridRow(new List<ICell>()
                        {
                            new GridTd { InnerHtml = pessoa.Pessoa.nome },
                            new GridTd { InnerHtml = total.ToString("N")},
                            new GridTd { InnerHtml = porcentagem.ToString("N") }
                        }) { CssClass = (corlinha + " trPersonalBorda1") });

                        corlinha = string.IsNullOrEmpty(corlinha) ? "trPersonalCinza" : string.Empty;
                        // Appended in the same step as the capacity and executed values to keep
                        // the three lists index-aligned.
                        categories.Add(pessoa.Pessoa.nome);
                        valorCapacidade.Add(pessoa.capacidade);
                        valorExecutado.Add(total);
                    }
                }
                grids.Add("pessoa", pessoas);

                // Pie of each listed person's share of executed points, sized like the other pie
                // charts.
                JQChart graphPorPessoa = new JQChart()
                {
                    Type = ChartType.Pie,
                    ID = "graph_pessoa_" + sprint.codigo.ToString(),
                    Title = new ChartTitleSettings { Text = "Pontos executados" },
                    Series = new List<ChartSeriesSettings>
                    {
                        new ChartSeriesSettings {
                            Data = pessoahgp,
                            Type = ChartType.Pie,
                        },
                    },
                    ToolTip = new ChartToolTipSettings()
                    {
                        Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                    },
                    Width = (Int32)(totalWidth * 0.4)
                };
                graphs.Add("pessoa", graphPorPessoa);
                #endregion

                #region Capacidade
                // Column chart comparing capacity and executed points per person, with the person
                // names as x-axis categories. The two series carry distinct Stack values, so they
                // sit in separate stacks. It uses the full totalWidth rather than 40%.
                JQChart graphPorCapacidade = new JQChart()
                {
                    ID = "graph_capacidade_" + sprint.codigo.ToString(),
                    XAxis = new List<ChartXAxisSettings>
                    {
                        new ChartXAxisSettings { Categories = categories }},
                    YAxis = new List<ChartYAxisSettings>
                    {
                        new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Pontos" }, Min = 0 }},
                    Title = new ChartTitleSettings { Text = "Capacidade X Executado do Time" },
                    Series = new List<ChartSeriesSettings>
                    {
                        new ChartSeriesSettings {
                            Stack = "0",
                            Name = "Capacidade",
                            Data = ((new List<ChartPoint>()).FromCollection(valorCapacidade)),
                        },
                        new ChartSeriesSettings {
                            Stack = "1",
                            Name = "Executado",
                            Data = ((new List<ChartPoint>()).FromCollection(valorExecutado)),
                        },
                    },
                    ToolTip = new ChartToolTipSettings()
                    {
                        Formatter = "function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'</b>' ;}"
                    },
                    Width = totalWidth,
                    Type = ChartType.Column,
                    ClassName = "graphCapacidade"
                };
                graphs.Add("capacidade", graphPorCapacidade);
                #endregion

                #region por nivel
                // Counts tasks per level, unlike the status grid, which sums points.
                Grid.Grid nivel = new Grid.Grid() { CssClass = "tablePersonalBorda" };
                nivel.addAttributes("width", "100%");
                nivel.addRow(new GridRow(new List<ICell>() { new GridTd { InnerHtml = "Nível da tarefa" }, new GridTd { InnerHtml = "Quantidade de tarefas" }, new GridTd { InnerHtml = "Total (%)" } }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });
                List<ChartPoint> nivelhgp = new List<ChartPoint>();
                corlinha = "";
                // Total number of work items in the sprint. It is the denominator for the level
                // percentages and is shown in the closing row.
                int total_nivel = (Int32)sprint.TfsWorkitem.Count();
                // Groups work items by the name of their TfsNiveisTarefa. Each group reports how
                // many items fall in it.
                foreach (var wi in sprint.TfsWorkitem.GroupBy(wi => wi.TfsNiveisTarefa.nome).Select(wi => new { quantidade = wi.Count(), nivel = wi.First().TfsNiveisTarefa.nome }))
                {
                    // Converts to decimal before dividing so the result is not truncated. For
                    // example, 3 of 12 gives 25. With no work items, 0 is used.
                    var porcentagem = (total_nivel.Equals(0)) ? 0 : (Convert.ToDecimal(wi.quantidade) / Convert.ToDecimal(total_nivel)) * 100;
                    ChartPoint pontos = new ChartPoint()
                    {
                        X = wi.nivel,
                        Y = porcentagem
                    };
                    nivelhgp.Add(pontos);

                    nivel.addRow(new GridRow(new List<ICell>()
                    {
                        new GridTd { InnerHtml = wi.nivel },
                        new GridTd { InnerHtml = wi.quantidade.ToString() },
                        new GridTd { InnerHtml = porcentagem.ToString("N") }
                    }) { CssClass = (corlinha + " trPersonalBorda1") });

                    corlinha = string.IsNullOrEmpty(corlinha) ? "trPersonalCinza" : string.Empty;
                }
                // Closing row where the total spans the last two columns, using whatever stripe
                // class is next in the alternation.
                nivel.addRow(new GridRow(new List<ICell>() {
                    new GridTd { InnerHtml = "Total" },
                    new GridTd { InnerHtml = total_nivel.ToString(), ColSpan = 2, Align="center" }
                }) { CssClass = (corlinha + " trPersonalBorda1") });

                grids.Add("nivel", nivel);

                JQChart graphPorNivel = new JQChart()
                {
                    Type = ChartType.Pie,
                    ID = "graph_nivel_" + sprint.codigo.ToString(),
                    Title = new ChartTitleSettings { Text = "Nível das tarefas" },
                    Series = new List<ChartSeriesSettings>
                    {
                        new ChartSeriesSettings {
                            Data = nivelhgp,
                            Type = ChartType.Pie,
                        },
                    },
                    ToolTip = new ChartToolTipSettings()
                    {
                        Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                    },
                    Width = (Int32)(totalWidth * 0.4)
                };
                graphs.Add("nivel", graphPorNivel);
                #endregion

                page.setGrids(grids);
                page.setGraphs(graphs);
                // Page title in the form "project - sprint". GeneratePDF also uses it in the names
                // of the chart images.
                page.Title = sprint.TfsProjetos.nome + " - " + sprint.nome;
                pages.Add(page);
            }

            // Wraps every sprint page. With no matching sprints, the list is empty.
            return new PagesBaseViewModel(pages);
        }

        /// <summary>
        /// Describes the filter fields the UI may offer. Each CAMPO must match the field name
        /// getEspecifications checks. FILTRAR holds the SQL that lists the selectable values.
        /// </summary>
        public JsonResult GetFilter()
        {
            FiltroJson filtro = new FiltroJson();

            // Options are sprint codes labelled "project/sprint". This fits the "selecionar"
            // branch, which filters by code.
            filtro.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "sprint",
                NOMEAMIGAVEL = "Sprint",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT s.CODIGO, CONCAT(p.NOME, '/', s.NOME) AS nomeApresentar FROM tfs_sprint s inner join tfs_projetos p on p.CODIGO = s.CODIGOPROJETO  order by p.NOME, s.NOME"
            });

            // Options are names of projects with DELETADO = 0, which the project branches compare
            // by name.
            filtro.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "projeto",
                NOMEAMIGAVEL = "Projeto",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT NOME FROM tfs_projetos WHERE DELETADO = 0 order by NOME"
            });

            return filtro.GetJson();
        }

        /// <summary>
        /// Reuses GetData and renders each page as HTML: the capacity grid, then the capacity chart
        /// image, then three rows that each pair a chart image with its grid. The PDF is generated,
        /// and its URL path is returned.
        /// </summary>
        public string GeneratePDF()
        {
            IBaseViewModel data = (IBaseViewModel)GetData(true);

            List<IHtmlString> pages = new List<IHtmlString>();

            // The converter name combines the report name with the current time, with slashes and
            // colons removed from the text.
            ConvertChart chart = new ConvertChart("ResumoSprint" + System.DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            // Each page's dictionaries are looked up by the keys GetData adds. The chart image
            // names combine a key prefix with the page title. The rowGraph/rowGrid divs get the
            // 40%/60% widths defined in the CSS below.
            foreach (IBaseViewModel page in data.getPages())
            {
                string content = string.Empty;
                content += "<h1>" + page.Title + @"</h1>
<div class='divRow'>
    " + page.getGridsDictionary()["capacidade"].getHtml() + @"
</div>

<div class='divRow'>
    <img src='" + chart.ConvertToImage(page.getGraphs()["capacidade"], "capacidade_" + page.Title, 450, 900) + @"' />
</div>

<div class='divRow'>
    <div class='rowGraph'>
        <img src='" + chart.ConvertToImage(page.getGraphs()["status"], "status_" + page.Title, 160) + @"' />
    </div>
    <div class='rowGrid'>
        " + page.getGridsDictionary()["status"].getHtml() + @"
    </div>
</div>

<div class='divRow'>
    <div class='rowGraph'>
        <img src='" + chart.ConvertToImage(page.getGraphs()["pessoa"], "pessoa_" + page.Title, 200) + @"' />
    </div>
    <div class='rowGrid'>
        " + page.getGridsDictionary()["pessoa"].getHtml() + @"
    </div>
</div>

<div class='divRow'>
    <div class='rowGraph'>
        <img src='" + chart.ConvertToImage(page.getGraphs()["nivel"], "nivel_" + page.Title, 160) + @"' />
    </div>
    <div class='rowGrid'>
        " + page.getGridsDictionary()["nivel"].getHtml() + @"
    </div>
</div>";

                // Wrapped as HtmlString so the assembled markup is passed along as HTML.
                pages.Add(new HtmlString(content));
            }

            // Configures landscape orientation, file name and header. The CSS defines the classes
            // the grids and the page layout use, including the gray stripe and the bordered table.
            PDF final = new PDF(pages);
            final.setOrientation("landscape");
            final.setFileName("Resumo de Sprint");
            final.setHeader("Resumo de Sprint");
            final.AddCss(@"td {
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

            // Must run before GetUrlPath, which returns the location of the file produced here.
            final.GeneratePdf();

            return final.GetUrlPath();
        }

        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cria a especification que será utilizada para filtrar os dados
        /// </summary>
        /// <returns>Especificação</returns>
        private IEspecificacao<TfsSprint> getEspecifications()
        {
            // Starts from the CodigoNotNull condition and ANDs one more condition for each filled
            // field. A tipofiltro that matches no branch adds nothing for that field.
            IEspecificacao<TfsSprint> spec = EspecificacaoSprint.CodigoNotNull();

            if (_filtro.CampoContemValor("sprint"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("sprint");
                string valorfiltro = _filtro.PegarValorCampo("sprint");

                if (tipofiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoSprint.NomeIgual(valorfiltro));
                }
                else if (tipofiltro.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoSprint.NomeDiferente(valorfiltro));
                }
                else if (tipofiltro.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoSprint.ContemNome(valorfiltro));
                }
                else if (tipofiltro.Equals("lista"))
                {
                    // "lista" takes comma-separated sprint names.
                    var lista = valorfiltro.Split(',').ToList();
                    spec = spec.And(EspecificacaoSprint.ListaNomes(lista));
                }
                else if (tipofiltro.Equals("selecionar"))
                {
                    // "selecionar" values are sprint codes, matching the CODIGO column that the
                    // sprint filter query returns.
                    var lista = valorfiltro.Split(',').ToList();
                    spec = spec.And(EspecificacaoSprint.ListaCodigos(lista));
                }
            }

            // Project conditions are combined with any sprint condition, so both must hold.
            if (_filtro.CampoContemValor("projeto"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("projeto");
                string valorfiltro = _filtro.PegarValorCampo("projeto");

                if (tipofiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoSprint.ProjetoIgual(valorfiltro));
                }
                else if (tipofiltro.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoSprint.ProjetoDiferente(valorfiltro));
                }
                else if (tipofiltro.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoSprint.ContemProjeto(valorfiltro));
                }
                else if (tipofiltro.Equals("lista") || tipofiltro.Equals("selecionar"))
                {
                    var lista = valorfiltro.Split(',').ToList();
                    spec = spec.And(EspecificacaoSprint.ListaProjetos(lista));
                }
            }

            // The result is used by GetData only when the filter reports values.
            return spec;
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }
}
