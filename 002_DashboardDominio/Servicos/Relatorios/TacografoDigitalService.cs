/*
 * Builds a "Tacografo Digital" speed line chart for one vehicle over at most one day, and
 * describes the filters the screen offers for it. GetFilter declares a "data" date-time range and
 * a "veiculo" selection whose list can be limited by company. GetData reads those same fields from
 * the shared filtro, validates them, queries the tracking history in the range and reduces the
 * speeds to at most 500 points per series. setGraphID and setTotalWidth should run before GetData,
 * because the chart ID and width come from the fields they set.
 */
using Dapper;
using Dashboard.Contexto;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using FirebirdSql.Data.FirebirdClient;
using ExcelLibrary.SpreadSheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using System.Web.Mvc;
using System.Dynamic;
using System.Data.SqlClient;
using Trirand.Web.Mvc;
using System.Xml.Serialization;
using System.Data.Entity;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TacografoDigitalService : Interfaces.Services
    {
        private DbContext context;
        private IFiltro filtro = null;

        /// <summary>
        /// Chart width already reduced by setTotalWidth; stays 0 if that setter is never called.
        /// </summary>
        private int totalWidth { get; set; }
        private string graphID { get; set; }

        public TacografoDigitalService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always returns a view model with "Titulo" and "Erro"; the chart is only filled when both
        /// filters are present and no validation message was produced.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            JQChart chart = new JQChart();
            List<string> categories = new List<string>();
            List<ChartSeriesSettings> series = new List<ChartSeriesSettings>();

            chart.ID = "tacografoDigital" + graphID;
            List<int> codigoVeiculosPesquisa = new List<int>();
            bool hasVehicle = filtro.CampoContemValor("veiculo");
            bool hasData = filtro.CampoContemValor("data");
            DateTime de = DateTime.Now;
            DateTime ate = DateTime.Now;
            string valuesVehicle = "";
            string erro = "";

            if (hasVehicle)
            {
                valuesVehicle = filtro.PegarValorCampo("veiculo");
                // Several comma-separated codes mean several vehicles, which this chart rejects.
                string[] codigosV = valuesVehicle.Split(',');
                if (codigosV.Length > 1)
                {
                    erro = "Você deve selecionar apenas um Veiculo!!!";
                }
            }
            if (hasData)
            {
                // Expects day/month/year followed by a space and a time; without the space,
                // dtHr[1] throws.
                string[] dtHr = filtro.PegarValorCampo("data").Split(' ');
                string data = dtHr[0];
                string time = dtHr[1];
                string[] datetime = data.Split('/');
                // Reorders the date parts to year-month-day before conversion, so the conversion
                // does not depend on the culture's day/month order.
                de = Convert.ToDateTime(datetime[2] + "-" + datetime[1] + "-" + datetime[0] + " " + time);
                dtHr = filtro.PegarValor2Campo("data").Split(' ');
                data = dtHr[0];
                time = dtHr[1];
                datetime = data.Split('/');
                ate = Convert.ToDateTime(datetime[2] + "-" + datetime[1] + "-" + datetime[0] + " " + time);
                TimeSpan span = ate - de;
                // 1440 minutes is 24 hours; a range of exactly one day is accepted. This message
                // replaces any vehicle message set above.
                if (span.TotalMinutes > 1440)
                {
                    erro = "Você deve selecionar no maximo 1 dia de intervalo para Tacografo Digital!!!";
                }
            }

            if (hasData && hasVehicle && string.IsNullOrEmpty(erro))
            {
                foreach (string valor in valuesVehicle.Split(','))
                {
                    int valorbanco = 0;
                    // A code that does not parse is searched as vehicle 0 rather than skipped.
                    int.TryParse(valor, out valorbanco);
                    codigoVeiculosPesquisa.Add(valorbanco);
                }

                foreach (int r in codigoVeiculosPesquisa)
                {
                    // The range includes its start and excludes its end. Rows are ordered by
                    // history CODIGO, not by DATAHORA, and || is Firebird string concatenation.
                    List<Historico> lista = context.Database.SqlQuery<Historico>("SELECT DATAHORA, VELOCIDADE, CODIGOVEICULO, v.IDENTIFICADOR || ' - ' || v.DESCRICAO DESCRICAOVEICULO FROM RASTREAMENTO_HISTORICO rh" +
                                                                                " JOIN VEICULOS v ON v.CODIGO = rh.CODIGOVEICULO" +
                                                                                " WHERE rh.CODIGOVEICULO = @CODIGOVEICULO AND rh.DATAHORA >= @DATAHORA AND rh.DATAHORA < @DATAHORAFIM" +
                                                                                " ORDER BY rh.CODIGO",
                                                                                new FbParameter("@CODIGOVEICULO", r),
                                                                                new FbParameter("@DATAHORA", de),
                                                                                new FbParameter("@DATAHORAFIM", ate)).ToList();

                    // Bucket size chosen so the series has at most 500 points. For example, 1200
                    // rows give 1200/500+1 = 3, so 400 buckets of three rows; 499 rows give 1, so
                    // every row is its own point.
                    int registrosParaTraz = lista.Count / 500 + 1;
                    bool notNull = false;
                    int registrosMudar = 1;
                    int velocidadeMax = 0;
                    List<int> velocidadesMax = new List<int>();
                    string descricao = "";
                    DateTime datamax = DateTime.Now;
                    // Each bucket keeps its highest speed and the time of the first row that
                    // reached it. A bucket is flushed when the row after its last one arrives, and
                    // registrosMudar == 1 makes that row seed the new maximum.
                    foreach (Historico h in lista)
                    {
                        // The vehicle description is taken from the first row only.
                        if (!notNull)
                        {
                            descricao = h.DescricaoVeiculo;
                        }
                        if (registrosMudar > registrosParaTraz)
                        {
                            velocidadesMax.Add(velocidadeMax);
                            // categories lives outside the vehicle loop, so every series appends
                            // its labels to the same axis list.
                            categories.Add(datamax.ToString("HH:mm:ss"));

                            registrosMudar = 1;
                            velocidadeMax = 0;
                        }
                        if (h.Velocidade > velocidadeMax || registrosMudar == 1)
                        {
                            velocidadeMax = h.Velocidade;
                            datamax = h.DataHora;
                        }
                        registrosMudar++;
                        notNull = true;
                    }
                    // Flushes the last, possibly partial bucket. With no rows, this adds a single
                    // 0 speed stamped with the current time, under an empty name.
                    velocidadesMax.Add(velocidadeMax);
                    categories.Add(datamax.ToString("HH:mm:ss"));
                    series.Add(new ChartSeriesSettings
                    {
                        Name = descricao,
                        Data = new List<ChartPoint>().FromCollection(velocidadesMax)
                    });
                }
                chart.XAxis = new List<ChartXAxisSettings>
                {
                    new ChartXAxisSettings
                    {
                        Categories = categories
                    }
                };
                chart.YAxis = new List<ChartYAxisSettings>
                {
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings { Text = "Velocidade"},
                        Min = 0,
                        TickInterval = 5
                    }
                };
                chart.Title = new ChartTitleSettings { Text = "Tacografo Digital" };
                chart.Series = series;
                // Client-side Highcharts function: the tooltip shows the series name, the time
                // label and the speed rounded to whole numbers.
                chart.ToolTip = new ChartToolTipSettings
                {
                    Formatter =
              "function() {" +
              "return this.series.name + '<br/>' + this.x + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}"
                };
                chart.Width = totalWidth;
                chart.Type = ChartType.Line;
                chart.ClassName = "graphTacografoDigital";
            }
            IViewModel ViewModel = new BaseViewModel(chart);

            ViewModel.dados.Add("Titulo", "Tacografo Digital");

            ViewModel.dados.Add("Erro", erro);

            return ViewModel;
        }

        public JsonResult GetFilter()
        {
            // The filter definitions returned here use the same field names, "data" and "veiculo",
            // that GetData reads.
            IFiltroJson ret = new FiltroJson();

            string filtroEmpresas = "";
            if (filtro.CampoContemValor("empresas"))
            {
                // "empresas" holds a JSON array of strings; entries that are not integers are
                // dropped. Only the parsed integers are joined into the SQL text.
                List<string> codigosEmpresa = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
                List<int> codigosEmpresaValidos = new List<int>();
                foreach (string codigo in codigosEmpresa)
                {
                    int valorCodigo;
                    if (int.TryParse(codigo, out valorCodigo)) codigosEmpresaValidos.Add(valorCodigo);
                }
                // If no entry parses, the vehicle list is not limited by company.
                if (codigosEmpresaValidos.Count > 0) filtroEmpresas = " and CODIGOEMPRESA in (" + string.Join(",", codigosEmpresaValidos) + ")";
            }

            ret.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Período Tacografo",
                TIPO = "datahora",
                OPERADORES = "entre"
            });
            ret.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "veiculo",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "numero",
                FILTRAR = "SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) AS DESCRICAO FROM veiculos WHERE APAGADO = 'F' " + filtroEmpresas + " ORDER BY CODIGO",
                OPERADORES = "selecionar"
            });
            return ret.GetJson();
        }

        public void setGraphID(string id)
        {
            this.graphID = id;
        }

        public void setTotalWidth(int width)
        {
            // Leaves 25 pixels of the given width outside the chart.
            this.totalWidth = width - 25;
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Row shape for the history query; its properties correspond to the query's selected columns
    /// and the DESCRICAOVEICULO alias.
    /// </summary>
    class Historico
    {
        public DateTime DataHora { get; set; }
        public int Velocidade { get; set; }
        public int CodigoVeiculo { get; set; }
        public string DescricaoVeiculo { get; set; }
    }
}
