/*
 * Builds the real-time demand report: a line chart that counts, per status, the events of the last
 * 24 hours in two-hour buckets, and a detail grid of the same demands. GetData and
 * GetDataDetalhamento both query the repository with the specification that getEspecifications
 * builds from the injected filter, so the two views share one query. For the chart, getHorasStatus
 * tallies each demand's opening, assignment, closing and apontamento timestamps into per-status
 * buckets, and getHora picks the bucket label for each timestamp. setTotalWidth and setGraphID
 * store state that only GetData reads, so they should be called before it. GetFilter describes the
 * filter fields whose keys getEspecifications reads.
 */
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios {
    using Dashboard.Contexto.Models;
    using Dashboard.Dominio.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Configuration;
    using System.Web.Mvc;
    using Dashboard.Dominio.Specifications.Relatorios;
    using Dashboard.Dominio.ViewModel;
    using Dashboard.Dominio.Components;
    using Grid;
    using Dashboard.Dominio.Components.Grid;
    using Dashboard.Dominio.Components.Grid.Interfaces;

    public class DemandasTempoRealService : Services {
        /// <summary>
        /// Source of Demandas for both GetData and GetDataDetalhamento, so it must be set through
        /// the two-argument constructor before either is called.
        /// </summary>
        IRepository<Demandas> repositorio;
        /// <summary>
        /// Supplies the user's filter values by field key. It is read when building the query and
        /// read again for status when choosing which chart series to keep.
        /// </summary>
        IFiltro _filtro;

        /// <summary>
        /// Width of the time window in hours. With INTERVALO_HORAS = 2 it yields the labels -24h,
        /// -22h, ..., -2h plus Agora, 13 buckets in all. Every label loop and getHora read these
        /// constants, so changing them keeps labels and buckets in step.
        /// </summary>
        private const int ULTIMAS_HORAS = 24;
        /// <summary>
        /// Bucket width in hours; it is also passed to QuantidadeHorasDesdeAtualizacao when that
        /// filter is used.
        /// </summary>
        private const int INTERVALO_HORAS = 2;

        /// <summary>
        /// Chart width, which stays 0 until setTotalWidth is called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Suffix for the chart's element ID. It is null until setGraphID is called, and
        /// concatenating null leaves just the fixed prefix.
        /// </summary>
        private String graphID { get; set; }

        /// <summary>
        /// Leaves the repository and the filter null, yet GetData, GetDataDetalhamento and
        /// getEspecifications all dereference them.
        /// </summary>
        public DemandasTempoRealService() {
        }

        public DemandasTempoRealService(IRepository<Demandas> repo, IFiltro filtro) {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// Loads the filtered demands, tallies them per status and bucket, and returns a
        /// BaseViewModel that wraps the configured JQChart together with a Titulo entry.
        /// </summary>
        public IViewModel GetData(bool export = false) {
            IBaseViewModel viewModel;
            List<Demandas> demandas = repositorio.Find(getEspecifications()).ToList();

            // Setup do gráfico
            JQChart grafico = new JQChart();
            // The ID is the fixed prefix plus graphID, so callers that set distinct IDs get
            // distinct chart elements.
            grafico.ID = "graphDemandasTempoReal" + graphID;
            // Horas
            List<String> horas = new List<String>();
            // Séries de acordo com o status das demandas
            List<ChartSeriesSettings> series = new List<ChartSeriesSettings>();
            // Maps each status to a dictionary of bucket label to count. getHorasStatus fills it
            // and creates each status entry on first use. The category list built below runs i =
            // 24, 22, ..., 2, giving -24h through -2h, and then appends Agora.
            Dictionary<String, Dictionary<String, int>> quantidadeHoras = new Dictionary<String, Dictionary<String, int>>();

            // Gerar intervalo de horas
            for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS) horas.Add("-" + i + "h");

            // Colocar "Agora" como última hora
            horas.Add("Agora");

            Dictionary<String, int> horasAuxiliar = new Dictionary<String, int>();

            foreach (String intervalo in horas) horasAuxiliar.Add(intervalo, 0);
            
            // Preencher série
            foreach (Demandas demanda in demandas)
                quantidadeHoras = getHorasStatus(demanda, quantidadeHoras);

            // Gerar as séries de acordo com o DataSource gerado
            foreach (KeyValuePair<String, Dictionary<String, int>> kvPair in quantidadeHoras) {
                // Se um filtro for inserido, caso não seja correspondente ao status, continue
                if (_filtro.CampoContemValor("status")) {
                    // Series keys come from the three fixed labels and from apontamento statuses,
                    // so a demand that passes the status query can still add series for other
                    // statuses. This second check hides any series whose key is not among the
                    // selected values. Filter types other than selecionar show every series.
                    String tipoFiltro = _filtro.PegarTipoFiltro("status");
                    String valorFiltro = _filtro.PegarValorCampo("status");

                    if (tipoFiltro.Equals("selecionar")) {
                        // The comma-separated value is split without trimming, so a key must match
                        // a value exactly, spaces included.
                        List<String> valores = valorFiltro.Split(',').ToList();
                        if (!valores.Contains(kvPair.Key)) continue;
                    }                    
                }

                // Points are taken in the inner dictionary's enumeration order. Its keys were
                // inserted in the same sequence as the categories, so each count sits under its
                // own label.
                List<int> ptn = new List<int>();

                foreach (KeyValuePair<String, int> p in kvPair.Value)
                    ptn.Add(p.Value);

                series.Add(new ChartSeriesSettings {
                    Name = kvPair.Key,
                    Data = new List<ChartPoint>().FromCollection(ptn)
                });
            }

            // Configurar eixo X
            grafico.XAxis = new List<ChartXAxisSettings>() {
                 new ChartXAxisSettings {
                    // The 13 labels become the X categories and match each per-status bucket
                    // dictionary point for point.
                    Categories = horas
                 }
            };

            grafico.YAxis = new List<ChartYAxisSettings> {
                new ChartYAxisSettings{
                    // Min 0 keeps the count axis from starting below zero.
                    Title = new ChartTitleSettings{ Text = "Quantidade" },
                    Min = 0
                }
            };

            grafico.Title = new ChartTitleSettings();
            grafico.Title.Text = "Demandas em Tempo Real";
            grafico.Series = series;
            // Client-side formatter that shows the series name, the category, and the value
            // formatted with zero decimals through Highcharts.numberFormat.
            grafico.ToolTip = new ChartToolTipSettings {
                Formatter = "function() {return this.series.name + '<br/>' + this.x + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}"
            };

            // Whatever setTotalWidth stored, or 0 if it was never called.
            grafico.Width = totalWidth;
            grafico.Type = ChartType.Line;
            grafico.ClassName = "graphDemandasTempoReal";
            // Clicking a point calls the page's openNewReportFromGraph with a URL built from the
            // app setting named by Util.GetRequisicaoInterna followed by
            // DemandasTempoReal/Detalhamento.
            grafico.PlotOptions = new ChartPlotOptionsSettings {
                Series = new ChartSeriesPlotSettings {
                    cursor = "pointer",
                    events = new ChartPlotOptionsClientSideEvents {
                        Click = "function (event) { \r\n    openNewReportFromGraph(event, '" + WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasTempoReal/Detalhamento'); \r\n}"

                    }
                }
            };

            viewModel = new BaseViewModel(grafico);
            viewModel.dados.Add("Titulo", "Demandas em Tempo Real");

            return viewModel;
        }

        /// <summary>
        /// Adds one demand's events to quantidadeHoras and returns the same dictionary. The cutoff
        /// is now minus 24 hours. Each of data_abertura, data_atribuido and data_fechamento at or
        /// after the cutoff counts once, under NAO ATRIBUIDA, ABERTA and FINALIZADA respectively.
        /// Each apontamento at or after the cutoff counts under its own status. A null date
        /// compares false with the cutoff, so it is skipped.
        /// </summary>
        private Dictionary<String, Dictionary<String, int>> getHorasStatus(Demandas demanda, Dictionary<String, Dictionary<String, int>> quantidadeHoras) {
            // Variáveis de apoio
            DateTime hour = DateTime.Now.AddHours(DemandasTempoRealService.ULTIMAS_HORAS * -1);
            String status;

            // Abertura
            if (demanda.data_abertura >= hour) {
                status = "NAO ATRIBUIDA";
                if (!quantidadeHoras.ContainsKey(status)) {
                    // The first use of a status gets all 13 labels set to zero, in category order,
                    // so every series has a point for each hour even where nothing happened.
                    Dictionary<String, int> horas = new Dictionary<String, int>();

                    for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                        horas.Add("-" + i + "h", 0);

                    horas.Add("Agora", 0);

                    quantidadeHoras.Add(status, horas);
                }

                // Pegar hora
                // t h esta dentro do intervalo -ti <= th <= tf ?
                // th == t0 , from t0 to tf , tf == now
                String hora = getHora(demanda.data_abertura.Value);

                // getHora returns "-h" for a time later than its own now. That label is not a key,
                // so the event is dropped here instead of throwing.
                if (quantidadeHoras[status].ContainsKey(hora))
                    quantidadeHoras[status][hora]++;
            }

            // Atribuição
            if (demanda.data_atribuido >= hour) {
                // The assignment timestamp is counted under the ABERTA label.
                status = "ABERTA";
                if (!quantidadeHoras.ContainsKey(status)) {
                    Dictionary<String, int> horas = new Dictionary<String, int>();

                    for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                        horas.Add("-" + i + "h", 0);

                    horas.Add("Agora", 0);

                    quantidadeHoras.Add(status, horas);
                }

                // Pegar hora
                // t h esta dentro do intervalo -ti <= th <= tf ?
                // th == t0 , from t0 to tf , tf == now
                String hora = getHora(demanda.data_atribuido.Value);

                if (quantidadeHoras[status].ContainsKey(hora))
                    quantidadeHoras[status][hora]++;
            }

            // Fechamento
            if (demanda.data_fechamento >= hour) {
                // The closing timestamp is counted under the FINALIZADA label.
                status = "FINALIZADA";
                if (!quantidadeHoras.ContainsKey(status)) {
                    Dictionary<String, int> horas = new Dictionary<String, int>();

                    for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                        horas.Add("-" + i + "h", 0);

                    horas.Add("Agora", 0);

                    quantidadeHoras.Add(status, horas);
                }

                // Pegar hora
                // t h esta dentro do intervalo -ti <= th <= tf ?
                // th == t0 , from t0 to tf , tf == now
                String hora = getHora(demanda.data_fechamento.Value);

                if (quantidadeHoras[status].ContainsKey(hora))
                    quantidadeHoras[status][hora]++;
            }

            // Percorrer apontamentos
            foreach (DemandasApontamentos apontamento in demanda.DemandasApontamentos.ToList()) {
                // Se o apontamento for posterior a hora
                if (apontamento.data >= hour) {
                    // Checar se o status existe
                    if (!quantidadeHoras.ContainsKey(apontamento.status)) {
                        // Apontamento statuses are used verbatim as series keys, so a status equal
                        // to one of the three fixed labels adds to that same series.
                        Dictionary<String, int> horas = new Dictionary<String, int>();

                        for (int i = ULTIMAS_HORAS; i > 0; i -= INTERVALO_HORAS)
                            horas.Add("-" + i + "h", 0);

                        horas.Add("Agora", 0);

                        quantidadeHoras.Add(apontamento.status, horas);
                    }

                    // Pegar hora
                    // t h esta dentro do intervalo -ti <= th <= tf ?
                    // th == t0 , from t0 to tf , tf == now
                    String hora = getHora(apontamento.data);

                    // The same guard as above drops events whose label is not a bucket.
                    if (quantidadeHoras[apontamento.status].ContainsKey(hora))
                        quantidadeHoras[apontamento.status][hora]++;
                }
            }

            // Ao final dos foreachs, retornar o dicionário preenchido
            return quantidadeHoras;
        }

        /// <summary>
        /// Picks the bucket label for a timestamp by scanning i = 24, 22, ..., 0 and stopping at
        /// the first i with dataRegistro &lt;= now - i hours, which is the largest such i. For
        /// example, 5 hours ago fails at 24 through 6 and matches at 4, giving -4h. Thirty minutes
        /// ago matches only at 0, giving Agora. A bucket -Xh therefore holds times after now -
        /// (X+2) hours and up to now - X hours.
        /// </summary>
        private String getHora(DateTime dataRegistro) {
            // Data de referência: agora
            DateTime now = DateTime.Now;
            // Stays empty when dataRegistro is later than now, which produces "-h".
            String hora = String.Empty;

            // Percorrer de trás para a frente e retornar a Key de tn
            for (int i = ULTIMAS_HORAS; i >= 0; i -= INTERVALO_HORAS) {
                // now is read again here, a moment after the cutoff in getHorasStatus, so a time
                // right at the cutoff matches i = 24.
                if (dataRegistro <= now.AddHours(i * -1)) {
                    hora = i.ToString();
                    break;
                }
            }

            // Index 0 maps to Agora and any other index becomes -Nh, matching the category labels.
            return hora.Equals("0") ? "Agora": "-" + hora + "h";
        }        

        /// <summary>
        /// Builds the query shared by the chart and the grid. The base selects demands changed in
        /// the last 24 hours. A quantidadeHoras filter of type igual replaces that base with
        /// QuantidadeHorasDesdeAtualizacao, using the filter's integer value, the two-hour interval
        /// and the nomeStatus value. Every other field of type selecionar adds an And clause from
        /// its comma-split list, and other filter types are ignored.
        /// </summary>
        private IEspecificacao<Demandas> getEspecifications() {
            var specs = EspecificacaoDemandas.AlteradasUltimasHoras(ULTIMAS_HORAS);

            if (_filtro.CampoContemValor("quantidadeHoras")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("quantidadeHoras");
                String valorFiltro = _filtro.PegarValorCampo("quantidadeHoras");
                String status = _filtro.PegarValorCampo("nomeStatus");

                if (tipoFiltro.Equals("igual")) {
                    // Convert.ToInt32 throws FormatException for a non-numeric string and returns
                    // 0 for null.
                    specs = EspecificacaoDemandas.QuantidadeHorasDesdeAtualizacao(Convert.ToInt32(valorFiltro), INTERVALO_HORAS, status);
                }
            }

            if (_filtro.CampoContemValor("status")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("status");
                String valorFiltro = _filtro.PegarValorCampo("status");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    // These list clauses are applied after the possible quantidadeHoras
                    // replacement, so they narrow whichever base was chosen.
                    specs = specs.And(EspecificacaoDemandas.ListaStatus(valores));
                }
            }

            if (_filtro.CampoContemValor("macro_setor")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                String valorFiltro = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaMacroSetores(valores));
                }
            }

            if (_filtro.CampoContemValor("regiao")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("regiao");
                String valorFiltro = _filtro.PegarValorCampo("regiao");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaRegioes(valores));
                }
            }

            if (_filtro.CampoContemValor("setor")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("setor");
                String valorFiltro = _filtro.PegarValorCampo("setor");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaSetores(valores));
                }
            }

            if (_filtro.CampoContemValor("bairro")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("bairro");
                String valorFiltro = _filtro.PegarValorCampo("bairro");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaBairros(valores));
                }
            }

            if (_filtro.CampoContemValor("responsavel")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("responsavel");
                String valorFiltro = _filtro.PegarValorCampo("responsavel");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaResponsaveis(valores));
                }
            }

            if (_filtro.CampoContemValor("fiscal")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("fiscal");
                String valorFiltro = _filtro.PegarValorCampo("fiscal");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaFiscais(valores));
                }
            }

            if (_filtro.CampoContemValor("prioridade")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("prioridade");
                String valorFiltro = _filtro.PegarValorCampo("prioridade");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaPrioridade(valores));
                }
            }

            if (_filtro.CampoContemValor("origem")) {
                String tipoFiltro = _filtro.PegarTipoFiltro("origem");
                String valorFiltro = _filtro.PegarValorCampo("origem");

                if (tipoFiltro.Equals("selecionar")) {
                    List<String> valores = valorFiltro.Split(',').ToList();
                    specs = specs.And(EspecificacaoDemandas.ListaOrigem(valores));
                }
            }


            return specs;
        }

        /// <summary>
        /// Runs the same query as GetData and renders one grid row per demand, with twelve columns
        /// in header order. When no demand matches, the grid shows emptyTableText instead. The
        /// result is returned in a BaseViewModel with its own Titulo.
        /// </summary>
        public IViewModel GetDataDetalhamento() {
            IBaseViewModel viewModel;
            List<Demandas> demandas = repositorio.Find(getEspecifications()).ToList();

            var grid = new Grid();

            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");

            grid.emptyTableText = "Nenhuma demanda encontrada com as definições especificadas";

            // The header order must match the cell order below. The Responsável pela abertura
            // column shows Responsavel.NOME, and the Responsável column shows Fiscal.nome.
            grid.addHeader(new List<String>() {
                "ID da Demanda", "Data de abertura", "Origem", 
                "Responsável pela abertura", "Tipo de demanda", 
                "Macro Setor", "Região", "Setor ", "Bairro",
                "Responsável", "Prioridade", "Status"
            });

            String rowCss = "";

            foreach (var dem in demandas.ToList()) {
                // Only Responsavel and Fiscal are null-checked, and a null one renders as an empty
                // cell.
                grid.addRow(new GridRow(new List<ICell> {
                    new GridTd { InnerHtml = dem.codigo.ToString() },
                    new GridTd { InnerHtml = dem.data_abertura.ToString() },
                    new GridTd { InnerHtml = dem.origem },
                    new GridTd {  InnerHtml = (dem.Responsavel != null) ? dem.Responsavel.NOME : String.Empty },
                    new GridTd {  InnerHtml = dem.TipoServico.descricao },
                    new GridTd { InnerHtml = dem.MacroSetor.descricao },
                    new GridTd { InnerHtml = dem.Regiao.descricao },
                    new GridTd { InnerHtml = dem.Setor.descricao },
                    new GridTd { InnerHtml = dem.Bairro.descricao },
                    new GridTd {  InnerHtml = (dem.Fiscal != null) ? dem.Fiscal.nome : String.Empty },
                    new GridTd { InnerHtml = dem.prioridade },
                    new GridTd { InnerHtml = dem.status }
                        }) { CssClass = rowCss + " trPersonalBorda1" }
                    );

                // Toggles between empty and trPersonalCinza after each row, so rows 1, 3, 5 carry
                // only trPersonalBorda1 and rows 2, 4, 6 also carry trPersonalCinza.
                rowCss = String.IsNullOrEmpty(rowCss) ? "trPersonalCinza" : String.Empty;
            }

            viewModel = new BaseViewModel(grid);
            viewModel.dados.Add("Titulo", "Detalhamento de Demandas em Tempo Real");

            return viewModel;
        }

        /// <summary>
        /// Describes the filter fields offered for this report. CAMPO is the key that
        /// getEspecifications reads, NOMEAMIGAVEL is the label shown, and FILTRAR holds the SQL
        /// text that lists the choices. The JSON built by FiltroJson is returned.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtros = new FiltroJson();
            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "status",
                NOMEAMIGAVEL = "Status",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT STATUS FROM demandas"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "responsavel",
                NOMEAMIGAVEL = "Responsável pela abertura",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM usuarios"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "fiscal",
                NOMEAMIGAVEL = "Responsável",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "prioridade",
                NOMEAMIGAVEL = "Prioridade",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT PRIORIDADE FROM demandas"
            });

            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "origem",
                NOMEAMIGAVEL = "Origem",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT ORIGEM FROM demandas"
            });

            return filtros.GetJson();
        }


        public string GeneratePDF()
        {
            // This report has no PDF export, so callers get NotSupportedException.
            throw new NotSupportedException();
        }

        public string GenerateExcel()
        {
            // This report has no Excel export, so callers get NotSupportedException.
            throw new NotSupportedException();
        }

        public void setTotalWidth(int width) {
            // Stores the given width minus 25, so 800 becomes 775, which GetData then uses as the
            // chart width.
            totalWidth = width - 25;
        }

        public void setGraphID(String id) {
            // Call this before GetData, because the value is appended to the chart ID.
            graphID = id;
        }
    }
}
