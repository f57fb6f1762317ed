/*
 * Builds the tables for a report of average closing time of demands. getEspecifications turns the
 * values held in _filtro into one combined query specification. GetData groups the matching
 * demands by sub-type of service and shows each group's average alongside an overall average,
 * while GetDataDetalhamento lists the same matching demands one per row. Each summary row carries
 * a click event holding the detail URL and the serialized filters, and GetFilter describes the
 * fields and operators that getEspecifications reads, so names and operator strings must match
 * across both methods.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TempoMedioFechamentoDemandasService : Services
    {
        private IRepository<Demandas> repositorio;
        private IFiltro _filtro;
        private string graphID { get; set; }

        /// <summary>
        /// Leaves repositorio and _filtro null; GetData, GetDataDetalhamento and getEspecifications
        /// all dereference them, so callers of those need the two-argument constructor.
        /// </summary>
        public TempoMedioFechamentoDemandasService()
        {

        }
        public TempoMedioFechamentoDemandasService(IRepository<Demandas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }
        public IViewModel GetData(bool export = false)
        {
            // Grouping uses the pair of description and code, so two sub-types that share a
            // description still get separate rows.
            var demandas = repositorio.Find(getEspecifications());
            var report = new
            {
                Seccoes = demandas.GroupBy(row => new { descricao = row.SubTipoServico.descricao, codigo_sub_tipo_servico = row.codigo_sub_tipo_servico })
                        .Select(d => new { descricao = d.Key.descricao, codigo_sub_tipo_servico = d.Key.codigo_sub_tipo_servico, totalTempo = d.Sum(x => x.tempo_total), totalRegistros = d.Count() })
            }.Seccoes.ToList();

            var grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.emptyTableText = "Nenhum resultado encontrado com os parâmetros pesquisados.";
            // ToList never returns null, so only the count matters here; with no matching demands
            // the grid keeps just emptyTableText.
            if (report != null && report.Count > 0)
            {

                // Every group holds at least one demand, so totalRegisters is at least 1 whenever
                // this block runs.
                var totalHours = report.Sum(x => x.totalTempo).Value;
                var totalRegisters = report.Sum(x => x.totalRegistros);
                // This is a weighted average over all demands, not the mean of the group averages:
                // groups of 2 demands totalling 2000 and 1 demand of 4000 give 6000 / 3 = 2000
                // seconds, not (1000 + 4000) / 2 = 2500.
                var totalBySubTypeService = Util.Horas(TimeSpan.FromSeconds(totalHours / totalRegisters));
                var currentRowEvent = new GridEvents() { click = "openNewReport()" };
                // The base address comes from app settings under the key in
                // Util.GetRequisicaoInterna; a missing key yields null, and concatenation then
                // leaves only the relative path.
                currentRowEvent.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoDemandas/Detalhamento");
                currentRowEvent.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                // The overall row is added first and is always gray; its event has no ID, unlike
                // the per-group rows below.
                grid.addRow(new GridRow(new List<ICell>()
                        {
                            new GridTd()
                            {  InnerHtml = "TODOS OS SERVIÇOS"
                            },
                            new GridTd()
                            {
                            InnerHtml = totalBySubTypeService
                        }
                        }) { CssClass = "trPersonalCinza trPersonalBorda1", gridEvents = currentRowEvent});


                var ordenacao = "";
                foreach (var item in report)
                {
                    // The sub-type code goes in the event ID so a click can open the detail report
                    // for that single sub-type, while the serialized filters carry the rest of the
                    // current selection.
                    currentRowEvent = new GridEvents() { ID = item.codigo_sub_tipo_servico.ToString(), click = "openNewReport()" };
                    currentRowEvent.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoDemandas/Detalhamento");
                    currentRowEvent.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                    // Per-group average is that group's summed time divided by its count, passed
                    // to TimeSpan.FromSeconds, so the stored time is read as seconds.
                    grid.addRow(new GridRow(new List<ICell>()
                        {
                            new GridTd()
                            {
                            InnerHtml = item.descricao
                            },
                            new GridTd()
                            {
                            InnerHtml =  Util.Horas(TimeSpan.FromSeconds(item.totalTempo.Value/item.totalRegistros))
                            }
                        }) { CssClass = ordenacao + " trPersonalBorda1", gridEvents = currentRowEvent });

                    // Toggles between empty and gray, so the first group row is plain (just below
                    // the gray total row) and later rows alternate: plain, gray, plain, and so on.
                    ordenacao = string.IsNullOrEmpty(ordenacao) ? "trPersonalCinza" : string.Empty;
                }
            }


            // The title is stored in dados next to the grid for the view to show.
            var vw = new BaseViewModel(grid);
            vw.dados.Add("Titulo", "Relatório de Tempo Médio de Fechamento de Demandas");
            return vw;
        }

        /// <summary>
        /// Uses the same specification as GetData, so a codigo_sub_tipo_servico filter with
        /// operator "igual" narrows the list to one sub-type.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            var demandas = repositorio.Find(getEspecifications());
            var grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.addHeader(new List<string>() { "ID da Demanda", "Data de abertura", "Origem", "Responsável pela abertura", "Tipo de demanda", "Região", "Macro Setor", "Setor ", "Bairro",
            "Data de fechamento", "Responsável", "Prioridade", "Status", "Tempo médio"});

            var ordenacao = "";

            // Materializes the query once before building rows.
            foreach (var item in demandas.ToList())
            {

                // Cells follow the header order of fourteen columns; only Responsavel and Fiscal
                // are null-checked and become empty text when absent.
                grid.addRow(new GridRow(new List<ICell>()
                        {
                            new GridTd()
                            {
                            InnerHtml = item.codigo.ToString()
                            },
                            new GridTd()
                            {
                                InnerHtml = item.data_abertura.ToString()
                            },
                            new GridTd()
                            {
                                InnerHtml = item.origem
                            },
                             new GridTd()
                            {
                                InnerHtml = item.Responsavel != null ? item.Responsavel.NOME : string.Empty
                            },
                             new GridTd()
                            {
                                InnerHtml = item.TipoServico.descricao
                            },
                             new GridTd()
                            {
                                InnerHtml = item.Regiao.descricao
                            },
                             new GridTd()
                            {
                                InnerHtml = item.MacroSetor.descricao
                            },
                             new GridTd()
                            {
                                InnerHtml = item.Setor.descricao
                            },
                             new GridTd()
                            {
                                InnerHtml = item.Bairro.descricao
                            },
                             new GridTd()
                            {
                                InnerHtml = item.data_fechamento.ToString()
                            },
                             new GridTd()
                            {
                                InnerHtml = item.Fiscal != null ? item.Fiscal.nome : string.Empty
                            },
                             new GridTd()
                            {
                                InnerHtml = item.prioridade
                            },                            
                             new GridTd()
                            {
                                InnerHtml = item.status
                            },
                             new GridTd()
                            {
                                InnerHtml =  Util.Horas(TimeSpan.FromSeconds(item.tempo_total.Value))
                            },
                        })
                    {
                        CssClass = ordenacao + " trPersonalBorda1",
                    });


                // Same alternating striping as GetData, starting with a plain first row.
                ordenacao = string.IsNullOrEmpty(ordenacao) ? "trPersonalCinza" : string.Empty;
            }


            var vw = new BaseViewModel(grid);
            vw.dados.Add("Titulo", "Detalhamento de Tempo Médio de Fechamento de Demandas"); ;
            return vw;
        }

        /// <summary>
        /// Metodo para criar as especificações para filtros de consulta no banco
        /// </summary>
        private IEspecificacao<Demandas> getEspecifications()
        {
            // Starts from TempoNotNull and adds each filled filter with And, so every active
            // filter narrows the result; with no filters only this base condition applies.
            IEspecificacao<Demandas> specification = EspecificacaoDemandas.TempoNotNull();
            // Each field applies only when CampoContemValor reports a value and the operator
            // matches the single one handled for it; any other operator is ignored without error.
            if (_filtro.CampoContemValor("data"))
            {
                var filtro = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");
                // Only "entre" adds a condition. Convert.ToDateTime throws FormatException on text
                // it cannot parse and returns DateTime.MinValue for null.
                if (filtro.Equals("entre"))
                {

                    var valor2 = _filtro.PegarValor2Campo("data");
                    specification = specification.And(EspecificacaoDemandas.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
            }
            if (_filtro.CampoContemValor("tipo"))
            {
                var filtro = _filtro.PegarTipoFiltro("tipo");
                var valor = _filtro.PegarValorCampo("tipo");

                if (filtro.Equals("selecionar"))
                {
                    // Values arrive as a comma-separated list of codes, e.g. "3,7" becomes ["3",
                    // "7"]; consecutive commas produce empty entries that are passed on as they
                    // are.
                    var lista = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaTipoServico(lista));
                }
            }
            if (_filtro.CampoContemValor("macro_setor"))
            {
                var filtro = _filtro.PegarTipoFiltro("macro_setor");
                var valor = _filtro.PegarValorCampo("macro_setor");

                if (filtro.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaMacroSetores(lista));
                }
            }
            if (_filtro.CampoContemValor("regiao"))
            {
                var filtro = _filtro.PegarTipoFiltro("regiao");
                var valor = _filtro.PegarValorCampo("regiao");

                if (filtro.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaRegioes(lista));
                }
            }
            if (_filtro.CampoContemValor("setor"))
            {
                var filtro = _filtro.PegarTipoFiltro("setor");
                var valor = _filtro.PegarValorCampo("setor");

                if (filtro.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaSetores(lista));
                }
            }
            if (_filtro.CampoContemValor("bairro"))
            {
                var filtro = _filtro.PegarTipoFiltro("bairro");
                var valor = _filtro.PegarValorCampo("bairro");

                if (filtro.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaBairros(lista));
                }
            }

            // GetFilter does not list this field; a value set under this name is still read, with
            // operator "igual".
            if (_filtro.CampoContemValor("codigo_sub_tipo_servico"))
            {
                var filtro = _filtro.PegarTipoFiltro("codigo_sub_tipo_servico");
                var valor = _filtro.PegarValorCampo("codigo_sub_tipo_servico");

                // Convert.ToInt32 throws FormatException when the value is not an integer.
                if (filtro.Equals("igual"))
                    specification = specification.And(EspecificacaoDemandas.IgualSubTipoServico(Convert.ToInt32(valor))); ;
            }
            return specification;
        }

        /// <summary>
        /// Describes each filter field for the client: CAMPO must equal the name getEspecifications
        /// looks up, and OPERADORES the operator it checks ("entre" for data, "selecionar" for the
        /// list fields).
        /// </summary>
        public JsonResult GetFilter()
        {
            var json = new FiltroJson();
            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Período",
                TIPO = "data",
                OPERADORES = "entre"
            });
            // FILTRAR holds a query returning CODIGO and DESCRICAO pairs; the chosen codes come
            // back as the comma-separated value split in getEspecifications.
            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "tipo",
                NOMEAMIGAVEL = "Tipo de Demanda",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_tipo_servico",
                OPERADORES = "selecionar"
            });
            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
                OPERADORES = "selecionar"
            });
            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
                OPERADORES = "selecionar"
            });
            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
                OPERADORES = "selecionar"
            });
            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
                OPERADORES = "selecionar"
            });

            // All six entries are returned together in one JsonResult.
            return json.GetJson();
        }
        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        public void setTotalWidth(int width)
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            this.graphID = id;
        }
    }
}
