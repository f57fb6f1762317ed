/*
 * Builds a real-time task report over the last 24 hours: a line chart of event counts in two-hour
 * buckets, a detail grid of the same tasks, and the list of filters the user can apply. GetData
 * and GetDataDetalhamento both query the repository with the specification from
 * getEspecifications, which is built from the current filter values. For the chart, getHorasStatus
 * runs once per task and adds to one shared dictionary keyed by status; getHora decides which
 * bucket each timestamp falls into. setTotalWidth and setGraphID only affect the chart, so they
 * must be called before GetData to have any effect.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Serves one report screen; the instance keeps the chart width and ID between the setter calls
    /// and GetData.
    /// </summary>
    public class TarefasTempoRealService : Services
    {
        /// <summary>
        /// Both dependencies are set only by the two-argument constructor; GetData,
        /// GetDataDetalhamento and getEspecifications dereference them.
        /// </summary>
        private IRepository<Tarefas> repositorio;
        private IFiltro _filtro;
        /// <summary>
        /// Length of the time window in hours. It is used both as the query window and as the first
        /// x-axis label, "-24h".
        /// </summary>
        private const int ULTIMAS_HORAS = 24;
        /// <summary>
        /// Width of each bucket in hours: 24 / 2 gives twelve labels from "-24h" to "-2h", plus
        /// "Agora", so 13 categories.
        /// </summary>
        private const int INTERVALO_HORAS = 2;
        /// <summary>
        /// Defaults to 0 until setTotalWidth is called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Appended to the chart ID; a null value adds nothing, giving "graphTarefasTempoReal".
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// Leaves the repository and filter null, so the data and filter-building methods cannot
        /// run on an instance made this way.
        /// </summary>
        public TarefasTempoRealService()
        { }

        public TarefasTempoRealService(IRepository<Tarefas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// The export argument is not read. Each series is one status, with one count per bucket,
        /// in the order of the horasColuna labels.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel obj;
            // The query runs once here; ToList materialises the tasks before the counting loops
            // walk their appointments.
            var result = repositorio.Find(getEspecifications()).ToList();
            var chart = new JQChart();
            // Distinct graphID values give distinct chart IDs when more than one copy of this
            // chart is on a page.
            chart.ID = "graphTarefasTempoReal" + graphID;

            List<string> horasColuna = new List<string>();
            List<ChartSeriesSettings> chartSeries = new List<ChartSeriesSettings>();
            Dictionary<string, Dictionary<string, int>> quantidadeHoras = new Dictionary<string, Dictionary<string, int>>();

            // Builds the category labels "-24h", "-22h", … "-2h"; getHorasStatus builds its
            // per-status buckets with the same loop, so the labels and buckets line up.
            for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                horasColuna.Add("-" + i.ToString() + "h");

            // Bucket 0 is labelled "Agora" rather than "-0h", matching what getHora returns for i
            // = 0.
            horasColuna.Add("Agora");

            Dictionary<string, int> quantidadeFinal = new Dictionary<string, int>();
            foreach (string hora in horasColuna)
                quantidadeFinal.Add(hora, 0);

            // The same dictionary is passed in and handed back each time, so counts add up across
            // all tasks.
            foreach (Tarefas tarefa in result)
                quantidadeHoras = getHorasStatus(tarefa, quantidadeHoras);

            // Series keys include the synthetic "AGENDADA" and "FINALIZADA" as well as each
            // appointment status, so a status filter has to list those names to keep those lines.
            foreach (var status in quantidadeHoras)
            {
                if (_filtro.CampoContemValor("status"))
                {
                    string tipoFiltro = _filtro.PegarTipoFiltro("status");
                    string valorFiltro = _filtro.PegarValorCampo("status");

                    if (tipoFiltro.Equals("selecionar"))
                    {
                        // Values are split on commas and compared exactly, with no trimming, so
                        // "A, B" keeps "A" and " B" but not "B".
                        List<string> listaStatus = valorFiltro.Split(',').ToList();
                        if (!listaStatus.Contains(status.Key))
                            continue;
                    }
                }

                // Points are read in the inner dictionary's enumeration order, which is expected
                // to follow the order in which the labels were added.
                List<int> quantidade = new List<int>();
                foreach (var y in status.Value)
                    quantidade.Add(y.Value);
                
                chartSeries.Add(new ChartSeriesSettings()
                {
                    Name = status.Key,
                    Data = new List<ChartPoint>().FromCollection(quantidade)
                });
            }

            // The categories are the same list that was used to build the buckets, so point n
            // plots against label n.
            chart.XAxis = new List<ChartXAxisSettings>
            {
                new ChartXAxisSettings()
                {
                    Categories = horasColuna
                }
            };

            chart.YAxis = new List<ChartYAxisSettings>()
            {
                new ChartYAxisSettings()
                {
                    Title = new ChartTitleSettings()
                    {
                        Text = "Quantidade"
                    },
                    Min = 0
                }
            };

            chart.Title = new ChartTitleSettings { Text = "Tarefas em Tempo Real" };
            chart.Series = chartSeries;
            // Client-side tooltip: series name, category label and the count formatted with zero
            // decimals by Highcharts.
            chart.ToolTip = new ChartToolTipSettings() { Formatter = "function() {return this.series.name + '<br/>' + this.x + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}" };
            // Already reduced by 25 in setTotalWidth, e.g. 800 becomes 775.
            chart.Width = totalWidth;
            chart.Type = ChartType.Line;
            chart.ClassName = "graphTarefasTempoReal";
            // A click on a point calls the page function openNewReportFromGraph with the detail
            // URL, which is built from the URL_APLICACAO app setting plus
            // "TarefasTempoReal/Detalhamento".
            chart.PlotOptions = new ChartPlotOptionsSettings()
            {
                Series = new ChartSeriesPlotSettings()
                {
                    cursor = "pointer",
                    events = new ChartPlotOptionsClientSideEvents()
                    {
                        Click = "function (event) { \r\n    openNewReportFromGraph(event, '" + WebConfigurationManager.AppSettings["URL_APLICACAO"] + "TarefasTempoReal/Detalhamento'); \r\n}"
                    }
                }
            };

            // The chart is wrapped together with a title entry in the view model's dados
            // dictionary.
            obj = new BaseViewModel(chart);
            obj.dados.Add("Titulo", "Tarefas em Tempo Real");

            return obj;
        }

        /***** 
         *  Retorna um dicionário em que a chave é o status e o valor é um dicionário com as horas do dia e a quantidade
         ***************/
        private Dictionary<string, Dictionary<string, int>> getHorasStatus(Tarefas tarefa, Dictionary<string, Dictionary<string, int>> quantidadeHoras)
        {
            // The cut-off is computed per task from DateTime.Now. A timestamp at or after it is
            // counted.
            DateTime limite = DateTime.Now.AddHours(-ULTIMAS_HORAS);

            /*** VERIFICA AGENDAMENTO ***/
            if(tarefa.data_hora_inicio >= limite)
            {
                // Counts tasks whose start time falls in the window. The comparison is false for a
                // null start, so the cast below only sees a value.
                string chave = "AGENDADA";

                if (!quantidadeHoras.ContainsKey(chave))
                {
                    Dictionary<string, int> horas = new Dictionary<string, int>();
                    for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                        horas.Add("-" + i.ToString() + "h", 0);

                    horas.Add("Agora", 0);
                    quantidadeHoras.Add(chave, horas);
                }

                // The ContainsKey check below skips any label that getHora returns which is not a
                // bucket.
                string hora = getHora((DateTime)tarefa.data_hora_inicio);
                if (quantidadeHoras[chave].ContainsKey(hora))
                    quantidadeHoras[chave][hora]++;
            }
            /*** VERIFICA DE FECHAMENTO ***/
            if (tarefa.data_hora_fim >= limite)
            {
                // Counts tasks whose end time falls in the window, under a separate series; a task
                // that both started and ended in the window adds one to each.
                string chave = "FINALIZADA";

                if (!quantidadeHoras.ContainsKey(chave))
                {
                    Dictionary<string, int> horas = new Dictionary<string, int>();
                    for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                        horas.Add("-" + i.ToString() + "h", 0);

                    horas.Add("Agora", 0);
                    quantidadeHoras.Add(chave, horas);
                }

                string hora = getHora((DateTime)tarefa.data_hora_fim);
                if (quantidadeHoras[chave].ContainsKey(hora))
                    quantidadeHoras[chave][hora]++;
            }

            // Each appointment counts under its own status text, creating that series on first
            // sight; two appointments with the same status in the same bucket add 2.
            foreach (TarefasApontamentos apontamento in tarefa.TarefasApontamentos)
            {
                // Appointments are filtered only by their own date, not by the task's start or
                // end.
                if (apontamento.data >= limite)
                {
                    if (!quantidadeHoras.ContainsKey(apontamento.status))
                    {
                        Dictionary<string, int> horas = new Dictionary<string, int>();
                        for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                            horas.Add("-" + i.ToString() + "h", 0);

                        horas.Add("Agora", 0);
                        quantidadeHoras.Add(apontamento.status, horas);
                    }

                    // For example, an appointment 5 hours ago lands in "-4h" (see getHora).
                    string hora = getHora(apontamento.data);
                    if (quantidadeHoras[apontamento.status].ContainsKey(hora))
                        quantidadeHoras[apontamento.status][hora]++;
                }
            }

            // Returns the same dictionary it was given, now updated.
            return quantidadeHoras;
        }

        /// <summary>
        /// Maps a timestamp to the label of the first offset i, from 24 down to 0, for which the
        /// record is at or before now minus i hours.
        /// </summary>
        private string getHora(DateTime dataRegistro)
        {
            DateTime data = DateTime.Now;
            string subtracao = string.Empty;
            // Worked cases: 5 h ago fails i = 24…6 and matches at i = 4, giving "-4h". 30 minutes
            // ago first matches at i = 0, giving "Agora". 30 h ago matches at i = 24 at once.
            for (int i = ULTIMAS_HORAS; i >= 0; i -= INTERVALO_HORAS)
            {
                // A timestamp later than now matches no i, so subtracao stays empty and the result
                // is "-h"; callers drop it because no bucket has that key.
                if (dataRegistro <= data.AddHours(i * -1))
                {
                    subtracao = i.ToString();
                    break;
                }
            }

            // "0" becomes "Agora"; any other offset becomes "-<i>h".
            return subtracao.Equals("0") ? "Agora" : "-" + subtracao + "h";
        }

        /// <summary>
        /// Starts from "changed in the last 24 hours" and then narrows it by each filter field
        /// whose type is "selecionar"; other filter types on those fields are ignored.
        /// </summary>
        private IEspecificacao<Tarefas> getEspecifications()
        {
            // This base criterion is replaced, not combined, when the quantidadeHoras filter is
            // "igual".
            IEspecificacao<Tarefas> especificacao = EspecificacaoTarefas.AlteradasUltimasHoras(ULTIMAS_HORAS);

            if (_filtro.CampoContemValor("quantidadeHoras"))
            {
                // The value is passed through Convert.ToInt32, so a non-numeric value throws
                // FormatException; nomeStatus is read from the filter alongside it and passed on.
                string tipoFiltro = _filtro.PegarTipoFiltro("quantidadeHoras");
                string valorFiltro = _filtro.PegarValorCampo("quantidadeHoras");
                string nomeStatus = _filtro.PegarValorCampo("nomeStatus");

                if (tipoFiltro.Equals("igual"))
                    especificacao = EspecificacaoTarefas.QuantidadeHorasDesdeAtualizacao(Convert.ToInt32(valorFiltro), INTERVALO_HORAS, nomeStatus);
            }
            /* FILTROS */
            if (_filtro.CampoContemValor("status"))
            {
                // Each block below reads one field name that GetFilter also offers, splits its
                // value on commas and ANDs the matching list criterion onto the specification.
                string tipoFiltro = _filtro.PegarTipoFiltro("status");
                string valorFiltro = _filtro.PegarValorCampo("status");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> listaStatus = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaStatus(listaStatus));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                string valorFiltro = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> listaMacroSetores = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaMacroSetores(listaMacroSetores));
                }
            }

            if (_filtro.CampoContemValor("regiao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("regiao");
                string valorFiltro = _filtro.PegarValorCampo("regiao");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> listaRegioes = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaRegioes(listaRegioes));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("setor");
                string valorFiltro = _filtro.PegarValorCampo("setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> listaSetores = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaSetores(listaSetores));
                }
            }

            if (_filtro.CampoContemValor("bairro"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("bairro");
                string valorFiltro = _filtro.PegarValorCampo("bairro");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> listaBairros = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaBairros(listaBairros));
                }
            }

            if (_filtro.CampoContemValor("equipe"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("equipe");
                string valorFiltro = _filtro.PegarValorCampo("equipe");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> listaEquipes = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaEquipes(listaEquipes));
                }
            }

            if (_filtro.CampoContemValor("fiscal"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("fiscal");
                string valorFiltro = _filtro.PegarValorCampo("fiscal");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> listaFiscais = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaFiscais(listaFiscais));
                }
            }

            // Any combination of the blocks may apply; with no filters, only the base window
            // remains.
            return especificacao;
        }

        /// <summary>
        /// Uses the same specification as GetData, so the table lists the same tasks that fed the
        /// chart.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            IBaseViewModel obj;
            // Only Fiscal is null-checked below; MacroSetor, Regiao, Setor, Bairro and Equipe are
            // dereferenced directly, so each task needs them present.
            var result = repositorio.Find(getEspecifications()).ToList();
            Grid.Grid table = new Grid.Grid();

            table.CssClass = "tablePersonalBorda";
            table.addAttributes("width", "100%");
            table.emptyTableText = "Nenhuma tarefa encontrada com as definições especificadas";
            // Eleven headers, in the same order as the eleven cells added for each row.
            table.addHeader(new List<string> { "ID da tarefa", "Início", "Macro Setor", "Região", "Setor ", "Bairro", "Equipe", "Fim", "Responsável", "Status", "Quantidade de Fotos" });
            // Alternates row shading: row 1 gets " trPersonalBorda1", row 2 gets "trPersonalCinza
            // trPersonalBorda1", row 3 returns to the first, and so on.
            string style = "";
            foreach (var item in result.ToList())
            {
                // Dates are rendered with the default ToString of the running culture; a null end
                // date gives an empty cell.
                table.addRow(new GridRow(new List<ICell>
                {
                    (new GridTd { InnerHtml = item.codigo.ToString() }),
                    (new GridTd { InnerHtml = item.data_hora_inicio.ToString() }),
                    (new GridTd { InnerHtml = item.MacroSetor.descricao }),
                    (new GridTd { InnerHtml = item.Regiao.descricao }),
                    (new GridTd { InnerHtml = item.Setor.descricao }),
                    (new GridTd { InnerHtml = item.Bairro.descricao }),
                    (new GridTd { InnerHtml = item.Equipe.descricao }),
                    (new GridTd { InnerHtml = item.data_hora_fim.ToString() }),
                    (new GridTd { InnerHtml = item.Fiscal != null? item.Fiscal.nome : string.Empty }),
                    (new GridTd { InnerHtml = item.status }),
                    (new GridTd { InnerHtml = item.qtd_fotos.ToString() })
                })
                { CssClass = style +" trPersonalBorda1" });

                // Toggles between empty and "trPersonalCinza" after each row.
                style = string.IsNullOrEmpty(style) ? "trPersonalCinza" : string.Empty;
            }

            obj = new BaseViewModel(table);
            obj.dados.Add("Titulo", "Detalhamento de Tarefas em Tempo Real");

            return obj;
        }

        /// <summary>
        /// Describes the user-selectable filters as JSON; each CAMPO is a field name read by
        /// getEspecifications, and FILTRAR holds the query text for that field's options.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson f = new FiltroJson();

            // quantidadeHoras and nomeStatus are read by getEspecifications but are not offered in
            // this list.
            f.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "status",
                NOMEAMIGAVEL = "Status",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT STATUS FROM Tarefas"
            });

            f.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores"
            });

            f.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes"
            });

            f.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores"
            });

            f.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros"
            });

            f.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "equipe",
                NOMEAMIGAVEL = "Equipe",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_equipes"
            });

            f.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "fiscal",
                NOMEAMIGAVEL = "Responsável",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais"
            });

            // The filters are serialised in the order they were added.
            return f.GetJson();
        }

        /// <summary>
        /// Callers receive NotSupportedException; this report offers no PDF or Excel output.
        /// </summary>
        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Subtracts 25 from the width the caller supplies before storing it.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Stored as given and used only when GetData builds the chart ID.
        /// </summary>
        public void setGraphID(string id)
        {
            graphID = id;
        }
    }
}
