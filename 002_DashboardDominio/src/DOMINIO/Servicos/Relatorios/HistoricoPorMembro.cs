/*
 * Builds a per-project, per-member history report from TFS project data, with capacity against
 * executed points and returned items against lost points, sprint by sprint. GetData reads the
 * "projeto" and "pessoa" filters, loads projects through the repository and picks the member codes
 * that pass the member filter. It then builds one page per project and member, each holding two
 * HTML grids and two column charts. GeneratePDF renders those pages as HTML with chart images and
 * passes them to the PDF generator. GetFilter publishes the two filter fields. GetData needs the
 * constructor that sets the repository and filter, and setTotalWidth should run first because
 * chart widths read totalWidth.
 */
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
using System.Web;
using System.Web.Mvc;
using System.Web.UI.DataVisualization.Charting;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service: the constructor supplies data access and user filters, and GetData turns
    /// them into a PagesBaseViewModel that GeneratePDF also consumes.
    /// </summary>
    public class HistoricoPorMembro : Services
    {
        /// <summary>
        /// Source of TfsProjetos rows, queried either with a specification from getEspecifications
        /// or unfiltered through List().
        /// </summary>
        private IRepository<TfsProjetos> repositorio;
        /// <summary>
        /// User-entered filter values, read by field name ("projeto", "pessoa") both in GetData and
        /// in getEspecifications.
        /// </summary>
        private IFiltro _filtro;
        /// <summary>
        /// Pixel width given to every chart built in GetData; it stays 0 unless setTotalWidth is
        /// called before GetData.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Leaves repositorio and _filtro unset, and GetData dereferences _filtro on its first
        /// step, so report generation needs the two-argument constructor.
        /// </summary>
        public HistoricoPorMembro()
        {
        }

        /// <summary>
        /// Stores the repository and the filter that GetData and getEspecifications share.
        /// </summary>
        public HistoricoPorMembro(IRepository<TfsProjetos> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        public void setTotalWidth(int width)
        {
            // Keeps 25 pixels free from the width it is given, e.g. 1000 becomes a chart width of
            // 975.
            totalWidth = width - 25;
        }

        /// <summary>
        /// Returns a PagesBaseViewModel with one page per project and member, built in two passes:
        /// first it collects the member codes allowed by the filter, then it builds grids and
        /// charts for each project's members among those codes.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IQueryable<TfsProjetos> lstProjetos = null;
            string valorFiltro = string.Empty;
            List<string> lstNomesPessoas = new List<string>();

            // At most one of these flags is set, based on the "pessoa" filter type; when none is
            // set, the member loop below accepts every member.
            bool filtroIgual = false;
            bool filtroContem = false;
            bool filtroDiferente = false;
            bool filtroSelecionar = false;

            if (_filtro.ContemValores())
            {
                if (_filtro.CampoContemValor("pessoa"))
                {
                    // Type names are compared with case-sensitive Equals, so an unrecognised type
                    // sets no flag, and the in-memory member loop then keeps every member.
                    string tipoFiltro = _filtro.PegarTipoFiltro("pessoa");
                    valorFiltro = _filtro.PegarValorCampo("pessoa");

                    if (tipoFiltro.Equals("igual"))
                    {
                        filtroIgual = true;
                    }
                    else if (tipoFiltro.Equals("diferente"))
                    {
                        filtroDiferente = true;
                    }
                    else if (tipoFiltro.Equals("contem"))
                    {
                        filtroContem = true;
                    }
                    else if (tipoFiltro.Equals("lista") ||
                            tipoFiltro.Equals("selecionar"))
                    {
                        // The list is lower-cased and split on commas but its entries are not
                        // trimmed, while member names are trimmed and lower-cased before
                        // comparison, so entries must be written without spaces around the commas
                        // to match.
                        lstNomesPessoas = valorFiltro.ToLower().Split(',').ToList();
                        filtroSelecionar = true;
                    }
                }

                // With any filter present, projects come from the combined specification, and the
                // member filter is applied again in memory below; results are ordered by project
                // code.
                lstProjetos = repositorio.Find(getEspecifications()).OrderBy(s => s.codigo);
            }
            else
            {
                // Without filters every project is loaded, still ordered by code so page order
                // stays stable.
                lstProjetos = repositorio.List().OrderBy(s => s.codigo);
            }

            #region Filtrar envolvidos de acordo com os filtros inseridos
            // Member codes allowed on the report, gathered across all projects, so a member who
            // qualifies in one project is kept in every project they appear in.
            List<int> lstPessoasCodigo = new List<int>();
            foreach (TfsProjetos projeto in lstProjetos.ToList())
            {
                foreach (TfsSprint sprint in projeto.TfsSprints.ToList())
                {
                    foreach (TfsPessoaSprint pessoaSprint in sprint.TfsPessoaSprint.ToList())
                    {
                        // Once a code is in the list it is not evaluated again for other sprints
                        // or projects.
                        if (!lstPessoasCodigo.Contains(pessoaSprint.codigopessoa))
                        {
                            // Equality ignores case and surrounding spaces: a filter value of "
                            // Ana " matches a member named "ana".
                            if (filtroIgual && pessoaSprint.Pessoa != null && pessoaSprint.Pessoa.nome.Trim().ToLower().Equals(valorFiltro.Trim().ToLower()))
                            {
                                lstPessoasCodigo.Add(pessoaSprint.codigopessoa);
                            }
                            else if (filtroDiferente && pessoaSprint.Pessoa != null && !pessoaSprint.Pessoa.nome.Trim().ToLower().Equals(valorFiltro.Trim().ToLower()))
                            {
                                lstPessoasCodigo.Add(pessoaSprint.codigopessoa);
                            }
                            else if (filtroContem && pessoaSprint.Pessoa != null && pessoaSprint.Pessoa.nome.Trim().ToLower().Contains(valorFiltro.Trim().ToLower()))
                            {
                                lstPessoasCodigo.Add(pessoaSprint.codigopessoa);
                            }
                            else if (filtroSelecionar && pessoaSprint.Pessoa != null && lstNomesPessoas.Contains(pessoaSprint.Pessoa.nome.Trim().ToLower()))
                            {
                                lstPessoasCodigo.Add(pessoaSprint.codigopessoa);
                            }
                            else if (!filtroIgual && !filtroDiferente && !filtroContem && !filtroSelecionar)
                            {
                                lstPessoasCodigo.Add(pessoaSprint.codigopessoa);
                            }
                        }
                    }
                }
            }
            #endregion

            // Pages collected for all projects, in project order, each project contributing one
            // page per matching member.
            List<IBaseViewModel> lstPages = new List<IBaseViewModel>();
            foreach (TfsProjetos projeto in lstProjetos.ToList())
            {
                // lstPessoaSprint receives a member's code once per sprint and is de-duplicated
                // later, and lstNomes keeps the first name seen for each code so the page subtitle
                // can be looked up.
                List<int> lstPessoaSprint = new List<int>();
                Dictionary<int, string> lstNomes = new Dictionary<int, string>();

                foreach (TfsSprint sprint in projeto.TfsSprints.ToList())
                {
                    // Skips assignments without a Pessoa record, since the name is needed for the
                    // subtitle.
                    foreach (TfsPessoaSprint pessoaSprint in sprint.TfsPessoaSprint.Where(ps => ps.Pessoa != null).OrderBy(ps => ps.Pessoa.nome).ToList())
                    {
                        if (lstPessoasCodigo.Contains(pessoaSprint.codigopessoa))
                        {
                            lstPessoaSprint.Add(pessoaSprint.codigopessoa);

                            if(!lstNomes.ContainsKey(pessoaSprint.codigopessoa))
                            {
                                lstNomes.Add(pessoaSprint.codigopessoa, pessoaSprint.Pessoa.nome);
                            }
                        }
                    }
                }

                // Each distinct member of this project gets a page; because codes were added
                // together with their names, lstNomes always has the key used for the subtitle.
                foreach (int codigoPessoa in lstPessoaSprint.Distinct())
                {
                    Dictionary<string, Grid.Grid> lstGrids = new Dictionary<string, Grid.Grid>();
                    Dictionary<string, JQChart> lstGraphs = new Dictionary<string, JQChart>();
                    IBaseViewModel baseModel = new BaseViewModel();
                    // Row data for the two grids and parallel series for the two charts; all are
                    // appended in the same loop iteration so indexes stay aligned.
                    List<List<string>> gridCapacidade = new List<List<string>>();
                    List<List<string>> gridDevolucoes = new List<List<string>>();
                    List<string> xSprints = new List<string>();
                    List<decimal> yCapacidade = new List<decimal>();
                    List<decimal> yExecutado = new List<decimal>();
                    List<decimal> yDevolucoes = new List<decimal>();
                    List<decimal> yPontosPerdidos = new List<decimal>();

                    List<TfsPessoaSprint> lstpessoaSprint = new List<TfsPessoaSprint>();
                    // Sprints are sorted by start date, so grid rows and chart categories run in
                    // chronological order.
                    foreach (TfsSprint sprint in projeto.TfsSprints.ToList().OrderBy(s => s.datainicio).ToList())
                    {
                        foreach (TfsPessoaSprint pessoaSprint in sprint.TfsPessoaSprint.Where(tps => tps.codigopessoa.Equals(codigoPessoa)).ToList())
                        {
                            lstpessoaSprint.Add(pessoaSprint);
                        }
                    }

                    foreach (TfsPessoaSprint pessoaSprint in lstpessoaSprint)
                    {
                        // Executed points: work items in the sprint assigned to this member whose
                        // trimmed, lower-cased status is "done", summed using pontosganhos and
                        // falling back to estimado when it is null, e.g. items of 3 (earned) and 5
                        // (estimate only) give 8.
                        decimal executado = pessoaSprint.Sprint.TfsWorkitem.Where(wi => {
                            if (wi.codigopessoa.HasValue)
                            {
                                if (wi.codigopessoa.Equals(codigoPessoa))
                                {
                                    return wi.status.Trim().ToLower().Equals("done");
                                }
                            }

                            return false;
                        }).ToList().Sum(i => i.pontosganhos.HasValue ? i.pontosganhos.Value : i.estimado);

                        // A sprint that has already ended is left out when either executed or
                        // capacity is zero; a current or future sprint stays even with zeros, e.g.
                        // capacity 10 and executed 0 shows if datafim is still ahead.
                        if ((executado.Equals(decimal.Zero) || pessoaSprint.capacidade.Equals(decimal.Zero)) && pessoaSprint.Sprint.datafim < DateTime.Now)
                            continue;

                        List<string> gridRowCapacidade = new List<string>();
                        // Row label is the sprint's release and name joined with "/", the same
                        // label used as the chart category.
                        gridRowCapacidade.Add(pessoaSprint.Sprint.sprint_release + "/" + pessoaSprint.Sprint.nome);
                        gridRowCapacidade.Add(pessoaSprint.capacidade.ToString("N"));
                        gridRowCapacidade.Add(executado.ToString("N"));
                        // Percentage of capacity achieved, e.g. capacity 10 and executed 8 gives
                        // 80 formatted with two decimals; zero capacity writes a fixed text
                        // instead of dividing by zero.
                        gridRowCapacidade.Add(pessoaSprint.capacidade.Equals(decimal.Zero) ? "0,00" : ((executado / pessoaSprint.capacidade) * 100).ToString("N"));
                        gridCapacidade.Add(gridRowCapacidade);

                        List<string> gridRowDevolucoes = new List<string>();
                        gridRowDevolucoes.Add(pessoaSprint.Sprint.sprint_release + "/" + pessoaSprint.Sprint.nome);
                        // Number of this member's work items in the sprint flagged as returned
                        // (devolvido equal to 1).
                        gridRowDevolucoes.Add(pessoaSprint.Sprint.TfsWorkitem.Where(wi => {
                            if (wi.codigopessoa.HasValue)
                            {
                                if (wi.codigopessoa.Equals(codigoPessoa))
                                {
                                    return wi.devolvido.Equals(1);
                                }
                            }

                            return false;
                        }).Count().ToString());
                        // Lost points on those same returned items, with a missing pontosperdidos
                        // counted as 0.
                        gridRowDevolucoes.Add(pessoaSprint.Sprint.TfsWorkitem.Where(wi => {
                            if (wi.codigopessoa.HasValue)
                            {
                                if (wi.codigopessoa.Equals(codigoPessoa))
                                {
                                    return wi.devolvido.Equals(1);
                                }
                            }

                            return false;
                        }).Sum(wi => wi.pontosperdidos.GetValueOrDefault()).ToString("N"));
                        gridDevolucoes.Add(gridRowDevolucoes);

                        // The chart category and the values below are added only for sprints that
                        // passed the skip check, matching the grid rows one for one.
                        xSprints.Add(pessoaSprint.Sprint.sprint_release + "/" + pessoaSprint.Sprint.nome);
                        yCapacidade.Add(pessoaSprint.capacidade);
                        yExecutado.Add(executado);

                        // Returned-item count converted to decimal so it can share the chart's
                        // decimal series type.
                        yDevolucoes.Add(
                            Decimal.Parse(
                                pessoaSprint.Sprint.TfsWorkitem.Where(wi => {
                                    if (wi.codigopessoa.HasValue)
                                    {
                                        if (wi.codigopessoa.Equals(codigoPessoa))
                                        {
                                            return wi.devolvido.Equals(1);
                                        }
                                    }

                                    return false;
                                }).Count().ToString()));
                        // Lost points for the same returned items, the second series of the
                        // returns chart.
                        yPontosPerdidos.Add(
                            pessoaSprint.Sprint.TfsWorkitem.Where(wi => {
                                    if (wi.codigopessoa.HasValue)
                                    {
                                        if (wi.codigopessoa.Equals(codigoPessoa))
                                        {
                                            return wi.devolvido.Equals(1);
                                        }
                                    }

                                    return false;
                                }).Sum(wi => wi.pontosperdidos.GetValueOrDefault()));
                    }

                    // Capacity table; its id and name "capacidade" and the CSS classes match those
                    // styled in GeneratePDF.
                    Grid.Grid gridTestes = new Grid.Grid();
                    gridTestes.addAttributes("id", "capacidade");
                    gridTestes.addAttributes("name", "capacidade");
                    gridTestes.CssClass = "tablePersonalBorda";
                    gridTestes.addAttributes("width", "100%");

                    // gridTestesHeader refers to the same grid object, so this header row is
                    // simply the first row added before the data rows.
                    Grid.Grid gridTestesHeader = gridTestes;
                    gridTestesHeader.addRow(new GridRow(new List<ICell>() { new GridTd() { InnerHtml = "Sprint" }, new GridTd() { InnerHtml = "Capacidade" }, new GridTd() { InnerHtml = "Executado" }, new GridTd() { InnerHtml = "Total executado (%)" } }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                    // Alternates row shading: the first data row gets only " trPersonalBorda1",
                    // the second adds "trPersonalCinza", and so on.
                    string classTr = "";
                    foreach (List<string> row in gridCapacidade)
                    {
                        GridRow gridRow = new GridRow();
                        gridRow.CssClass = classTr + " trPersonalBorda1";
                        foreach (string cell in row)
                        {
                            gridRow.AddCell(new GridTd() { InnerHtml = cell });
                        }
                        classTr = string.IsNullOrEmpty(classTr) ? "trPersonalCinza" : string.Empty;

                        gridTestes.addRow(gridRow);
                    }

                    // The keys "capacidade" and "devolucoes" are the ones GeneratePDF uses to
                    // fetch grids and charts from each page.
                    lstGrids.Add("capacidade", gridTestes);

                    // Returns table built the same way as the capacity table, with the count and
                    // lost points per sprint.
                    Grid.Grid gridDevol = new Grid.Grid();
                    gridDevol.addAttributes("id", "devolucoes");
                    gridDevol.addAttributes("name", "devolucoes");
                    gridDevol.CssClass = "tablePersonalBorda";
                    gridDevol.addAttributes("width", "100%");

                    Grid.Grid gridDevolHeader = gridDevol;
                    // Header matches the three cells per row in gridDevolucoes: sprint label,
                    // count and lost points.
                    gridDevolHeader.addRow(new GridRow(new List<ICell>() { new GridTd() { InnerHtml = "Sprint" }, new GridTd() { InnerHtml = "Devoluções" }, new GridTd() { InnerHtml = "Pontos Perdidos" } }) { CssClass = "trPersonalCinza trPersonalBorda1 trHeader" });

                    classTr = "";
                    foreach (List<string> row in gridDevolucoes)
                    {
                        GridRow gridRow = new GridRow();
                        gridRow.CssClass = classTr + " trPersonalBorda1";
                        foreach (string cell in row)
                        {
                            gridRow.AddCell(new GridTd() { InnerHtml = cell });
                        }
                        classTr = string.IsNullOrEmpty(classTr) ? "trPersonalCinza" : string.Empty;

                        gridDevol.addRow(gridRow);
                    }

                    lstGrids.Add("devolucoes", gridDevol);

                    // Chart ID joins project code and member code so each page's chart has its own
                    // ID.
                    JQChart graphCpcEx = new JQChart
                    {
                        ID = "graph_executado_" + projeto.codigo.ToString() + "_" + codigoPessoa.ToString(),
                        XAxis = new List<ChartXAxisSettings> {
                                new ChartXAxisSettings
                                {
                                    // Categories are the sprint labels, aligned with the values in
                                    // yCapacidade and yExecutado.
                                    Categories = xSprints
                                }
                            },
                        YAxis = new List<ChartYAxisSettings> {
                                new ChartYAxisSettings
                                {
                                    // Y axis starts at zero, so bars are measured from zero rather
                                    // than from the smallest value.
                                    Title = new ChartTitleSettings
                                    {
                                        Text = "Pontos"
                                    },
                                    Min = 0
                                }
                            },
                        Title = new ChartTitleSettings
                        {
                            Text = "Capacidade X Executado por Sprint"
                        },
                        Series = new List<ChartSeriesSettings>
                        {
                            new ChartSeriesSettings
                            {
                                // Capacity and executed points are two series over the same sprint
                                // categories.
                                Stack = "0",
                                Name = "Capacidade",
                                Data = new List<ChartPoint>().FromCollection(yCapacidade)
                            },
                            new ChartSeriesSettings
                            {
                                Stack = "1",
                                Name = "Executado",
                                Data = new List<ChartPoint>().FromCollection(yExecutado)
                            }
                        },
                        ToolTip = new ChartToolTipSettings
                        {
                            Formatter = "function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'</b>' ;}"
                        },
                        Width = totalWidth,
                        Type = ChartType.Column,
                        ClassName = "graphCapacidadeExecutado"

                    };
                    lstGraphs.Add("capacidade", graphCpcEx);

                    // Returns chart for the same member and sprints, with its own ID prefix so it
                    // does not collide with the capacity chart.
                    JQChart graphDev = new JQChart
                    {
                        ID = "graph_devolucao_" + projeto.codigo.ToString() + "_" + codigoPessoa.ToString(),
                        XAxis = new List<ChartXAxisSettings> {
                                new ChartXAxisSettings
                                {
                                    Categories = xSprints
                                }
                            },
                        YAxis = new List<ChartYAxisSettings> {
                                new ChartYAxisSettings
                                {
                                    Title = new ChartTitleSettings
                                    {
                                        Text = "Pontos"
                                    },
                                    Min = 0
                                }
                            },
                        Title = new ChartTitleSettings
                        {
                            Text = "Devoluções e Pontos Perdidos"
                        },
                        Series = new List<ChartSeriesSettings>
                        {
                            new ChartSeriesSettings
                            {
                                // Count and lost points share one axis titled "Pontos", even
                                // though the count is a number of items.
                                Stack = "0",
                                Name = "Devoluções",
                                Data = new List<ChartPoint>().FromCollection(yDevolucoes)
                            },
                            new ChartSeriesSettings
                            {
                                Stack = "1",
                                Name = "Pontos Perdidos",
                                Data = new List<ChartPoint>().FromCollection(yPontosPerdidos)
                            }
                        },
                        ToolTip = new ChartToolTipSettings
                        {
                            Formatter = "function() {\r\n" +
                                        "    var totalPontos = (this.series.name == 'Devoluções') ? Highcharts.numberFormat(this.y, 0) : Highcharts.numberFormat(this.y, 2);\r\n" +
                                        "    return this.x + '<br/>' + this.series.name + ': <b>'+ totalPontos +'</b>' ;}"
                        },
                        Width = totalWidth,
                        Type = ChartType.Column,
                        ClassName = "graphDevolucao"

                    };
                    lstGraphs.Add("devolucoes", graphDev);

                    // The page carries both grids and both charts under the same keys, titled with
                    // the project name and the member name.
                    baseModel.setGrids(lstGrids);
                    baseModel.setGraphs(lstGraphs);
                    baseModel.Title = projeto.nome;
                    baseModel.SubTitle = lstNomes[codigoPessoa];

                    lstPages.Add(baseModel);
                }
            }

            // Wraps all pages; GeneratePDF reads them back through getPages on the returned model.
            return new PagesBaseViewModel(lstPages);
        }

        /// <summary>
        /// Describes the two filter fields for the client: each has a label, a type and a SQL query
        /// whose distinct names supply the options, and the project query leaves out rows marked
        /// DELETADO.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtro = new FiltroJson();
            filtro.AddFiltro(new FiltroDisponivel { CAMPO = "projeto", NOMEAMIGAVEL = "Projeto", TIPO = "texto", FILTRAR = "SELECT DISTINCT NOME FROM tfs_projetos WHERE DELETADO = 0 order by NOME" });
            filtro.AddFiltro(new FiltroDisponivel { CAMPO = "pessoa", NOMEAMIGAVEL = "Membro", TIPO = "texto", FILTRAR = "SELECT DISTINCT NOME FROM tfs_pessoas order by NOME" });

            return filtro.GetJson();
        }

        /// <summary>
        /// Rebuilds the report through GetData, turns each page into an HTML section with its grids
        /// and chart images, and returns the URL path of the generated PDF.
        /// </summary>
        public string GeneratePDF()
        {
            string htmlContent = string.Empty;
            // The result of GetData is cast to IBaseViewModel so that getPages can be called on
            // it.
            IBaseViewModel model = (IBaseViewModel)GetData(true);

            List<IHtmlString> lstViewStr = new List<IHtmlString>();

            // The converter name includes the current time with "/" and ":" removed; the rest of
            // the text depends on the culture's date format.
            ConvertChart convert = new ConvertChart("HistoricoPorMembro" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            // Each page reads the "capacidade" and "devolucoes" keys set in GetData, so both grids
            // and both charts must exist on every page.
            foreach (IBaseViewModel page in model.getPages())
            {
                string html = string.Empty;

                // Page title and subtitle are the project and member names set in GetData, written
                // into h1 and h2 as they are.
                html += "<h1>" + page.Title + "</h1>\r\n" +
                        "<h2>" + page.SubTitle + "</h2>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    " + page.getGridsDictionary()["capacidade"].getHtml() + "\r\n" +
                        "</div>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    <img src='" + convert.ConvertToImage(page.getGraphs()["capacidade"], "capacidade_" + page.Title + "_" + page.SubTitle, 250, 900, true) + "' />\r\n" +
                        "</div>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    " + page.getGridsDictionary()["devolucoes"].getHtml() + "\r\n" +
                        "</div>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    <img src='" + convert.ConvertToImage(page.getGraphs()["devolucoes"], "devolucoes_" + page.Title + "_" + page.SubTitle, 250, 900, true) + "' />\r\n" +
                        "</div>";

                lstViewStr.Add(new HtmlString(html));
            }

            // Settings are applied before GeneratePdf, which must run before GetUrlPath returns
            // the file location.
            PDF pdfGenerator = new PDF(lstViewStr);
            pdfGenerator.setOrientation("landscape");
            pdfGenerator.setFileName("Resumo de Sprint");
            pdfGenerator.setHeader("Resumo de Sprint");
            // Styles for the PDF; tablePersonalBorda, trPersonalCinza and the h1/h2 rules match
            // the classes and tags produced above.
            pdfGenerator.AddCss(@"td {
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

                        h2 {
                            margin-bottom: 10px;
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

            pdfGenerator.GeneratePdf();

            return pdfGenerator.GetUrlPath();
        }

        public string GenerateExcel()
        {
            string url = "";

            return url;
        }

        /// <summary>
        /// Combines the project and member filters into one specification with And, using the same
        /// type names as GetData; list values are split on commas without lower-casing.
        /// </summary>
        private IEspecificacao<TfsProjetos> getEspecifications()
        {
            IEspecificacao<TfsProjetos> especificacao = EspecificacaoProjetos.CodigoNotNull();
            // The chain of And conditions below is built on top of the Active specification.
            especificacao = EspecificacaoProjetos.Active();

            if (_filtro.CampoContemValor("projeto"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("projeto");
                string valorFiltro = _filtro.PegarValorCampo("projeto");

                if (tipoFiltro.Equals("igual"))
                {
                    // Each project filter type maps to one name specification; any other type adds
                    // no condition.
                    especificacao = especificacao.And(EspecificacaoProjetos.NomeIgual(valorFiltro));
                }
                else if (tipoFiltro.Equals("diferente"))
                {
                    especificacao = especificacao.And(EspecificacaoProjetos.NomeDiferente(valorFiltro));
                }
                else if (tipoFiltro.Equals("contem"))
                {
                    especificacao = especificacao.And(EspecificacaoProjetos.ContemNome(valorFiltro));
                }
                else if (tipoFiltro.Equals("lista") ||
                        tipoFiltro.Equals("selecionar"))
                {
                    List<string> lstEsforco = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoProjetos.ListaNomes(lstEsforco));
                }
            }

            if (_filtro.CampoContemValor("pessoa"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("pessoa");
                string valorFiltro = _filtro.PegarValorCampo("pessoa");

                if (tipoFiltro.Equals("igual"))
                {
                    // Member conditions are applied to projects through their people, and GetData
                    // then narrows members again in memory.
                    especificacao = especificacao.And(EspecificacaoProjetos.PessoaIgual(valorFiltro));
                }
                else if (tipoFiltro.Equals("diferente"))
                {
                    especificacao = especificacao.And(EspecificacaoProjetos.PessoaDiferente(valorFiltro));
                }
                else if (tipoFiltro.Equals("contem"))
                {
                    especificacao = especificacao.And(EspecificacaoProjetos.ContemPessoa(valorFiltro));
                }
                else if (tipoFiltro.Equals("lista") ||
                        tipoFiltro.Equals("selecionar"))
                {
                    List<string> lstEsforco = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoProjetos.ListaPessoas(lstEsforco));
                }
            }

            return especificacao;
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }
    }
}
