/*
 * Builds a monthly productivity table for a dashboard report. GetData reads the month/year, the
 * number of prior months to average and the company list from the shared filter, then loads
 * monthly summaries through FilterResumos. It totals the selected month into fifteen indicator
 * rows, adds each prior month's values into their Media, and divides by the configured month
 * count. The nested helper formats each row and derives the change against the average, its colour
 * class and an arrow image. GenerateExcel and GeneratePDF both render GetData's grid, and
 * GetParams fills the macro sector dropdown.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class IndicadoresProdutividadeMesService : Services
    {
        #region Fields

        /// <summary>
        /// Source of the monthly summary rows read by FilterResumos.
        /// </summary>
        private readonly IRepository<ResumoMensalIndicadoresColeta> _repositorio;
        /// <summary>
        /// Sector repository queried only by GetParams to build the macro sector dropdown.
        /// </summary>
        private readonly IRepository<Contexto.Models.Setores> _setores;
        /// <summary>
        /// Shared filter state. It supplies "mesano", "mediaHistorica", "empresas" and "macros",
        /// and GetData, GeneratePDF, FilterResumos and getEspecificationsSetores all read from it.
        /// </summary>
        private readonly IFiltro  _filtro;

        #endregion
        #region Constructor
        /// <summary>
        /// Leaves all three fields null, while GetData, GetParams and both export methods
        /// dereference them; those methods need an instance built by the other constructor.
        /// </summary>
        public IndicadoresProdutividadeMesService()
        {}

        public IndicadoresProdutividadeMesService(IRepository<ResumoMensalIndicadoresColeta> repo, IRepository<Contexto.Models.Setores> setores, IFiltro filtro)
        {
            _repositorio = repo;
            _setores = setores;
            _filtro = filtro;
        }

        /// <summary>
        /// One row of the indicator table. It holds the selected month's Total and the historical
        /// Media, and derives the formatted cells, the relative change, the arrow image and the
        /// colour class from them.
        /// </summary>
        private class IndicadoresProdutividadeMesAux
        {
            #region Fields

            /// <summary>
            /// Values accepted in Tipo. They pick the number format in GetCodeInnerHtml.
            /// </summary>
            public const string INTEIRO = "int";
            public const string DECIMAL = "decimal";
            public const string PORCENTAGEM = "porcent";

            #endregion
            #region Constructor
            public IndicadoresProdutividadeMesAux(string identificador, string indicador, string tipo, decimal total)
            {
                Identificador = identificador;
                Indicador = indicador;
                Tipo = tipo;
                Total = total;
            }
            #endregion
            #region Properties 
            public decimal Total { get;set; }
            /// <summary>
            /// Starts at zero. ExtrairMediaHistorico adds one value per historical month, and
            /// GetData then divides the sum by the configured month count.
            /// </summary>
            public decimal Media { get;set; }
            /// <summary>
            /// Relative change of Total against Media. For example, Total 110 and Media 100 give
            /// (110 - 100) / 100 = 0.10. A zero Media yields 0, so that row shows 0%, the up arrow
            /// and the yellow class.
            /// </summary>
            private decimal Porcentagem{
                get {
                    if(!Media.Equals(0M))
                        return (Total - Media) / Media;
                    return 0M;
                }
            }
            public string Identificador { get;set; }
            public string Indicador { get;set; }
            public string Tipo { get; set; }
            public string TotalInnerHtml {
                get { 
                    // Formats with the code picked from Tipo, using the current culture. With
                    // "N0", a Total of 12.6 is rounded to 13.
                    return Total.ToString(this.GetCodeInnerHtml());
                }
            }

            public string MediaInnerHtml
            {
                get
                {
                    return Media.ToString(this.GetCodeInnerHtml());
                }
            }

            public string PorcentagemInnerHtml
            {
                get
                {
                    // The "P" format multiplies by 100, so 0.10 is shown as 10 percent with the
                    // culture's decimals and sign.
                    return Porcentagem.ToString("P");
                }
            }

            public string Referencia
            {
                get
                {
                    // Prefixes the base URL read from the app setting keyed by
                    // Util.GetRequisicaoInterna. A change of exactly zero counts as up.
                    return WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + (Porcentagem * 100 >= 0 ? "Themes/images/icon-arrow-up-b-128.png" : "Themes/images/icon-arrow-down-b-128.png");
                }
            }
            /// <summary>
            /// Tipo "porcent" gives "P" and "int" gives "N0". Every other value, including
            /// "decimal", falls through to "N", which uses the culture's default decimals.
            /// </summary>
            private string GetCodeInnerHtml(){
                if (this.Tipo.Equals(PORCENTAGEM))
                    return "P";
                if (this.Tipo.Equals(INTEIRO))
                    return "N0";
                return "N";
            }

            public string Classe
            {
                get
                {
                    // Scales the ratio to percent points; each band includes its lower bound. For
                    // example, 0.07 gives 7 (lightGreen), -0.05 gives -5 (yellow) and -0.12 gives
                    // -12 (red). These bands match the legend written by GeneratePDF.
                    decimal porcentagem = Porcentagem * 100;
                    if (porcentagem >= 10M)
                        return "green";
                    if (porcentagem >= 5M && porcentagem < 10M)
                        return "lightGreen";
                    if (porcentagem >= -5M && porcentagem < 5M)
                        return "yellow";
                    if (porcentagem >= -10M && porcentagem < -5M)
                        return "lightRed";
                    return "red";
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// With export true, the header row and the arrow column are left out, so each row has four
        /// cells instead of five. GenerateExcel relies on this.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            decimal toneladasTotais;
            decimal kgTotais;
            decimal kmProdutivoTotal;
            decimal kmTotal ;
            decimal kmImprodutivoTotal ;
            decimal viagensTotal ;
            decimal socorrosTotal ;
            decimal velocidadeMediaProdutiva;
            decimal velocidadeMediaImprodutiva;

            // mediaHistorica is a month count kept as a string. It is converted twice: once to
            // build the earliest date, once to divide the averages.
            var mediaHistorica = _filtro.PegarValorCampo("mediaHistorica");
            var mesano = _filtro.PegarValorCampo("mesano");
            var empresas = JsonConvert.DeserializeObject<List<int>>(_filtro.PegarValorCampo("empresas"));

            // mesano is split on '/' into month then year. A value without a '/' part makes the
            // index [1] read throw.
            var mes_ano = mesano.Split('/');
            var mesSelecionado = Convert.ToInt32(mes_ano[0]);
            var anoSelecionado = Convert.ToInt32(mes_ano[1]);

            var dataSelecionada = new DateTime(anoSelecionado, mesSelecionado, 1);
            // The first day of the earliest month in the history window. For example, with
            // mediaHistorica 3 and March selected, this is December of the previous year.
            var dataMediaMinima = dataSelecionada.AddMonths(-Convert.ToInt32(mediaHistorica));

            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.gridName = "Indicadores";
            
            #region Header

            // Both header cells span two rows. The five columns match the five cells each row gets
            // when export is false.
            if (!export){
                IRow headerRow = new GridRow();

                headerRow.AddCell(new GridTh { InnerHtml = "Indicadores", RowSpan = 2, Align = "left" });
                headerRow.AddCell(new GridTh { InnerHtml = "Total", RowSpan = 2 });
                headerRow.AddCell(new GridTh { InnerHtml = "Média Histórica (" + mediaHistorica + " meses anteriores)", RowSpan = 2 });
                headerRow.AddCell(new GridTh { InnerHtml = "Indicador de Referência", RowSpan = 2, width = "95px" });
                headerRow.AddCell(new GridTh { InnerHtml = "% do Total em Relação a Média Histórica", RowSpan = 2, width = "175px" });

                grid.addHeader(headerRow);
            }
            #endregion

            // FilterResumos returns the selected month plus the history window; the company filter
            // then runs in memory. The result is a deferred query, so it is enumerated again at
            // each of the two uses below.
            var resumosMensais = FilterResumos(dataSelecionada, dataMediaMinima)
                .Where(x => empresas.Contains(x.codigoempresa));

            
            // Only the selected month's rows feed the Total column.
            var resumoMensalIndicadoresColeta = resumosMensais.Where(x => x.mes == mesSelecionado && x.ano == anoSelecionado).ToList();
            var tempoProdutivoTotal = new TimeSpan();
            var tempoImpordutivoTotal = new TimeSpan();
            var tempoTotal = new TimeSpan();
            var tempoTotalParada = new TimeSpan();
            toneladasTotais = 0;
            kgTotais = 0;
            kmProdutivoTotal = 0;
            velocidadeMediaProdutiva = 0;
            velocidadeMediaImprodutiva = 0;
            var quantidadeSetoresVelocidadeMediaProdutiva = 0;
            var quantidadeSetoresVelocidadeMediaImprodutiva = 0;
            kmTotal = 0;
            kmImprodutivoTotal = 0;
            viagensTotal = 0;
            socorrosTotal = 0;


            // Adds absolute values so a negative stored figure counts as positive. The two
            // average-speed fields are summed as stored and divided later by their sector counts.
            // Time fields are seconds converted to TimeSpan.
            foreach (var resumo in resumoMensalIndicadoresColeta)
            {
                toneladasTotais += Math.Abs(resumo.producao_total);
                kgTotais += Math.Abs(resumo.producao_total);
                tempoProdutivoTotal += TimeSpan.FromSeconds(Math.Abs(resumo.tempo_produtivo_total));
                tempoImpordutivoTotal += TimeSpan.FromSeconds(Math.Abs(resumo.tempo_improdutivo_total));
                tempoTotal += TimeSpan.FromSeconds(Math.Abs(resumo.tempo_total));
                kmProdutivoTotal += Math.Abs(resumo.km_produtivo_total);
                kmTotal += Math.Abs(resumo.km_total);
                kmImprodutivoTotal += Math.Abs(resumo.km_improdutivo_total);
                viagensTotal += Math.Abs(resumo.quantidade_total_viagens);
                velocidadeMediaProdutiva += resumo.velocidade_media_produtiva;
                velocidadeMediaImprodutiva += resumo.velocidade_media_improdutiva;
                quantidadeSetoresVelocidadeMediaProdutiva += Math.Abs(resumo.quantidade_setores_velocidade_media_produtiva);
                quantidadeSetoresVelocidadeMediaImprodutiva += Math.Abs(resumo.quantidade_setores_velocidade_media_improdutiva);
                socorrosTotal += Math.Abs(resumo.quantidade_total_socorros);
                tempoTotalParada += TimeSpan.FromSeconds(Math.Abs(resumo.tempo_total_paradas));
                
            }
            // Each identifier must be unique and must match the keys used in
            // ExtrairMediaHistorico, because GetIndicador finds rows by it. Hours pass through
            // Convert.ToInt32, which rounds half to even. CalcPercentage here is a guarded
            // division: CM with 120 tons over 40 trips is 3.
            var indicadores = new List<IndicadoresProdutividadeMesAux>()
                        {
                            new IndicadoresProdutividadeMesAux("PT", "Produção Total (ton)","int", toneladasTotais),//PT
                            new IndicadoresProdutividadeMesAux("TPT", "Tempo Produtivo Total (horas)","int", Convert.ToInt32(tempoProdutivoTotal.TotalHours)), //TPT
                            new IndicadoresProdutividadeMesAux("TIT", "Tempo Improdutivo Total (horas)","int", Convert.ToInt32(tempoImpordutivoTotal.TotalHours)), //TIT
                            new IndicadoresProdutividadeMesAux("KPT", "KM Produtiva Total","int", kmProdutivoTotal), //KPT
                            new IndicadoresProdutividadeMesAux("KIT", "KM Improdutiva Total","int", kmImprodutivoTotal),//KIT    
                            new IndicadoresProdutividadeMesAux("QTV", "Quantidade Total de Viagens","int", viagensTotal), //QTV
                            new IndicadoresProdutividadeMesAux("CM", "Carga Média (ton/viagem)","decimal", CalcPercentage(toneladasTotais,viagensTotal)), //CM                        
                            new IndicadoresProdutividadeMesAux("VMP", "Velocidade Média Produtiva (km/h)","decimal",CalcPercentage(velocidadeMediaProdutiva,quantidadeSetoresVelocidadeMediaProdutiva)), //VMP 
                            new IndicadoresProdutividadeMesAux("VMI", "Velocidade Média Improdutiva (km/h)","decimal",CalcPercentage(velocidadeMediaImprodutiva,quantidadeSetoresVelocidadeMediaImprodutiva)), //VMI                                
                            new IndicadoresProdutividadeMesAux("KK", "Toneladas/KM","decimal", CalcPercentage(kgTotais,kmTotal)),
                            new IndicadoresProdutividadeMesAux("KH", "Toneladas/H","decimal", CalcPercentage(kgTotais,(decimal)tempoTotal.TotalHours)), //KH
                            new IndicadoresProdutividadeMesAux("QTSR", "Quantidade Total de Socorros Registrados","int", socorrosTotal),  //QTSR                               
                            new IndicadoresProdutividadeMesAux("TPTT", "Tempo Produtivo/Tempo Total","porcent",CalcPercentage((decimal)tempoProdutivoTotal.TotalHours,(decimal)tempoTotal.TotalHours)), //% TPTT
                            new IndicadoresProdutividadeMesAux("KPKT", "KM Produtivo/KM Total","porcent",CalcPercentage(kmProdutivoTotal,kmTotal)),//% KPKT                
                            new IndicadoresProdutividadeMesAux("TPA", "Tempo Paradas/Tempo Total","porcent",CalcPercentage((decimal)tempoTotalParada.TotalSeconds,(decimal)tempoTotal.TotalSeconds))                        
                            
                        };

            // Keeps months at or after dataMediaMinima and strictly before the selected month. For
            // example, mediaHistorica 3 with March selected keeps December, January and February.
            var mediaHistorico = resumosMensais.Where(x =>
            {
                DateTime data = new DateTime(x.ano, x.mes, 1);

                return (data >= dataMediaMinima) && (data < dataSelecionada);
            }).ToList();

            // Grouping by month lets each month's ratios (CM, VMP, KK and so on) be computed from
            // that month's own totals before being summed into Media. This averages the monthly
            // ratios rather than pooling all months.
            mediaHistorico.GroupBy(x => new { x.ano, x.mes }).ToList().ForEach(group =>
            {
                // Reuses the outer totals. That is safe only because the selected month's values
                // are already stored in indicadores. Seconds are summed as int here and turned
                // into TimeSpan at the call below.
                var tempoProdutivoTotalLoop = 0;
                var tempoImpordutivoTotalLoop = 0;
                var tempoTotalLoop = 0;
                var tempoTotalParadaLoop = 0;
                toneladasTotais = 0;
                kgTotais = 0;
                kmProdutivoTotal = 0;
                kmTotal = 0;
                kmImprodutivoTotal = 0;
                viagensTotal = 0;
                socorrosTotal = 0;
                velocidadeMediaProdutiva = 0;
                velocidadeMediaImprodutiva = 0;
                quantidadeSetoresVelocidadeMediaProdutiva = 0;
                quantidadeSetoresVelocidadeMediaImprodutiva = 0;

                foreach (var resumo in group.ToList())
                {
                    toneladasTotais += Math.Abs(resumo.producao_total);
                    kgTotais += Math.Abs(resumo.producao_total);
                    tempoProdutivoTotalLoop += Math.Abs(resumo.tempo_produtivo_total);
                    tempoImpordutivoTotalLoop += Math.Abs(resumo.tempo_improdutivo_total);
                    tempoTotalLoop += Math.Abs(resumo.tempo_total);
                    kmProdutivoTotal += Math.Abs(resumo.km_produtivo_total);
                    kmTotal += Math.Abs(resumo.km_total);
                    kmImprodutivoTotal += Math.Abs(resumo.km_improdutivo_total);
                    viagensTotal += Math.Abs(resumo.quantidade_total_viagens);
                    socorrosTotal += Math.Abs(resumo.quantidade_total_socorros);
                    tempoTotalParadaLoop += Math.Abs(resumo.tempo_total_paradas);
                    velocidadeMediaProdutiva += Math.Abs(resumo.velocidade_media_produtiva);
                    velocidadeMediaImprodutiva += Math.Abs(resumo.velocidade_media_improdutiva);
                    quantidadeSetoresVelocidadeMediaProdutiva += Math.Abs(resumo.quantidade_setores_velocidade_media_produtiva);
                    quantidadeSetoresVelocidadeMediaImprodutiva += Math.Abs(resumo.quantidade_setores_velocidade_media_improdutiva);
                    
                }

                // Arguments are positional and must keep this order to line up with
                // ExtrairMediaHistorico's parameters.
                ExtrairMediaHistorico(indicadores, toneladasTotais, kgTotais, TimeSpan.FromSeconds(tempoProdutivoTotalLoop), TimeSpan.FromSeconds(tempoImpordutivoTotalLoop), TimeSpan.FromSeconds(tempoTotalLoop), kmProdutivoTotal, kmTotal,kmImprodutivoTotal ,viagensTotal, socorrosTotal, tempoTotalParadaLoop, velocidadeMediaProdutiva, velocidadeMediaImprodutiva, quantidadeSetoresVelocidadeMediaProdutiva, quantidadeSetoresVelocidadeMediaImprodutiva);
            });

            indicadores.ForEach(indicador =>
            {
                // Divides by the configured month count, not by the number of months found, so a
                // month with no rows counts as zero. For example, 3 months configured with only PT
                // 100 and 200 present gives a Media of 100.
                indicador.Media /= int.Parse(mediaHistorica);
            });

            // Empty for the first row, then alternated at the end of each pass, so every second
            // row gets the grey class.
            var style = "";

            foreach (var item in indicadores)
            {
                var headerLine = new Dashboard.Dominio.Components.Grid.GridRow();

                headerLine.CssClass = style;

                headerLine.AddCell(new Dashboard.Dominio.Components.Grid.GridTd { InnerHtml = item.Indicador });
                headerLine.AddCell(new Dashboard.Dominio.Components.Grid.GridTd { InnerHtml = item.TotalInnerHtml, Align = "center" });
                headerLine.AddCell(new Dashboard.Dominio.Components.Grid.GridTd { InnerHtml = item.MediaInnerHtml, Align = "center" });
                if (!export)
                {
                    // The arrow column is present only outside export, matching the header built
                    // above. useHtml marks the cell content as markup.
                    headerLine.AddCell(new Dashboard.Dominio.Components.Grid.GridTd { InnerHtml = "<img src='" + item.Referencia + "' style='width:15px;' />", useHtml = true, CssClass = "textCenter" });
                }
                // Class comes from Classe, so the PDF styles .green, .lightGreen, .yellow,
                // .lightRed and .red colour this cell.
                headerLine.AddCell(new Dashboard.Dominio.Components.Grid.GridTd { InnerHtml = item.PorcentagemInnerHtml, Align = "center", CssClass = item.Classe });

                grid.addRow(headerLine);

                style = string.IsNullOrEmpty(style) ? "trPersonalCinza" : string.Empty;
            }

            // The grid goes into the view model, and the title is added to its dados dictionary
            // for the view.
            var model = new BaseViewModel(grid);

            model.dados.Add("Titulo", "Indicadores de Produtividade no Mês");

            return model;
        }

        /// <summary>
        /// Adds one historical month's values to each row's Media, using the same formulas as the
        /// Total list in GetData. Any change to one must be made in the other, or Total and Media
        /// stop being comparable. GetData divides the sums afterwards.
        /// </summary>
        private void ExtrairMediaHistorico(List<IndicadoresProdutividadeMesAux> indicadores, decimal toneladasTotais, decimal kgTotais, TimeSpan tempoProdutivoTotal, TimeSpan tempoImpordutivoTotal, TimeSpan tempoTotal, decimal kmProdutivoTotal, decimal kmTotal, decimal kmImprodutivoTotal, decimal viagensTotal, decimal socorrosTotal, int tempoParadaTotal, decimal velocidadeMediaProdutiva, decimal velocidadeMediaImprodutiva, int quantidadeSetoresVelocidadeMediaProdutiva, int quantidadeSetoresVelocidadeMediaImprodutiva)
        {
            GetIndicador(indicadores, "PT").Media += toneladasTotais; //PT
            GetIndicador(indicadores, "TPT").Media += Convert.ToInt32(tempoProdutivoTotal.TotalHours); //TPT
            GetIndicador(indicadores, "TIT").Media += Convert.ToInt32(tempoImpordutivoTotal.TotalHours); //TIT          
            GetIndicador(indicadores, "KPT").Media += kmProdutivoTotal; //KPT
            GetIndicador(indicadores, "KIT").Media += kmImprodutivoTotal;                 
            GetIndicador(indicadores, "QTV").Media += viagensTotal; //QTV
            GetIndicador(indicadores, "CM").Media += CalcPercentage(toneladasTotais, viagensTotal); //CM
            GetIndicador(indicadores, "VMP").Media += CalcPercentage(velocidadeMediaProdutiva, quantidadeSetoresVelocidadeMediaProdutiva); //VMP
            GetIndicador(indicadores, "VMI").Media += CalcPercentage(velocidadeMediaImprodutiva, quantidadeSetoresVelocidadeMediaImprodutiva); //VMI
            GetIndicador(indicadores, "KK").Media += CalcPercentage(kgTotais, kmTotal);
            GetIndicador(indicadores, "KH").Media += CalcPercentage(kgTotais, (decimal)tempoTotal.TotalHours);//KH
            GetIndicador(indicadores, "QTSR").Media += socorrosTotal;//QTSR
            GetIndicador(indicadores, "TPTT").Media += CalcPercentage((decimal)tempoProdutivoTotal.TotalHours, (decimal)tempoTotal.TotalHours);//TPTT
            GetIndicador(indicadores, "KPKT").Media += CalcPercentage(kmProdutivoTotal, kmTotal);
            // Stopped time is already in seconds here, so it is divided by total seconds, as in
            // the Total calculation.
            GetIndicador(indicadores, "TPA").Media += CalcPercentage(tempoParadaTotal, (decimal)tempoTotal.TotalSeconds);
            
        }

        /// <summary>
        /// First throws InvalidOperationException when no row has the identifier, so every key used
        /// by ExtrairMediaHistorico must exist in the list.
        /// </summary>
        private static IndicadoresProdutividadeMesAux GetIndicador(List<IndicadoresProdutividadeMesAux> indicadores, string identificador)
        {
           return indicadores.First(i => i.Identificador.Equals(identificador));
        }

        /// <summary>
        /// Plain division of total by the second argument, returning 0 when the divisor is zero.
        /// For example, 50 over 0 gives 0, and 50 over 200 gives 0.25.
        /// </summary>
        private decimal CalcPercentage(decimal total, decimal repetitionTotal)
        {
            if (!repetitionTotal.Equals(0))
                return total / repetitionTotal;
            return 0M;
        }

        
        #region Dropdown
        /// <summary>
        /// Lists macro sectors for the dropdown. Sectors are restricted by
        /// getEspecificationsSetores, and both text and value are macro_setor.
        /// </summary>
        public IViewModel GetParams()
        {
            IBaseViewModel model = new BaseViewModel();
            
            // The projection is passed as an expression so the repository can apply it inside the
            // query.
            Expression<Func<Setores, SelectListItem>> select = s => new SelectListItem { Text = s.macro_setor, Value = s.macro_setor };
            var macros = this._setores.Find<SelectListItem>(this.getEspecificationsSetores(), select);
        
            model.dados.Add("Macros", macros);

            return model;
        }

        /// <summary>
        /// Calls GetData with export true, so the sheet has no header row and no image column. The
        /// cast assumes GetData returns a BaseViewModel, which it does.
        /// </summary>
        public string GenerateExcel()
        {
            IViewModel model = this.GetData(true);
            Excel excel = new Excel((IBaseViewModel)model, "IndicadoresProdutividadeMes", "", true);
            excel.GenerateExcel();

            return excel.GetUrlPath();;
        }

        /// <summary>
        /// Uses the full grid, including the arrow column, and prefixes it with a header block
        /// showing the month/year, the selected macros and the colour legend.
        /// </summary>
        public string GeneratePDF()
        {
            var path = string.Empty;
            IBaseViewModel model = (IBaseViewModel)GetData(false);

            var htmlList = new List<IHtmlString>();

            // Each comma-separated macro is lowercased and then title-cased for display, so "ZONA
            // NORTE" becomes "Zona Norte".
            var macros = _filtro.PegarValorCampo("macros");
            var macrosList = new List<string>();

            foreach (var macro in macros.Split(','))
            {
                macrosList.Add(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(macro.ToLower()));
            }

            macros = string.Join(", ", macrosList);

            // The filter values are HTML-encoded before being concatenated into markup. The
            // legend's ranges and class names repeat the bands in Classe, so both must change
            // together.
            var htmlString = new HtmlString("<table class='tabHeader'><tr><td class='tdFirst'><div>Mês/ano: <b>" + HttpUtility.HtmlEncode(_filtro.PegarValorCampo("mesano")) + "</b></div>"+
                                "<div class='divMacos'>Macro(s): " + HttpUtility.HtmlEncode(macros) + "</div></td><td class='tdSecound'>"+
                                "<table class='tablePersonalBorda tableLegend'>\r\n" +
                                "        <tr>\r\n" +
                                "            <td colspan='2' class='tableLegendTitle'>Legenda</td>\r\n" +
                                "        </tr>\r\n" +
                                "        <tr>\r\n" +
                                "            <td>Melhora</td>\r\n" +
                                "            <td class='green'>+10%</td>\r\n" +
                                "        </tr>\r\n" +
                                "        <tr>\r\n" +
                                "            <td>Pequena melhora</td>\r\n" +
                                "            <td class='lightGreen'>5% &agrave; 10%</td>\r\n" +
                                "        </tr>\r\n" +
                                "        <tr>\r\n" +
                                "            <td>Est&aacute;vel</td>\r\n" +
                                "            <td class='yellow'>-5% &agrave; 5%</td>\r\n" +
                                "        </tr>\r\n" +
                                "        <tr>\r\n" +
                                "            <td>Pouco abaixo</td>\r\n" +
                                "            <td class='lightRed'>-10% &agrave; -5%</td>\r\n" +
                                "        </tr>\r\n" +
                                "        <tr>\r\n" +
                                "            <td>abaixo</td>\r\n" +
                                "            <td class='red'>-10%</td>\r\n" +
                                "        </tr>\r\n" +
                                "    </table>"+
                                "</td></tr></table>" + model.getGridHtml());
            htmlList.Add(htmlString);
            // The PDF is built from the single HTML block that combines the header, legend and
            // grid.
            PDF pdf = new PDF(htmlList);

            pdf.setFileName("IndicadoresProdutividadeMes");
            pdf.setHeader("Indicadores de Produtividade no Mês");
            // These class names must match the ones set in code: tablePersonalBorda and
            // trPersonalCinza on the grid, textCenter on the arrow cell, and the five colour
            // classes returned by Classe.
            pdf.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .divMacos {
                            font-size: 12px;
                        }

                        .tabHeader {
                            width:106%;
                        }

                        .tdFirst {
                            width:75%;
                            text-align: center;
                            font-size: 30px;
                        }

                        .tdSecound {
                            width: 25%;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                            width:100%;
                            font-family:arial;
                            font-size:12px;
                        }

                        thead tr {
                            border: 1px solid black;
                            background-color: #464949;
                            text-align:center;
                            color: #ffffff;
                        }

                        .tdData {
                            width: 79px;
                        }
                        .tablePersonalBorda tr {
                            height:20px;
                        }
                        .tableLegend {
                            margin-top: 15px;
                            margin-bottom: 15px;
                            width: 220px;
                        }

                        .tableLegend td {
                            border: 1px solid black;
                        }

                        .tableLegend .tableLegendTitle {
                            text-align: center;
                            background-color: #464949;
                            color: #ffffff;
                        }

                        .green {
                            text-align: center;
                            background-color: #a3d06d;
                            font-weight: bold;
                            color: #000000;
                        }

                        .lightGreen {
                            text-align: center;
                            background-color: #bce888;
                            font-weight: bold;
                            color: #000000;
                        }

                        .yellow {
                            text-align: center;
                            background-color: #f6f68b;
                            font-weight: bold;
                            color: #000000;
                        }

                        .lightRed {
                            text-align: center;
                            background-color: #fea199;
                            font-weight: bold;
                            color: #000000;
                        }

                        .red {
                            text-align: center;
                            background-color: #ff675b;
                            font-weight: bold;
                            color: #000000;
                        }

                        .textCenter {
                            text-align:center;
                        }");

            // Landscape is set before GeneratePdf because the settings apply when the file is
            // produced.
            pdf.setOrientation("landscape");

            pdf.GeneratePdf();
            // The URL is read only after GeneratePdf has run.
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Always requires a non-null sector code. The company restriction is added only when the
        /// "empresas" field has a value, its filter type is "lista" and the decoded list is
        /// non-empty.
        /// </summary>
        private IEspecificacao<Contexto.Models.Setores> getEspecificationsSetores()
        {
            IEspecificacao<Contexto.Models.Setores> specEmpresa = EspecificacaoSetores.CodigoNotNull();

            if (this._filtro.CampoContemValor("empresas"))
            {
                var tipo = this._filtro.PegarTipoFiltro("empresas");
                var valor = this._filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    List<int> empresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (empresas.Count > 0)
                        specEmpresa = specEmpresa.And(EspecificacaoSetores.ListaEmpresas(empresas));
                }
            }

            return specEmpresa;
        }


        #endregion

        public JsonResult GetFilter()
        {
            throw new NotImplementedException();
        }

        public void setTotalWidth(int width)
        {
        }

        public void setGraphID(string id)
        {
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// dateTo is the selected month and dateFrom is the earliest history month. The rows keep
        /// the ones with a macro sector, optionally narrowed by the macro and month/year filters,
        /// and the list is materialised before return.
        /// </summary>
        private List<ResumoMensalIndicadoresColeta> FilterResumos(DateTime dateTo, DateTime dateFrom)
        {
            IQueryable<ResumoMensalIndicadoresColeta> valores =
                _repositorio.List().Where(x => x.macro_setor != null);


            // Compares against the trimmed, lowercased macro_setor, so filter values must already
            // be lowercase to match. The restriction applies only when the macro filter type is
            // "selecionar".
            if (_filtro.CampoContemValor("macros"))
            {
                var tipoFiltroMacro = _filtro.PegarTipoFiltro("macros");
                var macro =
                    _filtro.PegarValorCampo("macros").Split(',').ToList();
                if (tipoFiltroMacro.Equals("selecionar"))
                    valores = valores.Where(x => macro.Contains(x.macro_setor.Trim().ToLower()));
            }

            if (_filtro.CampoContemValor("mesano"))
            {
                var tipoFiltroMesAno = _filtro.PegarTipoFiltro("mesano");

                if (tipoFiltroMesAno.Equals("igual"))
                {
                    // When the window crosses a year boundary, a month range alone cannot express
                    // it. The query is narrowed by year first, and exact month dates are then
                    // checked in memory.
                    if (dateTo.Year != dateFrom.Year)
                    {
                        var dateToYear = dateTo.Year;
                        var dateToFrom = dateFrom.Year;

                        return valores.Where(x => x.ano <= dateToYear && x.ano >= dateToFrom).ToList().Where(x =>
                        {

                            DateTime data = new DateTime(x.ano, x.mes, 1);

                            return (data <= dateTo && data >= dateFrom);
                        }).ToList();
                    }

                    // Within one year, the range is a plain month interval. For example, June with
                    // 3 history months keeps March through June.
                    valores = valores.Where(x => x.mes <= dateTo.Month && x.ano <= dateTo.Year && x.mes >= dateFrom.Month && x.ano >= dateFrom.Year);
                }
              
            }

            // With no "mesano" value, or a filter type other than "igual", every row passing the
            // earlier filters is returned. GetData still narrows these by date afterwards.
            return valores.ToList<ResumoMensalIndicadoresColeta>();
        }
    }
}
