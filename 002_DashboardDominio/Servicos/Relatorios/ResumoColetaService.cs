/*
 * Builds a monthly summary of collection work grouped by operation and returns it as grid pages
 * for screen, PDF or Excel. WhereDataExecucao turns the filter values into a SQL condition.
 * GetData uses that condition to load executed-sector rows ordered by operation and date, and
 * records for each sector the weekdays on which it was worked. It then walks the rows, adding up
 * totals and writing one grid row each time the month or the operation changes, with one grid per
 * operation. GeneratePDF and GenerateExcel call GetData(true) and pass its pages to the PDF and
 * Excel writers. GetData reads both context and _filtro, so the service must be built with the
 * two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dapper;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// The parameterless constructor leaves context and _filtro null, and GetData dereferences
    /// both, so only the two-argument constructor gives a usable report.
    /// </summary>
    public class ResumoColetaService : Services
    {


        /// <summary>
        /// Runs the raw SQL through Database.SqlQuery: the vehicle count query and the
        /// executed-sector query.
        /// </summary>
        System.Data.Entity.DbContext context;
        /// <summary>
        /// Supplies the "data", "empresas", "operacao" and "identificador" values and the "data"
        /// filter type that shape both queries.
        /// </summary>
        private IFiltro _filtro;

        public ResumoColetaService()
        {

        }

        public ResumoColetaService(System.Data.Entity.DbContext context, IFiltro filtro)
        {
            this.context = context;
            this._filtro = filtro;
        }

        /// <summary>
        /// Counts how many times a weekday falls in a month. It steps one day at a time from the
        /// 1st, and the loop ends when the date moves into the next month, because first keeps the
        /// starting month. Example: in a 31-day month that starts on a Monday, Monday, Tuesday and
        /// Wednesday each return 5 and the other days return 4.
        /// </summary>
        private int CountDays(DayOfWeek day, int month, int year)
        {
            int h;
            h = 0;
            DateTime first = new DateTime(year, month, 1);
            for (DateTime date = first; first.Month == date.Month; date = date.AddDays(1))
            {
                if (date.DayOfWeek == day)
                    h++;
            }
            return h;
        }

        /// <summary>
        /// The export flag only drops the on-screen title row. The result is a PagesBaseViewModel
        /// holding one BaseViewModel page per operation found, with all pages in one response.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            // The sector query's condition is built first; it already carries the company,
            // operation and vehicle restrictions.
            string where = WhereDataExecucao();


            var grid = new Grid.Grid();
            IBaseViewModel model = new BaseViewModel();
            GridRow row = new GridRow();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");            
            grid.gridName = "Relatório de Resumo de Coletas por Operação";

            // The title spans 13 columns, which matches the 13 data cells of every month row. PDF
            // output sets its own header instead.
            if (!export)
            {
                grid.addRow(new GridRow(new List<ICell>{
                    new GridTd{InnerHtml = "Relatório de Resumo de Coletas por Operação", ColSpan = 13, Align = "center", CssClass = "TdTitle1"}
                }));
            }
            var models = new List<IBaseViewModel>();


            // The "empresas" value is parsed as a JSON array of integers, so only numbers reach
            // the IN list. An empty array adds no company restriction to the vehicle count.
            string empresaCodigoList = _filtro.PegarValorCampo("empresas");
            var empresasCodigos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(empresaCodigoList);


            // This clause is used only on the vehicles table, so the column is left unqualified.
            // Example: [3,7] becomes " AND CODIGOEMPRESA IN (3,7)".
            var whereEmpresa = "";
            if (empresasCodigos.Count > 0)
            {
                whereEmpresa += " AND CODIGOEMPRESA IN (";
                int i = 0;
                foreach (int empresasCodigo in empresasCodigos)
                {
                    whereEmpresa += (i == 0 ? "" : ",") + empresasCodigo.ToString();
                    i++;
                }

                whereEmpresa += ")";
            }

            // Loads all non-deleted vehicles of the chosen companies only to count them. That
            // count is not tied to month or operation, so every row shows the same "Total de
            // Caminhões Mobilizados".
            var qtd_veiculos_total = this.context.Database.SqlQuery<Object>("SELECT * FROM veiculos WHERE APAGADO = 'F'" + whereEmpresa).ToList();


            // The grouping loop below depends on ORDER BY CODIGOOPERACAO, DATA_EXECUCAO. A row is
            // closed only when the operation or the month differs from the previous row, so
            // without this order one month could be split across several rows. Rows without a
            // sector are excluded because the agenda and km-served logic are keyed by CodigoSetor.
            var setoresRealizados = this.context.Database.SqlQuery<setoresRealizadosResumo>(@"
SELECT s.DIS_COLETA, o.DESCRICAO NOMEOPERACAO, sr.* FROM setores_realizados sr
                                                                                                LEFT JOIN operacoes o ON o.CODIGO = sr.CODIGOOPERACAO
                                                                                                LEFT JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                                WHERE "+where+" AND sr.CODIGOSETOR IS NOT NULL ORDER BY CODIGOOPERACAO, DATA_EXECUCAO").ToList();

            
            // Holds one entry per sector in the result. Each entry's weekday flags are gathered
            // over the whole filtered period, not per month.
            List<setoresAgenda> setoresAgenda = new List<setoresAgenda>();
            setoresAgenda agenda = new setoresAgenda();
            //Monto a configuração de dias de agenda dos setores
            foreach(setoresRealizadosResumo item in setoresRealizados)
            {


                // For a sector already seen, the new row's weekday is OR-ed into its flags, so a
                // flag never goes back to false.
                if (setoresAgenda.Any(x=> x.CodigoSetor == item.CodigoSetor))
                {
                    agenda = setoresAgenda.Where(x => x.CodigoSetor == item.CodigoSetor).FirstOrDefault();

                    agenda.Segunda = agenda.Segunda || item.Data_Execucao.DayOfWeek == DayOfWeek.Monday;
                    agenda.Terca = agenda.Terca || item.Data_Execucao.DayOfWeek == DayOfWeek.Tuesday;
                    agenda.Quarta = agenda.Quarta || item.Data_Execucao.DayOfWeek == DayOfWeek.Wednesday;
                    agenda.Quinta = agenda.Quinta || item.Data_Execucao.DayOfWeek == DayOfWeek.Thursday;
                    agenda.Sexta = agenda.Sexta || item.Data_Execucao.DayOfWeek == DayOfWeek.Friday;
                    agenda.Sabado = agenda.Sabado || item.Data_Execucao.DayOfWeek == DayOfWeek.Saturday;
                    agenda.Domingo = agenda.Domingo || item.Data_Execucao.DayOfWeek == DayOfWeek.Sunday;
                }
                else
                {

                    // The first row of a sector fixes its DisColeta; later rows do not change it.
                    // A null distance becomes 0, and a value is divided by 1000, e.g. 12500
                    // becomes 12.5.
                    agenda = new setoresAgenda();
                    agenda.CodigoSetor = item.CodigoSetor;
                    agenda.DisColeta = item.Dis_Coleta == null ? 0 : item.Dis_Coleta.Value/1000f ;
                    agenda.Segunda = item.Data_Execucao.DayOfWeek == DayOfWeek.Monday;
                    agenda.Terca = item.Data_Execucao.DayOfWeek == DayOfWeek.Tuesday;
                    agenda.Quarta = item.Data_Execucao.DayOfWeek == DayOfWeek.Wednesday;
                    agenda.Quinta = item.Data_Execucao.DayOfWeek == DayOfWeek.Thursday;
                    agenda.Sexta = item.Data_Execucao.DayOfWeek == DayOfWeek.Friday;
                    agenda.Sabado = item.Data_Execucao.DayOfWeek == DayOfWeek.Saturday;
                    agenda.Domingo = item.Data_Execucao.DayOfWeek == DayOfWeek.Sunday;
                    setoresAgenda.Add(agenda);
                }
            }


            //criando as variaveis
            int codigoOperacao = -50;
            // codigoOperacao starts at -50 to mean that no operation has been opened yet; mes and
            // ano start at -1 and are overwritten from the first row.
            int mes = -1;
            int ano = -1;
            // Toggles between "trPersonalCinza" and empty after each month row that closes inside
            // an operation. It is not reset when a new operation starts.
            string backgroundColor = "";
            float producao = 0;
            int viagens = 0;
            float km_producao = 0;
            float km_total = 0;
            float kmServido = 0;
            // Times are summed as whole units that hmsTempo formats as seconds.
            long tempo_producao = 0;
            long tempo_total = 0;
            // veiculos and setorCodigos hold the distinct vehicle and sector codes of the month
            // being summed. The vehicle list gives the "em Produção" count, and the sector list
            // drives the km served.
            List<int> veiculos = new List<int>();
            long consumoTotal = 0;
            List<int> setorCodigos = new List<int>();
            foreach (setoresRealizadosResumo item in setoresRealizados)
            {
                
                // A new operation closes the previous operation's open month row, saves its grid
                // as a page, and starts a fresh grid with heading rows.
                if (codigoOperacao != item.CodigoOperacao)
                {
                    // The sentinel check skips the closing step on the very first row, when no
                    // month is open yet.
                    if (codigoOperacao != -50)
                    {
                        // Km served adds, for each sector worked this month, each scheduled
                        // weekday's count in the month times the sector's DisColeta. Example: a
                        // sector flagged Monday and Thursday, with DisColeta 12.5, in a month with
                        // 5 Mondays and 4 Thursdays gives (5+4)×12.5 = 112.5. The agenda lookup
                        // finds an entry because every sector code here came from rows that also
                        // filled setoresAgenda.
                        kmServido = 0;
                        foreach (var codigoSetor in setorCodigos)
                        {
                            agenda = setoresAgenda.Where(x => x.CodigoSetor == codigoSetor).FirstOrDefault();
                            if (agenda.Segunda)
                                kmServido = kmServido + (CountDays(DayOfWeek.Monday, mes, ano) * agenda.DisColeta);
                            if (agenda.Terca)
                                kmServido = kmServido + (CountDays(DayOfWeek.Tuesday, mes, ano) * agenda.DisColeta);
                            if (agenda.Quarta)
                                kmServido = kmServido + (CountDays(DayOfWeek.Wednesday, mes, ano) * agenda.DisColeta);
                            if (agenda.Quinta)
                                kmServido = kmServido + (CountDays(DayOfWeek.Thursday, mes, ano) * agenda.DisColeta);
                            if (agenda.Sexta)
                                kmServido = kmServido + (CountDays(DayOfWeek.Friday, mes, ano) * agenda.DisColeta);
                            if (agenda.Sabado)
                                kmServido = kmServido + (CountDays(DayOfWeek.Saturday, mes, ano) * agenda.DisColeta);
                            if (agenda.Domingo)
                                kmServido = kmServido + (CountDays(DayOfWeek.Sunday, mes, ano) * agenda.DisColeta);
                            
                        }

                        // The 13 cells follow the same order as the header row built below.
                        row = new GridRow();
                        row.CssClass = backgroundColor+" trPersonalBorda1";
                        row.AddCell(new GridTd {InnerHtml = mes.ToString("00"), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = ano.ToString(), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = producao.ToString("#,##0.00"), Align = "center"});
                        row.AddCell(new GridTd {InnerHtml = diasUteis(mes, ano).ToString(), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = viagens.ToString(), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = km_producao.ToString("#,##0.00"), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = km_total.ToString( "#,##0.00"), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = kmServido.ToString("#,##0.00"), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = hmsTempo(tempo_producao), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = hmsTempo(tempo_total), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = veiculos.Count.ToString(), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = qtd_veiculos_total.Count.ToString(), Align = "center"});
                        row.AddCell(new GridTd{InnerHtml = consumoTotal.ToString(), Align = "center"});

                        grid.addRow(row);
                        // The finished grid becomes one page. The new grid gets the same styling
                        // but no title row.
                        model = new BaseViewModel(grid);
                        models.Add(model);
                        grid = new Grid.Grid();
                        grid.CssClass = "tablePersonalBorda";
                        grid.addAttributes("width", "100%");
                        grid.gridName = "Relatório de Resumo de Coletas por Operação";
                    }
                    // grid2 and grid3 are the same object as grid, so both heading rows go on the
                    // current grid.
                    var grid2 = grid;
                    // "Referência" spans the Mês and Ano columns, and the operation name spans the
                    // other 11.
                    var row2 = new GridRow(new List<ICell>{
                        new GridTd{InnerHtml = "Referência", ColSpan = 2, Align = "center"},
                        new GridTd{InnerHtml = item.NomeOperacao, ColSpan = 11, Align = "center"},
                    });
                    row2.CssClass = "trPersonalCinza trPersonalBorda1";
                    grid2.addRow(row2);
                    grid = grid2;
                    var grid3 = grid;
                    var row3 = new GridRow(new List<ICell>{
                        new GridTd{InnerHtml = "Mês", Align = "center"},
                        new GridTd{InnerHtml = "Ano", Align = "center"},
                        new GridTd{InnerHtml = "Toneladas Coletadas", Align = "center"},
                        new GridTd{InnerHtml = "Total de dias úteis", Align = "center"},
                        new GridTd{InnerHtml = "Total de Viagens", Align = "center"},
                        new GridTd{InnerHtml = "Km Produtivo", Align = "center"},
                        new GridTd{InnerHtml = "Km total", Align = "center"},
                        new GridTd{InnerHtml = "Km Servido", Align = "center"},
                        new GridTd{InnerHtml = "Hora Produtiva", Align = "center"},
                        new GridTd{InnerHtml = "Hora Total", Align = "center"},
                        new GridTd{InnerHtml = "Total de Caminhões em Produção", Align = "center"},
                        new GridTd{InnerHtml = "Total de Caminhões Mobilizados", Align = "center"},
                        new GridTd{InnerHtml = "Consumo de óleo diesel", Align = "center"}
                    });
                    row3.CssClass = "trPersonalCinza trPersonalBorda1";
                    grid3.addRow(row3);
                    // The new operation starts its first month from this row. Because mes and ano
                    // are set here, the month-change check below does not fire, and this row's
                    // values are added to the fresh totals.
                    codigoOperacao = item.CodigoOperacao;
                    mes = item.Data_Execucao.Month;
                    ano = item.Data_Execucao.Year;
                    producao = 0;
                    viagens = 0;
                    km_producao = 0;
                    km_total = 0;
                    kmServido = 0;
                    tempo_producao = 0;
                    tempo_total = 0;
                    veiculos = new List<int>() { };
                    consumoTotal = 0;
                    setorCodigos = new List<int>() { };

                }



                // A change of month or year inside the same operation closes the month row on the
                // same grid. Checking the year as well keeps, say, month 1 of two different years
                // apart.
                if (mes != item.Data_Execucao.Month || ano != item.Data_Execucao.Year)
                {
                    kmServido = 0;
                    foreach (var codigoSetor in setorCodigos)
                    {
                        agenda = setoresAgenda.Where(x => x.CodigoSetor == codigoSetor).FirstOrDefault();
                        if (agenda.Segunda)
                            kmServido = kmServido + (CountDays(DayOfWeek.Monday, mes, ano) * agenda.DisColeta);
                        if (agenda.Terca)
                            kmServido = kmServido + (CountDays(DayOfWeek.Tuesday, mes, ano) * agenda.DisColeta);
                        if (agenda.Quarta)
                            kmServido = kmServido + (CountDays(DayOfWeek.Wednesday, mes, ano) * agenda.DisColeta);
                        if (agenda.Quinta)
                            kmServido = kmServido + (CountDays(DayOfWeek.Thursday, mes, ano) * agenda.DisColeta);
                        if (agenda.Sexta)
                            kmServido = kmServido + (CountDays(DayOfWeek.Friday, mes, ano) * agenda.DisColeta);
                        if (agenda.Sabado)
                            kmServido = kmServido + (CountDays(DayOfWeek.Saturday, mes, ano) * agenda.DisColeta);
                        if (agenda.Domingo)
                            kmServido = kmServido + (CountDays(DayOfWeek.Sunday, mes, ano) * agenda.DisColeta);

                    }

                    row = new GridRow();
                    row.CssClass = backgroundColor + " trPersonalBorda1";
                    row.AddCell(new GridTd { InnerHtml = mes.ToString("00"), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = ano.ToString(), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = producao.ToString("#,##0.00"), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = diasUteis(mes, ano).ToString(), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = viagens.ToString(), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = km_producao.ToString("#,##0.00"), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = km_total.ToString("#,##0.00"), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = kmServido.ToString("#,##0.00"), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = hmsTempo(tempo_producao), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = hmsTempo(tempo_total), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = veiculos.Count.ToString(), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = qtd_veiculos_total.Count.ToString(), Align = "center" });
                    row.AddCell(new GridTd { InnerHtml = consumoTotal.ToString(), Align = "center" });
                    grid.addRow(row);
                    // Only rows closed here move the stripe, so rows alternate within an
                    // operation.
                    backgroundColor = (String.IsNullOrEmpty(backgroundColor) ? "trPersonalCinza" : String.Empty);
                    mes = item.Data_Execucao.Month;
                    ano = item.Data_Execucao.Year;
                    producao = 0;
                    viagens = 0;
                    km_producao = 0;
                    km_total = 0;
                    kmServido = 0;
                    tempo_producao = 0;
                    tempo_total = 0;
                    veiculos = new List<int>() { };
                    consumoTotal = 0;
                    setorCodigos = new List<int>() { };
                }
                // Null measures count as zero. Production is divided by 1000, e.g. 2500 adds 2.50
                // to "Toneladas Coletadas", and decimal kilometres are cast to float.
                producao += (item.Producao_Total == null ? 0 : item.Producao_Total.Value / 1000f);
                viagens += (item.Quantidade_Total_Viagens == null ? 0 : item.Quantidade_Total_Viagens.Value);
                km_producao += (item.Km_Produtivo_Total == null ? 0 : (float)item.Km_Produtivo_Total.Value);
                km_total += (item.Km_Total == null ? 0 : (float)item.Km_Total.Value);
                tempo_producao += (item.Tempo_Produtivo_Total == null ? 0 : item.Tempo_Produtivo_Total.Value);
                tempo_total += (item.Tempo_Total == null ? 0 : item.Tempo_Total.Value);
                consumoTotal += (item.Consumo_Total == null ? 0 : item.Consumo_Total.Value);
                // Sectors and vehicles are deduplicated with List.Contains. Rows without a vehicle
                // add nothing to the truck count but still add to the totals above.
                if (!setorCodigos.Contains(item.CodigoSetor))
                {
                    setorCodigos.Add(item.CodigoSetor);
                }
                if (item.CodigoVeiculo != null)
                {
                    if (!veiculos.Contains(item.CodigoVeiculo.Value))
                    {
                        veiculos.Add(item.CodigoVeiculo.Value);
                    }
                }
            }
            // After the loop, the last open month of the last operation is written with the same
            // km-served rule and the same cell layout.
            kmServido = 0;
            foreach (var codigoSetor in setorCodigos)
            {
                agenda = setoresAgenda.Where(x => x.CodigoSetor == codigoSetor).FirstOrDefault();
                if (agenda.Segunda)
                    kmServido = kmServido + (CountDays(DayOfWeek.Monday, mes, ano) * agenda.DisColeta);
                if (agenda.Terca)
                    kmServido = kmServido + (CountDays(DayOfWeek.Tuesday, mes, ano) * agenda.DisColeta);
                if (agenda.Quarta)
                    kmServido = kmServido + (CountDays(DayOfWeek.Wednesday, mes, ano) * agenda.DisColeta);
                if (agenda.Quinta)
                    kmServido = kmServido + (CountDays(DayOfWeek.Thursday, mes, ano) * agenda.DisColeta);
                if (agenda.Sexta)
                    kmServido = kmServido + (CountDays(DayOfWeek.Friday, mes, ano) * agenda.DisColeta);
                if (agenda.Sabado)
                    kmServido = kmServido + (CountDays(DayOfWeek.Saturday, mes, ano) * agenda.DisColeta);
                if (agenda.Domingo)
                    kmServido = kmServido + (CountDays(DayOfWeek.Sunday, mes, ano) * agenda.DisColeta);
            }
            row = new GridRow();
            row.CssClass = backgroundColor + " trPersonalBorda1";
            row.AddCell(new GridTd { InnerHtml = mes.ToString("00"), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = ano.ToString(), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = producao.ToString("#,##0.00"), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = diasUteis(mes, ano).ToString(), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = viagens.ToString(), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = km_producao.ToString("#,##0.00"), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = km_total.ToString("#,##0.00"), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = kmServido.ToString("#,##0.00"), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = hmsTempo(tempo_producao), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = hmsTempo(tempo_total), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = veiculos.Count.ToString(), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = qtd_veiculos_total.Count.ToString(), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = consumoTotal.ToString(), Align = "center" });
            grid.addRow(row);
            // The last grid becomes the final page. ultimaPagina marks that no further pages
            // follow.
            model = new BaseViewModel(grid);
            models.Add(model);
            var retorno = new PagesBaseViewModel(models);

            retorno.ultimaPagina = true;
            // The title is passed in dados under "Titulo" for the page that renders the report.
            retorno.dados.Add("Titulo", "Relatório de Resumo de Coletas por Operação");

            return retorno;
        }

        /// <summary>
        /// Splits a count of seconds into HH:MM:SS without wrapping hours at 24. Example: 93784
        /// gives 4 seconds and 1563 minutes, then 26 hours and 3 minutes, so "26:03:04". The
        /// initial value is always overwritten.
        /// </summary>
        private string hmsTempo(long tempo)
        {
            var hms = "00:00:00";
            var seconds = tempo % 60;
            var minutes = tempo / 60;
            var hours = minutes / 60;
            minutes %= 60;

            hms = hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");

            return hms;
        }

        /// <summary>
        /// Computes the "Total de dias úteis" value. It moves a weekend first day forward to Monday
        /// and a weekend last day back to Friday, then applies 5 per whole week plus the leftover
        /// days. Example: a 30-day month starting on a Monday keeps both ends (the 30th is a
        /// Tuesday), so totalDias is 29 and the result is 4×5+1 = 21.
        /// </summary>
        private int diasUteis(int mes, int ano)
        {
            int dias = 0;
            // An invalid month or year, such as -1, makes the DateTime constructor throw, and the
            // catch returns dias, which is still 0.
            try
            {
                var dateInicioMes = new DateTime(ano, mes, 1);
                var DateFimMes = new DateTime(ano, mes, DateTime.DaysInMonth(dateInicioMes.Year, dateInicioMes.Month));
                if (dateInicioMes.DayOfWeek == DayOfWeek.Saturday)
                {
                    dateInicioMes = dateInicioMes.AddDays(2);
                }
                else if (dateInicioMes.DayOfWeek == DayOfWeek.Sunday)
                {
                    dateInicioMes = dateInicioMes.AddDays(1);
                }
                if (DateFimMes.DayOfWeek == DayOfWeek.Saturday)
                {
                    DateFimMes = DateFimMes.AddDays(-1);
                }
                else if (DateFimMes.DayOfWeek == DayOfWeek.Sunday)
                {
                    DateFimMes = DateFimMes.AddDays(-2);
                }
                var totalDias = (int)DateFimMes.Subtract(dateInicioMes).TotalDays;
                dias = (totalDias / 7) * 5 + (totalDias % 7);
                // DayOfWeek numbers Sunday as 0, so an end weekday lower than the start weekday
                // means the span crosses a weekend, and 2 days are taken off.
                if ((int)DateFimMes.DayOfWeek < (int)dateInicioMes.DayOfWeek)
                {
                    return dias - 2;
                }
            }
            catch (Exception)
            {
                return dias;
            }
            return dias;
        }
       

        /// <summary>
        /// Returns a condition on sr.DATA_EXECUCAO chosen by the "data" filter type, followed by
        /// the company, operation and vehicle restrictions. Dates typed as day/month/year are split
        /// on '/' and rewritten as zero-padded yyyy-MM-dd.
        /// </summary>
        private string WhereDataExecucao()
        {

            // "igual", "entre", "hoje", "ontem", "semana" and "mes" are recognised. Any other
            // value, including none, limits the rows to the current calendar year.
            string tipoFiltro = _filtro.PegarTipoFiltro("data");
            var where = "";
            if (tipoFiltro == "igual")
            {
                try
                {
                    // When the value does not split into three numeric parts, the catch replaces
                    // the condition with a fixed date literal.
                    var explode = _filtro.PegarValorCampo("data").Split('/');
                    where = "sr.DATA_EXECUCAO = '" + int.Parse(explode[2]).ToString("0000") + "-" + int.Parse(explode[1]).ToString("00") + "-" + int.Parse(explode[0]).ToString("00") + "'";
                }
                catch
                {
                    where = "sr.DATA_EXECUCAO = '2999-12-31'";
                }
            }
            else if (tipoFiltro == "entre")
            {
                try
                {
                    // The end date gets " 23:59:59" so that rows from any time on the last day are
                    // included. A parse failure in either value falls back to empty comparisons.
                    var explode = _filtro.PegarValorCampo("data").Split('/');
                    var explode2 = _filtro.PegarValor2Campo("data").Split('/');
                    where = "sr.DATA_EXECUCAO >= '" + int.Parse(explode[2]).ToString("0000") + "-" + int.Parse(explode[1]).ToString("00") + "-" + int.Parse(explode[0]).ToString("00") +
                            "' AND sr.DATA_EXECUCAO <= '" + int.Parse(explode2[2]).ToString("0000") + "-" + int.Parse(explode2[1]).ToString("00") + "-" + int.Parse(explode2[0]).ToString("00") + " 23:59:59'";
                }
                catch
                {
                    where = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
                }
            }
            else if (tipoFiltro == "hoje")
            {
                where = "sr.DATA_EXECUCAO = '" + (DateTime.Now.ToString("yyyy-MM-dd")) + "'";
            }
            else if (tipoFiltro == "ontem")
            {
                where = "sr.DATA_EXECUCAO = '" + (DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")) + "'";
            }
            else if (tipoFiltro == "semana")
            {
                // Sunday is day 0, so this runs from this week's Sunday up to, but not including,
                // next Sunday. Only the date part is written to the SQL.
                var startWeek = DateTime.Now.AddDays(0 - (int)DateTime.Now.DayOfWeek);

                var endWeek = DateTime.Now.AddDays(7 - (int)DateTime.Now.DayOfWeek);
                where = "sr.DATA_EXECUCAO >= '" + (startWeek.ToString("yyyy-MM-dd")) + "' AND sr.DATA_EXECUCAO < '" + (endWeek.ToString("yyyy-MM-dd")) + "'";
            }
            else if (tipoFiltro == "mes")
            {
                // Starts on the first day of the current month with no upper bound.
                var mesAtual = DateTime.Now;
                where = "sr.DATA_EXECUCAO >= '" + (mesAtual.ToString("yyyy-MM-01")) + "'";
            }
            else
            {
                where = "YEAR(sr.DATA_EXECUCAO) = " + (DateTime.Now.Year.ToString());
            }


            // The same "empresas" JSON list is applied here with the sr alias, so the sector rows
            // follow the same companies as the vehicle count.
            string empresaCodigoList = _filtro.PegarValorCampo("empresas");
            var empresasCodigos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(empresaCodigoList);


                   
            if (empresasCodigos.Count > 0)
            {
                where += " AND sr.CODIGOEMPRESA IN (";
                int i = 0;
                foreach (int empresasCodigo in empresasCodigos)
                {
                    where += (i==0? "" : ",") + empresasCodigo.ToString();
                    i++;
                }

                where += ")";
            }

            // Operation and vehicle restrictions are added only when the filter returns a value,
            // and each list is reduced to integers by ListaDeCodigos.
            string operacao = _filtro.PegarValorCampo("operacao");
            if (operacao != null)
                where += " AND CODIGOOPERACAO IN ("+ListaDeCodigos(operacao)+")";
           

            string veiculoCodigo = _filtro.PegarValorCampo("identificador");
            if (veiculoCodigo != null)
                where += " AND sr.CODIGOVEICULO IN (" + ListaDeCodigos(veiculoCodigo) + ")";
            
            return where;
        }

        /// <summary>
        /// Splits on commas, trims spaces and surrounding quotes, and keeps only parts that parse
        /// as integers. Example: " 4, '7', x" gives "4,7". If no part parses, it returns "NULL", so
        /// IN (NULL) matches no rows.
        /// </summary>
        private string ListaDeCodigos(string valor)
        {
            var codigos = new List<string>();
            foreach (var parte in valor.Split(','))
            {
                int codigo;
                if (int.TryParse(parte.Trim().Trim('\'', '"'), out codigo))
                    codigos.Add(codigo.ToString());
            }
            return codigos.Count > 0 ? string.Join(",", codigos) : "NULL";
        }

        /// <summary>
        /// Declares the filters the UI can offer. For "operacao" and "identificador", the FILTRAR
        /// query lists the choices to select from; "data" is declared only as a date field.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtro = new FiltroJson();
            filtro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "operacao",
                NOMEAMIGAVEL = "Operação",
                TIPO = "numero",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM operacoes",
                OPERADORES = "selecionar"
            });

            filtro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data Execucao",
                TIPO = "data"

            });

            filtro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Identificador",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, IDENTIFICADOR FROM veiculos",
                OPERADORES = "selecionar"
            });
            return filtro.GetJson();

        }

        /// <summary>
        /// Builds the report in export mode, renders each page's grid to HTML, and writes a
        /// landscape PDF. It returns the generated file's URL path.
        /// </summary>
        public string GeneratePDF()
        {
            var models = (IBaseViewModel)GetData(true);
            List<IHtmlString> html = new List<IHtmlString>();
            List<IBaseViewModel> models2 = models.getPages();
            foreach (IBaseViewModel item in models2)
            {
                html.Add(item.getGridHtml());
            }
            PDF pdf = new PDF(html);
            pdf.setOrientation("landscape");
            pdf.setFileName("ResumoColeta");
            pdf.setHeader("Resumo Coleta por Operação");
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Passes the whole export-mode model to the Excel writer and returns the generated file's
        /// URL path.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel models = (IBaseViewModel)GetData(true);
            Excel excel = new Excel(models, "ResumoColetaPorOperacao");
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public void setTotalWidth(int width) {
        }

        public void setGraphID(string id)
        {
        }

        public IViewModel GetDataDetalhamento()
        {
            IBaseViewModel retorno = new BaseViewModel();

            return retorno;
        }
    }

    /// <summary>
    /// Holds a vehicle's identifier, description, code and date, with current, initial and final
    /// odometer readings, each of which may be null.
    /// </summary>
    class hodometroHistorico
    {
        public string Identificador
        {
            get;set;
        }

        public string Descricao
        {
            get; set;
        }

        public int CodigoVeiculo
        {
            get; set;
        }

        public DateTime Data
        {
            get; set;
        }

        public float? HodometroAtual
        {
            get; set;
        }

        public float? HodometroInicial
        {
            get; set;
        }

        public float? HodometroFinal
        {
            get; set;
        }
    }

    /// <summary>
    /// SqlQuery fills these properties by matching result column names. DIS_COLETA and NOMEOPERACAO
    /// come from the joins, and the other columns come from sr.*.
    /// </summary>
    class setoresRealizadosResumo
    {
        public int CodigoSetor { get; set; }
        public int CodigoOperacao { get; set; }
        public int? CodigoVeiculo { get; set; }
        public DateTime Data_Execucao { get; set; }
        /// <summary>
        /// Nullable; GetData treats null as a distance of 0 and divides other values by 1000.
        /// </summary>
        public int? Dis_Coleta { get; set; }
        public string NomeOperacao { get; set; }
        public string NomeGrupo { get; set; }
        public string NomeSetor { get; set; }
        public int? Producao_Total { get; set; }
        public int? Quantidade_Total_Viagens { get; set; }
        public decimal? Km_Produtivo_Total { get; set; }
        public decimal? Km_Total { get; set; }
        public int? Tempo_Produtivo_Total { get; set; }
        public int? Tempo_Total { get; set; }
        public int? Consumo_Total { get; set; }
    }

    /// <summary>
    /// Holds one sector's distance and a flag for each weekday on which any of its rows in the
    /// period ran. Each set flag adds that weekday's monthly count times DisColeta to the km
    /// served.
    /// </summary>
    class setoresAgenda
    {
        public int CodigoSetor { get; set; }
        public float DisColeta { get; set; }
        public bool Segunda { get; set; }
        public bool Terca { get; set; }
        public bool Quarta { get; set; }
        public bool Quinta { get; set; }
        public bool Sexta { get; set; }
        public bool Sabado { get; set; }
        public bool Domingo { get; set; }
    }
}
