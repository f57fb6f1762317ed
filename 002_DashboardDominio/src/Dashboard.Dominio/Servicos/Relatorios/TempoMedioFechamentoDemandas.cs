/*
 * Builds the average demand closing time report as two grids from the same repository query: a
 * summary grouped by service sub-type and a detail list with one row per demand.
 * getEspecifications turns the injected IFiltro into one chained specification, and both grid
 * methods call it, so summary and detail see the same demands. Summary rows carry click data with
 * the detail URL and the serialized filter, which leads the user into the detail grid. GetFilter
 * describes the fields and operators that getEspecifications understands, so keys and operator
 * names must match between the two.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Options;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Configuration;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TempoMedioFechamentoDemandas : Services
    {
        IRepository<Demandas> repositorio;
        IFiltro _filtro;
        string graphID { get; set; }

        /// <summary>
        /// Leaves repositorio and _filtro unset, so the report methods need an instance built with
        /// the other constructor.
        /// </summary>
        public TempoMedioFechamentoDemandas()
        {

        }

        public TempoMedioFechamentoDemandas(IRepository<Demandas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            var registros = repositorio.Find(getEspecifications());
            
            // The key holds both description and code, so two sub-types sharing a description stay
            // separate rows; each group keeps its summed seconds and demand count so averages can
            // be computed later.
            var grupos = registros.GroupBy(d => new { d.SubTipoServico.descricao, d.codigo_sub_tipo_servico }).Select(d => new { d.Key.descricao,d.Key.codigo_sub_tipo_servico, totalTempo = d.Sum(x => x.tempo_total), totalRegistros = d.Count() }).ToList();

            Grid.Grid table = new Grid.Grid();
            table.CssClass = "tablePersonalBorda";
            table.addAttributes("width", "100%");
            table.emptyTableText = "Nenhum resultado encontrado com os parâmetros pesquisados.";

            // With no matching demands no rows are added, and the grid shows emptyTableText
            // instead.
            if (grupos != null && grupos.Count > 0)
            {
                // The overall average divides total seconds by total demands, which weights groups
                // by size. Example: group A has 2 demands totalling 7200 s and group B has 1
                // demand of 600 s, so 7800 / 3 = 2600 s; averaging the group averages would give
                // (3600 + 600) / 2 = 2100 s.
                var totalTempo = grupos.Sum(x => x.totalTempo).Value;
                var totalRegistros = grupos.Sum(x => x.totalRegistros);
                string tempo = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(totalTempo / totalRegistros));

                GridEvents e = new GridEvents { click = "openNewReport()" };
                // Concat inserts no separator, so the app setting named by
                // Util.GetRequisicaoInterna must already end where the relative path can be
                // appended.
                e.jsFunctionData.Add("urlRelatorio", string.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TempoMedioFechamentoDemandas/Detalhamento"));
                e.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                // The "all services" row sets no ID, unlike the group rows, so its click carries
                // only the URL and the current filters.
                table.addRow(new GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell> { new GridTd { InnerHtml = "TODOS OS SERVIÇOS" }, new GridTd { InnerHtml = tempo } }) { CssClass = "trPersonalCinza trPersonalBorda1", gridEvents = e });

                // Alternates shading across group rows, starting unshaded because the summary row
                // above is already grey: row 1 gets " trPersonalBorda1", row 2 "trPersonalCinza
                // trPersonalBorda1", row 3 unshaded again.
                string bgClass = "";
                foreach (var gpS in grupos)
                {
                    // The ID holds the row's sub-type code, which the detail report can narrow on
                    // through the codigo_sub_tipo_servico filter in getEspecifications.
                    GridEvents ge = new GridEvents { ID = gpS.codigo_sub_tipo_servico.ToString(), click = "openNewReport()" };
                    ge.jsFunctionData.Add("urlRelatorio", string.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TempoMedioFechamentoDemandas/Detalhamento"));
                    ge.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                    // Group average is that group's seconds over its count, e.g. 7200 / 2 = 3600
                    // s, formatted by Util.Horas.
                    table.addRow(new GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell> { new GridTd { InnerHtml = gpS.descricao }, new GridTd { InnerHtml = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(gpS.totalTempo.Value / gpS.totalRegistros)) } }) { CssClass = bgClass + " trPersonalBorda1", gridEvents = ge });
                    bgClass = string.IsNullOrEmpty(bgClass) ? "trPersonalCinza" : string.Empty;
                }
            }

            var viewModel = new BaseViewModel(table);
            viewModel.dados.Add("Titulo", "Relatório de Tempo Médio de Fechamento de Demandas");

            return viewModel;
        }

        /// <summary>
        /// Lists each filtered demand without grouping; the "Tempo médio" column shows that
        /// demand's own tempo_total rather than an average.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            var registros = repositorio.Find(getEspecifications());

            Grid.Grid table = new Grid.Grid();
            table.CssClass = "tablePersonalBorda";
            table.addAttributes("width", "100%");
            table.addHeader(new List<string>() { "ID da Demanda", "Data de abertura", "Origem", "Responsável pela abertura", "Tipo de demanda", "Região", "Macro Setor", "Setor ", "Bairro", "Data de fechamento", "Responsável", "Prioridade", "Status", "Tempo médio" });

            string bgClass = "";
            // Only Responsavel and Fiscal are null-checked here; TipoServico, Regiao, MacroSetor,
            // Setor and Bairro are read directly, so each demand needs those related records.
            // Dates use ToString(), so their format follows the current culture.
            foreach (var row in registros.ToList())
            {
                table.addRow(new GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell> { 
                    new GridTd { InnerHtml = row.codigo.ToString() }, 
                    new GridTd { InnerHtml = row.data_abertura.ToString() },
                    new GridTd { InnerHtml = row.origem },
                    new GridTd { InnerHtml = row.Responsavel != null ? row.Responsavel.NOME : string.Empty },
                    new GridTd { InnerHtml = row.TipoServico.descricao },
                    new GridTd { InnerHtml = row.Regiao.descricao },
                    new GridTd { InnerHtml = row.MacroSetor.descricao },
                    new GridTd { InnerHtml = row.Setor.descricao },
                    new GridTd { InnerHtml = row.Bairro.descricao },
                    new GridTd { InnerHtml = row.data_fechamento.ToString() },
                    new GridTd { InnerHtml = row.Fiscal != null ? row.Fiscal.nome : string.Empty },
                    new GridTd { InnerHtml = row.prioridade },
                    new GridTd { InnerHtml = row.status },
                    new GridTd { InnerHtml = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(row.tempo_total.Value)) }
                }) { CssClass = bgClass + " trPersonalBorda1" });
                bgClass = string.IsNullOrEmpty(bgClass) ? "trPersonalCinza" : string.Empty;
            }

            var viewModel = new BaseViewModel(table);
            viewModel.dados.Add("Titulo", "Detalhamento de Tempo Médio de Fechamento de Demandas");

            return viewModel;
        }

        private IEspecificacao<Demandas> getEspecifications()
        {
            // Starts from the TempoNotNull specification and ANDs one clause for each filter field
            // that has a value; a field whose operator differs from the one checked below adds
            // nothing.
            IEspecificacao<Demandas> especificacao = EspecificacaoDemandas.TempoNotNull();

            #region [InitCampos]

            #region [Campos Diferentes]
            //Data
            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                // Only the "entre" operator is handled; both bounds go through Convert.ToDateTime,
                // which parses with the current culture and throws on text it cannot read.
                if (tipoFiltro.Equals("entre"))
                {
                    var valor2 = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoDemandas.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
            }
            #endregion

            #region [Campos Inteiros]

            //Tipo de Serviço
            if (_filtro.CampoContemValor("tipo"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("tipo");
                var valor = _filtro.PegarValorCampo("tipo");

                if (tipoFiltro.Equals("selecionar"))
                {
                    // Codes stay strings after splitting, e.g. "3,7" becomes ["3", "7"]; an input
                    // like "3,,7" keeps an empty entry between them.
                    var lstCodigos = valor.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoDemandas.ListaTipoServico(lstCodigos));
                }
            }

            //Macro Setor
            if (_filtro.CampoContemValor("macro_setor"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                var valor = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    var lstCodigos = valor.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoDemandas.ListaMacroSetores(lstCodigos));
                }
            }

            //Região
            if (_filtro.CampoContemValor("regiao"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("regiao");
                var valor = _filtro.PegarValorCampo("regiao");

                if (tipoFiltro.Equals("selecionar"))
                {
                    var lstCodigos = valor.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoDemandas.ListaRegioes(lstCodigos));
                }
            }

            //Setor
            if (_filtro.CampoContemValor("setor"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("setor");
                var valor = _filtro.PegarValorCampo("setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    var lstCodigos = valor.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoDemandas.ListaSetores(lstCodigos));
                }
            }

            //Bairro
            if (_filtro.CampoContemValor("bairro"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("bairro");
                var valor = _filtro.PegarValorCampo("bairro");

                if (tipoFiltro.Equals("selecionar"))
                {
                    var lstCodigos = valor.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoDemandas.ListaBairros(lstCodigos));
                }
            }
            #endregion

            // This field is not among those GetFilter offers. It applies only with operator
            // "igual", and Convert.ToInt32 throws FormatException if the value is not numeric.
            if (_filtro.CampoContemValor("codigo_sub_tipo_servico"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("codigo_sub_tipo_servico");
                var valor = _filtro.PegarValorCampo("codigo_sub_tipo_servico");

                if (tipoFiltro.Equals("igual"))
                {
                    especificacao = especificacao.And(EspecificacaoDemandas.IgualSubTipoServico(Convert.ToInt32(valor)));
                }
            }

            #endregion
            return especificacao;
        }

        /// <summary>
        /// Each CAMPO here must match a key read in getEspecifications, and each OPERADORES value
        /// must match the operator checked there. FILTRAR holds the query that lists the code and
        /// description options the front end can select.
        /// </summary>
        public JsonResult GetFilter()
        {
            FiltroJson js = new FiltroJson();

            #region [Campos]
            ((IFiltroJson)js).AddFiltro(new FiltroDisponivel { CAMPO = "data", NOMEAMIGAVEL = "Período", TIPO = "data", OPERADORES = "entre" });
            ((IFiltroJson)js).AddFiltro(new FiltroDisponivel { CAMPO = "tipo", NOMEAMIGAVEL = "Tipo de Demanda", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_tipo_servico", OPERADORES = "selecionar" });
            ((IFiltroJson)js).AddFiltro(new FiltroDisponivel { CAMPO = "macro_setor", NOMEAMIGAVEL = "Macro Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores", OPERADORES = "selecionar" });
            ((IFiltroJson)js).AddFiltro(new FiltroDisponivel { CAMPO = "regiao", NOMEAMIGAVEL = "Região", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes", OPERADORES = "selecionar" });
            ((IFiltroJson)js).AddFiltro(new FiltroDisponivel { CAMPO = "setor", NOMEAMIGAVEL = "Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores", OPERADORES = "selecionar" });
            ((IFiltroJson)js).AddFiltro(new FiltroDisponivel { CAMPO = "bairro", NOMEAMIGAVEL = "Bairro", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros", OPERADORES = "selecionar" });
            #endregion

            return ((IFiltroJson)js).GetJson();
        }

        public void setGraphID(string id)
        {
            graphID = id;
        }
    }
}
