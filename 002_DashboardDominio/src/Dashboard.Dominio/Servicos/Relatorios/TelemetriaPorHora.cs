/*
 * Builds the per-hour telemetry report and its exports. GetData reads the "tipo_relatorio" filter
 * field and hands off to the analytic, synthetic or ranking builder. GetParams fills the option
 * lists for the report form and queries vehicles seen in the last hour. GenerateExcel and
 * GeneratePDF both call GetData(true) and render the returned pages; for analytic and synthetic
 * pages, the PDF HTML comes from getHtmlTelemetria. The shared _filtro is read by GetData and by
 * the two specification builders, and GetParams writes a "data" filter into it before querying.
 * The pontos and agrupado fields choose titles and whether alarms are grouped by operation.
 */
using Dashboard.Contexto;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using FirebirdSql.Data.FirebirdClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHora : Dominio.Interfaces.Services
    {
        /// <summary>
        /// Dispatches on the report type stored in the filter and passes the export flag through
        /// unchanged. The comparison uses string ==, so it is exact and case-sensitive. An absent
        /// field or an unmatched value falls through to an empty BaseViewModel rather than
        /// throwing.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            string tipoRelatorio = null;

            // The type is read only when the field has a value; otherwise tipoRelatorio stays
            // null.
            if (_filtro.CampoContemValor("tipo_relatorio") == true)
            {
                tipoRelatorio = _filtro.PegarValorCampo("tipo_relatorio");
            }

            if (tipoRelatorio == TIPO_RELATORIO_ANALITICO)
            {
                return GetDataAnalitico(export);
            }

            if (tipoRelatorio == TIPO_RELATORIO_SINTETICO)
            {
                return GetDataSintetico(export);
            }

            if (tipoRelatorio == TIPO_RELATORIO_RANKING)
            {
                return GetDataRanking(export);
            }

            return new BaseViewModel();
        }

        /// <summary>
        /// Prepares the dropdown data for the report form: "tipos", "operacoes" and "veiculos" go
        /// into lista.dados, and two configuration flags go into RelPontos and RelRanking. It also
        /// writes a one-hour "data" filter into _filtro, so it changes the state that later
        /// specification builds read.
        /// </summary>
        public IViewModel GetParams()
        {
            IBaseViewModel lista = new BaseViewModel();
            // Veículos is the preselected entity type; Motoristas is the only alternative offered
            // here.
            var listaTipos = new List<SelectListItem>() { 
                        new SelectListItem() { Text = "Motoristas", Value = TIPO_MOTORISTA },
                        new SelectListItem() { Text = "Veículos", Value = TIPO_VEICULO, Selected = true }
                    };

            lista.dados.Add("tipos", listaTipos);

            // The "TODAS" entry uses value "0". Both specification builders skip the operation
            // filter when the value is 0, so choosing it means no operation restriction.
            var listaOperacoes = new List<SelectListItem>() { 
                        new SelectListItem() { Text = "TODAS", Value = "0" }
                    };
            // The flag is the ativo value of the "RelatorioPontos" configuration row. It becomes
            // "F" both when the row is missing and when its ativo is null.
            var relPontos = configuracoesTelemetria.Find(this.getEspecificationsConfiguracaoTelemetria()).Where(x => x.descricao.Equals("RelatorioPontos")).Select(x => x.ativo).FirstOrDefault();
            lista.RelPontos = relPontos == null ? "F" : relPontos;

            // Unlike the line above, this takes the whole row. The "T" default applies only when
            // no "RelatorioRanking" row exists; a row with a null ativo passes null through.
            var relRanking = configuracoesTelemetria.Find(this.getEspecificationsConfiguracaoTelemetria()).Where(x => x.descricao.Equals("RelatorioRanking")).FirstOrDefault();
            lista.RelRanking = relRanking  == null ? "T" : relRanking.ativo;

            // Each operation found by getEspecificationsOperacoes is appended after "TODAS", with
            // descricao as the text and codigo as the value.
            foreach (var ope in operacoes.Find(getEspecificationsOperacoes()).ToList())
            {
                listaOperacoes.Add(new SelectListItem()
                {
                    Text = ope.descricao,
                    Value = ope.codigo.ToString()
                });
            }

            lista.dados.Add("operacoes", listaOperacoes);

            var listaVeiculos = new List<SelectListItem>();

            // Asks Find to load the Veiculo navigation along with each TelemetriaHro.
            Expression<Func<TelemetriaHro, object>> includes = x => x.Veiculo;

            // Builds a window from the start of the previous hour to the start of the current
            // hour. For example, at 14:37 the window runs from "<date> 13:00:00" to "<date>
            // 14:00:00". At 00:20 the start falls on the previous day at 23:00.
            DateTime dataFinal = DateTime.Now;
            DateTime dataInicio = dataFinal.AddHours(-1);
            // The hour is not zero-padded, so 9 o'clock gives "9:00:00". ToShortDateString follows
            // the current culture, and getEspecifications parses the result back with
            // Convert.ToDateTime under that same culture.
            string dataFormatadaIni = dataInicio.ToShortDateString() + " " + dataInicio.Hour.ToString() + ":00:00";
            string dataFormatadaFinal = dataFinal.ToShortDateString() + " " + dataFinal.Hour.ToString() + ":00:00";

            // The window must be in _filtro before the Find below, because getEspecifications
            // turns the "data" field into a DataEntre condition.
            _filtro.AddFiltro("data", dataFormatadaIni, dataFormatadaFinal, "entre");

            // Each result is enumerated as Veiculos. The option text joins identificador, placa
            // and descricao with " | ", and the value is codigo.
            foreach (Veiculos item in telemetriaHro.Find(getEspecifications(), includes))
            {
                listaVeiculos.Add(new SelectListItem() { Text = item.identificador + " | " + item.placa + " | " + item.descricao, Value = item.codigo.ToString() });
            }
            
            // Options are sorted alphabetically by their combined text, so identificador decides
            // the order first.
            lista.dados.Add("veiculos", listaVeiculos.OrderBy(x => x.Text).ToList());
            return lista;
        }

        /// <summary>
        /// Builds the export data with GetData(true) and names the workbook "RelatorioPontos" when
        /// pontos is set, else "TelemetriaPorHora". It returns the URL that the Excel component
        /// resolves from the current request. The cast holds even for the empty result, since
        /// BaseViewModel is assignable to IBaseViewModel.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel dados = (IBaseViewModel)GetData(true);
            string nome = pontos ? "RelatorioPontos" : "TelemetriaPorHora";
            var excel = new Dominio.Components.Excel(dados, nome, "", true, _filtro);
            excel.GenerateExcel();

            return excel.GetUrlPath(this.Requisicao);
        }

        /// <summary>
        /// Stores the given width minus 25; for example, 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Renders every page of GetData(true) to HTML, then applies CSS, file name and header, and
        /// returns the PDF's URL. Analytic and synthetic pages get the detailed layout with chart
        /// images; every other page gets a title, a subtitle and the page grid.
        /// </summary>
        public string GeneratePDF()
        {
            IBaseViewModel dados = (IBaseViewModel)GetData(true);

            var allPages = new List<System.Web.IHtmlString>();
            // The converter's name is "TelemetriaPorHora" plus the current date-time string with
            // '/' and ':' removed. Spaces and other culture-specific characters stay in the name.
            var converter = new ConvertChart("TelemetriaPorHora" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));
            var tipoView = "";
            // These default styles supply the tableAllBorders and divData classes that
            // getHtmlTelemetria uses.
            string css = @"
.tableAllBorders {
    border-collapse: collapse;
    border-spacing: 0;
    border-top-color: black;
    border-top-width: 1px;
    border-top-style: solid;
    border-left-color: black;
    border-left-width: 1px;
    border-left-style: solid;
    width: 100%;
}

.tableAllBorders td {
    border-collapse: collapse;
    border-spacing: 0;
    border-right-color: black;
    border-right-width: 1px;
    border-right-style: solid;
    border-bottom-color: black;
    border-bottom-width: 1px;
    border-bottom-style: solid;
    padding: 4px;
    font-size: 10px;
}

.divData {
    margin-top: 2px;
    margin-bottom: 10px;
}";

            // Every page must carry a TelemetriaViewData under "viewData", or the cast throws.
            // tipoView keeps the type of the last page, so that page alone decides the CSS, file
            // name and header below.
            foreach (var page in dados.getPages())
            {
                var viewData = (TelemetriaViewData)page.dados["viewData"];
                tipoView = viewData.tipo_relatorio;
                string str = string.Empty;

                // Only analytic and synthetic pages get the detailed HTML; anything else, ranking
                // included, takes the grid layout.
                if (tipoView == TIPO_RELATORIO_ANALITICO || tipoView == TIPO_RELATORIO_SINTETICO)
                {
                    str = getHtmlTelemetria(viewData, page, converter);
                }
                else
                {
                    str = "<h1>" + page.Title + "</h1>";

                    // The subtitle reads "Pontos" or "Ranking" depending on pontos. A tipo that
                    // matches none of the four constants gets no subtitle, only the title and
                    // grid.
                    if (viewData.tipo.Equals(TIPO_VEICULO))
                    {
                        str += "<h2>" + (pontos ? "Pontos" : "Ranking" ) + " por VEÍCULO</h2>";
                    }
                    else if (viewData.tipo.Equals(TIPO_MOTORISTA))
                    {
                        str += "<h2>" + (pontos ? "Pontos" : "Ranking" ) + "  por MOTORISTA</h2>";
                    }
                    else if (viewData.tipo.Equals(TIPO_AGRUPAMENTO1))
                    {
                        str += "<h2>" + (pontos ? "Pontos" : "Ranking" ) + " por AGRUPAMENTO 1</h2>";
                    }
                    else if (viewData.tipo.Equals(TIPO_AGRUPAMENTO2))
                    {
                        str += "<h2>" + (pontos ? "Pontos" : "Ranking" ) + " por AGRUPAMENTO 2</h2>";
                    }

                    str = str + page.getGridHtml();
                }

                allPages.Add(new HtmlString(str));
            }

            // For ranking, the CSS is replaced entirely rather than extended, so the
            // tableAllBorders rules no longer apply. With no pages at all, tipoView stays "", the
            // default CSS is kept and no file name or header is set.
            if (tipoView == TIPO_RELATORIO_RANKING)
            {
                css = @"
h1 {
    margin-bottom: 10px;
    font-size: 14px;
}

h2 {
    margin-bottom: 5px;
    font-size: 12px;
}

thead tr {
    border: 1px solid black;
    background-color: #464949;
    color: #ffffff;
}

.tablePersonalBorda {
    border-collapse: collapse;
    width: 100%;
    margin-top: 10px;
}

.trPersonalCinza {
    background-color: #D8D8D8;
}

.tablePersonalBorda td {
    border-collapse: collapse;
    padding: 4px;
    font-size: 10px;
}";
            }

            var pdf = new Dominio.Components.PDF(allPages);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            if (tipoView == TIPO_RELATORIO_ANALITICO)
            {
                pdf.setFileName("Telemetria Analítica");
                pdf.setHeader("Telemetria Analítica");
            }
            else if (tipoView == TIPO_RELATORIO_SINTETICO)
            {
                // agrupado set to true labels the synthetic export "Agrupada"; otherwise it is
                // "Sintética".
                pdf.setFileName("Telemetria " + (this.agrupado.Equals(true) ? "Agrupada" : "Sintética"));
                pdf.setHeader("Telemetria " + (this.agrupado.Equals(true) ? "Agrupada" : "Sintética"));
            }
            else if (tipoView == TIPO_RELATORIO_RANKING)
            {
                pdf.setFileName(pontos ? "RelatorioPontos" : "Ranking de Telemetria");
                pdf.setHeader(pontos ? "Relatório de Pontos" : "Ranking de Telemetria");
            }

            // The converter's folder is deleted only after the PDF is generated, because the page
            // HTML refers to the chart images the converter produced.
            pdf.GeneratePdf();
            converter.deleteFolder();
            return pdf.GetUrlPath(this.Requisicao);
        }

        /// <summary>
        /// Returns one page's HTML as several parts: a header table with identity and period,
        /// vehicle and statistics tables, then one row per alarm with optional subtotals per
        /// operation. A final score row and two tables of chart images follow, the images coming
        /// from the page's graphs through the converter.
        /// </summary>
        private string getHtmlTelemetria(TelemetriaViewData dados, IBaseViewModel page, ConvertChart converter)
        {
            string str = string.Empty;

            str += @"
<div class='divData'>
    <table style='width: 100%;' class='tableAllBorders'>
        <tr>
            <td style='text-align: center;font-weight: bold;' colspan='4'>";

            // The vehicle line appears for every analytic page and for vehicle-typed pages. An
            // analytic page grouped by driver therefore shows both the vehicle line and the driver
            // line.
            if (dados.tipo_relatorio.Equals(TIPO_RELATORIO_ANALITICO) || dados.tipo.Equals(TIPO_VEICULO))
            {
                str += "VEÍCULO: " + dados.descricaoveiculo + "<br />";
            }

            if (dados.tipo.Equals(TIPO_MOTORISTA))
            {
                str += "MOTORISTA: " + dados.codigoagrupador + " - " + dados.descricaoagrupador + "<br />";
            }
            else if (dados.tipo.Equals(TIPO_AGRUPAMENTO1) || dados.tipo.Equals(TIPO_AGRUPAMENTO2))
            {
                str += "AGRUPAMENTO: " + dados.descricaoagrupador + "<br />";
            }

            // Durations arrive in seconds. They are printed as hours:minutes:seconds with
            // (int)TotalHours, so long periods are not wrapped at 24 hours. For example, 90061 s
            // prints as "25:01:01".
            TimeSpan horimetro = TimeSpan.FromSeconds(dados.tempototal);
            TimeSpan horimmov = TimeSpan.FromSeconds(dados.tempomovimento);
            TimeSpan horimpar = TimeSpan.FromSeconds(dados.tempoparado);
            TimeSpan tempoFaixaVerde = TimeSpan.FromSeconds(dados.tempoFaixaVerde);
            TimeSpan tempoDentroFaixaVerde = TimeSpan.FromSeconds(dados.tempoDentroFaixaVerde);

            // Horímetro is always shown as 100%. The moving and stopped times take their
            // percentages from percmovimento and percparado, not from the durations above.
            str += "OPERAÇÃO: " + dados.descricaooperacao + @"<br />
                PERÍODO SELECIONADO: " + dados.datainicio_selecionado.ToString("dd/MM/yyyy HH:mm") + " até " + dados.datafinal_selecionado.ToString("dd/MM/yyyy HH:mm") + @"<br />
                PERÍODO DO ITINERÁRIO: " + dados.datainicio_itinerario + " até " + dados.datafinal_itinerario + @"<br />
            </td>
        </tr>
        <tr style='margin-top: 2px;'>
            <td style='font-weight: bold;' colspan='4'>
                INFORMAÇÕES DO VEÍCULO / TRAJETO
            </td>
        </tr>
        <tr>
            <td>Km do Período: <b>" + dados.hodometrocalc + @"</b></td>
            <td>Vel. Máxima do Período: <b>" + dados.velocidademaxima + @"</b></td>
            <td>Vel. Média em Movimento: <b>" + dados.velocidademedia.ToString("N") + @"</b></td>
            <td>Vel. Média do Período: <b>" + dados.velocidademediaP.ToString("N") + @"</b></td>
        </tr>
        <tr>
            <td>Horímetro: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)horimetro.TotalHours, horimetro.Minutes, horimetro.Seconds) + @" (100%)</b></td>
            <td>Horím Mov: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)horimmov.TotalHours, horimmov.Minutes, horimmov.Seconds) + " (" + dados.percmovimento.ToString("N") + @"%)</b></td>
            <td>Horím Parado: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)horimpar.TotalHours, horimpar.Minutes, horimpar.Seconds) + " (" + dados.percparado.ToString("N") + @"%)</b></td>
            <td>Consumo: <b>" + dados.consumo_parcial + @"</b></td>
        </tr>
    </table>
    <table style='width: 100%; margin-top: 2px;' class='tableAllBorders'>
        <tr>
            <td style='font-weight: bold;' colspan='4'>
                INFORMAÇÕES ESTATÍSTICAS
            </td>
        </tr>
        <tr>
            <td>Média Ponderada do Giro do Motor: <b>" + dados.mediaGiroMotor.ToString("N") + @"</b></td>
            <td>Freio de Estacionamento: <b>" + dados.freioEstacionamento + @"X</b></td>
            <td colspan='2'>Freio de Pé: <b>" + dados.freioPe + @"X</b></td>
        </tr>
        <tr>
            <td>Tempo p/ Análise de Faixa Verde: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempoFaixaVerde.TotalHours, tempoFaixaVerde.Minutes, tempoFaixaVerde.Seconds) + @"</b></td>
            <td>Tempo Dentro da Faixa Verde: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempoDentroFaixaVerde.TotalHours, tempoDentroFaixaVerde.Minutes, tempoDentroFaixaVerde.Seconds) + @"</b></td>
            <td>EfMot: <b>" + dados.eficienciamot.ToString("N") + @"%</b></td>
            <td>EfOp: <b>" + dados.eficienciaope.ToString("N") + @"%</b></td>
        </tr>
    </table>
    <table style='margin-top: 2px;border-collapse: collapse;
    border-spacing: 0;
    border-top-color: black;
    border-top-width: 1px;
    border-top-style: solid;
    solid;width: 100%;'>
        <tr style='font-weight: bold;'>
            <td style='border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>QUANTIDADE DE EXCESSOS COMETIDOS</td>
            <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>Nr de Vezes</td>
            <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>(%) Perm.</td>
            <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 12px;'>Permitido</td>
            <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 12px;'>Registrado</td>
            <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 12px;'>Excedido</td>
            <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>Peso</td>
            <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 12px;'>Descontos</td>
        </tr>";

            // operacao starts at 0 so the first alarm always counts as a change of operation,
            // unless its operation code is itself 0. The 0 also stops a subtotal from being
            // written before the first group.
            int operacao = 0;
            decimal descontosAux = 0;
            decimal pontuacaoAux = 0;

            // Alarms for the same operation are expected to be next to each other. A code that
            // reappears after another operation starts a new header and a new subtotal.
            foreach (AlarmesAux alarm in dados.alarmes)
            {
                if (operacao != alarm.operacao)
                {
                    // Headers and subtotals are written only when agrupado is true; without it,
                    // the alarms form one flat list.
                    if (agrupado.Equals(true))
                    {
                        if (!operacao.Equals(0))
                        {
                            // The subtotal is the previous group's pontuacaoAux minus its
                            // accumulated discounts, floored at 0. For example, an efficiency of
                            // 85 with discounts 10 and 7.5 gives 67.50, and discounts totalling 90
                            // give 0.00.
                            str += @"<tr style='font-weight: bold;'>
                            <td colspan='5'></td>
                            <td colspan='3' style='text-align:center;border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;
                            '>Pontuação Operação: <b>" + Convert.ToDecimal((pontuacaoAux - descontosAux) < 0 ? 0 : (pontuacaoAux - descontosAux)).ToString("N") + @"</b></td>
                            </tr>";

                            // The reset comes before the current alarm's discount is added below,
                            // so the new group starts counting from its own first alarm.
                            descontosAux = 0;
                        }

                        // The group header shows the operation name and its driver efficiency,
                        // taken from the first alarm of the group.
                        str += @"<tr style='font-weight: bold;'><td style='border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;
                              border-top-color: black;border-top-width: 1px;border-top-style: solid;padding: 4px;font-size: 10px;
                              'colspan='8'>Operação: " + alarm.descricaoOperacao + " - Eficiência do Motorista: " + Convert.ToDecimal(alarm.eficienciaMotorista).ToString("N") + @"%</td></tr>";
                    }
                }

                str += @"<tr>
                <td style='border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alarm.descricao + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alarm.quantidade_vezes + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + (Convert.ToDecimal(alarm.permitido)).ToString("N") + @"(%)</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alarm.strPermitido + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alarm.registrado + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alarm.strExcedido + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alarm.peso + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alarm.descontos.ToString("N") + @"</td>
            </tr>";

                // These updates run after the row is written, so the next iteration compares
                // against, and subtracts from, the alarm just written. pontuacaoAux is overwritten
                // each time, so it holds the last alarm's eficienciaMotorista for its group.
                operacao = alarm.operacao;
                descontosAux += alarm.descontos;
                pontuacaoAux = alarm.eficienciaMotorista;
            }

            // This closes the last group, which the loop never closes because no later change of
            // operation follows it. With an empty alarm list, it prints 0.00, then a blank spacer
            // row.
            if (agrupado == true)
            {
                str += @"<tr style='font-weight: bold;'>
                            <td colspan='5'></td>
                            <td colspan='3' style='text-align:center;border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;
                            '>Pontuação Operação: <b>" + Convert.ToDecimal((pontuacaoAux - descontosAux) < 0 ? 0 : (pontuacaoAux - descontosAux)).ToString("N") + @"</b></td>                            
                        </tr>";
                str += "<tr style'border-left-width: 0; border:0!important'><td colspan='8' style='height:20px;border-width:0;'>&nbsp;</td></tr>";

            }

            // The final score comes from dados.nota whatever agrupado is, then five chart images
            // follow. Each chart is looked up by key in page.getGraphs(). Image names join the
            // chart key with codigoagrupador, codigoveiculo and codigooperacao, so pages whose
            // codes differ write different files in the converter's folder.
            str += @"<tr style='font-weight: bold;'>
            <td colspan='5'></td>
            <td colspan='3' style='text-align:center;border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;border-top-color: black;border-top-width: 1px;border-top-style: solid;padding: 4px;font-size: 10px;'>Pontuação Final: <b>" + dados.nota.ToString("N") + @"</b></td>
        </tr>
    </table>
</div>

<table style='width: 100%; margin-top: 20px;'>
    <tr>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["eficiencia_motorista"], "eficiencia_motorista_" + dados.codigoagrupador + "_" + dados.codigoveiculo + "_" + dados.codigooperacao, 450, 410, true) + @"' /></td>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["eficiencia_operacao"], "eficiencia_operacao_" + dados.codigoagrupador + "_" + dados.codigoveiculo + "_" + dados.codigooperacao, 450, 410, true) + @"' /></td>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["periodo_movimentacao"], "periodo_movimentacao_" + dados.codigoagrupador + "_" + dados.codigoveiculo + "_" + dados.codigooperacao, 450, 750, true) + @"' /></td>
    </tr>
</table>


<table style='width: 100%; margin-top: 20px;'>
    <tr>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["tempo_velocidade"], "tempo_velocidade_" + dados.codigoagrupador + "_" + dados.codigoveiculo + "_" + dados.codigooperacao, 447, 750, true) + @"' /></td>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["tempo_giro"], "tempo_giro_" + dados.codigoagrupador + "_" + dados.codigoveiculo + "_" + dados.codigooperacao, 450, 750, true) + @"' /></td>
    </tr>
</table>
";

            return str;
        }

        /// <summary>
        /// Builds the TelemetriaHro query condition: rows with a vehicle, narrowed by And with each
        /// filter field that has a value and the expected filter type. A field with any other type
        /// adds nothing.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications()
        {
            IEspecificacao<TelemetriaHro> f = EspecificacaoTelemetriaHro.VeiculosNotNull();

            if (this._filtro.CampoContemValor("empresas") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("empresas");
                string valor = this._filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista") == true)
                {
                    // The companies arrive as a JSON array of integers; malformed JSON throws
                    // here. An empty array adds no condition, so it matches every company.
                    var listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);

                    if (listaEmpresas.Count > 0)
                    {
                        f = f.And(EspecificacaoTelemetriaHro.ListaEmpresas(listaEmpresas));
                    }
                }
            }

            if (this._filtro.CampoContemValor("operacao") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("operacao");
                // Convert.ToInt32 throws on a non-numeric value. The value 0, the "TODAS" option
                // from GetParams, leaves operations unrestricted.
                int valor = Convert.ToInt32(this._filtro.PegarValorCampo("operacao"));

                if (tipoFiltro.Equals("igual") == true && valor.Equals(0) == false)
                {
                    f = f.And(EspecificacaoTelemetriaHro.OperacaoIgual(valor));
                }
            }

            if (this._filtro.CampoContemValor("subTipo") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("subTipo");
                string valor = this._filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista") == true)
                {
                    // Vehicle codes are split on commas without trimming, so "12,15" gives
                    // ["12","15"] while "12, 15" gives ["12"," 15"].
                    var listaVeiculos = valor.Split(',').ToList<string>();
                    f = f.And(EspecificacaoTelemetriaHro.ListaVeiculos(listaVeiculos));
                }
            }

            // The "data" range can come from the request or from the one-hour window GetParams
            // adds. When "dataHora" is also present, both ranges are combined with And, so only
            // their overlap matches.
            if (this._filtro.CampoContemValor("data") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("data");
                string valor = this._filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    string valor2 = this._filtro.PegarValor2Campo("data");
                    f = f.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
            }

            if (this._filtro.CampoContemValor("dataHora") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("dataHora");
                string valor = this._filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    string valor2 = this._filtro.PegarValor2Campo("dataHora");
                    f = f.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
            }

            return f;
        }

        /// <summary>
        /// Builds the same kind of condition for TelemetriaHrom: it starts from rows with a driver,
        /// and subTipo is read as a list of driver codes instead of vehicles. The company,
        /// operation and date rules, including the empty-list and zero-operation cases, match
        /// getEspecifications.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHrom()
        {
            IEspecificacao<TelemetriaHrom> f = EspecificacaoTelemetriaHrom.MotoristaNotNull();

            if (this._filtro.CampoContemValor("empresas") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("empresas");
                string valor = this._filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista") == true)
                {
                    var listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);

                    if (listaEmpresas.Count > 0)
                    {
                        f = f.And(EspecificacaoTelemetriaHrom.ListaEmpresas(listaEmpresas));
                    }
                }
            }

            if (this._filtro.CampoContemValor("data") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("data");
                string valor = this._filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    string valor2 = this._filtro.PegarValor2Campo("data");
                    f = f.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
            }

            if (this._filtro.CampoContemValor("operacao") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("operacao");
                int valor = Convert.ToInt32(this._filtro.PegarValorCampo("operacao"));

                if (tipoFiltro.Equals("igual") == true && valor.Equals(0) == false)
                {
                    f = f.And(EspecificacaoTelemetriaHrom.OperacaoIgual(valor));
                }
            }

            if (this._filtro.CampoContemValor("subTipo") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("subTipo");
                string valor = this._filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista") == true)
                {
                    // As with vehicles, driver codes are split on commas without trimming spaces.
                    var listaMotoristas = valor.Split(',').ToList<string>();
                    f = f.And(EspecificacaoTelemetriaHrom.ListaMotoristas(listaMotoristas));
                }
            }

            if (this._filtro.CampoContemValor("dataHora") == true)
            {
                string tipoFiltro = this._filtro.PegarTipoFiltro("dataHora");
                string valor = this._filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    string valor2 = this._filtro.PegarValor2Campo("dataHora");
                    f = f.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
            }

            return f;
        }
    }
}
