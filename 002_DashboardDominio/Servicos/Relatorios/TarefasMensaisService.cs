/*
 * Builds a monthly task report for a dashboard: a line chart of counts per status per month across
 * the current half-year, a detail grid of the same tasks, and the list of filters the screen may
 * offer. GetData and GetDataDetalhamento both load tasks from the repository using the
 * specification that getEspecifications composes from the injected filter, so both see the same
 * rows. GetData creates the month labels, and getMesStatus fills a shared dictionary of status to
 * month label to count, which GetData turns into one chart series per status. The width and ID
 * setters must run before GetData, because GetData reads both values when it builds the chart.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TarefasMensaisService : Services
    {
        /// <summary>
        /// Repositorio da model, para a manipulação do banco
        /// </summary>
        private IRepository<Tarefas> repositorio;
        /// <summary>
        /// Filter values and operator types, keyed by field name; getEspecifications reads it to
        /// build the query, and GetData reads it again to hide chart series.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Atributo que define a largura do gráfico
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Atributo que define o identificador do gráfico
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// Leaves repositorio and _filtro null, so GetData, GetDataDetalhamento and
        /// getEspecifications would throw a NullReferenceException; with this constructor only
        /// GetFilter and the setters can be used.
        /// </summary>
        public TarefasMensaisService()
        {
        }

        public TarefasMensaisService(IRepository<Tarefas> repo, IFiltro filtro)
        {
            this.repositorio = repo;
            this._filtro = filtro;
        }

        /// <summary>
        /// Implementação do método GetData
        /// </summary>
        /// <returns>IViewModel</returns>
        public IViewModel GetData(bool export = false)
        {
            // The query runs once and is materialized, so the loops below work on an in-memory
            // list.
            var totalTarefas = repositorio.Find(getEspecifications()).ToList<Tarefas>();
            JQChart graphTarefasMensais = new JQChart();
            // If setGraphID was never called, graphID is null and the concatenation yields just
            // the fixed prefix.
            graphTarefasMensais.ID = "graphTarefasMensais" + graphID;
            List<string> Meses = new List<string>();
            List<ChartSeriesSettings> chartSeries = new List<ChartSeriesSettings>();
            Dictionary<string, Dictionary<string, int>> statusData = new Dictionary<string, Dictionary<string, int>>();
            DateTime hoje = DateTime.Now;
            // The half-year starts January 1 for months 1 to 6 and July 1 otherwise; for example,
            // on 15 September the loop yields July, August and September, because the first of the
            // current month is always on or before today.
            for (var date = hoje.Month <= 6 ? new DateTime(hoje.Year, 1, 1) : new DateTime(hoje.Year, 7, 1); date <= hoje; date = date.AddMonths(1))
            {
                // Labels use the current culture's month names, uppercased; getMesStatus builds
                // its month keys with the same format, so the counts line up with these
                // categories.
                Meses.Add(date.ToString("MMMM/yyyy").ToUpperInvariant());
            }
            // One task can add to several buckets: once for its start date, once for its end date
            // and once per note, each under its own status key.
            foreach (var t in totalTarefas)
            {
                statusData = getMesStatus(t, statusData);
            }
            foreach (KeyValuePair<string, Dictionary<string, int>> item in statusData)
            {
                // Series keys come from the buckets, so the status selection is checked here too;
                // a key not in the comma-separated list is skipped, including AGENDADA and
                // FINALIZADA unless they are listed, and values are split without trimming, so "
                // FINALIZADA" would not match.
                if (_filtro.CampoContemValor("status"))
                {
                    string tipofiltro = _filtro.PegarTipoFiltro("status");
                    string idFiltro = _filtro.PegarValorCampo("status");
                    if (tipofiltro.Equals("selecionar"))
                    {
                        List<string> StatusSelecionados = idFiltro.Split(',').ToList();
                        if (!StatusSelecionados.Contains(item.Key))
                        {
                            continue;
                        }
                    }
                }
                // Each inner dictionary was filled month by month from the half-year start in
                // getMesStatus; reading its values in enumeration order gives one point per entry
                // of Meses, in the same order.
                List<int> totalTarefasStatus = new List<int>();
                foreach (KeyValuePair<string, int> statusCount in item.Value)
                {
                    totalTarefasStatus.Add(statusCount.Value);
                }
                chartSeries.Add(new ChartSeriesSettings
                {
                    Name = item.Key,
                    Data = (IEnumerable<ChartPoint>)new List<ChartPoint>().FromCollection((ICollection)totalTarefasStatus)
                });
            }
            graphTarefasMensais.XAxis = new List<ChartXAxisSettings>
            {
                new ChartXAxisSettings()
                {
                    Categories = Meses
                }
            };
            // The axis starts at 0 because every value plotted is a count.
            graphTarefasMensais.YAxis = new List<ChartYAxisSettings>
            {
                new ChartYAxisSettings()
                {
                    Title = new ChartTitleSettings
                    {
                        Text = "Quantidade"
                    },
                    Min = 0
                }
            };
            graphTarefasMensais.Title = new ChartTitleSettings()
            {
                Text = "Tarefas Mensais"
            };
            graphTarefasMensais.Series = chartSeries;
            // This string is client-side JavaScript for Highcharts; it shows the series name, the
            // month category and the count formatted with zero decimals.
            graphTarefasMensais.ToolTip = new ChartToolTipSettings()
            {
                Formatter = "function() {return this.series.name + '<br/>' + this.x + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}"
            };
            // totalWidth is 0 unless setTotalWidth ran before this call.
            graphTarefasMensais.Width = totalWidth;
            graphTarefasMensais.Type = ChartType.Line;
            graphTarefasMensais.ClassName = "graphTarefasMensais";
            // Clicking a point calls the client function openNewReportFromGraph with the
            // URL_APLICACAO app setting followed by the TarefasMensais/Detalhamento path; if that
            // setting is missing, only the path is concatenated.
            graphTarefasMensais.PlotOptions = new ChartPlotOptionsSettings
            {
                Series = new ChartSeriesPlotSettings
                {
                    cursor = "pointer",

                    events = new ChartPlotOptionsClientSideEvents
                    {
                        Click = "function (event) { \r\n    openNewReportFromGraph(event, '" + WebConfigurationManager.AppSettings["URL_APLICACAO"] + "TarefasMensais/Detalhamento'); \r\n}"
                    }
                }
            };
            // The chart is wrapped in a view model, and its "Titulo" entry carries the heading
            // shown with it.
            IBaseViewModel viewModel = new BaseViewModel(graphTarefasMensais);
            viewModel.dados.Add("Titulo", "Tarefas Mensais");
            return viewModel;
        }

        /// <summary>
        /// Metodo responsavel por contabilizar a quantidade de tarefas
        /// com base no status da model
        /// </summary>
        /// <param name="tarefa"></param>
        private Dictionary<string, Dictionary<string, int>> getMesStatus(Tarefas tarefa, Dictionary<string, Dictionary<string, int>> quantidatares)
        {
            DateTime today = DateTime.Now;
            // Recomputes the same half-year start as GetData, so bucket keys match the categories
            // built there.
            DateTime data_inicio = today.Month <= 6 ? new DateTime(today.Year, 1, 1) : new DateTime(today.Year, 7, 1);
            // temp keeps the half-year start, because the bucket-building while loops move
            // data_inicio forward to the month after today.
            DateTime temp = data_inicio;
            // Only the month number is compared with the start month. A start date that passes
            // this check but falls in another year or after today gets a label that is not a key
            // in the bucket, so the ContainsKey check below ignores it.
            if (tarefa.data_hora_inicio != null && tarefa.data_hora_inicio.Value.Month >= data_inicio.Month)
            {
                string data_abertura;
                data_abertura = "AGENDADA";
                // The first time a status appears, its bucket is filled with zero for every month
                // from the start through today, so each series has exactly as many points as there
                // are categories, even for months with no events.
                if (!quantidatares.ContainsKey(data_abertura))
                {
                    Dictionary<string, int> limite = new Dictionary<string, int>();
                    while (data_inicio <= today)
                    {
                        limite.Add(data_inicio.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                        data_inicio = data_inicio.AddMonths(1);
                    }
                    quantidatares.Add(data_abertura, limite);
                }
                // The nullable value has already been checked for null above, so
                // Convert.ToDateTime returns the actual start date here.
                string data = Convert.ToDateTime(tarefa.data_hora_inicio).ToString("MMMM/yyyy").ToUpperInvariant();
                // A month outside the prefilled range is skipped instead of added, which keeps the
                // series the same length as Meses.
                if (quantidatares[data_abertura].ContainsKey(data))
                    quantidatares[data_abertura][data] += 1;
            }

            // Reset is needed because, if the block above created a bucket, data_inicio now points
            // past today; without it, the month check and any new FINALIZADA bucket would use the
            // wrong start.
            data_inicio = temp;
            if (tarefa.data_hora_fim != null && tarefa.data_hora_fim.Value.Month >= data_inicio.Month)
            {
                string data_abertura;
                data_abertura = "FINALIZADA";
                if (!quantidatares.ContainsKey(data_abertura))
                {
                    Dictionary<string, int> limite = new Dictionary<string, int>();
                    while (data_inicio <= today)
                    {
                        limite.Add(data_inicio.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                        data_inicio = data_inicio.AddMonths(1);
                    }
                    quantidatares.Add(data_abertura, limite);
                }
                string data = Convert.ToDateTime(tarefa.data_hora_fim).ToString("MMMM/yyyy").ToUpperInvariant();
                if (quantidatares[data_abertura].ContainsKey(data))
                    quantidatares[data_abertura][data] += 1;
            }

            // Each note counts once under its own status, in the month of its date; data_inicio is
            // reset on every pass because building a new bucket moves it forward.
            foreach (TarefasApontamentos apontamentos in tarefa.TarefasApontamentos)
            {
                data_inicio = temp;
                if (apontamentos.data.Month >= data_inicio.Month)
                {
                    if (!quantidatares.ContainsKey(apontamentos.status))
                    {
                        Dictionary<string, int> limite = new Dictionary<string, int>();
                        while (data_inicio <= today)
                        {
                            limite.Add(data_inicio.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                            data_inicio = data_inicio.AddMonths(1);
                        }
                        quantidatares.Add(apontamentos.status, limite);
                    }
                    string data = apontamentos.data.ToString("MMMM/yyyy").ToUpperInvariant();
                    if (quantidatares[apontamentos.status].ContainsKey(data))
                        quantidatares[apontamentos.status][data] += 1;
                }
            }
            // This is the same dictionary instance that was passed in, now with updated counts;
            // GetData assigns it back each time.
            return quantidatares;
        }

        /// <summary>
        /// Metodo publico responsavel por retornar os dados formatados
        /// do detalhamento do grafico
        /// </summary>
        /// <returns></returns>
        public IViewModel GetDataDetalhamento()
        {
            // Uses the same specification as the chart, so the grid lists the filtered tasks, with
            // one row per task instead of one count per event.
            var totalTarefas = repositorio.Find(getEspecifications()).ToList<Tarefas>();
            Grid.Grid gridTarefasMensaisDetalhamento = new Grid.Grid();
            gridTarefasMensaisDetalhamento.CssClass = "tablePersonalBorda";
            gridTarefasMensaisDetalhamento.addAttributes("width", "100%");
            gridTarefasMensaisDetalhamento.emptyTableText = "Nenhuma tarefa encontrada com as definições especificadas";
            // Ten headers here match the ten cells added for each row below.
            gridTarefasMensaisDetalhamento.addHeader(new List<string>{
                "ID da tarefa",
                "Mês",
                "Macro Setor",
                "Região",
                "Setor ",
                "Bairro",
                "Equipe",
                "Responsável",
                "Status",
                "Quantidade de Fotos"
            });
            // cssTr alternates between empty and "trPersonalCinza": row 1 has no stripe, row 2 is
            // grey, row 3 has no stripe again, and every row also gets trPersonalBorda1.
            string cssTr = "";
            foreach (Tarefas tarefa in totalTarefas)
            {
                // For the month column, Convert.ToDateTime on a null start date returns
                // DateTime.MinValue, so that row shows January. Fiscal is guarded against null,
                // but the other related entities are dereferenced directly.
                gridTarefasMensaisDetalhamento.addRow(new GridRow(new List<ICell>() {
                    new GridTd(){InnerHtml = tarefa.codigo.ToString()},
                    new GridTd(){InnerHtml = Convert.ToDateTime(tarefa.data_hora_inicio).ToString("MMMM").ToUpperInvariant()},
                    new GridTd(){InnerHtml = tarefa.MacroSetor.descricao},
                    new GridTd(){InnerHtml = tarefa.Regiao.descricao},
                    new GridTd(){InnerHtml = tarefa.Setor.descricao},
                    new GridTd(){InnerHtml = tarefa.Bairro.descricao},
                    new GridTd(){InnerHtml = tarefa.Equipe.descricao},
                    new GridTd(){InnerHtml = tarefa.Fiscal != null ? tarefa.Fiscal.nome : string.Empty},
                    new GridTd(){InnerHtml = tarefa.status},
                    new GridTd(){InnerHtml = tarefa.qtd_fotos.ToString()}
                }){ CssClass = cssTr + " trPersonalBorda1" });
                cssTr = String.IsNullOrEmpty(cssTr) ? "trPersonalCinza" : string.Empty;
            }
            IBaseViewModel viewModel = new BaseViewModel(gridTarefasMensaisDetalhamento);
            viewModel.dados.Add("Titulo", "Detalhamento de Tarefas Mensais");
            return viewModel;
        }

        /// <summary>
        /// Método que retorna as especificações para a consulta com base no filtro
        /// </summary>
        /// <returns></returns>
        private IEspecificacao<Tarefas> getEspecifications()
        {
            // Starts from CodigoNotNull and ANDs each active criterion onto it. A criterion is
            // added only when its field has a value and its operator is the one expected; any
            // other operator is ignored without error.
            IEspecificacao<Tarefas> especificacao = EspecificacaoTarefas.CodigoNotNull();

            // The month criterion is combined with the value of the separate "nomeStatus" field,
            // which GetFilter does not offer.
            if (_filtro.CampoContemValor("mes"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("mes");
                string idFiltro = _filtro.PegarValorCampo("mes");
                string status = _filtro.PegarValorCampo("nomeStatus");
                if (tipofiltro.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoTarefas.MesStatus(idFiltro, status));
            }
            if (_filtro.CampoContemValor("data_abertura"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("data_abertura");
                string idFiltro = _filtro.PegarValorCampo("data_abertura");
                string idFiltro2 = _filtro.PegarValor2Campo("data_abertura");
                // Both bounds are parsed with Convert.ToDateTime using the current culture, and a
                // value that cannot be parsed throws a FormatException.
                if (tipofiltro.Equals("entre"))
                    especificacao = especificacao.And(EspecificacaoTarefas.DataEntre(Convert.ToDateTime(idFiltro), Convert.ToDateTime(idFiltro2)));
            }
            else
            {
                // Without a date-range field the query is limited by AlteradasSemestre. If the
                // field is present but its operator is not "entre", neither date criterion is
                // applied.
                especificacao = especificacao.And(EspecificacaoTarefas.AlteradasSemestre());
            }
            if (_filtro.CampoContemValor("status"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("status");
                string idFiltro = _filtro.PegarValorCampo("status");
                if (tipofiltro.Equals("selecionar"))
                {
                    // Every list filter below works the same way: a comma-separated value is
                    // split, without trimming, into the list passed to the matching specification.
                    List<string> StatusSelecionados = idFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaStatus(StatusSelecionados));
                }
            }
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("macro_setor");
                string idFiltro = _filtro.PegarValorCampo("macro_setor");
                if (tipofiltro.Equals("selecionar"))
                {
                    List<string> MacroSetoresSelecionadas = idFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaMacroSetores(MacroSetoresSelecionadas));
                }
            }
            if (_filtro.CampoContemValor("regiao"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("regiao");
                string idFiltro = _filtro.PegarValorCampo("regiao");
                if (tipofiltro.Equals("selecionar"))
                {
                    List<string> RegioesSelecionadas = idFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaRegioes(RegioesSelecionadas));
                }
            }
            if (_filtro.CampoContemValor("setor"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("setor");
                string idFiltro = _filtro.PegarValorCampo("setor");
                if (tipofiltro.Equals("selecionar"))
                {
                    List<string> SetoresSelecionados = idFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaSetores(SetoresSelecionados));
                }
            }
            if (_filtro.CampoContemValor("bairro"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("bairro");
                string idFiltro = _filtro.PegarValorCampo("bairro");
                if (tipofiltro.Equals("selecionar"))
                {
                    List<string> BairrosSelecionados = idFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaBairros(BairrosSelecionados));
                }
            }
            if (_filtro.CampoContemValor("equipe"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("equipe");
                string idFiltro = _filtro.PegarValorCampo("equipe");
                if (tipofiltro.Equals("selecionar"))
                {
                    List<string> EquipesSelecionadas = idFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaEquipes(EquipesSelecionadas));
                }
            }
            if (_filtro.CampoContemValor("fiscal"))
            {
                string tipofiltro = _filtro.PegarTipoFiltro("fiscal");
                string idFiltro = _filtro.PegarValorCampo("fiscal");
                if (tipofiltro.Equals("selecionar"))
                {
                    List<string> TarefasSelecionados = idFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTarefas.ListaFiscais(TarefasSelecionados));
                }
            }
            return especificacao;
        }

        public JsonResult GetFilter()
        {
            // Describes each filter the screen may offer: the field key read by
            // getEspecifications, a display name, an input type, the allowed operator and, for
            // list filters, the SQL query whose rows supply the options.
            IFiltroJson filtroJson = new FiltroJson();
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data_abertura",
                NOMEAMIGAVEL = "Data de Abertura",
                TIPO = "data",
                OPERADORES = "entre",
            });
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "status",
                NOMEAMIGAVEL = "Status",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT STATUS FROM Tarefas",
                OPERADORES = "selecionar",
            });
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
                OPERADORES = "selecionar",
            });
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
                OPERADORES = "selecionar",
            });
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
                OPERADORES = "selecionar",
            });
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
                OPERADORES = "selecionar",
            });
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "equipe",
                NOMEAMIGAVEL = "Equipe",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_equipes",
                OPERADORES = "selecionar",
            });
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "fiscal",
                NOMEAMIGAVEL = "Responsável",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais",
                OPERADORES = "selecionar",
            });
            return filtroJson.GetJson();
        }
        /// <summary>
        /// Exporting this report as PDF throws NotSupportedException.
        /// </summary>
        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Exporting this report as Excel throws NotSupportedException.
        /// </summary>
        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Metodo publico definido devido a necessidade personalizar a
        /// largura do gráfico 
        /// </summary>
        /// <param name="width"></param>
        public void setTotalWidth(int width)
        {
            // Stores the given width minus 25; for example, 800 becomes 775, and GetData passes
            // that value to the chart.
            this.totalWidth = width - 25;
        }
        /// <summary>
        /// Metodo publico definido devido a necessidade personalizar 
        /// identificador do gráfico
        /// </summary>
        /// <param name="id"></param>
        public void setGraphID(string id)
        {
            // This value is appended to "graphTarefasMensais" to form the chart ID in GetData, so
            // it must be set before that call.
            this.graphID = id;
        }
    }
}
