/*
 * Builds the report on the average time to close tasks, as HTML-ready grid view models. GetData
 * and GetDataDetalhamento both query the repository with the same specification from
 * getEspecifications, which is composed from the values held in the shared IFiltro. GetData groups
 * tasks by team and shows per-team averages under an overall row, and each row carries a click
 * event that opens the detail report with the serialized filter. GetDataDetalhamento lists each
 * matching task individually. GetFilter describes to the view which filter fields and operators
 * the specification builder understands.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid.Options;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TempoMedioFechamentoTarefasService : Interfaces.Services
    {
        /// <summary>
        /// Repository and filter are set only by the two-argument constructor; the parameterless
        /// constructor leaves both null, so the data methods need the other one.
        /// </summary>
        private IRepository<Contexto.Models.Tarefas> repositorio;
        private IFiltro _filtro;
        private string graphID { get; set; }

        public TempoMedioFechamentoTarefasService() { }

        public TempoMedioFechamentoTarefasService(IRepository<Contexto.Models.Tarefas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            // The query is built with the filters applied before grouping, so both the per-team
            // averages and the overall total cover only the filtered tasks.
            IQueryable<Contexto.Models.Tarefas> entity = repositorio.Find(getEspecifications());

            // Grouping on both the team description and its code keeps two teams with the same
            // description apart; the code is stored in codigo_sub_tipo_servico and later becomes
            // the row's event ID.
            var collection = entity.GroupBy(row => new { row.Equipe.descricao, row.codigo_equipe })
                                   .Select(d => new {
                                       descricao = d.Key.descricao,
                                       codigo_sub_tipo_servico = d.Key.codigo_equipe,
                                       totalTempo = d.Sum(x => x.tempo_total),
                                       totalRegistros = d.Count()
                                   })
                                   .ToList();

            IBaseViewModel returnDataParse;
            Grid.Grid gridFinal = new Grid.Grid();
            gridFinal.CssClass = "tablePersonalBorda";
            gridFinal.addAttributes("width", "100%");
            gridFinal.emptyTableText = "Nenhum resultado encontrado com os parâmetros pesquisados.";

            // With no matching tasks, no rows are added and the grid shows its emptyTableText
            // instead.
            if (collection != null && collection.Count > 0)
            {
                // The overall average is weighted by task count, not an average of team averages:
                // team A with 2 tasks totalling 100 s and team B with 1 task of 400 s give 500 / 3
                // = 166 s, not (50 + 400) / 2.
                int totalTempo = collection.Sum(x => x.totalTempo);
                int totalRegistros = collection.Sum(x => x.totalRegistros);

                // Integer division truncates to whole seconds before formatting, so 125 s over 2
                // tasks becomes 62 s; every group has at least one task, so the divisor is never
                // zero.
                string mediaTempo = Util.Horas(TimeSpan.FromSeconds(totalTempo / totalRegistros));

                // The overall row's event carries no ID, while each team row below sets its ID to
                // the team code; both pass the detail URL and the current filter so the detail
                // report reproduces the same selection.
                GridEvents events = new GridEvents() { click = "openNewReport()" };
                // The base address comes from the app setting whose key is
                // Util.GetRequisicaoInterna, with the detail route appended.
                events.jsFunctionData.Add("urlRelatorio", String.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TempoMedioFechamentoTarefas/Detalhamento"));
                events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                gridFinal.addRow(new Dashboard.Dominio.Components.Grid.GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell>() {
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "TODAS AS EQUIPES" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = mediaTempo }
                }) { CssClass = "trPersonalCinza trPersonalBorda1", gridEvents = events });

                // Starts empty so that the first team row is plain, alternating with the grey
                // overall row above it.
                string rowTone = "";

                foreach (var item in collection)
                {
                    // A new GridEvents is created per row so that each row keeps its own ID and
                    // data instead of sharing one instance.
                    events = new GridEvents() { ID = item.codigo_sub_tipo_servico.ToString(), click = "openNewReport()" };
                    events.jsFunctionData.Add("urlRelatorio", String.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TempoMedioFechamentoTarefas/Detalhamento"));
                    events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                    gridFinal.addRow(new Dashboard.Dominio.Components.Grid.GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell>() {
                                new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.descricao },
                                new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = Util.Horas(TimeSpan.FromSeconds(item.totalTempo / item.totalRegistros)) }
                            }) { CssClass = rowTone + " trPersonalBorda1", gridEvents = events });

                    // Toggles between empty and "trPersonalCinza" so that consecutive rows
                    // alternate shading.
                    rowTone = string.IsNullOrEmpty(rowTone) ? "trPersonalCinza" : string.Empty;
                }

            }

            returnDataParse = new BaseViewModel(gridFinal);
            // The title is passed through the view model's dados dictionary rather than the grid.
            returnDataParse.dados.Add("Titulo", "Relatório de Tempo Médio de Fechamento de Tarefas");

            return returnDataParse;
        }

        public IViewModel GetDataDetalhamento()
        {
            IBaseViewModel returnDataParse;

            // Uses the same specification as GetData, so the detail list contains exactly the
            // tasks counted in the summary for the same filter.
            IQueryable<Contexto.Models.Tarefas> entity = repositorio.Find(getEspecifications());

            Grid.Grid gridFinal = new Grid.Grid();
            gridFinal.CssClass = "tablePersonalBorda";
            gridFinal.addAttributes("width", "100%");
            // The twelve headers must stay in the same order as the twelve cells added per row
            // below.
            gridFinal.addHeader(new List<String>() { "ID da Tarefa", "Início", "Macro Setor", "Região", "Setor", "Bairro", "Equipe", "Fim", "Responsável", "Status", "Tempo médio", "Quantidade de Fotos" });

            string rowTone = "";

            // ToList runs the query once and loads all matching tasks into memory before the rows
            // are built.
            foreach (var item in entity.ToList())
            {

                gridFinal.addRow(new Dashboard.Dominio.Components.Grid.GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell>() {
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.codigo.ToString() },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.data_hora_inicio.ToString() },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.MacroSetor.descricao },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.Regiao.descricao },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.Setor.descricao },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.Bairro.descricao },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.Equipe.descricao },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.data_hora_fim.ToString() },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.Fiscal != null ? item.Fiscal.nome : string.Empty },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.status },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = Util.Horas(TimeSpan.FromSeconds(item.tempo_total)) },
                                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.qtd_fotos.ToString() }
                                }) { CssClass = rowTone + " trPersonalBorda1" });

                rowTone = string.IsNullOrEmpty(rowTone) ? "trPersonalCinza" : string.Empty;
            }

            returnDataParse = new BaseViewModel(gridFinal);
            returnDataParse.dados.Add("Titulo", "Detalhamento de Tempo Médio de Fechamento de Tarefas");

            return returnDataParse;
        }

        #region getEspecifications
        /// <summary>
        /// Starts from EspecificacaoTarefas.TempoNotNull and ANDs in one condition per filter field
        /// that has a value. Only one operator per field is honoured ("entre" for data,
        /// "selecionar" for the location lists, "igual" for codigo_equipe); a field with any other
        /// operator adds no condition.
        /// </summary>
        private Interfaces.IEspecificacao<Contexto.Models.Tarefas> getEspecifications()
        {
            IEspecificacao<Contexto.Models.Tarefas> espc = EspecificacaoTarefas.TempoNotNull();

            if (_filtro.CampoContemValor("data"))
            {
                string tipo = _filtro.PegarTipoFiltro("data");
                string valor1 = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    string valor2 = _filtro.PegarValor2Campo("data");
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException if either bound is not a valid date.
                    espc = espc.And(EspecificacaoTarefas.DataEntre(Convert.ToDateTime(valor1), Convert.ToDateTime(valor2)));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipo = _filtro.PegarTipoFiltro("macro_setor");
                string valor1 = _filtro.PegarValorCampo("macro_setor");

                if (tipo.Equals("selecionar"))
                {
                    // Multiple selections arrive as one comma-separated string, for example
                    // "3,7,12" gives the list ["3","7","12"].
                    List<string> lista = valor1.Split(',').ToList<string>();
                    espc = espc.And(EspecificacaoTarefas.ListaMacroSetores(lista));
                }
            }

            if (_filtro.CampoContemValor("regiao"))
            {
                string tipo = _filtro.PegarTipoFiltro("regiao");
                string valor1 = _filtro.PegarValorCampo("regiao");

                if (tipo.Equals("selecionar"))
                {
                    List<string> lista = valor1.Split(',').ToList<string>();
                    espc = espc.And(EspecificacaoTarefas.ListaRegioes(lista));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                string tipo = _filtro.PegarTipoFiltro("setor");
                string valor1 = _filtro.PegarValorCampo("setor");

                if (tipo.Equals("selecionar"))
                {
                    List<string> lista = valor1.Split(',').ToList<string>();
                    espc = espc.And(EspecificacaoTarefas.ListaSetores(lista));
                }
            }

            if (_filtro.CampoContemValor("bairro"))
            {
                string tipo = _filtro.PegarTipoFiltro("bairro");
                string valor1 = _filtro.PegarValorCampo("bairro");

                if (tipo.Equals("selecionar"))
                {
                    List<string> lista = valor1.Split(',').ToList<string>();
                    espc = espc.And(EspecificacaoTarefas.ListaBairros(lista));
                }
            }

            // codigo_equipe is read here even though GetFilter does not offer it as a visible
            // filter, so it can only arrive through the serialized filter.
            if (_filtro.CampoContemValor("codigo_equipe"))
            {
                string tipo = _filtro.PegarTipoFiltro("codigo_equipe");
                string valor1 = _filtro.PegarValorCampo("codigo_equipe");

                if (tipo.Equals("igual"))
                {
                    // Convert.ToInt32 throws if the value is not an integer.
                    espc = espc.And(EspecificacaoTarefas.IgualEquipe(Convert.ToInt32(valor1)));
                }
            }

            return espc;
        }
        #endregion getEspecifications

        #region getFilter

        /// <summary>
        /// Método acionado ao abrir um relatório, para pegar a estrutura do filtro na view.
        /// </summary>
        public JsonResult GetFilter()
        {
            // Each FiltroDisponivel entry tells the view the field key, label, input type and
            // allowed operator; the CAMPO and OPERADORES values must match the keys and operators
            // checked in getEspecifications.
            Interfaces.IFiltroJson jsonObj = new FiltroJson();

            jsonObj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Período",
                TIPO = "data",
                OPERADORES = "entre"
            });

            jsonObj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
                OPERADORES = "selecionar"
            });

            jsonObj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
                OPERADORES = "selecionar"
            });

            jsonObj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
                OPERADORES = "selecionar"
            });

            jsonObj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
                OPERADORES = "selecionar"
            });

            return jsonObj.GetJson();
        }

        #endregion

        /// <summary>
        /// PDF and Excel export and width setting are not provided by this report; callers receive
        /// NotSupportedException.
        /// </summary>
        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        public void setTotalWidth(int width)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stores the id in graphID.
        /// </summary>
        public void setGraphID(string id) { graphID = id; }

    }
}
