/*
 * Builds a report with one page for each sprint and team member: a capacity table, a task-level
 * table with a pie chart, a returned-task table, and a returned-task level table with its own
 * chart. GetData does the work. getEspecifications turns the sprint, project and member filters
 * into a repository query, and GetData then narrows members in memory. It collects each page's
 * grids and charts in dictionaries keyed by fixed names. GeneratePDF calls GetData and reads those
 * same keys to lay out HTML for each page, so the keys in both methods must stay in step. Chart
 * widths come from setTotalWidth and stay 0 until it is called.
 */
using Dashboard.Contexto;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using Trirand.Web.Mvc;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using System.Data;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Holds the repository, the filter and a chart width as instance state, so one instance serves
    /// one filter setting at a time.
    /// </summary>
    public class DetalhadoMembroEquipeService : Services
    {
        #region Atributos

        /// <summary>
        /// Source of sprints: GetData calls Find with a specification when the filter has values,
        /// and List otherwise.
        /// </summary>
        private IRepository<TfsSprint> repositorio;
        /// <summary>
        /// Supplies values and filter types keyed by 'sprint', 'projeto' and 'membro'. GetData and
        /// getEspecifications both read it, so it must be set before either runs.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Chart base width already reduced by setTotalWidth. Each pie chart takes 40% of it,
        /// truncated to int.
        /// </summary>
        private int totalWidth { get; set; }
        
        /// <summary>
        /// Set only by the three-argument constructor.
        /// </summary>
        private ControllerBase _controller { get; set; }

        #endregion Atributos

        #region Construtores

        /// <summary>
        /// Leaves the repository and filter null, so GetData, GeneratePDF and getEspecifications
        /// need one of the other constructors.
        /// </summary>
        public DetalhadoMembroEquipeService()
        { }

        /// <summary>
        /// Leaves _controller null.
        /// </summary>
        public DetalhadoMembroEquipeService(IRepository<TfsSprint> repo, IFiltro filtro)
        {
            this.repositorio = repo;
            this._filtro = filtro;
        }

        #endregion Construtores

        #region Metodos

        /// <summary>
        /// Returns a PagesBaseViewModel with one page for each sprint and member pair. Pages follow
        /// project code, then sprint start date, then the order of the sprint's members.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IQueryable<TfsSprint> result;
            // Raw member filter value; for 'lista' and 'selecionar' it is a comma-separated list.
            string nome = string.Empty;

            List<string> nomes = new List<string>();
            // At most one of these four flags becomes true. When all stay false, no member
            // filtering happens in memory and every member of the returned sprints is kept.
            bool igual = false;
            bool contem = false;
            bool diferente = false;
            bool lista = false;

            //prepara os dados para a pesquisa
            if (_filtro.ContemValores())
            {
                if (_filtro.CampoContemValor("membro"))
                {
                    // A filter type other than the four handled leaves every flag false, which
                    // acts like no member filter.
                    string test = _filtro.PegarTipoFiltro("membro");
                    nome = _filtro.PegarValorCampo("membro");

                    if (test.Equals("igual"))
                        igual = true;
                    else if (test.Equals("diferente"))
                        diferente = true;
                    else if (test.Equals("contem"))
                        contem = true;
                    else if (test.Equals("lista") || test.Equals("selecionar"))
                    {
                        // Entries are lowercased but not trimmed, while member names are trimmed
                        // before lookup. So 'ana,bruno' matches a member 'Bruno ', but in 'ana,
                        // bruno' the second entry keeps its leading space.
                        nomes = nome.ToLower().Split(',').ToList();
                        lista = true;
                    }
                }

                // getEspecifications adds the member condition at sprint level. The in-memory pass
                // below still decides which members of those sprints get pages.
                result = repositorio.Find(this.getEspecifications()).OrderBy(s => s.codigoprojeto).ThenBy(s => s.datainicio);
            }
            else
                result = repositorio.List().OrderBy(s => s.codigoprojeto).ThenBy(s => s.datainicio);

            // Distinct person ids that pass the member filter, collected over all returned
            // sprints. A person who passes once gets a page in every returned sprint they belong
            // to.
            List<int> pessoasId = new List<int>();
            // Builds the whole id set first, so the page-building pass only needs a Contains
            // check.
            foreach (var sprint in result.ToList())
            {
                foreach (var pessoa in sprint.TfsPessoaSprint.ToList())
                {
                    // Each person is tested once, in the first sprint where they appear. With no
                    // member filter, every id is added, including rows whose Pessoa is null; the
                    // page pass skips those.
                    if (!pessoasId.Contains(pessoa.codigopessoa))
                    {
                        // Comparison ignores case and surrounding spaces. With filter 'Ana' and
                        // type 'diferente', a member 'ana ' is excluded and 'Bruno' is kept.
                        // Members with no Pessoa never pass a named filter.
                        if (igual && pessoa.Pessoa != null && pessoa.Pessoa.nome.Trim().ToLower().Equals(nome.Trim().ToLower()))
                            pessoasId.Add(pessoa.codigopessoa);

                        else if (diferente && pessoa.Pessoa != null && !pessoa.Pessoa.nome.Trim().ToLower().Equals(nome.Trim().ToLower()))
                            pessoasId.Add(pessoa.codigopessoa);

                        else if (contem && pessoa.Pessoa != null && pessoa.Pessoa.nome.Trim().ToLower().Contains(nome.Trim().ToLower()))
                            pessoasId.Add(pessoa.codigopessoa);

                        else if (lista && pessoa.Pessoa != null && nomes.Contains(pessoa.Pessoa.nome.Trim().ToLower()))
                            pessoasId.Add(pessoa.codigopessoa);

                        else if (!igual && !diferente && !contem && !lista)
                            pessoasId.Add(pessoa.codigopessoa);
                    }
                }
            }

            // Receives one page per sprint and member, in the order they are built.
            List<IBaseViewModel> pages = new List<IBaseViewModel>();

            foreach (var sprint in result.ToList())
            {
                // The sprint's completed items with an assigned person; status is compared trimmed
                // and lowercased against 'done'. Both the capacity total and the returned-points
                // base use this list.
                var workitensFeitos = sprint.TfsWorkitem
                    .Where(wi => wi.status.Trim().ToLower().Equals("done") && wi.codigopessoa != null)
                    .ToList();

                // Members not in pessoasId, or with no Pessoa record, get no page.
                foreach (var pessoa in sprint.TfsPessoaSprint.ToList())
                {
                    if (pessoasId.Contains(pessoa.codigopessoa))
                    {
                        if (pessoa.Pessoa != null)
                        {
                            // The keys used below ('capacidade', 'nivel', 'devolvido',
                            // 'nivelDevolvida') are read back by GeneratePDF, so renaming one
                            // needs the same change there.
                            Dictionary<string, Grid.Grid> grids = new Dictionary<string, Grid.Grid>();
                            Dictionary<string, JQChart> graphs = new Dictionary<string, JQChart>();

                            IBaseViewModel page = new BaseViewModel();

                            // Title is the project name plus the sprint name, and the subtitle is
                            // the member name. GeneratePDF also uses both in chart image names.
                            page.Title = sprint.TfsProjetos.nome + " - " + sprint.nome;
                            page.SubTitle = pessoa.Pessoa.nome;
                            // Points delivered: for each of the member's done items, the earned
                            // points when set, otherwise the estimate. Example: one item earning 3
                            // and one with no earned value but an estimate of 5 give 8.
                            decimal totalEstimado = workitensFeitos
                                .Where(i => i.codigopessoa.Equals(pessoa.codigopessoa))
                                .Sum(i => i.pontosganhos != null ? i.pontosganhos.Value : i.estimado);

                            Grid.Grid gridCapacidade = new Grid.Grid();
                            gridCapacidade.CssClass = "tablePersonalBorda";
                            gridCapacidade.addAttributes("width", "100%");

                            // Header row shaded with trPersonalCinza; the PDF CSS styles these
                            // class names.
                            gridCapacidade.addRow(new GridRow(new List<ICell>(){
                                new GridTd() { InnerHtml = "Capacidade" },
                                new GridTd() { InnerHtml = "Pontos executados" },
                                new GridTd() { InnerHtml = "Total executado (%)" }
                            }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                            // Percentage is delivered points over capacity: 8 against a capacity
                            // of 10 gives 80 in 'N' format. Zero capacity shows the literal '0,00'
                            // instead of dividing.
                            gridCapacidade.addRow(new GridRow(new List<ICell>(){
                                new GridTd() { InnerHtml = pessoa.capacidade.ToString("N") },
                                new GridTd() { InnerHtml = totalEstimado.ToString("N") },
                                new GridTd() { InnerHtml = pessoa.capacidade.Equals(0) ? "0,00" : ((totalEstimado / pessoa.capacidade) * 100).ToString("N") }
                            }) { CssClass = "trPersonalBorda1" });

                            grids.Add("capacidade", gridCapacidade);
                            /* FIM */

                            /* INICIO NÍVEL DA TAREFA */
                            Grid.Grid gridNivel = new Grid.Grid();
                            gridNivel.CssClass = "tablePersonalBorda";
                            gridNivel.addAttributes("width", "100%");

                            gridNivel.addRow(new GridRow(new List<ICell>(){
                                new GridTd() { InnerHtml = "Nível da Tarefa" },
                                new GridTd() { InnerHtml = "Quantidade de Tarefas" },
                                new GridTd() { InnerHtml = "Total (%)" }
                            }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                            // Counts every item assigned to the member, whatever its status,
                            // unlike the done-only totals. It is the denominator for the level
                            // percentages.
                            int totalTarefas = sprint.TfsWorkitem
                                .Where(wi => wi.codigopessoa.HasValue && wi.codigopessoa.Equals(pessoa.codigopessoa))
                                .Count();

                            List<ChartPoint> chartPoints = new List<ChartPoint>();
                            // After each row it toggles between empty and 'trPersonalCinza', so
                            // data rows alternate shading and start unshaded under the shaded
                            // header.
                            string nomeClass = "";
                            // Groups the member's items by level name. Each group gives one table
                            // row and one pie slice with the same percentage.
                            foreach (var grupo in sprint.TfsWorkitem
                                .Where(wi => wi.codigopessoa.HasValue && wi.codigopessoa.Equals(pessoa.codigopessoa))
                                .GroupBy(wi => wi.TfsNiveisTarefa.nome)
                                .Select(wi => new
                                {
                                    quantidade = wi.Count(),
                                    nivel = wi.First().TfsNiveisTarefa.nome
                                }))
                            {
                                // Example: 4 items, 3 at one level and 1 at another, give 75 and
                                // 25.
                                decimal resultado = totalTarefas.Equals(0) ? 0 : (Convert.ToDecimal(grupo.quantidade) / Convert.ToDecimal(totalTarefas)) * 100;

                                ChartPoint point = new ChartPoint
                                {
                                    X = grupo.nivel,
                                    Y = resultado
                                };

                                chartPoints.Add(point);

                                // Level names are HTML-encoded before going into InnerHtml;
                                // numbers go in already formatted.
                                gridNivel.addRow(new GridRow(new List<ICell>(){
                                    new GridTd() { InnerHtml = HttpUtility.HtmlEncode(grupo.nivel) },
                                    new GridTd() { InnerHtml = grupo.quantidade.ToString() },
                                    new GridTd() { InnerHtml = resultado.ToString("N") }
                                }) { CssClass = nomeClass + " trPersonalBorda1" });

                                nomeClass = string.IsNullOrEmpty(nomeClass) ? "trPersonalCinza" : string.Empty;
                            }

                            grids.Add("nivel", gridNivel);
                            /* FIM NÍVEL DA TAREFA */

                            /* INICIO GRÁFICO DE NÍVEL DA TAREFA */
                            JQChart graphNivel = new JQChart
                            {
                                Type = ChartType.Pie,
                                ID = "graph_nivel_" + sprint.codigo.ToString() + "_" + pessoa.codigopessoa.ToString(),
                                Title = new ChartTitleSettings()
                                {
                                    Text = "Nível das tarefas"
                                },
                                Series = new List<ChartSeriesSettings>{
                                    new ChartSeriesSettings {
                                        // Uses the same points as the table rows, so the slices
                                        // match the table percentages. The tooltip formatter below
                                        // is JavaScript that prints the slice name and its value
                                        // to two decimals with a percent sign.
                                        Data = chartPoints,
                                        Type = ChartType.Pie
                                    }
                                },
                                ToolTip = new ChartToolTipSettings()
                                {
                                    Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                                },
                                Width = (int)(totalWidth * 0.40)
                            };

                            // The chart ID joins the sprint code and person id, so charts from
                            // different pages get different IDs. Width is 40% of totalWidth,
                            // matching the 40% rowGraph column in the PDF CSS: with totalWidth
                            // 1000 it is 400.
                            graphs.Add("nivel", graphNivel);
                            /* FIM GRÁFICO DE NÍVEL DA TAREFA */

                            /* INICIO TAREFA DEVOLVIDA */
                            decimal totalTarefasEstimado = workitensFeitos
                                .Where(i => i.codigopessoa.Equals(pessoa.codigopessoa))
                                .Sum(i => i.estimado);

                            // totalTarefasEstimado, computed just above, sums only the estimates
                            // of the member's done items and ignores earned points. It is the base
                            // for the loss percentage in the total row.
                            Grid.Grid gridDevolvido = new Grid.Grid();
                            gridDevolvido.CssClass = "tablePersonalBorda";
                            gridDevolvido.addAttributes("width", "100%");

                            gridDevolvido.addRow(new GridRow(new List<ICell>(){
                                new GridTd() { InnerHtml = "Tarefa devolvida" },
                                new GridTd() { InnerHtml = "Pontos estimados" },
                                new GridTd() { InnerHtml = "Pontos perdidos" },
                                new GridTd() { InnerHtml = "% de perda" }
                            }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                            // Sum of lost points over the returned items, shown in the total row.
                            decimal totalWorkitemDevolvido = 0;

                            // Returned items are those with devolvido equal to 1, whatever their
                            // status. This list feeds both this table and the returned-level table
                            // below.
                            List<TfsWorkitem> workitems = sprint.TfsWorkitem
                                .Where(wi => wi.codigopessoa.HasValue && wi.codigopessoa.Equals(pessoa.codigopessoa) && wi.devolvido.Equals(1))
                                .ToList();

                            // Row shading restarts for this table.
                            nomeClass = "";
                            // With no returned items, a single row of dashes keeps the table's
                            // shape. Shading still toggles, so the total row comes out shaded.
                            if (workitems.Count.Equals(0))
                            {
                                gridDevolvido.addRow(new GridRow(new List<ICell>(){
                                    new GridTd() { InnerHtml = "-" },
                                    new GridTd() { InnerHtml = "-" },
                                    new GridTd() { InnerHtml = "-" },
                                    new GridTd() { InnerHtml = "-" }
                                }) { CssClass = nomeClass + " trPersonalBorda1" });

                                nomeClass = string.IsNullOrEmpty(nomeClass) ? "trPersonalCinza" : string.Empty;
                            }
                            else
                            {
                                foreach (var workitem in workitems)
                                {
                                    // Lost points and loss percentage go through
                                    // Convert.ToDecimal; if those fields are nullable, a null
                                    // becomes 0 here and in the total.
                                    gridDevolvido.addRow(new GridRow(new List<ICell>() { 
                                        new GridTd() { InnerHtml = HttpUtility.HtmlEncode(workitem.codigo + " - " + workitem.titulo) },
                                        new GridTd() { InnerHtml = workitem.estimado.ToString("N") },
                                        new GridTd() { InnerHtml = Convert.ToDecimal(workitem.pontosperdidos).ToString("N") },
                                        new GridTd() { InnerHtml = Convert.ToDecimal(workitem.porcentagemperda).ToString("N") }
                                    }) { CssClass = nomeClass + " trPersonalBorda1" });
                                    
                                    totalWorkitemDevolvido += Convert.ToDecimal(workitem.pontosperdidos);
                                    nomeClass = string.IsNullOrEmpty(nomeClass) ? "trPersonalCinza" : string.Empty;
                                }
                            }

                            // Total row: ColSpan 2 stretches the label over the item and estimate
                            // columns, so the lost total sits under 'Pontos perdidos'. Example: 2
                            // lost against 8 estimated gives 25 followed by '(do total estimado)';
                            // a zero estimate shows 0.
                            gridDevolvido.addRow(new GridRow(new List<ICell>(){
                                new GridTd () { InnerHtml = "Total", ColSpan=2},
                                new GridTd () { InnerHtml = totalWorkitemDevolvido.ToString("N") },
                                new GridTd () { InnerHtml = (totalTarefasEstimado.Equals(0) ? 0 : ((totalWorkitemDevolvido / totalTarefasEstimado) * 100)).ToString("N") + " (do total estimado)" }
                            }) { CssClass = nomeClass + " trPersonalBorda1" });

                            grids.Add("devolvido", gridDevolvido);

                            /* FIM TAREFA DEVOLVIDA */

                            /* INICIO NÍVEL DA TAREFA DEVOLVIDA */
                            Grid.Grid gridNivelInfo = new Grid.Grid();
                            gridNivelInfo.CssClass = "tablePersonalBorda";
                            gridNivelInfo.addAttributes("width", "100%");

                            gridNivelInfo.addRow(new GridRow(new List<ICell>(){
                                new GridTd() { InnerHtml = "Nível da tarefa devolvida" },
                                new GridTd() { InnerHtml = "Quantidade de tarefas" },
                                new GridTd() { InnerHtml = "Total (%)" }
                            }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });
                            
                            // Shading restarts; the empty case adds one row of dashes and no
                            // chart.
                            nomeClass = "";
                            // Without returned items no 'nivelDevolvida' graph is added, which is
                            // why GeneratePDF checks for that key before drawing it.
                            if (workitems.Count.Equals(0))
                            {
                                gridNivelInfo.addRow(new GridRow(new List<ICell>(){
                                    new GridTd() { InnerHtml = "-" },
                                    new GridTd() { InnerHtml = "-" },
                                    new GridTd() { InnerHtml = "-" }
                                }) { CssClass = nomeClass + " trPersonalBorda1" });
                            }
                            else
                            {
                                List<ChartPoint> chartPointsInfo = new List<ChartPoint>();
                                foreach (var grupo in workitems.GroupBy(wi => wi.TfsNiveisTarefa.nome).Select(wi => new
                                {
                                    quantidade = wi.Count(),
                                    nivel = wi.First().TfsNiveisTarefa.nome
                                }))
                                {
                                    // Share of returned items at this level. workitems.Count is at
                                    // least 1 in this branch. Example: 3 returned items, 2 at one
                                    // level, give about 66.67.
                                    decimal resultado = (Convert.ToDecimal(grupo.quantidade) / Convert.ToDecimal(workitems.Count)) * 100;

                                    ChartPoint point = new ChartPoint
                                    {
                                        X = grupo.nivel,
                                        Y = resultado
                                    };

                                    chartPointsInfo.Add(point);

                                    gridNivelInfo.addRow(new GridRow(new List<ICell>(){
                                        new GridTd() { InnerHtml = HttpUtility.HtmlEncode(grupo.nivel) },
                                        new GridTd() { InnerHtml = grupo.quantidade.ToString() },
                                        new GridTd() { InnerHtml = resultado.ToString("N") }
                                    }) { CssClass = nomeClass + " trPersonalBorda1" });

                                    nomeClass = string.IsNullOrEmpty(nomeClass) ? "trPersonalCinza" : string.Empty;
                                }

                                /* INICIO GRÁFICO DE NÍVEL DA TAREFA DEVOLVIDA */
                                JQChart graphNivelInfo = new JQChart
                                {
                                    Type = ChartType.Pie,
                                    ID = "graph_nivel_devolvida_" + sprint.codigo.ToString() + "_" + pessoa.codigopessoa.ToString(),
                                    Title = new ChartTitleSettings()
                                    {
                                        Text = "Nível das tarefas devolvidas"
                                    },
                                    Series = new List<ChartSeriesSettings>{
                                        new ChartSeriesSettings {
                                            Data = chartPointsInfo,
                                            Type = ChartType.Pie
                                        }
                                    },
                                    ToolTip = new ChartToolTipSettings()
                                    {
                                        Formatter = "function() {return this.point.name + ':<br/><b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                                    },
                                    Width = (int)(totalWidth * 0.40)
                                };

                                // Added only in this branch. The ID prefix differs from the level
                                // chart's, so the two charts on one page do not share an ID.
                                graphs.Add("nivelDevolvida", graphNivelInfo);
                                /* FIM GRÁFICO DE NÍVEL DA TAREFA DEVOLVIDA */
                            }

                            // Added in both branches, so GeneratePDF can read 'nivelDevolvida'
                            // from the grids on every page.
                            grids.Add("nivelDevolvida", gridNivelInfo);
                            /* FIM NÍVEL DA TAREFA DEVOLVIDA */

                            page.setGraphs(graphs);
                            // The page is added only after both dictionaries are attached.
                            page.setGrids(grids);
                            pages.Add(page);
                        }
                    }
                }
            }

            return new PagesBaseViewModel(pages);
        }

        /// <summary>
        /// Same setup as the two-argument constructor, plus the controller reference.
        /// </summary>
        public DetalhadoMembroEquipeService(IRepository<TfsSprint> repo, IFiltro filtro, ControllerBase controller)
        {
            this.repositorio = repo;
            this._filtro = filtro;
            this._controller = controller;
        }

        /// <summary>
        /// Stores the width minus 25 as the chart base width: 1025 gives 1000, so each pie chart is
        /// 400 wide. A width of 25 or less gives zero or negative chart widths.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = (width - 25);
        }

        #region Export and Json Filter
        /// <summary>
        /// Describes the filter fields the report accepts. Each entry pairs a field key with a
        /// display label, a type and an SQL query, and the keys match those getEspecifications and
        /// GetData read from the filter.
        /// </summary>
        public JsonResult GetFilter()
        {
           FiltroJson filtro = new FiltroJson();

           // Returns each sprint's code with a 'project/sprint' label, ordered by project name and
           // then sprint name.
           filtro.AddFiltro(new FiltroDisponivel() { 
                   CAMPO = "sprint",
                   NOMEAMIGAVEL = "Sprint",
                   TIPO = "texto",
                   FILTRAR = "SELECT DISTINCT s.CODIGO, CONCAT(p.NOME, '/', s.NOME) AS nomeApresentar FROM tfs_sprint s inner join tfs_projetos p on p.CODIGO = s.CODIGOPROJETO  order by p.NOME, s.NOME"
           });
           // Lists only projects whose DELETADO column is 0.
           filtro.AddFiltro(new FiltroDisponivel() {
               CAMPO = "projeto",
               NOMEAMIGAVEL = "Projeto",
               TIPO = "texto",
               FILTRAR = "SELECT DISTINCT NOME FROM tfs_projetos WHERE DELETADO = 0 order by NOME"
           });
           // Lists every distinct person name, ordered by name.
           filtro.AddFiltro(new FiltroDisponivel() {
               CAMPO = "membro",
               NOMEAMIGAVEL = "Nome do membro",
               TIPO = "texto",
               FILTRAR = "SELECT DISTINCT NOME FROM tfs_pessoas order by NOME"
           });

           return filtro.GetJson();
        }

        /// <summary>
        /// Builds one HTML block per report page from GetData's grids and charts, turning each
        /// chart into an image through ConvertChart. It passes all blocks to the PDF helper and
        /// returns the helper's URL path.
        /// </summary>
        public string GeneratePDF()
        {
            string content = string.Empty;

            // The cast relies on GetData's result also implementing IBaseViewModel, whose getPages
            // yields the built pages.
            IBaseViewModel pages = (IBaseViewModel) GetData(export: true);

            List<IHtmlString> all = new List<IHtmlString>();
            
            // The name suffix is the current time with '/' and ':' removed, so its exact shape
            // follows the current culture's date format.
            ConvertChart chartPdf = new ConvertChart("DetalhadoMembro" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            foreach (var page in pages.getPages())
            {
                content = string.Empty;

                // Title and subtitle are HTML-encoded; grid HTML is inserted as produced. GetData
                // adds all four grid keys on every page but the 'nivelDevolvida' chart only when
                // there are returned items, hence the ContainsKey check. Image names combine the
                // chart key, title and subtitle.
                content += "<h1>" + HttpUtility.HtmlEncode(page.Title) + "</h1>\r\n" +
                    "<h2>" + HttpUtility.HtmlEncode(page.SubTitle) + "</h2>\r\n\r\n" +
                    "<div class='divRow'>\r\n" +
                    "   " + page.getGridsDictionary()["capacidade"].getHtml() + "\r\n" +
                    "</div>\r\n\r\n" +
                    "<div class='divRow'>\r\n" +
                    "    <div class='rowGraph'>\r\n" +
                    "        <img src='" + chartPdf.ConvertToImage(page.getGraphs()["nivel"], "nivel_" + page.Title + "_" + page.SubTitle, 250, 900, true) + "' />\r\n" +
                    "    </div>\r\n" +
                    "    <div class='rowGrid'>\r\n" +
                    "        " + page.getGridsDictionary()["nivel"].getHtml() + "\r\n" +
                    "    </div>\r\n" +
                    "</div>\r\n\r\n" +
                    "<div class='divRow'>\r\n" +
                    "    " + page.getGridsDictionary()["devolvido"].getHtml() + "\r\n" +
                    "</div>\r\n\r\n" +
                    "<div class='clear' />\r\n\r\n" +
                    "<div class='divRow'>\r\n" +
                    "    <div class='rowGraph'>\r\n" +
                    "        " +  (!page.getGraphs().ContainsKey("nivelDevolvida") ?  "" : "<img src='" + chartPdf.ConvertToImage(page.getGraphs()["nivelDevolvida"], "nivelDevolvida_" + page.Title + "_" + page.SubTitle, 250, 900, true) + "' />")  + "\r\n" +
                    "    </div>\r\n" +
                    "    <div class='rowGrid'>\r\n" +
                    "        " + page.getGridsDictionary()["nivelDevolvida"].getHtml() + "\r\n" +
                    "    </div>\r\n" +
                    "</div>";

                // Each page becomes one HTML fragment in the list handed to the PDF helper.
                all.Add(new HtmlString(content));
            }

            PDF pdf = new PDF(all);

            pdf.setOrientation("landscape");

            // The file name and the header use the same label.
            pdf.setFileName("Resumo de Sprint");
            pdf.setHeader("Resumo de Sprint");

            // Defines the classes the grids and layout refer to: shaded rows, bordered small-font
            // tables, and the 40/60 split between the chart and grid columns in each divRow.
            pdf.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .clear{
                            height:15px;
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

                        h2 {
                            margin-bottom: 10px;
                        }

                        .divRow {
                            width: 100%;
                            margin-bottom: 50px;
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

            pdf.GeneratePdf();
            
            return pdf.GetUrlPath();
        }

        public string GenerateExcel()
        {
            return "";
        }

        public IViewModel GetDataDetalhamento()
        {
            return null;
        }

        public void setGraphID(string id)
        {
        }
        #endregion Export and Json Filter

        #endregion Metodos

        #region Privados

        /// <summary>
        /// Starts from the CodigoNotNull condition and ANDs one condition for each filled field:
        /// sprint, project and member. A filter type that is not handled adds nothing for that
        /// field. List values are split on commas without trimming or lowercasing.
        /// </summary>
        IEspecificacao<TfsSprint> getEspecifications()
        {
            IEspecificacao<TfsSprint> especificacao = EspecificacaoSprint.CodigoNotNull();

            //nome da sprint
            if (_filtro.CampoContemValor("sprint"))
            {
                // For sprints, 'lista' matches names and 'selecionar' matches codes; both are
                // split from the same comma-separated value.
                string test = _filtro.PegarTipoFiltro("sprint");
                string nome = _filtro.PegarValorCampo("sprint");

                if (test.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoSprint.NomeIgual(nome));
                else if (test.Equals("diferente"))
                    especificacao = especificacao.And(EspecificacaoSprint.NomeDiferente(nome));
                else if (test.Equals("contem"))
                    especificacao = especificacao.And(EspecificacaoSprint.ContemNome(nome));
                else if (test.Equals("lista"))
                {
                    List<string> nomes = nome.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSprint.ListaNomes(nomes));
                }
                else if (test.Equals("selecionar"))
                {
                    List<string> codigos = nome.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSprint.ListaCodigos(codigos));
                }
            }

            //nome projeto
            if (_filtro.CampoContemValor("projeto"))
            {
                // For projects, 'lista' and 'selecionar' both match names.
                string test = _filtro.PegarTipoFiltro("projeto");
                string nome = _filtro.PegarValorCampo("projeto");

                if (test.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoSprint.ProjetoIgual(nome));
                else if (test.Equals("diferente"))
                    especificacao = especificacao.And(EspecificacaoSprint.ProjetoDiferente(nome));
                else if (test.Equals("contem"))
                    especificacao = especificacao.And(EspecificacaoSprint.ContemProjeto(nome));
                else if (test.Equals("lista") || test.Equals("selecionar"))
                {
                    List<string> nomes = nome.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSprint.ListaProjetos(nomes));
                }
            }

            //nome membro da equipe
            if (_filtro.CampoContemValor("membro"))
            {
                // For members, four types are handled here. 'selecionar' adds no sprint condition;
                // GetData applies it in memory against lowercased member names.
                string test = _filtro.PegarTipoFiltro("membro");
                string nome = _filtro.PegarValorCampo("membro");

                if (test.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoSprint.MembroIgual(nome));
                else if (test.Equals("diferente"))
                    especificacao = especificacao.And(EspecificacaoSprint.MembroDiferente(nome));
                else if (test.Equals("contem"))
                    especificacao = especificacao.And(EspecificacaoSprint.ContemMembro(nome));
                else if (test.Equals("lista"))
                {
                    List<string> nomes = nome.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSprint.ListaMembros(nomes));
                }
            }

            return especificacao;
        }

        #endregion Privados
    }
}
