/*
 * Builds a report of opened demands by weekday and hour, and a detail list behind it, from records
 * fetched through an IRepository and filtered by the IFiltro passed in. GetData counts records per
 * hour (0–23) and weekday, and shades each cell in three levels relative to the busiest hour/day
 * pair. It attaches to each cell a click event that carries the serialized filter and the
 * DemandasDiaSemana/Detalhamento URL. GetDataDetalhamento uses the same getEspecifications
 * translation of the filter to list single demands, including the "horario" and "dia_semana"
 * conditions that the grid cells write. GetFilter describes which filter fields the user may
 * choose.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Trirand.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dashboard.Dominio.Specifications.Relatorios;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service for the weekday × hour demand grid; the repository and filter must be
    /// supplied through the two-argument constructor before any data method runs.
    /// </summary>
    public class DemandasDiaSemanaService : Services
    {
        /// <summary>
        /// Source of the Demandas records; queried once per GetData or GetDataDetalhamento call
        /// with the specification built from _filtro.
        /// </summary>
        private IRepository<Demandas> repositorio;
        /// <summary>
        /// Filter read by getEspecifications and also written by GetData while it builds cell click
        /// data, so its contents change during GetData.
        /// </summary>
        private IFiltro _filtro;
        /// <summary>
        /// Width passed to setTotalWidth minus 25.
        /// </summary>
        private int totalWidth { get; set; }
        private string graphID { get; set; }

        /// <summary>
        /// Leaves repositorio and _filtro unset, so calling GetData, GetDataDetalhamento or
        /// getEspecifications on this instance dereferences null.
        /// </summary>
        public DemandasDiaSemanaService()
        {

        }

        public DemandasDiaSemanaService(IRepository<Demandas> repo, IFiltro filtro)
        {
            this.repositorio = repo;
            this._filtro = filtro;
        }

        /// <summary>
        /// Loads the filtered records once, then counts them in memory per hour and weekday to fill
        /// a 24-row grid with one hour column and seven day columns, Sunday first to match the
        /// header order.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel view;

            // The specification is built here, before the loop adds "horario" and "dia_semana" to
            // the filter, so those additions never narrow these results; they only reach the
            // serialized click data.
            var results = repositorio.Find(getEspecifications()).ToList();

            Grid.Grid _grid = new Grid.Grid();
            _grid.CssClass = "tablePersonalBorda";
            _grid.addAttributes("width", "100%");

            // adicionado cabecalhos da coluna
            _grid.addHeader(new List<string>() { "Horário", "Domingo", "Segunda-feira", "Terça-feira", "Quarta-feira", "Quinta-feira", "Sexta-feira", "Sábado" });

            // Day names from the pt-BR culture are compared with each record's dia_semana using
            // ordinal string Equals, so a record is counted only if its stored name matches that
            // culture's name exactly, including case.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("pt-BR");

            string trStyle = string.Empty;

            // Finds the largest count over all (weekday, hour of opening) groups; its count is the
            // scale for the three shading levels.
            var maiorValor = results.GroupBy(x => new { x.dia_semana, Convert.ToDateTime(x.data_abertura).Hour })
                                            .Select(x => new { currentCount = x.Count(), Dia = x.Key.dia_semana, horario = x.Key.Hour })
                                            .OrderByDescending(x => x.currentCount)
                                            .FirstOrDefault();
            // With no records the maximum is 0, both thresholds become 0, and every cell has a
            // zero count, so no cell gets a style.
            var totalRegistros = maiorValor == null ? 0 : maiorValor.currentCount;
            // Integer division: a maximum of 10 gives nivel1 = 3 and nivel2 = 6, so counts 1–2 get
            // level 1, 3–5 level 2 and 6 or more level 3. When the maximum is below 3, both
            // thresholds are 0 and any non-zero count falls to level 3.
            var nivel1 = totalRegistros / 3;
            var nivel2 = ((totalRegistros / 3) * 2);

            // One iteration per hour of the day; each builds one row with the hour label followed
            // by seven day cells.
            for (int counter = 0; counter < 24; counter++)
            {
                var celulas = new List<ICell>();
                celulas.Add(new GridTd() { InnerHtml = counter.ToString() + "h", Align = "center" });
                // Sets the hour in the filter with type "igual", the only type getEspecifications
                // accepts for "horario", so a detail request built from this filter is limited to
                // this hour.
                _filtro.AddFiltro("horario", counter.ToString(), string.Empty, "igual", "");

                // Counts Sunday records whose opening time has this hour; the same pattern repeats
                // below for Monday through Saturday.
                var currentCount = results.Where(d => d.dia_semana.Equals(culture.DateTimeFormat.GetDayName(DayOfWeek.Sunday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                // Sets the weekday before the filter is serialized for this cell, so the click
                // data pairs this hour with Sunday.
                _filtro.AddFiltro("dia_semana", culture.DateTimeFormat.GetDayName(DayOfWeek.Sunday), string.Empty, "igual", "");

                // Zero counts keep no style; otherwise the count is compared with the thresholds
                // from the busiest cell. The else branch resets trStyle, which is shared across
                // cells, so a style never carries over from the previous day.
                if (!currentCount.Equals(0))
                    if (currentCount < nivel1)
                        trStyle = "destaqueNivel1";
                    else if (currentCount >= nivel1 && currentCount < nivel2)
                        trStyle = "destaqueNivel2";
                    else
                        trStyle = "destaqueNivel3";

                else
                    trStyle = string.Empty;

                // A new GridEvents object is created per cell so each cell holds its own snapshot
                // of the filter; the target URL is the internal-request base from app settings
                // plus the detail action path.
                GridEvents _events = new GridEvents() { click = "openNewReport()" };
                _events.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Components.Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                // Serialized right after the weekday was set, which is why AddFiltro has to come
                // before this call in each day block.
                _events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                // The day cell has no InnerHtml; only its CSS class and click data show the count.
                celulas.Add(new GridTd() { gridEvents = _events, CssClass = trStyle });
                // Monday block: same count, filter, style and event steps as Sunday.
                currentCount = results.Where(d => d.dia_semana.Equals(culture.DateTimeFormat.GetDayName(DayOfWeek.Monday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", culture.DateTimeFormat.GetDayName(DayOfWeek.Monday), string.Empty, "igual", "");
                if (!currentCount.Equals(0))
                    if (currentCount < nivel1)
                        trStyle = "destaqueNivel1";
                    else if (currentCount >= nivel1 && currentCount < nivel2)
                        trStyle = "destaqueNivel2";
                    else
                        trStyle = "destaqueNivel3";
                else
                    trStyle = string.Empty;
                _events = new GridEvents() { click = "openNewReport()" };
                _events.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Components.Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                _events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());


                celulas.Add(new GridTd() { gridEvents = _events, CssClass = trStyle });
                currentCount = results.Where(d => d.dia_semana.Equals(culture.DateTimeFormat.GetDayName(DayOfWeek.Tuesday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", culture.DateTimeFormat.GetDayName(DayOfWeek.Tuesday), string.Empty, "igual", "");
                if (!currentCount.Equals(0))
                    if (currentCount < nivel1)
                        trStyle = "destaqueNivel1";
                    else if (currentCount >= nivel1 && currentCount < nivel2)
                        trStyle = "destaqueNivel2";
                    else
                        trStyle = "destaqueNivel3";
                else
                    trStyle = string.Empty;
                _events = new GridEvents() { click = "openNewReport()" };
                _events.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Components.Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                _events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                celulas.Add(new GridTd() { gridEvents = _events, CssClass = trStyle });
                currentCount = results.Where(d => d.dia_semana.Equals(culture.DateTimeFormat.GetDayName(DayOfWeek.Wednesday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", culture.DateTimeFormat.GetDayName(DayOfWeek.Wednesday), string.Empty, "igual", "");
                if (!currentCount.Equals(0))
                    if (currentCount < nivel1)
                        trStyle = "destaqueNivel1";
                    else if (currentCount >= nivel1 && currentCount < nivel2)
                        trStyle = "destaqueNivel2";
                    else
                        trStyle = "destaqueNivel3";
                else
                    trStyle = string.Empty;
                _events = new GridEvents() { click = "openNewReport()" };
                _events.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Components.Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                _events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                celulas.Add(new GridTd() { gridEvents = _events, CssClass = trStyle });
                currentCount = results.Where(d => d.dia_semana.Equals(culture.DateTimeFormat.GetDayName(DayOfWeek.Thursday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", culture.DateTimeFormat.GetDayName(DayOfWeek.Thursday), string.Empty, "igual", "");
                if (!currentCount.Equals(0))
                    if (currentCount < nivel1)
                        trStyle = "destaqueNivel1";
                    else if (currentCount >= nivel1 && currentCount < nivel2)
                        trStyle = "destaqueNivel2";
                    else
                        trStyle = "destaqueNivel3";
                else
                    trStyle = string.Empty;
                _events = new GridEvents() { click = "openNewReport()" };
                _events.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Components.Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                _events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                celulas.Add(new GridTd() { gridEvents = _events, CssClass = trStyle });
                currentCount = results.Where(d => d.dia_semana.Equals(culture.DateTimeFormat.GetDayName(DayOfWeek.Friday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", culture.DateTimeFormat.GetDayName(DayOfWeek.Friday), string.Empty, "igual", "");
                if (!currentCount.Equals(0))
                    if (currentCount < nivel1)
                        trStyle = "destaqueNivel1";
                    else if (currentCount >= nivel1 && currentCount < nivel2)
                        trStyle = "destaqueNivel2";
                    else
                        trStyle = "destaqueNivel3";
                else
                    trStyle = string.Empty;
                _events = new GridEvents() { click = "openNewReport()" };
                _events.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Components.Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                _events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                celulas.Add(new GridTd() { gridEvents = _events, CssClass = trStyle });
                currentCount = results.Where(d => d.dia_semana.Equals(culture.DateTimeFormat.GetDayName(DayOfWeek.Saturday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", culture.DateTimeFormat.GetDayName(DayOfWeek.Saturday), string.Empty, "igual", "");
                if (!currentCount.Equals(0))
                    if (currentCount < nivel1)
                        trStyle = "destaqueNivel1";
                    else if (currentCount >= nivel1 && currentCount < nivel2)
                        trStyle = "destaqueNivel2";
                    else
                        trStyle = "destaqueNivel3";
                else
                    trStyle = string.Empty;
                _events = new GridEvents() { click = "openNewReport()" };
                _events.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Components.Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                _events.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());

                celulas.Add(new GridTd() { gridEvents = _events, CssClass = trStyle });
                // Every hour row gets the same bordered row class; the shading lives on the cells.
                _grid.addRow(new GridRow(celulas) { CssClass = "trPersonalBorda1" });
            }

            // The page title is passed in the view model's dados dictionary next to the grid.
            view = new BaseViewModel(_grid);
            view.dados.Add("Titulo", "Demandas Abertas X Dia da Semana");

            return view;
        }

        /// <summary>
        /// Lists each demand that matches the filter, including the hour and weekday a grid cell
        /// added, one row per record with thirteen columns.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            IBaseViewModel view;

            var results = repositorio.Find(getEspecifications()).ToList();

            Grid.Grid _grid = new Grid.Grid();
            _grid.CssClass = "tablePersonalBorda";
            _grid.addAttributes("width", "100%");
            // Shown by the grid when the filtered query returns no records.
            _grid.emptyTableText = "Nenhuma demanda encontrada com as definições especificadas";

            // adicionado cabecalhos da coluna
            _grid.addHeader(new List<string>() { "ID da Demanda", "Data de Abertura", "Origem", "Responsável pela abertura", "Tipo de demanda", "Macro Setor", "Região", "Setor ", "Bairro", "Data de Fechamento", "Responsável", "Prioridade", "Status" });

            // Row class toggled after each row to alternate shading: the first row has no extra
            // class, the second gets "trPersonalCinza", and so on.
            string backgroundColor = "";

            foreach (Demandas demanda in results.ToList())
            {
                // Responsavel, Fiscal and data_fechamento are checked and show an empty cell when
                // absent; the other related objects are read directly. Dates use
                // Convert.ToDateTime(...).ToString(), so their format follows the current thread
                // culture.
                _grid.addRow(new GridRow(new List<ICell>() { new GridTd() { InnerHtml = demanda.codigo.ToString() }, new GridTd() { InnerHtml = Convert.ToDateTime(demanda.data_abertura).ToString() }, new GridTd() { InnerHtml = demanda.origem }, new GridTd() { InnerHtml = demanda.Responsavel != null ? demanda.Responsavel.NOME : string.Empty }, new GridTd() { InnerHtml = demanda.TipoServico.descricao }, new GridTd() { InnerHtml = demanda.MacroSetor.descricao }, new GridTd() { InnerHtml = demanda.Regiao.descricao }, new GridTd() { InnerHtml = demanda.Setor.descricao }, new GridTd() { InnerHtml = demanda.Bairro.descricao }, new GridTd() { InnerHtml = demanda.data_fechamento.HasValue ? Convert.ToDateTime(demanda.data_fechamento).ToString() : string.Empty }, new GridTd() { InnerHtml = demanda.Fiscal != null ? demanda.Fiscal.nome : string.Empty }, new GridTd() { InnerHtml = demanda.prioridade }, new GridTd() { InnerHtml = demanda.status } }) { CssClass = backgroundColor + " trPersonalBorda1" });

                // Toggles between empty and "trPersonalCinza"; the leading space in "
                // trPersonalBorda1" keeps the two class names separate.
                backgroundColor = string.IsNullOrEmpty(backgroundColor) ? "trPersonalCinza" : string.Empty;
            }

            view = new BaseViewModel(_grid);
            view.dados.Add("Titulo", "Detalhamento de Demandas Abertas X Dia da Semana");

            return view;
        }

        /// <summary>
        /// Turns the filter into one specification. It starts from records with an opening date,
        /// then ANDs one condition for each recognised field that has a value and the expected
        /// filter type. Fields with any other type are skipped without error.
        /// </summary>
        private IEspecificacao<Demandas> getEspecifications()
        {
            IEspecificacao<Demandas> spec = EspecificacaoDemandas.AberturaNotNull();
            // List fields (macro_setor, regiao, setor, bairro, responsavel) only apply with type
            // "selecionar", and their value is a comma-separated list; "1,4,7", for example,
            // becomes three entries.
            if (_filtro.CampoContemValor("macro_setor"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                var valor = _filtro.PegarValorCampo("macro_setor");
                if (tipoFiltro.Equals("selecionar"))
                {
                    // Split keeps empty entries and spaces, so a value like "1, 4" yields " 4" as
                    // the second item.
                    List<string> _lstMacrosetores = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaMacroSetores(_lstMacrosetores));
                }
            }

            if (_filtro.CampoContemValor("regiao"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("regiao");
                var valor = _filtro.PegarValorCampo("regiao");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> _lstRegioes = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaRegioes(_lstRegioes));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("setor");
                var valor = _filtro.PegarValorCampo("setor");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> _lstSetores = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaSetores(_lstSetores));
                }
            }

            if (_filtro.CampoContemValor("bairro"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("bairro");
                var valor = _filtro.PegarValorCampo("bairro");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> _lstBairros = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaBairros(_lstBairros));
                }
            }

            if (_filtro.CampoContemValor("responsavel"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("responsavel");
                var valor = _filtro.PegarValorCampo("responsavel");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> _lstResponsaveis = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaResponsaveis(_lstResponsaveis));
                }
            }

            // Hour filter, written by GetData as the row's hour; the value is parsed with
            // Convert.ToInt32, so a non-numeric value throws FormatException.
            if (_filtro.CampoContemValor("horario"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("horario");
                var valor = _filtro.PegarValorCampo("horario");
                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoDemandas.IgualHorarioAbertura(Convert.ToInt32(valor)));
            }

            // Weekday filter, written by GetData with the pt-BR day name of the clicked column.
            if (_filtro.CampoContemValor("dia_semana"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dia_semana");
                var valor = _filtro.PegarValorCampo("dia_semana");
                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoDemandas.IgualDiaSemanaAbertura(valor));
            }
            // Each condition narrows with And, so adding fields can only shrink the result set.
            return spec;
        }

        /// <summary>
        /// Describes the filters the user can pick: field key, display name, type and an SQL query
        /// for the option list. Its keys match the list fields handled in getEspecifications; hour
        /// and weekday are not offered here and only come from grid clicks.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtros = new FiltroJson();
            filtros.AddFiltro(new FiltroDisponivel { CAMPO = "macro_setor", NOMEAMIGAVEL = "Macro Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores" });
            filtros.AddFiltro(new FiltroDisponivel { CAMPO = "regiao", NOMEAMIGAVEL = "Região", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes" });
            filtros.AddFiltro(new FiltroDisponivel { CAMPO = "setor", NOMEAMIGAVEL = "Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores" });
            filtros.AddFiltro(new FiltroDisponivel { CAMPO = "bairro", NOMEAMIGAVEL = "Bairro", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros" });
            // The responsavel options come from usuarios using the NOME column instead of
            // DESCRICAO.
            filtros.AddFiltro(new FiltroDisponivel { CAMPO = "responsavel", NOMEAMIGAVEL = "Responsável", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM usuarios" });
            return filtros.GetJson();
        }

        /// <summary>
        /// PDF export is not available for this report; callers get NotSupportedException.
        /// </summary>
        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Excel export is likewise not available and throws NotSupportedException.
        /// </summary>
        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stores the width reduced by 25, so 800 becomes 775.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Stores the identifier as given, with no checks.
        /// </summary>
        public void setGraphID(string id)
        {
            this.graphID = id;
        }

    }
}
