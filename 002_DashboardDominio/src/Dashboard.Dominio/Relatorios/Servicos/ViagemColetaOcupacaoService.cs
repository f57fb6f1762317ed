/*
 * Builds a trip occupancy report as a grid. GetEspecifications turns the date-range and sector
 * filter values into a query specification. GetViagens runs that query, loads the sectors for the
 * returned trips and joins each trip to its sector. GetData then groups the trips by sector and by
 * execution date, adds header, summary and detail rows, and wraps the grid in a one-page view
 * model. GetData depends on both repositories, and only the three-argument constructor assigns
 * them.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ViagemColetaOcupacaoService : Services
    {
        private readonly IRepository<ViagemColetaOcupacao> _viagensRepositorio;
        private readonly IRepository<Setores> _setoresRepositorio;
        private readonly IFiltro _filtro;

        private int TotalWidth { get; set; }
        private string GraphID { get; set; }

        public ViagemColetaOcupacaoService(IRepository<ViagemColetaOcupacao> viagensColetaOcupacao, IRepository<Setores> setores, IFiltro filtro)
        {
            _viagensRepositorio = viagensColetaOcupacao;
            _setoresRepositorio = setores;
            _filtro = filtro;
        }
        public ViagemColetaOcupacaoService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            // The list is built once, so grouping below reuses the same in-memory records rather
            // than querying again.
            var viagens = GetViagens().ToList();
            List<IBaseViewModel> paginas = new List<IBaseViewModel>();

            var Report = new Grid.Grid
            {
                CssClass = "tablePersonalBorda table-ocupacao"
            };

            Report.addAttributes("width", "100%");

            // Each sector group gets an empty spacer row and a title row spanning 7 columns;
            // First() is safe because GroupBy never yields empty groups, and SETOR was filled by
            // the join in GetViagens.
            var viagensPorSetor = viagens.GroupBy(x => x.CODIGO_SETOR).ToList();
            viagensPorSetor.ForEach(registro =>
            {
                var rowHeaderResumo = new GridRow
                {
                    CssClass = "trPersonalBorda1 tr-setor"
                };
                AddTd(rowHeaderResumo, String.Empty, "left", "trPersonalBorda1", 7);


                Report.addRow(rowHeaderResumo);

                var rowHeader = new GridRow();
                AddTd(rowHeader, "Setor: " + registro.First().SETOR.descricao, "left", "trHeader", 7);
                Report.addRow(rowHeader);

                // Sorting before GroupBy makes the date groups come out in ascending order, since
                // GroupBy keeps the order in which keys first appear.
                var viagensPorData = registro.OrderBy(x => x.DATA_EXECUCAO).GroupBy(x => x.DATA_EXECUCAO).ToList();
                foreach (var viagemData in viagensPorData)
                {
                    // Example: trips going 10→40 and 20→35 give soma 45 and media 22, because the
                    // integer division drops the .5.
                    int soma = viagemData.Sum(x => x.OCUPACAO_FIM - x.OCUPACAO_INICIO);
                    int media = soma / viagemData.Count();
                    // If the same trips had cumprimento 0→30 and 10→40, sumCumprimentos is 60 and
                    // the index is 45/60 = 0.75.
                    int sumCumprimentos = viagemData.Sum(x => x.CUMPRIMENTO_FIM - x.CUMPRIMENTO_INICIO);
                    // The index falls back to 0 whenever either sum is zero or negative, which
                    // also avoids dividing by zero.
                    decimal indiceAproveitamento = (soma > 0 && sumCumprimentos > 0) ? Math.Round((decimal)soma / sumCumprimentos, 2) : 0m;

                    rowHeaderResumo = new GridRow
                    {
                        CssClass = "trPersonalBorda1"
                    };

                    AddTd(rowHeaderResumo, "Data de Execução: " + viagemData.First().DATA_EXECUCAO.ToString("dd/MM/yyyy"), "left", "trHeaderLight", 2);
                    AddTd(rowHeaderResumo, String.Format("OCUPAÇÃO MÉDIA: {0}%", media), "center", "trHeaderLight", 2);
                    AddTd(rowHeaderResumo, String.Format("CUMP. TOTAL SETOR(ES): {0}%", sumCumprimentos), "center", "trHeaderLight", 2);
                    AddTd(rowHeaderResumo, String.Format("ÍNDICE DE APROVEITAMENTO: {0}", indiceAproveitamento), "center", "trHeaderLight", 2);

                    Report.addRow(rowHeaderResumo);


                    rowHeader = new GridRow
                    {
                        CssClass = "trPersonalBorda1 trPersonalCinza"
                    };

                    AddTd(rowHeader, "Viagem", "center", string.Empty);
                    AddTd(rowHeader, "Data hora inicial", "center", string.Empty);
                    AddTd(rowHeader, "Data hora final", "center", string.Empty);
                    AddTd(rowHeader, "Ocupação inicial", "center", string.Empty);
                    AddTd(rowHeader, "Ocupação final", "center", "td-sm");
                    AddTd(rowHeader, "Ocupação realizada", "center", string.Empty);
                    AddTd(rowHeader, "Cumprimento setor", "center", string.Empty);

                    Report.addRow(rowHeader);

                    // Rows alternate shading: the first detail row of each date has no extra
                    // class, the second gets trPersonalCinza, and so on.
                    var cssClassRow = string.Empty;
                    // Numbering restarts at 1 for every execution date.
                    var count = 1;
                    foreach (var item in viagemData)
                    {
                        GridRow row = new GridRow
                        {
                            CssClass = cssClassRow + " trPersonalBorda1"
                        };

                        AddTd(row, count.ToString(), "right", string.Empty);
                        // Both DATA_INICIO and DATA_FIM must have values here, since .Value is
                        // read directly.
                        AddTd(row, item.DATA_INICIO.Value.ToString(), "center", string.Empty);
                        AddTd(row, item.DATA_FIM.Value.ToString(), "center", string.Empty);
                        AddTd(row, (item.OCUPACAO_INICIO.ToString() + "%"), "right", string.Empty);
                        AddTd(row, String.Format("{0}%", item.OCUPACAO_FIM), "right", string.Empty);
                        AddTd(row, String.Format("{0}%", item.OCUPACAO_FIM - item.OCUPACAO_INICIO), "right", string.Empty);
                        AddTd(row, String.Format("{0}%", item.CUMPRIMENTO_FIM - item.CUMPRIMENTO_INICIO), "right", string.Empty);

                        Report.addRow(row);

                        cssClassRow = (string.IsNullOrEmpty(cssClassRow)) ? "trPersonalCinza" : string.Empty;
                        count++;
                    }
                }
            });

            // The whole report goes into a single page, with the title stored under the "Titulo"
            // key.
            var baseView = new BaseViewModel(Report);
            paginas.Add(baseView);

            PagesBaseViewModel pages = new PagesBaseViewModel(paginas);
            pages.dados.Add("Titulo", "Relatório de Taxa de Ocupação");
            return pages;
        }

        /// <summary>
        /// Adds one cell with the given text, alignment and class; colSpan defaults to 0 and is
        /// passed to the cell unchanged.
        /// </summary>
        private static void AddTd(GridRow rowHeader, string viagem, string align, string cssClass, int? colSpan = 0)
        {
            rowHeader.AddCell(new GridTd
                {
                    InnerHtml = viagem,
                    Align = align,
                    ColSpan = colSpan,
                    CssClass = cssClass
                });
        }

        private List<ViagemColetaOcupacao> GetViagens()
        {
            // Filtering by date and sector is done by the repository; sectors are then fetched
            // only for the codes present in those trips.
            var viagens = _viagensRepositorio.Find(GetEspecifications()).ToList();
            var setores = _setoresRepositorio.Find(EspecificacaoSetores.Codigos(viagens.Select(x => x.CODIGO_SETOR).ToList())).ToList();

            // This is an inner join, so a trip whose CODIGO_SETOR has no matching sector is left
            // out, and each trip is copied into a new object with SETOR filled in.
            List<ViagemColetaOcupacao> registrosComSetores = viagens.Join(setores, v => v.CODIGO_SETOR, s => s.codigo, (v, s) =>
                    new ViagemColetaOcupacao()
                    {
                        CODIGO = v.CODIGO,
                        CODIGO_SETOR = v.CODIGO_SETOR,
                        CODIGO_VEICULO = v.CODIGO_VEICULO,
                        CUMPRIMENTO_FIM = v.CUMPRIMENTO_FIM,
                        CUMPRIMENTO_INICIO = v.CUMPRIMENTO_INICIO,
                        DATA_INICIO = v.DATA_INICIO,
                        DATA_FIM = v.DATA_FIM,
                        DATA_EXECUCAO = v.DATA_EXECUCAO,
                        OCUPACAO_INICIO = v.OCUPACAO_INICIO,
                        OCUPACAO_FIM = v.OCUPACAO_FIM,
                        SETOR = s
                    }).ToList();

            return registrosComSetores;
        }

        /// <summary>
        /// Describes the two filters the screen can offer: a date-time period with the "entre"
        /// operator and a sector selection whose options come from the given SQL.
        /// </summary>
        public JsonResult GetFilter()
        {
            var data = new FiltroJson();
            data.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Período",
                TIPO = "datahora",
                OPERADORES = "entre"
            });

            data.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "setores",
                NOMEAMIGAVEL = "Setores",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM setores",
                OPERADORES = "selecionar"
            });

            return data.GetJson();
        }

        private IEspecificacao<ViagemColetaOcupacao> GetEspecifications()
        {
            // Both ends of the period come from the "data" field; a value that fails to parse
            // leaves the date at DateTime.MinValue.
            var dataInicial_ = _filtro.PegarValorCampo("data");
            var dataFinal_ = _filtro.PegarValor2Campo("data");

            DateTime dataInicial;
            DateTime.TryParse(dataInicial_, out dataInicial);

            DateTime dataFinal;
            DateTime.TryParse(dataFinal_, out dataFinal);

            var especificacao = EspecificacaoViagemTaxaOcupacao.DataEntre(dataInicial, dataFinal);

            var localizacao = _filtro.PegarValorCampo("setores");

            // Sectors are optional: an empty value or the literal text "null" means no sector
            // restriction.
            if (!string.IsNullOrEmpty(localizacao) && !localizacao.Equals("null"))
            {
                // The value is a comma-separated list of numeric codes, for example "3,7" becomes
                // [3, 7]; any non-numeric entry makes int.Parse throw.
                var setores = localizacao.Split(',').Select(x => int.Parse(x)).ToList();
                especificacao = especificacao.And(EspecificacaoViagemTaxaOcupacao.ListaSetores(setores));
            }

            return especificacao;
        }

        public void setTotalWidth(int width)
        {
            // Stores the width reduced by 25, so 800 becomes 775.
            TotalWidth = width - 25;
        }

        public void setGraphID(string id)
        {
            GraphID = id;
        }
    }
}
