/*
 * Builds two HTML grid reports of how long tasks take to close, plus the list of filters the user
 * interface can offer. GetData and GetDataDetalhamento both query the repository with the
 * specification that getEspecifications builds from the injected filter, so the two-argument
 * constructor must have supplied both the repository and the filter. GetData groups matching tasks
 * by team and emits an overall average row followed by one row per team. Each of those rows
 * carries a click event holding the detail URL and the serialized filter. GetDataDetalhamento
 * lists every matching task. GetFilter describes the fields and operators that getEspecifications
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Options;
using System.Web.Configuration;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TempoMedioFechamentoTarefas : Services
    {
        private IRepository<Tarefas> repositorio;
        private IFiltro _filtro;
        private string graphID { get; set; }

        /// <summary>
        /// Leaves the repository and filter null, so GetData, GetDataDetalhamento and
        /// getEspecifications need an instance built with the other constructor.
        /// </summary>
        public TempoMedioFechamentoTarefas()
        {
        }

        public TempoMedioFechamentoTarefas(IRepository<Tarefas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// Each average is total tempo_total seconds divided by task count, formatted by
        /// Util.Horas. For example, 300 and 600 seconds over 2 tasks gives 450 seconds.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var resultado = repositorio.Find(getEspecifications());
            
            // Groups by team description and team code together. The anonymous property
            // codigo_sub_tipo_servico holds codigo_equipe, and it later becomes the row event ID.
            var labels = resultado.GroupBy(row => new { row.Equipe.descricao, row.codigo_equipe })
                .Select(d => new 
                {
                    descricao = d.Key.descricao, 
                    codigo_sub_tipo_servico = d.Key.codigo_equipe,
                    totalTempo = d.Sum(x => x.tempo_total), 
                    totalRegistros = d.Count() 
                }).ToList();

            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            // Set here only; the grid shows this text when the branch below adds no rows.
            grid.emptyTableText = "Nenhum resultado encontrado com os parâmetros pesquisados.";

            // Every group counts at least one task, so once a group exists, no division below is
            // by zero.
            if (labels != null && labels.Count > 0)
            {
                // The overall figure is weighted by task count, not a mean of team averages. With
                // team A at 600 seconds over 2 tasks and team B at 900 seconds over 1, the result
                // is 1500/3 = 500 seconds, not (300+900)/2 = 600.
                var totalTempo = labels.Sum(x => x.totalTempo);
                var totalRegistros = labels.Sum(x => x.totalRegistros);

                var media = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(totalTempo/totalRegistros));
               
                // The overall row's event has no ID, unlike the team rows below, which set ID to
                // the team code.
                GridEvents gridEvent = new GridEvents { click = "openNewReport()" };
                // The base URL comes from the app setting keyed by Util.GetRequisicaoInterna, with
                // the detail route appended.
                gridEvent.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoTarefas/Detalhamento");
                gridEvent.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                grid.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell>
                { 
                    new GridTd { InnerHtml = "TODAS AS EQUIPES"},
                    new GridTd { InnerHtml = media }
                })
                {
                    // The overall row is always grey, whatever the alternation used for the team
                    // rows.
                    CssClass = "trPersonalCinza trPersonalBorda1",
                    gridEvents = gridEvent
                });

                // Team rows alternate styles: the first has no grey class, the second gets
                // trPersonalCinza, and so on.
                var cor = "";
                foreach (var label in labels)
                {
                    // A new GridEvents object per row, so no row shares or overwrites another
                    // row's ID or data.
                    gridEvent = new GridEvents { ID = label.codigo_sub_tipo_servico.ToString(), click = "openNewReport()" };
                    gridEvent.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoTarefas/Detalhamento");
                    gridEvent.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                    grid.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell>
                    { 
                        new GridTd { InnerHtml = label.descricao},
                        new GridTd { InnerHtml = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(label.totalTempo/ label.totalRegistros))}
                    })
                    {
                        CssClass = cor + " trPersonalBorda1",
                        gridEvents = gridEvent
                    });

                    cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
                }
            }

            var viewModel = new Dashboard.Dominio.ViewModel.BaseViewModel(grid);
            viewModel.dados.Add("Titulo", "Relatório de Tempo Médio de Fechamento de Tarefas");

            return viewModel;           
        }

        /// <summary>
        /// Uses the same specification as GetData, so the listed tasks are exactly those averaged
        /// there. It sets no emptyTableText, and the header row is added even when no task matches.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            var resultado = repositorio.Find(getEspecifications());
            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");

            grid.addHeader(new List<string>
            { 
                "ID da Tarefa",
                "Início",
                "Macro Setor",
                "Região",
                "Setor",
                "Bairro",
                "Equipe",
                "Fim",
                "Responsável",
                "Status",
                "Tempo médio",
                "Quantidade de Fotos"
            });

            var cor = "";
            // Materializes the query once before the rows are built.
            var lista = resultado.ToList();
            foreach (var row in lista)
            {
                grid.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell>
                { 
                    new GridTd { InnerHtml = row.codigo.ToString() },
                    new GridTd { InnerHtml = row.data_hora_inicio.ToString() },
                    new GridTd { InnerHtml = row.MacroSetor.descricao },
                    new GridTd { InnerHtml = row.Regiao.descricao },
                    new GridTd { InnerHtml = row.Setor.descricao },
                    new GridTd { InnerHtml = row.Bairro.descricao },
                    new GridTd { InnerHtml = row.Equipe.descricao },
                    new GridTd { InnerHtml = row.data_hora_fim.ToString() },
                    new GridTd { InnerHtml = row.Fiscal != null ? row.Fiscal.nome : string.Empty },
                    new GridTd { InnerHtml = row.status },
                    new GridTd { InnerHtml = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(row.tempo_total)) },
                    new GridTd { InnerHtml = row.qtd_fotos.ToString() }
                })
                {
                    // The same two-state alternation as in GetData; here the first data row is
                    // unstyled.
                    CssClass = cor + " trPersonalBorda1"
                });

                cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
            }

            var viewModel = new Dashboard.Dominio.ViewModel.BaseViewModel(grid);
            viewModel.dados.Add("Titulo", "Detalhamento de Tempo Médio de Fechamento de Tarefas");

            return viewModel;            
        }

        /// <summary>
        /// Starts from EspecificacaoTarefas.TempoNotNull and ANDs in one condition per filled
        /// filter field. A field whose operator is not the one checked here adds no condition at
        /// all.
        /// </summary>
        private IEspecificacao<Tarefas> getEspecifications()
        {
            IEspecificacao<Tarefas> especifica = EspecificacaoTarefas.TempoNotNull();

            // Only the "entre" operator narrows by date, and it needs both the start and second
            // values.
            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valorCampoInicio = _filtro.PegarValorCampo("data");
                if (tipoFiltro.Equals("entre"))
                {
                    string valorCampoFim = _filtro.PegarValor2Campo("data");
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on text it cannot read.
                    especifica = especifica.And(EspecificacaoTarefas.DataEntre(Convert.ToDateTime(valorCampoInicio), Convert.ToDateTime(valorCampoFim)));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                string valorCampo = _filtro.PegarValorCampo("macro_setor");
                if (tipoFiltro.Equals("selecionar"))
                {
                    // Multi-select values arrive as one comma-separated string and are passed as
                    // strings. For example, "3,7" becomes ["3", "7"].
                    List<string> valorC = valorCampo.Split(',').ToList();
                    especifica = especifica.And(EspecificacaoTarefas.ListaMacroSetores(valorC));
                }
            }

            if (_filtro.CampoContemValor("regiao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("regiao");
                string valorCampo = _filtro.PegarValorCampo("regiao");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> valorC = valorCampo.Split(',').ToList();
                    especifica = especifica.And(EspecificacaoTarefas.ListaRegioes(valorC));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("setor");
                string valorCampo = _filtro.PegarValorCampo("setor");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> valorC = valorCampo.Split(',').ToList();
                    especifica = especifica.And(EspecificacaoTarefas.ListaSetores(valorC));
                }
            }

            if (_filtro.CampoContemValor("bairro"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("bairro");
                string valorCampo = _filtro.PegarValorCampo("bairro");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> valorC = valorCampo.Split(',').ToList();
                    especifica = especifica.And(EspecificacaoTarefas.ListaBairros(valorC));
                }
            }

            // codigo_equipe is not among the fields GetFilter offers, yet it is honoured here with
            // operator "igual".
            if (_filtro.CampoContemValor("codigo_equipe"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("codigo_equipe");
                string valorCampo = _filtro.PegarValorCampo("codigo_equipe");
                if (tipoFiltro.Equals("igual"))
                {
                    // Throws FormatException if the value is not an integer.
                    int codigo = Convert.ToInt32(valorCampo);
                    especifica = especifica.And(EspecificacaoTarefas.IgualEquipe(codigo));
                }
            }

            return especifica;
        }

        /// <summary>
        /// The CAMPO and OPERADORES values listed here match the keys and operators that
        /// getEspecifications checks, apart from codigo_equipe. FILTRAR carries the query text for
        /// each selectable field's options.
        /// </summary>
        public System.Web.Mvc.JsonResult GetFilter()
        {
            IFiltroJson filtros = new Dashboard.Dominio.ViewModel.FiltroJson();
            
            // The period filter offers only "entre", the one date operator getEspecifications
            // applies.
            filtros.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel() { 
                CAMPO = "data", 
                NOMEAMIGAVEL = "Período",
                TIPO = "data",
                OPERADORES = "entre"
            });
            filtros.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel() { 
                CAMPO = "macro_setor", 
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
                OPERADORES = "selecionar"
            });
            filtros.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel() { 
                CAMPO = "regiao", 
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
                OPERADORES = "selecionar"
            });
            filtros.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel() { 
                CAMPO = "setor", 
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
                OPERADORES = "selecionar"
            });

            filtros.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel() { 
                CAMPO = "bairro", 
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
                OPERADORES = "selecionar"
            });

            return filtros.GetJson();
        }

        public void setGraphID(string id)
        {
            // Stores the id in graphID; no method in this class reads it back.
            graphID = id;
        }
    }
}
