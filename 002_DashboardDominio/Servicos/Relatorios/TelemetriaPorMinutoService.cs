/*
 * Reports per-minute telemetry from a Firebird stored procedure, with one grid and line chart per
 * operation and vehicle, or per operation and driver. GetParams and LoadSubTipo fill the form
 * combos. GetData narrows the procedure's rows in memory, groups them and builds the pages, and
 * GeneratePDF reuses it in export mode. The company list from getEmpresas scopes every procedure
 * call, and setTotalWidth has to run before GetData because the chart width is read from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Telemetria por minuto: the telemetry of TelemetriaPorHoraService minute by minute, read from the tracking system's
    /// Firebird database (procedure TELEMETRIA_MINUTO_DASHBOARD, connection CONNECTION_STRING_FIREBIRD_ATUAL, which the
    /// controller sets through ContextConfigService.ConfigFirebird). One page per operation and vehicle (or driver).
    /// </summary>
    public class TelemetriaPorMinutoService
    {
        /// <summary>
        /// Values of the "tipo" field. They decide whether rows are grouped and filtered by vehicle
        /// code or by driver name.
        /// </summary>
        public const string TIPO_VEICULO = "vei";
        public const string TIPO_MOTORISTA = "mot";

        private IFiltro _filtro;
        private int totalWidth { get; set; }

        /// <summary>
        /// When set, GetData copies it into the indexPagina of the whole result.
        /// </summary>
        public int? page { get; set; }

        public TelemetriaPorMinutoService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public IViewModel GetParams()
        {
            IBaseViewModel data = new BaseViewModel();
            data.dados.Add("tipos", new List<SelectListItem>()
            {
                new SelectListItem() { Text = "Motoristas", Value = TIPO_MOTORISTA },
                new SelectListItem() { Text = "Veículos", Value = TIPO_VEICULO, Selected = true }
            });

            var veiculos = Util.ExecutarProcedure<VeiculosFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "VEICULOS_DASHBOARD",
                new Dictionary<string, object>() { { "CODIGO_EMPRESA", getEmpresas() } });
            // Each vehicle shows its identifier and description separated by " | ", with its code
            // as the value.
            data.dados.Add("veiculos", veiculos.Select(x => new SelectListItem() { Text = x.Identificador + " | " + x.Descricao, Value = x.codigo.ToString() }).ToList());

            return data;
        }

        /// <summary>
        /// The vehicles or the drivers (by the filter "tipo") of the companies' telemetry, for the subtype combo
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSubTipo()
        {
            var items = new List<SelectListItem>();
            // Both dates are passed as database nulls, and the options come from every row the
            // procedure returns for the companies.
            var registros = listarTelemetria(null, null);

            // For drivers, the options are distinct non-empty names in alphabetical order, with
            // the name as both text and value because GetData matches drivers by name. For
            // vehicles, there is one option per vehicle code, labelled with the name on its first
            // row and sorted by that label.
            if (_filtro.PegarValorCampo("tipo") == TIPO_MOTORISTA)
                items = registros.Where(x => !string.IsNullOrEmpty(x.motorista)).Select(x => x.motorista).Distinct().OrderBy(x => x)
                                 .Select(x => new SelectListItem() { Text = x, Value = x }).ToList();
            else
                items = registros.GroupBy(x => x.codigoveiculo).Select(x => new SelectListItem() { Text = x.First().veiculo, Value = x.Key.ToString() })
                                 .OrderBy(x => x.Text).ToList();

            return new Dictionary<string, List<SelectListItem>>() { { "subtipo", items } };
        }

        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        public IViewModel GetData(bool export = false)
        {
            var tipo = _filtro.PegarValorCampo("tipo");
            var registros = listarTelemetria(Convert.ToDateTime(_filtro.PegarValorCampo("data")), Convert.ToDateTime(_filtro.PegarValor2Campo("data")));

            int operacao;
            // The operation filter applies only to a positive parsed code. A blank, non-numeric or
            // zero value keeps every operation.
            if (int.TryParse(_filtro.PegarValorCampo("operacao"), out operacao) && operacao > 0)
                registros = registros.Where(x => x.codigooperacao == operacao).ToList();

            if (!string.IsNullOrEmpty(_filtro.PegarValorCampo("subTipo")))
            {
                // subTipo is a comma-separated list, trimmed item by item. Each item is compared
                // with the driver name or with the vehicle code as text, depending on tipo, so
                // "12, 40" keeps vehicles 12 and 40.
                var subTipos = _filtro.PegarValorCampo("subTipo").Split(',').Select(x => x.Trim()).ToList();
                registros = registros.Where(x => subTipos.Contains(tipo == TIPO_MOTORISTA ? x.motorista : x.codigoveiculo.ToString())).ToList();
            }

            if (!string.IsNullOrEmpty(_filtro.PegarValorCampo("status")))
            {
                var status = _filtro.PegarValorCampo("status").Split(',').Select(x => x.Trim()).ToList();
                // Status uses the same comma-list rule, matched exactly against each row's status.
                registros = registros.Where(x => status.Contains(x.status)).ToList();
            }

            // There is one group per operation and grouping value. Ordering by the grouping value
            // first keeps all operations of a vehicle or driver together. Vehicle codes sort as
            // text, so "100" comes before "25".
            var grupos = registros.GroupBy(x => new { x.codigooperacao, agrupador = tipo == TIPO_MOTORISTA ? x.motorista : x.codigoveiculo.ToString() })
                                  .OrderBy(x => x.Key.agrupador).ThenBy(x => x.Key.codigooperacao).ToList();
            // These are the navigation keys in the same order, written as "operation-grouping
            // value": operation 7 of vehicle 25 is "7-25". GetData reads a chosen one back from
            // operacaoPagina.
            var operacoes = grupos.Select(x => x.Key.codigooperacao + "-" + x.Key.agrupador).ToList();

            var operacaoPagina = _filtro.PegarValorCampo("operacaoPagina");
            // The full list is kept so that page indexes and the last-page flag stay relative to
            // all groups, even when only one is rendered.
            var todosGrupos = grupos;
            // On screen with a key given, only one page is built. "0" picks the first group, "-1"
            // the last, and any other value the group with that exact key; an unknown key yields
            // no page. Exports and requests without a key build every group.
            if (!export && grupos.Count > 0 && !string.IsNullOrEmpty(operacaoPagina))
            {
                if (operacaoPagina.Equals("0"))
                    grupos = grupos.Take(1).ToList();
                else if (operacaoPagina.Equals("-1"))
                    grupos = grupos.Skip(grupos.Count - 1).ToList();
                else
                    grupos = grupos.Where(x => (x.Key.codigooperacao + "-" + x.Key.agrupador).Equals(operacaoPagina)).ToList();
            }

            var paginas = new List<IBaseViewModel>();
            foreach (var grupo in grupos)
            {
                var minutos = grupo.OrderBy(x => x.datahora).ToList();

                // For vehicles the title shows the vehicle name from the first minute, not the
                // code. For drivers the grouping value is already the name.
                var titulo = (tipo == TIPO_MOTORISTA ? "MOTORISTA: " + grupo.Key.agrupador : "VEÍCULO: " + minutos.First().veiculo) + " - OPERAÇÃO: " + grupo.Key.codigooperacao;
                var grid = new Grid.Grid();
                grid.CssClass = "tablePersonalBorda";
                grid.gridName = "Operação " + grupo.Key.codigooperacao;
                // The grid gets the HTML-encoded title, while the page Title keeps it raw;
                // GeneratePDF encodes that one itself.
                grid.gridTitle = HttpUtility.HtmlEncode(titulo);
                grid.addAttributes("width", "100%");
                grid.addHeader(new GridRow(new List<ICell>()
                {
                    new GridTd() { InnerHtml = "Data/Hora", Align = "center" },
                    new GridTd() { InnerHtml = "Veículo", Align = "center" },
                    new GridTd() { InnerHtml = "Motorista", Align = "center" },
                    new GridTd() { InnerHtml = "Velocidade (km/h)", Align = "center" },
                    new GridTd() { InnerHtml = "RPM", Align = "center" },
                    new GridTd() { InnerHtml = "Km", Align = "center" },
                    new GridTd() { InnerHtml = "Faixa Verde", Align = "center" },
                    new GridTd() { InnerHtml = "Excesso", Align = "center" }
                }) { CssClass = "trPersonalBorda1" });

                var cssTr = string.Empty;
                foreach (var minuto in minutos)
                {
                    IRow row = new GridRow() { CssClass = cssTr + " trPersonalBorda1" };
                    row.AddCell(new GridTd() { InnerHtml = minuto.datahora.ToString("dd/MM/yyyy HH:mm"), Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = minuto.veiculo, Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = minuto.motorista, Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = minuto.velocidade.ToString(), Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = minuto.rpm.ToString(), Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = minuto.hodometro.ToString("N3"), Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = minuto.faixaverde == "T" ? "Sim" : "Não", Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = minuto.excesso, Align = "center" });
                    grid.addRow(row);
                    // Toggles the class so rows alternate between plain and gray, starting with
                    // plain.
                    cssTr = string.IsNullOrEmpty(cssTr) ? "trPersonalCinza" : string.Empty;
                }

                // Groups from GroupBy always hold at least one row, so Max, Average and the
                // division below never see an empty set.
                var minutosFaixaVerde = minutos.Count(x => x.faixaverde == "T");
                IRow totais = new GridRow() { CssClass = "trPersonalBorda1" };
                totais.AddCell(new GridTd() { InnerHtml = "TOTAIS: " + minutos.Count + " minuto(s)", ColSpan = 3 });
                totais.AddCell(new GridTd() { InnerHtml = "Máx. " + minutos.Max(x => x.velocidade), Align = "center" });
                totais.AddCell(new GridTd() { InnerHtml = "Média " + minutos.Average(x => x.rpm).ToString("N0"), Align = "center" });
                totais.AddCell(new GridTd() { InnerHtml = minutos.Sum(x => x.hodometro).ToString("N3"), Align = "center" });
                // This is the share of minutes in the green band: 45 of 60 gives 100m * 45 / 60 =
                // 75.00%. The decimal literal keeps the division from truncating to an integer.
                totais.AddCell(new GridTd() { InnerHtml = (100m * minutosFaixaVerde / minutos.Count).ToString("N2") + "%", Align = "center" });
                totais.AddCell(new GridTd() { InnerHtml = minutos.Count(x => !string.IsNullOrEmpty(x.excesso)) + " excesso(s)", Align = "center" });
                grid.addRow(totais);

                JQChart grafico = new JQChart();
                grafico.Type = ChartType.Line;
                grafico.ID = "graph_minuto_" + grupo.Key.codigooperacao + "_" + grupo.Key.agrupador;
                grafico.Title = new ChartTitleSettings { Text = "Velocidade (km/h) e RPM (x100) por minuto" };
                grafico.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = minutos.Select(x => x.datahora.ToString("HH:mm")).ToList() } };
                grafico.YAxis = new List<ChartYAxisSettings> { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "" }, Min = 0 } };
                // rpm / 100 is integer division, so 1850 rpm plots as 18. This keeps both series
                // readable on one axis starting at 0.
                grafico.Series = new List<ChartSeriesSettings>
                {
                    new ChartSeriesSettings { Name = "Velocidade", Data = new List<ChartPoint>().FromCollection(minutos.Select(x => x.velocidade).ToList()) },
                    new ChartSeriesSettings { Name = "RPM (x100)", Data = new List<ChartPoint>().FromCollection(minutos.Select(x => x.rpm / 100).ToList()) }
                };
                // Stays zero unless setTotalWidth ran first; that method stores the given width
                // less 25.
                grafico.Width = totalWidth;
                grafico.Exporting.enabled = false;

                IBaseViewModel pagina = new BaseViewModel(grafico, grid);
                pagina.Title = titulo;
                // The index comes from the full group list, so a single page chosen by key still
                // reports its true position. ultimaPagina is derived from the same list.
                pagina.indexPagina = todosGrupos.IndexOf(grupo);
                pagina.ultimaPagina = pagina.indexPagina == todosGrupos.Count - 1;
                paginas.Add(pagina);
            }

            IBaseViewModel viewModel = new PagesBaseViewModel(paginas);
            // An empty result is never flagged as last.
            viewModel.ultimaPagina = paginas.Count > 0 && paginas.Last().ultimaPagina;
            if (page != null) viewModel.indexPagina = (int)page;
            viewModel.dados.Add("Titulo", "Telemetria Por Minuto");
            // Holds the keys of every group, rendered or not, and goes back with the result.
            viewModel.dados.Add("operacoes", operacoes);
            return viewModel;
        }

        public string GeneratePDF()
        {
            // Export mode skips the operacaoPagina selection, so the PDF holds every group.
            IBaseViewModel data = (IBaseViewModel)GetData(true);
            List<IHtmlString> pages = new List<IHtmlString>();

            // Each page gets its encoded title as an h1 above its grid; the charts are not
            // included.
            foreach (IBaseViewModel pagina in data.getPages())
                pages.Add(new HtmlString("<h1>" + HttpUtility.HtmlEncode(pagina.Title) + "</h1>" + pagina.getGridHtml()));

            PDF pdf = new PDF(pages);
            pdf.setOrientation("landscape");
            pdf.AddCss(@"
.tablePersonalBorda { border-collapse: collapse; width: 100%; }
.tablePersonalBorda td { padding: 4px; font-size: 10px; border: 1px solid black; }
.trPersonalCinza { background-color: #D8D8D8; }
h1 { font-size: 14px; }");
            pdf.setFileName("Telemetria Por Minuto");
            pdf.setHeader("Telemetria Por Minuto");
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        private List<TelemetriaMinutoFirebird> listarTelemetria(DateTime? dataInicio, DateTime? dataFim)
        {
            // Null dates become DBNull.Value, so the procedure receives SQL nulls. The companies
            // go as a single comma-separated string.
            var parametros = new Dictionary<string, object>()
            {
                { "CODIGO_EMPRESA", getEmpresas() },
                { "DATA_INI", dataInicio.HasValue ? (object)dataInicio.Value : DBNull.Value },
                { "DATA_FIM", dataFim.HasValue ? (object)dataFim.Value : DBNull.Value }
            };

            return Util.ExecutarProcedure<TelemetriaMinutoFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "TELEMETRIA_MINUTO_DASHBOARD", parametros);
        }

        private string getEmpresas()
        {
            // Only a filled "empresas" field with the "lista" operator counts, and its JSON list
            // [3,7] becomes "3,7". Otherwise an empty string is sent.
            if (_filtro.CampoContemValor("empresas") && _filtro.PegarTipoFiltro("empresas").Equals("lista"))
                return string.Join(",", JsonConvert.DeserializeObject<List<int>>(_filtro.PegarValorCampo("empresas")));

            return string.Empty;
        }

        /// <summary>
        /// One row of TELEMETRIA_MINUTO_DASHBOARD (Util.ExecutarProcedure reads one column per property)
        /// </summary>
        public class TelemetriaMinutoFirebird
        {
            public int codigoveiculo { get; set; }
            public string veiculo { get; set; }
            public DateTime datahora { get; set; }
            public int codigooperacao { get; set; }
            public string motorista { get; set; }
            public int velocidade { get; set; }
            public int rpm { get; set; }
            public double hodometro { get; set; }
            /// <summary>
            /// "T" marks a minute in the green band; any other value counts as outside it.
            /// </summary>
            public string faixaverde { get; set; }
            /// <summary>
            /// Any non-empty text counts the minute as an excess, and the text is shown as is.
            /// </summary>
            public string excesso { get; set; }
            public string status { get; set; }
        }
    }
}
