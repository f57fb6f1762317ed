/*
 * Builds a real-time task report over the last 24 hours: a line chart that counts task events per
 * status in two-hour buckets, and a detail grid of the matching tasks. GetData and
 * GetDataDetalhamento both load tasks through the specification that getEspecifications assembles
 * from the injected filter, so the chart and the grid apply the same criteria. For the chart,
 * getHorasStatus folds each task's start, end and every TarefasApontamentos entry into a table of
 * status to bucket counts, and getHora maps each timestamp to a bucket label. GetFilter describes
 * the filter fields offered to the UI. setTotalWidth and setGraphID set state that GetData reads,
 * so they only take effect when called before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TarefasTempoReal : Interfaces.Services
    {
        private IRepository<Tarefas> repositorio;
        private IFiltro _filtro;

        /// <summary>
        /// Window length and bucket width in hours. With 24 and 2, the labels run -24h, -22h … -2h,
        /// plus Agora: thirteen buckets in all.
        /// </summary>
        private const int ULTIMAS_HORAS = 24;
        private const int INTERVALO_HORAS = 2;
        /// <summary>
        /// Stays 0 until setTotalWidth is called, and is copied into the chart width.
        /// </summary>
        private int totalWidth { get; set; }
        private string graphID { get; set; }
        /// <summary>
        /// Leaves repositorio and _filtro null, so the data methods and getEspecifications work
        /// only on instances built with the two-argument constructor.
        /// </summary>
        public TarefasTempoReal()
        {
        }

        public TarefasTempoReal(IRepository<Tarefas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            // Loads only the tasks that match the filter-driven specification, then materializes
            // them before the chart is built.
            var listaTarefas = repositorio.Find(getEspecifications()).ToList();

            //GRAFICO
            var chart = new JQChart();
            // With graphID unset (null), concatenation yields just "graphTarefasTempoReal"; with
            // setGraphID("2") it yields "graphTarefasTempoReal2".
            chart.ID = "graphTarefasTempoReal" + graphID;
            var categorias = new List<string>();
            var series = new List<ChartSeriesSettings>();
            var statusHoraQtd = new Dictionary<string, Dictionary<string, int>>();
            // Produces the same label sequence that getHorasStatus uses as row keys, so the
            // category positions line up with each series' counts.
            for (var i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                categorias.Add("-" + i + "h");
            categorias.Add("Agora");

            // The same dictionary is passed in and returned on each call, so the counts accumulate
            // across all tasks.
            foreach (var tarefa in listaTarefas)
                statusHoraQtd = getHorasStatus(tarefa, statusHoraQtd);
            foreach (var tarefasStatus in statusHoraQtd)
            {
                // Counts are keyed by event status: the fixed AGENDADA and FINALIZADA plus each
                // apontamento's own status. The status selection is therefore applied again here
                // to the series names.
                if (_filtro.CampoContemValor("status"))
                {
                    string tipoFiltro = _filtro.PegarTipoFiltro("status");
                    string status = _filtro.PegarValorCampo("status");

                    // The comma list is not trimmed, so "A, B" keeps " B" with its leading space,
                    // and that value matches only an identical key.
                    if (tipoFiltro.Equals("selecionar") && (!status.Split(',').ToList().Contains(tarefasStatus.Key)))
                    {
                        continue;
                    }
                }

                var qtdHoras = new List<int>();
                // Points are read in the inner dictionary's enumeration order. That dictionary was
                // filled with the same label sequence as categorias.
                foreach (var hora in tarefasStatus.Value)
                {
                    qtdHoras.Add(hora.Value);
                }
                series.Add(new ChartSeriesSettings()
                {
                    Name = tarefasStatus.Key,
                    Data = new List<ChartPoint>().FromCollection(qtdHoras)
                });
            }

            chart.XAxis =
                new List<ChartXAxisSettings>() { new ChartXAxisSettings() { Categories = categorias} };
            chart.YAxis = new List<ChartYAxisSettings>()
            {
                new ChartYAxisSettings()
                {
                    // Min 0 anchors the count axis at zero.
                    Title =
                        new ChartTitleSettings()
                        {
                            Text = "Quantidade"
                        },
                        Min = 0
                }
            };
            chart.Title = new ChartTitleSettings() { Text = "Tarefas em Tempo Real" };
            chart.Series = series;
            // Highcharts tooltip script: it shows the series name, the category label and the
            // count formatted with zero decimals.
            chart.ToolTip = new ChartToolTipSettings() { Formatter = "function() {" + "return this.series.name + '<br/>' + this.x + ': <b>'" + "+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}" };
            chart.Width = totalWidth;
            chart.Type = ChartType.Line;
            chart.ClassName = "graphTarefasTempoReal";

            // Clicking a series point calls the client-side openNewReportFromGraph function. The
            // target URL is the URL_APLICACAO app setting followed by the
            // TarefasTempoReal/Detalhamento path, which GetDataDetalhamento serves.
            chart.PlotOptions = new ChartPlotOptionsSettings()
            {
                Series = new ChartSeriesPlotSettings()
                {
                    cursor = "pointer",
                    events = new ChartPlotOptionsClientSideEvents()
                    {
                        Click = "function (event) { \r\n" +
                                "    openNewReportFromGraph(event, '" + System.Web.Configuration.WebConfigurationManager.AppSettings["URL_APLICACAO"] + "TarefasTempoReal/Detalhamento'); \r\n" +
                            "}"
                    }
                }
            };

            var model = new BaseViewModel(chart);
            model.dados.Add("Titulo", "Tarefas em Tempo Real");
            return model;
        }

        /// <summary>
        /// Adds one task's events to quantidadeHoras: its start counts under AGENDADA, its end
        /// under FINALIZADA, and each apontamento under its own status. Only events at or after the
        /// 24-hour cutoff are counted.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> getHorasStatus(Tarefas tarefa,
            Dictionary<string, Dictionary<string, int>> quantidadeHoras)
        {
            // The cutoff is recomputed from the clock on every call, so it can move slightly
            // between tasks.
            var data24HorasAtras = DateTime.Now.AddHours(ULTIMAS_HORAS * -1);

            // A null data_hora_inicio makes the lifted comparison false, which is why .Value below
            // cannot be reached with null.
            if (tarefa.data_hora_inicio >= data24HorasAtras)
            {
                var statusAgendada = "AGENDADA";
                if (!quantidadeHoras.ContainsKey(statusAgendada))
                {
                    // A new status row starts with all thirteen buckets at zero, so every series
                    // has a point for every category.
                    var x = new Dictionary<string, int>();
                    for (var i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                        x.Add("-" + i + "h", 0);
                    x.Add("Agora", 0);

                    quantidadeHoras.Add(statusAgendada, x);
                }
                string chaveHora = getHora(tarefa.data_hora_inicio.Value);
                // getHora returns "-h" for timestamps later than now. That label is not a key, so
                // such events are not counted.
                if (quantidadeHoras[statusAgendada].ContainsKey(chaveHora))
                {
                    quantidadeHoras[statusAgendada][chaveHora]++;
                }
            }
            // As with the start time, a null end time skips this block.
            if (tarefa.data_hora_fim >= data24HorasAtras)
            {
                var statusFinalizada = "FINALIZADA";
                if (!quantidadeHoras.ContainsKey(statusFinalizada))
                {
                    var x = new Dictionary<string, int>();
                    for (var i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                        x.Add("-" + i + "h", 0);
                    x.Add("Agora", 0);
                    quantidadeHoras.Add(statusFinalizada, x);
                }
                string chaveHora = getHora(tarefa.data_hora_fim.Value);
                if (quantidadeHoras[statusFinalizada].ContainsKey(chaveHora))
                {
                    quantidadeHoras[statusFinalizada][chaveHora]++;
                }
            }
            // Any status text not seen before creates its own row, and so its own series.
            foreach (var apontamento in tarefa.TarefasApontamentos)
            {
                if (apontamento.data >= data24HorasAtras)
                {
                    if (!quantidadeHoras.ContainsKey(apontamento.status))
                    {
                        var x = new Dictionary<string, int>();
                        for (var i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                            x.Add("-" + i + "h", 0);
                        x.Add("Agora", 0);
                        quantidadeHoras.Add(apontamento.status, x);
                    }
                    string chaveHora = getHora(apontamento.data);
                    if (quantidadeHoras[apontamento.status].ContainsKey(chaveHora))
                    {
                        quantidadeHoras[apontamento.status][chaveHora]++;
                    }
                }
            }
            return quantidadeHoras;
        }

        /// <summary>
        /// Scans bucket edges from 24 h ago towards now and returns the first edge the timestamp is
        /// at or before. For example, 3 h ago fails at 4 (now-3h is not &lt;= now-4h) and matches
        /// at 2, giving "-2h". 23 h ago gives "-22h", and 1 h ago matches only at 0, giving
        /// "Agora".
        /// </summary>
        private string getHora(DateTime dataRegistro)
        {
            var agora = DateTime.Now;
            var difHoras = string.Empty;
            for (var i = ULTIMAS_HORAS; i >= 0; i -= INTERVALO_HORAS)
            {
                if (dataRegistro <= agora.AddHours(i*-1))
                {
                    difHoras = i.ToString();
                    break;
                }
            }
            // If no edge matched, the timestamp is after now and difHoras stays empty, so the
            // result is "-h".
            return (!difHoras.Equals("0")) ? "-" + difHoras + "h" : "Agora";
        }
        private IEspecificacao<Tarefas> getEspecifications()
        {
            // The base condition limits the result to tasks changed within the last 24 hours. The
            // filters below narrow it further with And.
            IEspecificacao<Tarefas> condicao = EspecificacaoTarefas.AlteradasUltimasHoras(ULTIMAS_HORAS);
            if (_filtro.CampoContemValor("quantidadeHoras"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("quantidadeHoras");
                string valor = _filtro.PegarValorCampo("quantidadeHoras");
                string status = _filtro.PegarValorCampo("nomeStatus");

                // With the "igual" type this replaces the base condition rather than combining
                // with it. Convert.ToInt32 throws FormatException on non-numeric text and returns
                // 0 for null.
                if (tipoFiltro.Equals("igual"))
                {
                    condicao = EspecificacaoTarefas.QuantidadeHorasDesdeAtualizacao(Convert.ToInt32(valor), 2, status);
                }
            }
            if (_filtro.CampoContemValor("status"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("status");
                string valor = _filtro.PegarValorCampo("status");

                // Only the "selecionar" filter type is applied here; any other type leaves the
                // condition unchanged. The same pattern repeats for each field below.
                if (tipoFiltro.Equals("selecionar"))
                {
                    // The value is a comma-separated list of selected items, split without
                    // trimming.
                    List<string> status = valor.Split(',').ToList();
                    condicao = condicao.And(EspecificacaoTarefas.ListaStatus(status));
                }
            }
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                string valor = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> status = valor.Split(',').ToList();
                    condicao = condicao.And(EspecificacaoTarefas.ListaMacroSetores(status));
                }
            }
            if (_filtro.CampoContemValor("regiao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("regiao");
                string valor = _filtro.PegarValorCampo("regiao");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> status = valor.Split(',').ToList();
                    condicao = condicao.And(EspecificacaoTarefas.ListaRegioes(status));
                }
            }
            if (_filtro.CampoContemValor("setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("setor");
                string valor = _filtro.PegarValorCampo("setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> status = valor.Split(',').ToList();
                    condicao = condicao.And(EspecificacaoTarefas.ListaSetores(status));
                }
            }
            if (_filtro.CampoContemValor("bairro"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("bairro");
                string valor = _filtro.PegarValorCampo("bairro");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> status = valor.Split(',').ToList();
                    condicao = condicao.And(EspecificacaoTarefas.ListaBairros(status));
                }
            }
            if (_filtro.CampoContemValor("equipe"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("equipe");
                string valor = _filtro.PegarValorCampo("equipe");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> status = valor.Split(',').ToList();
                    condicao = condicao.And(EspecificacaoTarefas.ListaEquipes(status));
                }
            }
            if (_filtro.CampoContemValor("fiscal"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("fiscal");
                string valor = _filtro.PegarValorCampo("fiscal");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> status = valor.Split(',').ToList();
                    condicao = condicao.And(EspecificacaoTarefas.ListaFiscais(status));
                }
            }
            return condicao;
        }
        public IViewModel GetDataDetalhamento()
        {
            // Uses the same specification as the chart, so the grid lists the tasks behind the
            // plotted counts.
            var listTarefas = repositorio.Find(getEspecifications()).ToList();

            var grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.emptyTableText = "Nenhuma tarefa encontrada com as definições especificadas";
            grid.addHeader(new List<string>()
            {
                "ID da tarefa", "Início", "Macro Setor", "Região", "Setor ", "Bairro",
                "Equipe", "Fim", "Responsável", "Status", "Quantidade de Fotos"
            });
            // Toggles after each row: the first row gets " trPersonalBorda1", the second
            // "trPersonalCinza trPersonalBorda1", and so on alternately.
            var corLinha = "";

            var tarefas = listTarefas.ToList();
            foreach (var tarefa in tarefas)
            {
                // Nullable dates render as empty text when they have no value. Fiscal is the only
                // related entity checked for null; the other descriptions are read directly.
                grid.addRow(new GridRow(new List<ICell>()
                {
                    new GridTd() {InnerHtml = tarefa.codigo.ToString()},
                    new GridTd() {InnerHtml = tarefa.data_hora_inicio.ToString()},
                    new GridTd() {InnerHtml = tarefa.MacroSetor.descricao},
                    new GridTd() {InnerHtml = tarefa.Regiao.descricao},
                    new GridTd() {InnerHtml = tarefa.Setor.descricao},
                    new GridTd() {InnerHtml = tarefa.Bairro.descricao},
                    new GridTd() {InnerHtml = tarefa.Equipe.descricao},
                    new GridTd() {InnerHtml = tarefa.data_hora_fim.ToString()},
                    new GridTd() {InnerHtml = tarefa.Fiscal != null ? tarefa.Fiscal.nome : string.Empty},
                    new GridTd() {InnerHtml = tarefa.status},
                    new GridTd() {InnerHtml = tarefa.qtd_fotos.ToString()}
                }) { CssClass = corLinha + " trPersonalBorda1" });
                corLinha = string.IsNullOrEmpty(corLinha) ? "trPersonalCinza" : string.Empty;
            }
            var model = new BaseViewModel(grid);
            model.dados.Add("Titulo", "Detalhamento de Tarefas em Tempo Real");

            return model;
        }

        /// <summary>
        /// Lists the filter fields offered to the UI. CAMPO values are the same keys that
        /// getEspecifications reads, and FILTRAR carries the SQL text used to list each field's
        /// options.
        /// </summary>
        public System.Web.Mvc.JsonResult GetFilter()
        {
            IFiltroJson listView = new FiltroJson();
            listView.AddFiltro(new FiltroDisponivel() { CAMPO = "status", NOMEAMIGAVEL = "Status", TIPO = "texto", FILTRAR = "SELECT DISTINCT STATUS FROM Tarefas" });
            listView.AddFiltro(new FiltroDisponivel() { CAMPO = "macro_setor", NOMEAMIGAVEL = "Macro Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores" });
            listView.AddFiltro(new FiltroDisponivel() { CAMPO = "regiao", NOMEAMIGAVEL = "Região", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes" });
            listView.AddFiltro(new FiltroDisponivel() { CAMPO = "setor", NOMEAMIGAVEL = "Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores" });
            listView.AddFiltro(new FiltroDisponivel() { CAMPO = "bairro", NOMEAMIGAVEL = "Bairro", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros" });
            listView.AddFiltro(new FiltroDisponivel() { CAMPO = "equipe", NOMEAMIGAVEL = "Equipe", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_equipes" });
            listView.AddFiltro(new FiltroDisponivel() { CAMPO = "fiscal", NOMEAMIGAVEL = "Responsável", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais" });

            return listView.GetJson();
        }

        public void setTotalWidth(int width)
        {
            // Reserves 25 px of the given width; for example, 800 becomes a chart width of 775.
            totalWidth = width - 25;
        }

        public void setGraphID(string id)
        {
            // Appended to the chart ID so that several charts on one page get distinct IDs.
            graphID = id;
        }
    }
}
