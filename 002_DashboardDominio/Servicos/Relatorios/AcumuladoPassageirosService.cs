/*
 * Builds a daily report of passengers boarded per vehicle from ApcEventos records. GetData reads
 * either every event or only those matching a specification that getEspecifications builds from
 * _filtro. It adds up the boarding counts in a dictionary keyed by day and then by vehicle, and
 * turns that dictionary into grid rows with alternating shading. GenerateExcel and GeneratePDF
 * call GetData(true), which leaves out the title row, and pass the grid to the export helpers.
 * GetFilter advertises the same three filter fields that getEspecifications reads back from
 * _filtro.
 */
using Dapper;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service for the accumulated passenger count; interface members that have no meaning
    /// for this report either do nothing or throw NotSupportedException.
    /// </summary>
    public class AcumuladoPassageirosService : Services
    {
        /// <summary>
        /// Event source, used through Find when a specification applies and through List when none
        /// does.
        /// </summary>
        IRepository<ApcEventos> repositorio;
        /// <summary>
        /// Caller-supplied filter values, checked first to decide whether to filter at all and then
        /// to build the specification.
        /// </summary>
        IFiltro _filtro;

        /// <summary>
        /// Leaves repositorio and _filtro null, so GetData and both exports throw
        /// NullReferenceException on instances built this way; GetFilter still works.
        /// </summary>
        public AcumuladoPassageirosService() { }

        public AcumuladoPassageirosService(IRepository<ApcEventos> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// With export set to true the title row is omitted, so the Excel and PDF output start at
        /// the column header row.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IQueryable<ApcEventos> veiculosGPS;
            // When the filter is empty, every event is listed, so the CodigoVeiculoNotNull
            // condition from getEspecifications is not applied either.
            if (_filtro.ContemValores())
                veiculosGPS = repositorio.Find(getEspecifications());
            else
                veiculosGPS = repositorio.List();

            var _grid = new Grid.Grid();
            _grid.CssClass = "tablePersonalBorda";
            _grid.addAttributes("width", "100%");
            _grid.gridName = "Total Acumulado de Passageiros";
            if (!export)
            {
                _grid.addRow(new GridRow(new List<ICell>{
                    new GridTd{
                        InnerHtml = "Relatório de Acumulado de Passageiros",
                        ColSpan = 4,
                        Align = "center",
                        CssClass = "TdTitle1"
                    }
                }));
            }

            _grid.addRow(new GridRow(new List<ICell> {
                new GridTd {
                    InnerHtml = "Veículo",
                    Align = "center"
                },
                new GridTd {
                    InnerHtml = "Data",
                    Align = "center"
                },
                new GridTd {
                    InnerHtml = "Total de passageiros",
                    Align = "center"
                }
            }) { CssClass = "trPersonalCinza trPersonalBorda1" });

            // Nesting is day, then vehicle code, then a map holding "veiculo" (display label) and
            // "total" (boxed int sum).
            var _retorno = new Dictionary<DateTime, Dictionary<int, Dictionary<string, object>>>();

            // Sorting by datahora means each day's bucket is created in chronological order, and
            // each vehicle enters a day on its first event of that day.
            foreach (var evento in veiculosGPS.OrderBy(p => p.datahora).ToList())
            {
                // Time of day is dropped, so events at 08:00 and at 17:30 on the same date land in
                // the same bucket.
                var _data = evento.datahora.Date;
                if (!_retorno.ContainsKey(_data))
                    _retorno.Add(_data, new Dictionary<int, Dictionary<string, object>>());
                if (!_retorno[_data].ContainsKey(evento.codigoveiculo))
                    _retorno[_data].Add(evento.codigoveiculo, new Dictionary<string, object>());
                // "veiculo" and "total" are always added together, so checking one key is enough;
                // the label comes from the first event seen for that vehicle on that day.
                if (!_retorno[_data][evento.codigoveiculo].ContainsKey("total"))
                {
                    // Requires each event's Veiculos navigation to be loaded and non-null.
                    _retorno[_data][evento.codigoveiculo].Add("veiculo", evento.Veiculos.placa + " - " + evento.Veiculos.descricao + " - " + evento.Veiculos.identificador);
                    _retorno[_data][evento.codigoveiculo].Add("total", 0);
                }

                // Only qtdeentrada is summed; for example, an event whose entries carry 3 and 2,
                // followed by another with 5, gives that vehicle a total of 10 for the day.
                foreach (var eventoDin in evento.ApcEventosInfDins)
                    _retorno[_data][evento.codigoveiculo]["total"] = eventoDin.qtdeentrada + (int)_retorno[_data][evento.codigoveiculo]["total"];
            }

            // Shading alternates across all rows of the report and is not reset when the day
            // changes: the first row has no extra class, the second gets trPersonalCinza, and so
            // on.
            string cor = "";
            foreach (var row in _retorno)
            {
                foreach (var veiculo in row.Value)
                {
                    var _gridLine = new GridRow();
                    _gridLine.CssClass = (cor + " trPersonalBorda1");
                    _gridLine.AddCell(new GridTd { InnerHtml = veiculo.Value["veiculo"].ToString() });
                    // ToShortDateString formats with the current thread culture.
                    _gridLine.AddCell(new GridTd { InnerHtml = row.Key.ToShortDateString(), Align = "center" });
                    _gridLine.AddCell(new GridTd { InnerHtml = veiculo.Value["total"].ToString(), Align = "center" });
                    _grid.addRow(_gridLine);
                    cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
                }
            }

            IBaseViewModel _base = new BaseViewModel(_grid);
            return _base;
        }

        /// <summary>
        /// Returns the URL path that the Excel helper reports once the file is generated from the
        /// title-less grid.
        /// </summary>
        public string GenerateExcel()
        {
            var _result = (IBaseViewModel)GetData(true);
            var _excel = new Excel(_result, "AcumuldoPassageiros", "", true, null, null, false);

            _excel.GenerateExcel();
            return _excel.GetUrlPath();
        }

        /// <summary>
        /// Renders the grid's HTML into a PDF. The inline CSS defines the classes the grid uses
        /// (tablePersonalBorda, trPersonalCinza), so the PDF gets the same collapsed borders and
        /// row shading.
        /// </summary>
        public string GeneratePDF()
        {
            var _footer = string.Empty;
            var _result = (IBaseViewModel)GetData(true);
            List<IHtmlString> _htmlStrings = new List<IHtmlString>();
            _htmlStrings.Add(_result.getGridHtml());
            PDF _pdf = new PDF(_htmlStrings);
            _pdf.setFileName("Acumulado de Passageiros");
            _pdf.setHeader("Acumulado de Passageiros");
            _pdf.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                            width:100%;
                            font-family:arial;
                            font-size:11px;
                        }

                        .tdData {
                            width: 79px;
                        }

                        .tablePersonalBorda tr {
                            height:20px;
                        }");
            _pdf.GeneratePdf();
            return _pdf.GetUrlPath();
        }

        /// <summary>
        /// Each CAMPO must match a key that getEspecifications reads from _filtro; the FILTRAR
        /// entry on identificador carries a SQL query that lists distinct identifiers.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson _GetFilter = new FiltroJson();
            _GetFilter.AddFiltro(new FiltroDisponivel { CAMPO = "identificador", NOMEAMIGAVEL = "Identificador", TIPO = "texto", FILTRAR = "SELECT DISTINCT IDENTIFICADOR FROM veiculos" });
            _GetFilter.AddFiltro(new FiltroDisponivel { CAMPO = "placa", NOMEAMIGAVEL = "Placa", TIPO = "texto" });
            _GetFilter.AddFiltro(new FiltroDisponivel { CAMPO = "data", NOMEAMIGAVEL = "Data", TIPO = "data" });

            return _GetFilter.GetJson();
        }

        /// <summary>
        /// Starts from CodigoVeiculoNotNull and ANDs in at most one condition per field that has a
        /// value; a filter type not listed here adds nothing for that field.
        /// </summary>
        private IEspecificacao<ApcEventos> getEspecifications()
        {
            var especificacao = EspecificacaoApcEventos.CodigoVeiculoNotNull();

            if (_filtro.CampoContemValor("identificador"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("identificador");
                var valor = _filtro.PegarValorCampo("identificador");
                if (tipoFiltro.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.IdentificadorIgual(valor));
                else if (tipoFiltro.Equals("diferente"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.IdentificadorDiferente(valor));
                else if (tipoFiltro.Equals("contem"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.ContemIdentificador(valor));
                else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
                {
                    // Split on ',' does not trim, so "A, B" yields "A" and " B".
                    var _lista = valor.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoApcEventos.ListaIdentificadores(_lista));
                }
            }

            if (_filtro.CampoContemValor("placa"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("placa");
                var valor = _filtro.PegarValorCampo("placa");
                if (tipoFiltro.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.PlacaIgual(valor));
                else if (tipoFiltro.Equals("diferente"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.PlacaDiferente(valor));
                else if (tipoFiltro.Equals("contem"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.ContemPlaca(valor));
                else if (tipoFiltro.Equals("lista"))
                {
                    var _lista = valor.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoApcEventos.ListaPlacas(_lista));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");
                if (tipoFiltro.Equals("igual"))
                {
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on text it cannot read.
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataIgual(Convert.ToDateTime(valor)));
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    // The upper bound of the range comes from the field's second value.
                    var valor2 = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataHoje());
                else if (tipoFiltro.Equals("ontem"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataOntem());
                else if (tipoFiltro.Equals("semana"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataSemana());
                else if (tipoFiltro.Equals("mes"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataMes());
                else if (tipoFiltro.Equals("ano"))
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataAno());
                else if (tipoFiltro.Equals("ultimos"))
                {
                    // For "ultimos" the value is parsed as an integer count and passed to
                    // DataUltimos; non-numeric text throws.
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataUltimos(Convert.ToInt32(valor)));
                }
            }
            return especificacao;
        }

        /// <summary>
        /// Does nothing; this report has no width-dependent layout.
        /// </summary>
        public void setTotalWidth(int width) { }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }
}
