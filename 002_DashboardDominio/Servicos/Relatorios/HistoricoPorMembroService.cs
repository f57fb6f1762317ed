/*
 * Builds a per-member history report: for every project that passes the filter and every member
 * who passes the person filter, it produces a page with two grids and two bar charts. The grids
 * show capacity versus executed points and returned work items with lost points. GetData does this
 * in three passes: it queries projects (through getEspecifications when the filter has values),
 * gathers qualifying person codes across all of them, then builds one page per project and person
 * pair. GeneratePDF reuses GetData, turning grids into HTML and charts into images for a landscape
 * PDF. Chart widths come from totalWidth, which stays 0 until setTotalWidth runs.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class HistoricoPorMembroService : Services
    {
        /// <summary>
        /// Data source for GetData; the parameterless constructor leaves this and _filtro null, and
        /// GetData dereferences _filtro on its first line.
        /// </summary>
        IRepository<TfsProjetos> repositorio = null;
        IFiltro _filtro;
        /// <summary>
        /// Pixel width assigned to both charts of every page; read when GetData builds the charts,
        /// so it must be set beforehand to take effect.
        /// </summary>
        private int totalWidth { get; set; }

        public HistoricoPorMembroService() { }
        public HistoricoPorMembroService(IRepository<TfsProjetos> repo, IFiltro filtro)
        {
            this.repositorio = repo;
            _filtro = filtro;
        }

        public void setTotalWidth(int width)
        {
            // Keeps 25 pixels below the given width, e.g. 1000 becomes 975.
            this.totalWidth = width - 25;
        }

        public IViewModel GetData(Boolean export = false)
        {

            IQueryable<TfsProjetos> query;
            string nome = string.Empty;
            List<string> listaNomes = new List<string>();
            // At most one of these four flags ends up true; if all stay false, every member of the
            // returned projects is reported.
            Boolean igual = false;
            Boolean contem = false;
            Boolean diferente = false;
            Boolean lista = false;


            if (_filtro.ContemValores())
            {
                if (_filtro.CampoContemValor("pessoa"))
                {
                    var tipo = _filtro.PegarTipoFiltro("pessoa");
                    nome = _filtro.PegarValorCampo("pessoa");

                    // An unrecognised filter type sets no flag, so it behaves like having no
                    // person filter at all.
                    if (tipo.Equals("igual"))
                        igual = true;
                    else if (tipo.Equals("diferente"))
                        diferente = true;
                    else if (tipo.Equals("contem"))
                        contem = true;
                    else if (tipo.Equals("lista") || tipo.Equals("selecionar"))
                    {
                        // Lowercased here because the comparison below lowercases the member name
                        // too; "Ana,Bruno" becomes ["ana","bruno"].
                        listaNomes = nome.ToLower().Split(',').ToList();
                        lista = true;
                    }
                }

                // The specification narrows projects, including by person, but members inside
                // those projects are still filtered individually in the loop below.
                query = repositorio.Find(getEspecifications()).OrderBy(s => s.codigo);
            }
            else
            {
                // With no filter values at all, every project is read and all flags remain false,
                // so every member passes.
                query = repositorio.List().OrderBy(s => s.codigo);
            }

            // Collected across all projects, so a member who qualifies in one project is also
            // reported in every other project where they appear.
            List<int> codigosPessoas = new List<int>();
            foreach (var projeto in query.ToList())
                foreach (var sprint in projeto.TfsSprints.ToList())
                    foreach (var pessoaSprint in sprint.TfsPessoaSprint.ToList())
                    {
                        // A code is tested only until it is added once; later sprint entries for
                        // the same person are skipped.
                        if (codigosPessoas.Contains(pessoaSprint.codigopessoa))
                            continue;

                        // Both sides are trimmed and lowercased, so " Ana " matches "ana"; entries
                        // without a Pessoa are never added in the filtered modes.
                        if (igual && pessoaSprint.Pessoa != null && (pessoaSprint.Pessoa.nome.Trim().ToLower().Equals(nome.Trim().ToLower())))
                            codigosPessoas.Add(pessoaSprint.codigopessoa);
                        else if (diferente && pessoaSprint.Pessoa != null && !(pessoaSprint.Pessoa.nome.Trim().ToLower().Equals(nome.Trim().ToLower())))
                            codigosPessoas.Add(pessoaSprint.codigopessoa);
                        else if (contem && pessoaSprint.Pessoa != null && (pessoaSprint.Pessoa.nome.Trim().ToLower().Contains(nome.Trim().ToLower())))
                            codigosPessoas.Add(pessoaSprint.codigopessoa);
                        else if (lista && pessoaSprint.Pessoa != null && listaNomes.Contains(pessoaSprint.Pessoa.nome.Trim().ToLower()))
                            codigosPessoas.Add(pessoaSprint.codigopessoa);
                        else if (!(igual || diferente || contem || lista))
                            codigosPessoas.Add(pessoaSprint.codigopessoa);
                    }


            //Montando o ViewModel
            List<IBaseViewModel> pages = new List<IBaseViewModel>();
            // Second pass over the same projects; each project yields zero or more pages depending
            // on which of its members are in codigosPessoas.
            foreach (var projeto in query.ToList())
            {
                // May hold the same code many times (one per sprint the person is in); Distinct
                // below reduces it, keeping first-appearance order.
                List<int> pessoasProjeto = new List<int>();
                Dictionary<int, string> dicPessoasNome = new Dictionary<int, string>();
                foreach (var sprint in projeto.TfsSprints.ToList())
                {

                    // Entries without a Pessoa are dropped here even when no filter is active, and
                    // within a sprint members are visited by name.
                    foreach (var pessoaSprint in sprint.TfsPessoaSprint.Where(ps => ps.Pessoa != null).OrderBy(ps => ps.Pessoa.nome).ToList())
                    {
                        if (!codigosPessoas.Contains(pessoaSprint.codigopessoa))
                            continue;

                        pessoasProjeto.Add(pessoaSprint.codigopessoa);

                        // Keeps the first name seen for each code; this dictionary later supplies
                        // the page subtitle.
                        if (!dicPessoasNome.ContainsKey(pessoaSprint.codigopessoa))
                            dicPessoasNome.Add(pessoaSprint.codigopessoa, pessoaSprint.Pessoa.nome);
                    }
                }

                // One page per distinct qualifying member of this project.
                foreach (var codigopessoa in pessoasProjeto.Distinct())
                {
                    Dictionary<string, Grid.Grid> dictionaryGrid = new Dictionary<string, Grid.Grid>();
                    Dictionary<string, JQChart> dictionaryGraph = new Dictionary<string, JQChart>();
                    IBaseViewModel viewModel = new BaseViewModel();

                    var datasetGridCapacidade = new List<List<string>>();
                    var datasetGridDevolvidos = new List<List<string>>();
                    var labelsCategories = new List<string>();
                    var datasetSeriesCapacidadeGrafico = new List<decimal>();
                    var datasetSeriesExecutadoGrafico = new List<decimal>();
                    var datasetSeriesPontosPerdidosGrafico = new List<decimal>();
                    var datasetSeriesDevolucoesGrafico = new List<decimal>();

                    //Ordenando uma unica vez
                    List<TfsPessoaSprint> tfsPessoasSprint = new List<TfsPessoaSprint>();
                    // Sprints are ordered by start date so grid rows and chart categories read
                    // chronologically.
                    foreach (var sprint in projeto.TfsSprints.OrderBy(s => s.datainicio).ToList())
                    {
                        foreach (var tps in sprint.TfsPessoaSprint.Where(tps => tps.codigopessoa.Equals(codigopessoa)).ToList())
                            tfsPessoasSprint.Add(tps);
                    }

                    foreach (var pessoaSprint in tfsPessoasSprint)
                    {
                        // Only items assigned to this member whose status, trimmed and lowercased,
                        // equals "done" count as executed.
                        var tasksDonePessoa = pessoaSprint.Sprint.TfsWorkitem.Where(wi => wi.codigopessoa != null && wi.codigopessoa.Equals(codigopessoa) && wi.status.Trim().ToLower().Equals("done")).ToList();
                        // Uses earned points when present, else the estimate; e.g. items with
                        // earned 3 and with no earned value but estimate 5 give 8.
                        var executado = tasksDonePessoa.Sum(i => !i.pontosganhos.HasValue ? i.estimado : i.pontosganhos.Value);

                        // A sprint with zero executed or zero capacity is dropped only when it has
                        // already ended; current and future sprints stay even with zeros.
                        if (executado.Equals(0) || pessoaSprint.capacidade.Equals(0))
                        {
                            if (pessoaSprint.Sprint.datafim < DateTime.Now)
                                continue;
                        }

                        #region Grid Capacidade

                        // Grid row: "release/sprint", capacity, executed and the executed share of
                        // capacity.
                        var rowGridCapacidade = new List<string>();
                        rowGridCapacidade.Add(pessoaSprint.Sprint.sprint_release + "/" + pessoaSprint.Sprint.nome);
                        rowGridCapacidade.Add(pessoaSprint.capacidade.ToString("N"));

                        rowGridCapacidade.Add(executado.ToString("N"));
                        // Percentage is executed over capacity times 100, e.g. 8 of 10 gives 80
                        // formatted with two decimals; zero capacity writes the literal "0,00"
                        // instead of dividing.
                        rowGridCapacidade.Add((pessoaSprint.capacidade.Equals(0) ? "0,00" : ((executado / pessoaSprint.capacidade) * 100).ToString("N")));
                        datasetGridCapacidade.Add(rowGridCapacidade);

                        #endregion

                        #region Grid Devolvidos

                        var rowGridDevolvido = new List<string>();
                        rowGridDevolvido.Add(pessoaSprint.Sprint.sprint_release + "/" + pessoaSprint.Sprint.nome);
                        // Count of this member's items in the sprint whose devolvido flag equals
                        // 1.
                        rowGridDevolvido.Add(pessoaSprint.Sprint.TfsWorkitem.Where(wi => wi.codigopessoa != null && wi.codigopessoa.Equals(codigopessoa) && (wi.devolvido.Equals(1))).Count().ToString());
                        // Lost points of those same items, with a missing value counted as 0.
                        rowGridDevolvido.Add(pessoaSprint.Sprint.TfsWorkitem.Where(wi => wi.codigopessoa != null && wi.codigopessoa.Equals(codigopessoa) && (wi.devolvido.Equals(1))).Sum(wi => wi.pontosperdidos.GetValueOrDefault()).ToString("N"));
                        datasetGridDevolvidos.Add(rowGridDevolvido);

                        #endregion

                        #region Chart Capacidade X Executado

                        // Each kept sprint adds exactly one entry to every grid dataset, label
                        // list and series, so index i refers to the same sprint everywhere; both
                        // charts share these labels.
                        labelsCategories.Add((pessoaSprint.Sprint.sprint_release + "/" + pessoaSprint.Sprint.nome));
                        datasetSeriesCapacidadeGrafico.Add(pessoaSprint.capacidade);
                        datasetSeriesExecutadoGrafico.Add(executado);

                        #endregion

                        #region Graph TotalPontos X TotalDevolvidos

                        // Same count and sum as the returned-items grid row, stored as numbers for
                        // the chart series.
                        datasetSeriesDevolucoesGrafico.Add(pessoaSprint.Sprint.TfsWorkitem.Where(wi => wi.codigopessoa != null && wi.codigopessoa.Equals(codigopessoa) && wi.devolvido.Equals(1)).Count());
                        datasetSeriesPontosPerdidosGrafico.Add(pessoaSprint.Sprint.TfsWorkitem.Where(wi => wi.codigopessoa != null && wi.codigopessoa.Equals(codigopessoa) && wi.devolvido.Equals(1)).Sum(wi => wi.pontosperdidos.GetValueOrDefault()));

                        #endregion
                    }

                    #region Grid Capacidade

                    // HTML table whose id and name are both "capacidade"; each page builds its own
                    // instance.
                    var grid = new Grid.Grid();
                    grid.addAttributes("id", "capacidade");
                    grid.addAttributes("name", "capacidade");
                    grid.CssClass = "tablePersonalBorda";
                    grid.addAttributes("width", "100%");

                    // Header row, styled apart from data rows by the trHeader class.
                    var headerRow = new GridRow(new List<ICell>{new GridTd {InnerHtml = "Sprint"},
                                                        new GridTd {InnerHtml = "Capacidade"},
                                                        new GridTd {InnerHtml = "Executado"},
                                                        new GridTd {InnerHtml = "Total executado (%)"}});
                    headerRow.CssClass = "trPersonalCinza trPersonalBorda1 trHeader";
                    grid.addRow(headerRow);

                    // Alternating stripes: the first data row gets no gray class, the second gets
                    // "trPersonalCinza", and so on.
                    var className = "";
                    foreach (var row in datasetGridCapacidade)
                    {
                        var trRow = new GridRow();
                        trRow.CssClass = className + " trPersonalBorda1";
                        foreach (var td in row)
                            trRow.AddCell(new GridTd { InnerHtml = td });

                        className = string.IsNullOrEmpty(className) ? "trPersonalCinza" : string.Empty;
                        grid.addRow(trRow);
                    }

                    // GeneratePDF looks grids up by exactly these keys, "capacidade" and
                    // "devolucoes".
                    dictionaryGrid.Add("capacidade", grid);

                    #endregion

                    #region Grid Devoluções

                    var grid2 = new Grid.Grid();
                    grid2.addAttributes("id", "devolucoes");
                    grid2.addAttributes("name", "devolucoes");
                    grid2.CssClass = "tablePersonalBorda";
                    grid2.addAttributes("width", "100%");

                    var headerRow2 = new GridRow(new List<ICell>{new GridTd {InnerHtml = "Sprint"},
                                                        new GridTd {InnerHtml = "Devoluções"},
                                                        new GridTd {InnerHtml = "Pontos Perdidos"}});
                    headerRow2.CssClass = "trPersonalCinza trPersonalBorda1 trHeader";
                    grid2.addRow(headerRow2);

                    className = "";
                    // Same striping and row building as the capacity grid, restarted from an empty
                    // class.
                    foreach (var row in datasetGridDevolvidos)
                    {
                        var trRow = new GridRow();
                        trRow.CssClass = className + " trPersonalBorda1";
                        foreach (var td in row)
                            trRow.AddCell(new GridTd { InnerHtml = td });

                        className = string.IsNullOrEmpty(className) ? "trPersonalCinza" : string.Empty;
                        grid2.addRow(trRow);
                    }

                    dictionaryGrid.Add("devolucoes", grid2);

                    #endregion

                    #region Chart Capacidade X Executado

                    // The ID combines project code and person code so charts from different pages
                    // do not collide on one screen.
                    var chart = new JQChart() { ID = "graph_executado_" + projeto.codigo.ToString() + "_" + codigopessoa.ToString() };
                    chart.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = labelsCategories } };
                    chart.YAxis = new List<ChartYAxisSettings> { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Pontos" }, Min = 0 } };
                    chart.Title = new ChartTitleSettings { Text = "Capacidade X Executado por Sprint" };

                    // Different Stack values place the two series side by side per sprint rather
                    // than piling one on the other.
                    chart.Series = new List<ChartSeriesSettings> {
                    new ChartSeriesSettings { Stack = "0", Name = "Capacidade", Data = new List<ChartPoint>().FromCollection(datasetSeriesCapacidadeGrafico) },
                    new ChartSeriesSettings { Stack = "1", Name = "Executado", Data = new List<ChartPoint>().FromCollection(datasetSeriesExecutadoGrafico) } };

                    // JavaScript run by Highcharts on hover: sprint label, series name and the
                    // value with two decimals.
                    chart.ToolTip = new ChartToolTipSettings { Formatter = "function() {return this.x + '<br/>' + this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'</b>' ;}" };

                    chart.Width = totalWidth;
                    chart.Type = ChartType.Bar;
                    chart.ClassName = "graphCapacidadeExecutado";

                    dictionaryGraph.Add("capacidade", chart);

                    #endregion

                    #region Chart Devoluções (Qtd X Pontos Perdidos)

                    // Same layout as the capacity chart, fed by the returned-item count and
                    // lost-point series.
                    var chart3 = new JQChart() { ID = "graph_devolucao_" + projeto.codigo.ToString() + "_" + codigopessoa.ToString() };
                    chart3.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = labelsCategories } };
                    chart3.YAxis = new List<ChartYAxisSettings> { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Pontos" }, Min = 0 } };
                    chart3.Title = new ChartTitleSettings { Text = "Devoluções e Pontos Perdidos" };

                    chart3.Series = new List<ChartSeriesSettings> {
                    new ChartSeriesSettings { Stack = "0", Name = "Devoluções", Data = new List<ChartPoint>().FromCollection(datasetSeriesDevolucoesGrafico) },
                    new ChartSeriesSettings { Stack = "1", Name = "Pontos Perdidos", Data = new List<ChartPoint>().FromCollection(datasetSeriesPontosPerdidosGrafico) } };

                    // Returned items show as whole numbers and lost points with two decimals,
                    // chosen by the series name.
                    chart3.ToolTip = new ChartToolTipSettings { Formatter = "function() {\r\n    var totalPontos = (this.series.name == 'Devoluções') ? Highcharts.numberFormat(this.y, 0) : Highcharts.numberFormat(this.y, 2);\r\n    return this.x + '<br/>' + this.series.name + ': <b>'+ totalPontos +'</b>' ;}" };

                    chart3.Width = totalWidth;
                    chart3.Type = ChartType.Bar;
                    chart3.ClassName = "graphDevolucao";

                    dictionaryGraph.Add("devolucoes", chart3);

                    #endregion

                    //Adicionando os Grid e Graph no Dicionário
                    viewModel.setGrids(dictionaryGrid);
                    viewModel.setGraphs(dictionaryGraph);
                    viewModel.Title = projeto.nome;
                    // Always present, because every code in pessoasProjeto was added to
                    // dicPessoasNome in the same loop.
                    viewModel.SubTitle = dicPessoasNome[codigopessoa];
                    pages.Add(viewModel);
                }
            }



            // All pages from all projects, in project code order, then member first-appearance
            // order.
            IViewModel pagesBase = new PagesBaseViewModel(pages);
            return pagesBase;
    }

    /// <summary>
    /// Describes the two filter fields offered to the UI, each with the SQL that lists its
    /// selectable values; the project list leaves out rows marked deleted.
    /// </summary>
    public JsonResult GetFilter()
        {
            IFiltroJson retorno = new FiltroJson();

            retorno.AddFiltro(new FiltroDisponivel { CAMPO = "projeto", NOMEAMIGAVEL = "Projeto", TIPO = "texto", FILTRAR = "SELECT DISTINCT NOME FROM tfs_projetos WHERE DELETADO = 0 order by NOME" });
            retorno.AddFiltro(new FiltroDisponivel { CAMPO = "pessoa", NOMEAMIGAVEL = "Membro", TIPO = "texto", FILTRAR = "SELECT DISTINCT NOME FROM tfs_pessoas order by NOME" });

            return retorno.GetJson();
        }

        public String GeneratePDF()
        {
            String retorno = string.Empty;
            // Cast to IBaseViewModel so getPages is reachable; it throws InvalidCastException if
            // the returned model does not implement that interface.
            IBaseViewModel modelPages = (IBaseViewModel)this.GetData(true);

            //Lista de Que vao retornar
            List<IHtmlString> myHtmlStrings = new List<IHtmlString>();

            // File prefix made from the current time with "/" and ":" removed; the rest of the
            // text depends on the current culture.
            ConvertChart convertImage = new ConvertChart("HistoricoPorMembro" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            foreach (var page in modelPages.getPages())
            {
                //Montando o html e colando a imagem
                string html = string.Empty;
                // Each PDF page has title, subtitle, capacity grid, capacity chart image,
                // returned-items grid and its chart image; the dictionary keys must match those
                // set in GetData, or the lookup throws KeyNotFoundException.
                html += "<h1>" + page.Title + "</h1>\r\n" +
                        "<h2>" + page.SubTitle + "</h2>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    " + page.getGridsDictionary()["capacidade"].getHtml() + "\r\n" +
                        "</div>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    <img src='" + convertImage.ConvertToImage(page.getGraphs()["capacidade"], "capacidade_" + page.Title + "_" + page.SubTitle, 250, 900, true) + "' />\r\n" +
                        "</div>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    " + page.getGridsDictionary()["devolucoes"].getHtml() + "\r\n" +
                        "</div>\r\n" +
                        "\r\n" +
                        "<div class='divRow'>\r\n" +
                        "    <img src='" + convertImage.ConvertToImage(page.getGraphs()["devolucoes"], "devolucoes_" + page.Title + "_" + page.SubTitle, 250, 900, true) + "' />\r\n" +
                        "</div>";

                myHtmlStrings.Add(new HtmlString(html));
            }

            // The HTML pages are handed over in order, then orientation, file name, header and CSS
            // are set before generation.
            PDF convertPdf = new PDF(myHtmlStrings);
            convertPdf.setOrientation("landscape");
            convertPdf.setFileName("Resumo de Sprint");
            convertPdf.setHeader("Resumo de Sprint");
            convertPdf.AddCss(@"td {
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
            convertPdf.GeneratePdf();

            // Returns the path reported by the PDF object once GeneratePdf has run.
            return convertPdf.GetUrlPath();
        }

        public string GenerateExcel()
        {
            return "";
        }

        #region Private Methods

        /// <summary>
        /// Builds the project specification from the "projeto" and "pessoa" filter fields, each
        /// narrowing the result with And.
        /// </summary>
        private IEspecificacao<TfsProjetos> getEspecifications()
        {
            IEspecificacao<TfsProjetos> specification = EspecificacaoProjetos.CodigoNotNull();
            specification = EspecificacaoProjetos.Active();

            if (_filtro.CampoContemValor("projeto"))
            {
                var tipo = _filtro.PegarTipoFiltro("projeto");
                var nome = _filtro.PegarValorCampo("projeto");

                // Same filter types as in GetData; an unknown type adds no constraint for this
                // field.
                if (tipo.Equals("igual"))
                    specification = specification.And(EspecificacaoProjetos.NomeIgual(nome));
                else if (tipo.Equals("diferente"))
                    specification = specification.And(EspecificacaoProjetos.NomeDiferente(nome));
                else if (tipo.Equals("contem"))
                    specification = specification.And(EspecificacaoProjetos.ContemNome(nome));
                else if (tipo.Equals("lista") || tipo.Equals("selecionar"))
                {
                    // Comma-separated names passed as-is, without lowercasing or trimming.
                    List<string> listaNomes = nome.Split(',').ToList();
                    specification = specification.And(EspecificacaoProjetos.ListaNomes(listaNomes));
                }
            }

            // Narrows projects to those matching the person criterion; GetData still decides per
            // member which people appear on pages.
            if (_filtro.CampoContemValor("pessoa"))
            {
                var tipo = _filtro.PegarTipoFiltro("pessoa");
                var nome = _filtro.PegarValorCampo("pessoa");

                if (tipo.Equals("igual"))
                    specification = specification.And(EspecificacaoProjetos.PessoaIgual(nome));
                else if (tipo.Equals("diferente"))
                    specification = specification.And(EspecificacaoProjetos.PessoaDiferente(nome));
                else if (tipo.Equals("contem"))
                    specification = specification.And(EspecificacaoProjetos.ContemPessoa(nome));
                else if (tipo.Equals("lista") || tipo.Equals("selecionar"))
                {
                    List<string> listaNomes = nome.Split(',').ToList();
                    specification = specification.And(EspecificacaoProjetos.ListaPessoas(listaNomes));
                }
            }

            return specification;
        }

        #endregion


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
