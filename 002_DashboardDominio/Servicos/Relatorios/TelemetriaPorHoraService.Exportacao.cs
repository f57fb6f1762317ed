/*
 * Builds the outputs of the hourly telemetry report. GetData picks the analytic, synthetic or
 * ranking builder from the "tipo_relatorio" filter value, and GetParams fills the option lists for
 * the report's filter screen. GenerateExcel and GeneratePDF both call GetData(true) and pass the
 * resulting view model to the Excel and PDF components. For the PDF, analytic and synthetic pages
 * become hand-built HTML through getHtmlTelemetria, while ranking pages become a heading plus the
 * page's grid HTML. Shared state from the partial class (_filtro, pontos, agrupado, totalWidth,
 * Requisicao) steers the filters, file names and layout.
 */
using System;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Web.Mvc;
using Newtonsoft.Json;
using System.Web;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Interfaces.Services
    {
        /// <summary>
        /// Dispatches only on the "tipo_relatorio" filter value, passing export through unchanged.
        /// A missing or unrecognised value returns an empty BaseViewModel instead of throwing.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            // Stays null when the field has no value, which falls through every comparison below
            // to the empty view model.
            string tipoRelatorio = null;

            if (_filtro.CampoContemValor("tipo_relatorio"))
                tipoRelatorio = _filtro.PegarValorCampo("tipo_relatorio");

            // String == is an ordinal, case-sensitive comparison, so the filter value must match a
            // constant exactly.
            if (tipoRelatorio == TIPO_RELATORIO_ANALITICO)
                return GetDataAnalitico(export);
            else if (tipoRelatorio == TIPO_RELATORIO_SINTETICO)
                return GetDataSintetico(export);
            else if (tipoRelatorio == TIPO_RELATORIO_RANKING)
                return GetDataRanking(export);
            else
                return new BaseViewModel();
        }

        /// <summary>
        /// Fills data.dados with five select lists under the keys "tipos", "operacoes", "veiculos",
        /// "grupos" and "macros", and sets the RelPontos and RelRanking flags. It also adds a
        /// "data" filter to the shared _filtro before the vehicle query.
        /// </summary>
        public IViewModel GetParams()
        {
            IBaseViewModel data = new BaseViewModel();
            List<SelectListItem> tipos = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    // Two grouping choices are offered, and "Veículos" is the one preselected.
                    Text = "Motoristas",
                    Value = TIPO_MOTORISTA
                },
                new SelectListItem()
                {
                    Text = "Veículos",
                    Value = TIPO_VEICULO,
                    Selected = true
                }
            };
            data.dados.Add("tipos", tipos);

            // The "TODAS" entry with value "0" is inserted before any real operation, so the
            // all-operations choice always heads the list.
            List<SelectListItem> operacoesLista = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Text = "TODAS", Value = "0"
                }
            };

            // Takes the ativo value of the first configuration whose descricao is
            // "RelatorioPontos". With no such row FirstOrDefault yields null, and the flag then
            // defaults to "F".
            string temRelatorioPontos = configuracoesTelemetria.Find(getEspecificationsConfiguracaoTelemetria()).Where(x => x.descricao.Equals("RelatorioPontos"))
                                                               .Select(x => x.ativo).FirstOrDefault();
            data.RelPontos = (temRelatorioPontos != null) ? temRelatorioPontos : "F";

            // Defaults here are asymmetric: a missing "RelatorioRanking" row turns ranking on
            // ("T"), whereas a missing points row leaves points off.
            ConfiguracoesTelemetria configRelRanking = configuracoesTelemetria.Find(getEspecificationsConfiguracaoTelemetria()).Where(x => x.descricao.Equals("RelatorioRanking")).FirstOrDefault();

            data.RelRanking = (configRelRanking != null) ? configRelRanking.ativo : "T";

            // The list is materialised with ToList so the loop below runs over loaded entities.
            List<Operacoes> _operacoes = operacoes.Find(getEspecificationsOperacoes()).ToList();
            foreach (Operacoes operacao in _operacoes)
                operacoesLista.Add(new SelectListItem()
                {
                    Text = operacao.descricao,
                    Value = operacao.codigo.ToString()
                });
            data.dados.Add("operacoes", operacoesLista);

            List<SelectListItem> veiculosLista = new List<SelectListItem>();

            // The Include expression makes the vehicle navigation load together with each hourly
            // telemetry row.
            Expression<Func<TelemetriaHro, object>> veiculoInclude = x => x.Veiculo;
            DateTime now = DateTime.Now;
            // The window covers the previous whole hour. At 14:37 the start is "<today> 13:00:00"
            // and the end "<today> 14:00:00"; at 00:20 the start takes the previous day's date
            // with hour 23. The date part follows the current culture and the hour is not
            // zero-padded, e.g. "9:00:00".
            DateTime timeReferencia = now.AddHours(-1);

            string referenciaInicio = timeReferencia.ToShortDateString() + " " + timeReferencia.Hour.ToString() + ":00:00";
            string referenciaFinal = now.ToShortDateString() + " " + now.Hour.ToString() + ":00:00";

            // The window goes into _filtro before getEspecifications() is called on the next
            // statement, so that specification includes it and restricts the vehicle query to the
            // last hour.
            _filtro.AddFiltro("data", referenciaInicio, referenciaFinal, "entre", "");

            // Find returns plain objects. The foreach below casts each one to Veiculos, so any
            // element of another type throws InvalidCastException.
            List<object> listVeiculos = telemetriaHro.Find(getEspecifications(), veiculoInclude).ToList();

            foreach (Veiculos veiculo in listVeiculos)
                veiculosLista.Add(new SelectListItem
                {
                    Text = veiculo.identificador + " | " + veiculo.placa + " | " + veiculo.descricao,
                    Value = veiculo.codigo.ToString()
                });

            // Sorting on the display text effectively orders by identificador first, then placa,
            // then descricao.
            data.dados.Add("veiculos", veiculosLista.OrderBy(x => x.Text).ToList());

            List<SelectListItem> gruposLista = new List<SelectListItem>();
            // Raw SQL runs on the DbContext exposed by the operacoes repository. If operacoes is
            // not a Repository<Operacoes>, the as-cast yields null and reading .context throws.
            DbContext _context = (operacoes as Repository<Operacoes>).context;

            string condicaoExtra = "";

            // Groups are narrowed by company only when the "empresas" field has a value and its
            // filter type is "lista". The value must then be a JSON array of integers.
            if (_filtro.CampoContemValor("empresas") && _filtro.PegarTipoFiltro("empresas").Equals("lista"))
            {
                List<int> listaEmpresas = JsonConvert.DeserializeObject<List<int>>(_filtro.PegarValorCampo("empresas"));

                if (listaEmpresas.Count > 0)
                {
                    // The leading 0 lets every real id be appended with a preceding comma. For
                    // example, [3,7] produces "(0,3,7)" and the condition " AND gc.CODIGOEMPRESA
                    // IN (0,3,7)".
                    string empresasIn = "(0";

                    foreach (var empresa in listaEmpresas)
                    {
                        empresasIn += "," + empresa;
                    }

                    empresasIn += ")";

                    condicaoExtra = " AND gc.CODIGOEMPRESA IN " + empresasIn;
                }
            }

            // Returns only non-deleted groups (APAGADO = 'F'), each labelled "<company APELIDO> -
            // <group DESCRICAO>". Columns map onto TabelaSelectGenerico by name.
            List<TabelaSelectGenerico> groups = _context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT gc.CODIGO, CONCAT(e.APELIDO, ' - ', gc.DESCRICAO) DESCRICAO
                                                                                       FROM grupos_controle gc
                                                                                       JOIN empresas e ON e.CODIGO = gc.CODIGOEMPRESA
                                                                                       WHERE gc.APAGADO = 'F'" + condicaoExtra).ToList();

            foreach (TabelaSelectGenerico group in groups)
            {
                // codigo is assigned straight to the string Value, so TabelaSelectGenerico carries
                // the code as text.
                gruposLista.Add(new SelectListItem()
                {
                    Text = group.descricao,
                    Value = group.codigo
                });
            }

            data.dados.Add("grupos", gruposLista);

            List<SelectListItem> macrosLista = new List<SelectListItem>();

            // CODIGO is the constant 0, so DISTINCT yields one row per distinct MACRO_SETOR among
            // non-deleted sectors.
            List<TabelaSelectGenerico> macros = _context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT 0 CODIGO, MACRO_SETOR DESCRICAO 
                                                                                                     FROM setores WHERE APAGADO = 'F'").ToList();

            foreach (TabelaSelectGenerico macro in macros)
            {
                // The macro's text is used as its value, because the code column carries no
                // information.
                macrosLista.Add(new SelectListItem()
                {
                    Text = macro.descricao,
                    Value = macro.descricao
                });
            }

            data.dados.Add("macros", macrosLista);

            return data;
        }

        /// <summary>
        /// Builds the full export data and hands it to Excel together with _filtro, then returns
        /// the path Excel reports for the current Requisicao. The file name switches to
        /// "RelatorioPontos" when the pontos flag is set.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel data = (IBaseViewModel)GetData(true);

            Excel excel;
            string nameFile = (pontos) ? "RelatorioPontos" : "TelemetriaPorHora";
            excel = new Excel(data, nameFile, "", true, _filtro);
            excel.GenerateExcel();

            return excel.GetUrlPath(Requisicao);
        }

        public void setTotalWidth(int width)
        {
            // Stores the given width less 25, e.g. 1000 becomes 975.
            totalWidth = width - 25;
        }

        public JsonResult GetFilter()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds one HTML string per page, picks CSS and titles by report type, generates the PDF
        /// and returns its path. Temporary chart images go into a per-call converter folder that is
        /// deleted afterwards.
        /// </summary>
        public string GeneratePDF()
        {
            string body = String.Empty;
            IBaseViewModel data = (IBaseViewModel)GetData(true);
            List<IHtmlString> HTMLpages = new List<IHtmlString>();
            // The folder name appends DateTime.Now.ToString() with "/" and ":" removed. This keeps
            // the name free of path separators, although the space between date and time remains.
            ConvertChart converter = new ConvertChart("TelemetriaPorHora" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            // After the loop this holds the type of the last page only, and that value decides the
            // CSS and the titles. With no pages it stays "", so the default CSS is used and no
            // file name or header is set.
            string tipoRelatorio = "";
            // Default styles for the tableAllBorders and divData classes that getHtmlTelemetria
            // emits.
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

            foreach (IBaseViewModel page in data.getPages())
            {
                // Each page must carry a TelemetriaViewData under the "viewData" key; otherwise
                // the lookup or the cast throws.
                TelemetriaViewData viewData = (TelemetriaViewData)page.dados["viewData"];
                tipoRelatorio = viewData.tipo_relatorio;
                string pageData = string.Empty;
                if (tipoRelatorio == TIPO_RELATORIO_ANALITICO || tipoRelatorio == TIPO_RELATORIO_SINTETICO)
                    pageData = getHtmlTelemetria(viewData, page, converter);
                else
                {
                    // Ranking page: the h2 names the grouping and says "Pontos" or "Ranking"
                    // according to pontos. A tipo matching none of the four constants gets only
                    // the h1 and the grid.
                    pageData = "<h1>" + page.Title + "</h1>";

                    if (viewData.tipo.Equals(TIPO_VEICULO))
                        pageData = pageData + "<h2>" + ((pontos) ? "Pontos" : "Ranking") + " por VEÍCULO</h2>";
                    else if (viewData.tipo.Equals(TIPO_MOTORISTA))
                        pageData = pageData + "<h2>" + ((pontos) ? "Pontos" : "Ranking") + "  por MOTORISTA</h2>";
                    else if (viewData.tipo.Equals(TIPO_AGRUPAMENTO1))
                        pageData = pageData + "<h2>" + ((pontos) ? "Pontos" : "Ranking") + " por AGRUPAMENTO 1</h2>";
                    else if (viewData.tipo.Equals(TIPO_AGRUPAMENTO2))
                        pageData = pageData + "<h2>" + ((pontos) ? "Pontos" : "Ranking") + " por AGRUPAMENTO 2</h2>";

                    // The null-conditional means a page without grid HTML adds an empty string
                    // instead of throwing.
                    pageData += page.getGridHtml()?.ToString();
                }

                HTMLpages.Add(new HtmlString(pageData));
            }

            // The ranking stylesheet replaces the default one entirely, so the tableAllBorders
            // rules are not included for ranking PDFs.
            if (tipoRelatorio == TIPO_RELATORIO_RANKING)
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

            // Orientation, CSS, file name and header are all set before GeneratePdf. The img
            // sources inside the pages come from converter.ConvertToImage, so deleteFolder runs
            // only after the PDF has been generated.
            PDF pdf = new PDF(HTMLpages);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);

            if (tipoRelatorio == TIPO_RELATORIO_ANALITICO)
            {
                pdf.setFileName("Telemetria Analítica");
                pdf.setHeader("Telemetria Analítica");
            }
            else if (tipoRelatorio == TIPO_RELATORIO_SINTETICO)
            {
                // agrupado selects between the "Agrupada" and "Sintética" titles, and the same
                // text serves as file name and header.
                pdf.setFileName("Telemetria " + ((agrupado.Equals(true)) ? "Agrupada" : "Sintética"));
                pdf.setHeader("Telemetria " + ((agrupado.Equals(true)) ? "Agrupada" : "Sintética"));
            }
            else if (tipoRelatorio == TIPO_RELATORIO_RANKING)
            {
                // File name and header differ slightly in points mode: "RelatorioPontos" versus
                // "Relatório de Pontos".
                pdf.setFileName((pontos) ? "RelatorioPontos" : "Ranking de Telemetria");
                pdf.setHeader((pontos) ? "Relatório de Pontos" : "Ranking de Telemetria");
            }

            pdf.GeneratePdf();
            converter.deleteFolder();

            return pdf.GetUrlPath(Requisicao);
        }

        /// <summary>
        /// Produces one analytic or synthetic page. It emits a summary table of identification,
        /// vehicle/trip figures and statistics, then a table of alarm excesses with optional
        /// per-operation scores and the final score. Two rows of chart images rendered through
        /// converter close the page.
        /// </summary>
        private string getHtmlTelemetria(TelemetriaViewData dados, IBaseViewModel page, ConvertChart converter)
        {
            string html = string.Empty;
            html += @"
<div class='divData'>
    <table style='width: 100%;' class='tableAllBorders'>
        <tr>
            <td style='text-align: center;font-weight: bold;' colspan='4'>";
            // The vehicle line always appears on analytic pages, and on other pages only when
            // grouping is by vehicle.
            if (dados.tipo_relatorio.Equals(TIPO_RELATORIO_ANALITICO) || dados.tipo.Equals(TIPO_VEICULO))
                html = html + "VEÍCULO: " + dados.descricaoveiculo + "<br />";

            // Driver pages show code, name and how many vehicles were aggregated. Either grouping
            // page shows just the grouper description.
            if (dados.tipo.Equals(TIPO_MOTORISTA))
            {
                html = html + "MOTORISTA: " + dados.codigoagrupador + " - " + dados.descricaoagrupador + " - " + dados.totalveiculos.ToString() + " Veiculo(s) <br />";
            }
            else if (dados.tipo.Equals(TIPO_AGRUPAMENTO1) || dados.tipo.Equals(TIPO_AGRUPAMENTO2))
            {
                html = html + "AGRUPAMENTO: " + dados.descricaoagrupador + "<br />";
            }

            // Durations arrive in seconds. They are printed as hours:minutes:seconds using
            // (int)TotalHours, so totals past a day keep counting hours: 90061 s shows as
            // "25:01:01".
            TimeSpan tempito = TimeSpan.FromSeconds(dados.tempototal);
            TimeSpan tempitoP = TimeSpan.FromSeconds(dados.tempomovimento);
            TimeSpan tempitoPA = TimeSpan.FromSeconds(dados.tempoparado);
            TimeSpan tempotempoFaixaVerdeHorasTruncadas2 = TimeSpan.FromSeconds(dados.tempoFaixaVerde);
            TimeSpan tempotempoFaixaVerdeDentroTempoHorasTruncadas2 = TimeSpan.FromSeconds(dados.tempoDentroFaixaVerde);

            // The selected period is formatted as dd/MM/yyyy HH:mm, while the itinerary bounds are
            // concatenated as they come.
            html = html + @"OPERAÇÃO: " + dados.descricaooperacao + @"<br />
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
            <td>Km do Período: <b>"+dados.hodometrocalc+@"</b></td>
            <td>Vel. Máxima do Período: <b>"+dados.velocidademaxima+@"</b></td>
            <td>Vel. Média em Movimento: <b>"+dados.velocidademedia.ToString("N")+@"</b></td>
            <td>Vel. Média do Período: <b>"+dados.velocidademediaP.ToString("N")+@"</b></td>
        </tr>
        <tr>
            <td>Horímetro: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempito.TotalHours, tempito.Minutes, tempito.Seconds) + @" (100%)</b></td>
            <td>Horím Mov: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempitoP.TotalHours, tempitoP.Minutes, tempitoP.Seconds) + " (" + dados.percmovimento.ToString("N") + @"%)</b></td>
            <td>Horím Parado: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempitoPA.TotalHours, tempitoPA.Minutes, tempitoPA.Seconds) + " (" + dados.percparado.ToString("N") + @"%)</b></td>
            <td>Consumo: <b>"+dados.consumo_parcial+@"</b> Média: <b>" + dados.kmporlitro.ToString("0.00") + @"</b></td>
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
            <td colspan='2'>Freio de Pé: <b>"+dados.freioPe+@"X</b></td>
        </tr>
        <tr>
            <td>Tempo p/ Análise de Faixa Verde: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempotempoFaixaVerdeHorasTruncadas2.TotalHours, tempotempoFaixaVerdeHorasTruncadas2.Minutes, tempotempoFaixaVerdeHorasTruncadas2.Seconds) + @"</b></td>
            <td>Tempo Dentro da Faixa Verde: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempotempoFaixaVerdeDentroTempoHorasTruncadas2.TotalHours, tempotempoFaixaVerdeDentroTempoHorasTruncadas2.Minutes, tempotempoFaixaVerdeDentroTempoHorasTruncadas2.Seconds) + @"</b></td>
            <td>EfMot: <b>"+dados.eficienciamot.ToString("N")+@"%</b></td>
            <td>EfOp: <b>"+dados.eficienciaope.ToString("N")+@"%</b></td>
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
            // operacao is the previous alarm's operation, with 0 meaning none seen yet. temp sums
            // the current operation's discounts, and ultimoMediaMotorista keeps the last driver
            // efficiency read.
            int operacao = 0;
            decimal temp = 0;
            decimal ultimoMediaMotorista = 0;
            foreach (AlarmesAux alm in dados.alarmes)
            {
                    // In grouped mode a change of operation closes the previous block and opens a
                    // header for the new one. Blocks are contiguous only if dados.alarmes arrives
                    // ordered by operation; otherwise one operation would produce several blocks.
                    if (operacao != alm.operacao && agrupado.Equals(true))
                    {
                        if (!operacao.Equals(0))
                        {
                        // The operation score is driver efficiency minus summed discounts, floored
                        // at zero. Efficiency 85 with discounts 10 and 5 gives 70.00, while
                        // discounts totalling 90 give 0.00.
                        html = html + @"<tr style='font-weight: bold;'>
                            <td colspan='5'></td>
                            <td colspan='3' style='text-align:center;border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;
                            '>Pontuação Operação: <b>" + Convert.ToDecimal((((ultimoMediaMotorista - temp) < 0) ? 0 : (ultimoMediaMotorista - temp))).ToString("N") + @"</b></td>
                            </tr>";

                        // Resetting only inside the non-zero branch is enough, because temp is
                        // still 0 when the first alarm arrives.
                        temp = 0;
                        }

                    html = html + "<tr style='font-weight: bold;'><td style='border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;\r\n" +
                              "                              border-top-color: black;border-top-width: 1px;border-top-style: solid;padding: 4px;font-size: 10px;\r\n" +
                              "                              'colspan='8'>Operação: " + alm.descricaoOperacao + " - Eficiência do Motorista: " + Convert.ToDecimal(alm.eficienciaMotorista).ToString("N") + @"%</td></tr>";
                    }
                    // Every alarm gets its own detail row, whether or not agrupado is set.
                    html = html + @"<tr>
                <td style='border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alm.descricao + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alm.quantidade_vezes + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + Convert.ToDecimal(alm.permitido).ToString("N") + @"(%)</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alm.strPermitido + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alm.registrado + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alm.strExcedido + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alm.peso + @"</td>
                <td style='border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;'>" + alm.descontos.ToString("N") + @"</td>
            </tr>";
                // These updates happen after the row is written, so the next iteration compares
                // against and subtracts from the operation just emitted.
                operacao = alm.operacao;
                // Discounts accumulate in every mode but are only shown when agrupado is true.
                temp = temp + alm.descontos;
            ultimoMediaMotorista = alm.eficienciaMotorista;
            }

        // The loop only closes a block when the operation changes, so the last operation's score
        // is written here. With no alarms, temp and ultimoMediaMotorista are both 0 and the row
        // shows 0.00.
        if (agrupado)
        {
            html = html + @"<tr style='font-weight: bold;'>
                            <td colspan='5'></td>
                            <td colspan='3' style='text-align:center;border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;padding: 4px;font-size: 10px;
                            '>Pontuação Operação: <b>" + Convert.ToDecimal(((ultimoMediaMotorista - temp) < 0) ? 0 : (ultimoMediaMotorista - temp)).ToString("N") + @"</b></td>                            
                        </tr>";

            html += "<tr style'border-left-width: 0; border:0!important'><td colspan='8' style='height:20px;border-width:0;'>&nbsp;</td></tr>";
        }

            // The final score comes from dados.nota and is not derived from the operation scores
            // above. getGraphs() must contain the five chart keys used below. Each image name
            // joins chart, grouper, vehicle and operation codes, so pages in one PDF do not
            // overwrite each other's images.
            html = html + @"<tr style='font-weight: bold;'>
            <td colspan='5'></td>
            <td colspan='3' style='text-align:center;border-left-color: black;border-left-width: 1px;border-left-style: solid;border-collapse: collapse;border-spacing: 0;border-right-color: black;border-right-width: 1px;border-right-style: solid;border-bottom-color: black;border-bottom-width: 1px;border-bottom-style: solid;border-top-color: black;border-top-width: 1px;border-top-style: solid;padding: 4px;font-size: 10px;'>Pontuação Final: <b>" + dados.nota.ToString("N") + @"</b></td>
        </tr>
    </table>
</div>

<table style='width: 100%; margin-top: 20px;'>
    <tr>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["eficiencia_motorista"], "eficiencia_motorista_" + dados.codigoagrupador + "_" + dados.codigoveiculo.ToString() + "_" + dados.codigooperacao.ToString(), 450, 410, true) + @"' /></td>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["eficiencia_operacao"], "eficiencia_operacao_" + dados.codigoagrupador + "_" + dados.codigoveiculo.ToString() + "_" + dados.codigooperacao.ToString(), 450, 410, true) + @"' /></td>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["periodo_movimentacao"], "periodo_movimentacao_" + dados.codigoagrupador + "_" + dados.codigoveiculo.ToString() + "_" + dados.codigooperacao.ToString(), 450, 750, true) + @"' /></td>
    </tr>
</table>


<table style='width: 100%; margin-top: 20px;'>
    <tr>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["tempo_velocidade"], "tempo_velocidade_" + dados.codigoagrupador + "_" + dados.codigoveiculo.ToString() + "_" + dados.codigooperacao.ToString(), 447, 750, true) + @"' /></td>
        <td><img src='" + converter.ConvertToImage(page.getGraphs()["tempo_giro"], "tempo_giro_" + dados.codigoagrupador + "_" + dados.codigoveiculo.ToString() + "_" + dados.codigooperacao.ToString(), 450, 750, true) + @"' /></td>
    </tr>
</table>
";

            return html;
        }
    }
}
