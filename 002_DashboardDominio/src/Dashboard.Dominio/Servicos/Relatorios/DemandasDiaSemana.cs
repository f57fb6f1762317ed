/*
 * Builds two grids over the same filtered set of opened demands: a 24-row heat map counting
 * demands per opening hour and weekday, and a row-per-demand listing. Both GetData and
 * GetDataDetalhamento load records through getEspecifications, which turns the current state of
 * the shared _filtro into one ANDed specification. While building cells, GetData writes "horario"
 * and "dia_semana" entries into that same _filtro and serializes it into each cell's click data. A
 * click therefore carries filters that a detail request can feed back into getEspecifications.
 * GetFilter describes the selectable filter fields to the client.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.UI.DataVisualization.Charting;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service behind the "Demandas Abertas X Dia da Semana" view; every data method depends
    /// on the repository and filter passed to the two-argument constructor.
    /// </summary>
    public class DemandasDiaSemana : Services
    {
        /// <summary>
        /// Source of Demandas records, queried only through the specification built by
        /// getEspecifications.
        /// </summary>
        private IRepository<Demandas> repositorio;
        /// <summary>
        /// Filter state shared by every method here: getEspecifications reads it, and GetData adds
        /// hour and weekday entries to it.
        /// </summary>
        private IFiltro _filtro;
        private int totalWidth { get; set; }
        private string graphID { get; set; }
        /// <summary>
        /// Leaves repositorio and _filtro null, so GetData, GetDataDetalhamento and
        /// getEspecifications need an instance built with the other constructor.
        /// </summary>
        public DemandasDiaSemana() { }
        public DemandasDiaSemana(IRepository<Demandas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            // Fetches the filtered records once; every count below is an in-memory LINQ scan over
            // this list, 24 hours times 7 days.
            var dados = repositorio.Find(getEspecifications()).ToList();

            var grid = new Components.Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.addHeader(new List<string> { "Horário", "Domingo", "Segunda-feira", "Terça-feira", "Quarta-feira", "Quinta-feira", "Sexta-feira", "Sábado" });
            var CssClass = string.Empty;
            var pt = new System.Globalization.CultureInfo("pt-BR");
            // Finds the busiest (weekday, opening hour) pair; its count is the scale for every
            // cell's highlight level, and FirstOrDefault yields null when no record matched.
            var totalClasse = dados.GroupBy(x => new { dia_semana = x.dia_semana, Hour = Convert.ToDateTime(x.data_abertura).Hour })
                   .Select(x => new { totalRegistros = x.Count(), dia_semana = x.Key.dia_semana, Hour = x.Key.Hour })
                   .OrderByDescending(x => x.totalRegistros).FirstOrDefault();
            // With no records the scale is 0, both thresholds become 0, and every cell ends up
            // with zero and an empty class.
            var maior = (totalClasse == null ? 0 : totalClasse.totalRegistros);

            // Integer thirds of the peak define three bands; for maior = 10, terco1 = 3 and terco2
            // = 6, so counts 1–2 get level 1, 3–5 level 2 and 6–10 level 3. When maior is 1 or 2
            // both thresholds are 0, so any nonzero cell falls through to level 3.
            var terco1 = maior / 3;
            var terco2 = (maior / 3) * 2;
            // One grid row per hour 0–23; each row gets an hour label and then seven weekday cells
            // from Sunday to Saturday, in the same order as the header.
            for (int counter = 0; counter < 24; counter++)
            {
                var Coluna = new List<ICell>();

                Coluna.Add(new GridTd { InnerHtml = counter + "h", Align = "center" });

                // Sets the hour filter once per row, after dados was already fetched, so it
                // affects only the serialized click payload, not the counts; the weekday blocks
                // below change only dia_semana.
                _filtro.AddFiltro("horario", counter.ToString(), string.Empty, "igual", "");
                // A record counts only when dia_semana equals the pt-BR culture's day name
                // exactly, because string.Equals is case-sensitive, and its opening time falls in
                // this hour.
                var total = dados.Where(d => d.dia_semana.Equals(pt.DateTimeFormat.GetDayName(DayOfWeek.Sunday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                // Weekday filter for this cell's click payload, written after counting so the
                // count is unaffected.
                _filtro.AddFiltro("dia_semana", pt.DateTimeFormat.GetDayName(DayOfWeek.Sunday), string.Empty, "igual", "");
                // Zero-count cells get no highlight class, so empty slots stay unstyled instead of
                // falling into level 1.
                if(!total.Equals(0))
                {
                    if (total < terco1)
                        CssClass = "destaqueNivel1";
                    else if (total >= terco1 && total < terco2)
                        CssClass = "destaqueNivel2";
                    else
                        CssClass = "destaqueNivel3";
                }
                else
                {
                    CssClass = String.Empty;
                }
                // Click data for the cell: the detail URL and the serialized filters as they stand
                // at this moment, so each cell carries its own hour and weekday.
                var GridEvents = new GridEvents { click = "openNewReport()" };
                // The detail URL is the app setting under the key Util.GetRequisicaoInterna
                // followed by the "DemandasDiaSemana/Detalhamento" path.
                GridEvents.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                GridEvents.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                Coluna.Add(new GridTd { gridEvents = GridEvents, CssClass = CssClass });


                // Monday repeats the Sunday steps: count, set the weekday filter, pick a class,
                // then attach click data. The Tuesday through Saturday blocks follow the same
                // pattern, and every block resets CssClass.
                total = dados.Where(d => d.dia_semana.Equals(pt.DateTimeFormat.GetDayName(DayOfWeek.Monday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", pt.DateTimeFormat.GetDayName(DayOfWeek.Monday), string.Empty, "igual", "");
                if (!total.Equals(0))
                {
                    if (total < terco1)
                        CssClass = "destaqueNivel1";
                    else if (total >= terco1 && total < terco2)
                        CssClass = "destaqueNivel2";
                    else
                        CssClass = "destaqueNivel3";
                }
                else
                {
                    CssClass = String.Empty;
                }
                GridEvents = new GridEvents { click = "openNewReport()" };
                GridEvents.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                GridEvents.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                Coluna.Add(new GridTd { gridEvents = GridEvents, CssClass = CssClass });

                total = dados.Where(d => d.dia_semana.Equals(pt.DateTimeFormat.GetDayName(DayOfWeek.Tuesday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", pt.DateTimeFormat.GetDayName(DayOfWeek.Tuesday), string.Empty, "igual", "");
                if (!total.Equals(0))
                {
                    if (total < terco1)
                        CssClass = "destaqueNivel1";
                    else if (total >= terco1 && total < terco2)
                        CssClass = "destaqueNivel2";
                    else
                        CssClass = "destaqueNivel3";
                }
                else
                {
                    CssClass = String.Empty;
                }
                GridEvents = new GridEvents { click = "openNewReport()" };
                GridEvents.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                GridEvents.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                Coluna.Add(new GridTd { gridEvents = GridEvents, CssClass = CssClass });

                total = dados.Where(d => d.dia_semana.Equals(pt.DateTimeFormat.GetDayName(DayOfWeek.Wednesday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", pt.DateTimeFormat.GetDayName(DayOfWeek.Wednesday), string.Empty, "igual", "");
                if (!total.Equals(0))
                {
                    if (total < terco1)
                        CssClass = "destaqueNivel1";
                    else if (total >= terco1 && total < terco2)
                        CssClass = "destaqueNivel2";
                    else
                        CssClass = "destaqueNivel3";
                }
                else
                {
                    CssClass = String.Empty;
                }
                GridEvents = new GridEvents { click = "openNewReport()" };
                GridEvents.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                GridEvents.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                Coluna.Add(new GridTd { gridEvents = GridEvents, CssClass = CssClass });

                total = dados.Where(d => d.dia_semana.Equals(pt.DateTimeFormat.GetDayName(DayOfWeek.Thursday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", pt.DateTimeFormat.GetDayName(DayOfWeek.Thursday), string.Empty, "igual", "");
                if (!total.Equals(0))
                {
                    if (total < terco1)
                        CssClass = "destaqueNivel1";
                    else if (total >= terco1 && total < terco2)
                        CssClass = "destaqueNivel2";
                    else
                        CssClass = "destaqueNivel3";
                }
                else
                {
                    CssClass = String.Empty;
                }
                GridEvents = new GridEvents { click = "openNewReport()" };
                GridEvents.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                GridEvents.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                Coluna.Add(new GridTd { gridEvents = GridEvents, CssClass = CssClass });

                total = dados.Where(d => d.dia_semana.Equals(pt.DateTimeFormat.GetDayName(DayOfWeek.Friday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", pt.DateTimeFormat.GetDayName(DayOfWeek.Friday), string.Empty, "igual", "");
                if (!total.Equals(0))
                {
                    if (total < terco1)
                        CssClass = "destaqueNivel1";
                    else if (total >= terco1 && total < terco2)
                        CssClass = "destaqueNivel2";
                    else
                        CssClass = "destaqueNivel3";
                }
                else
                {
                    CssClass = String.Empty;
                }
                GridEvents = new GridEvents { click = "openNewReport()" };
                GridEvents.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                GridEvents.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                Coluna.Add(new GridTd { gridEvents = GridEvents, CssClass = CssClass });

                total = dados.Where(d => d.dia_semana.Equals(pt.DateTimeFormat.GetDayName(DayOfWeek.Saturday)) && Convert.ToDateTime(d.data_abertura).Hour.Equals(counter)).Count();
                _filtro.AddFiltro("dia_semana", pt.DateTimeFormat.GetDayName(DayOfWeek.Saturday), string.Empty, "igual", "");
                if (!total.Equals(0))
                {
                    if (total < terco1)
                        CssClass = "destaqueNivel1";
                    else if (total >= terco1 && total < terco2)
                        CssClass = "destaqueNivel2";
                    else
                        CssClass = "destaqueNivel3";
                }
                else
                {
                    CssClass = String.Empty;
                }
                GridEvents = new GridEvents { click = "openNewReport()" };
                GridEvents.jsFunctionData.Add("urlRelatorio", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/Detalhamento");
                GridEvents.jsFunctionData.Add("filtros", _filtro.SerializarFiltro());
                Coluna.Add(new GridTd { gridEvents = GridEvents, CssClass = CssClass });

                // Adds the finished row of one hour label and seven day cells; all rows share the
                // same border class.
                grid.addRow(new GridRow(Coluna) { CssClass = "trPersonalBorda1" });
            }
            // The title goes into the view model's dados dictionary next to the grid.
            return new BaseViewModel(grid) { dados = { { "Titulo", "Demandas Abertas X Dia da Semana" } } };
        }

        /// <summary>
        /// Lists each demand that matches the current filters; when a heat-map click has put hour
        /// and weekday into the filter, the listing narrows to that cell.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            var dados = repositorio.Find(getEspecifications()).ToList();

            var grid = new Dominio.Components.Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            // Text the grid shows when the query returns no demands.
            grid.emptyTableText = "Nenhuma demanda encontrada com as definições especificadas";
            grid.addHeader(new List<string> { "ID da Demanda", "Data de Abertura",
                                                    "Origem", "Responsável pela abertura",
                                                    "Tipo de demanda", "Macro Setor",
                                                    "Região", "Setor ", "Bairro",
                                                    "Data de Fechamento",
                                                    "Responsável",
                                                    "Prioridade", "Status" });
            // Carries the alternating stripe class from one row to the next; the first row starts
            // with no stripe.
            string CssClass = "";
            foreach (var d in dados.ToList())
            {
                // Responsavel, Fiscal and data_fechamento are null-checked and become empty cells,
                // while TipoServico, MacroSetor, Regiao, Setor and Bairro are read directly and
                // must be loaded. Dates are printed with the current culture's default format.
                grid.addRow(new GridRow(new List<ICell> {
                                        new GridTd { InnerHtml = d.codigo.ToString() },
                                        new GridTd { InnerHtml = Convert.ToDateTime(d.data_abertura).ToString() },
                                        new GridTd { InnerHtml = d.origem },
                                        new GridTd { InnerHtml = d.Responsavel != null ? d.Responsavel.NOME : String.Empty },
                                        new GridTd { InnerHtml = d.TipoServico.descricao },
                                        new GridTd { InnerHtml = d.MacroSetor.descricao },
                                        new GridTd { InnerHtml = d.Regiao.descricao },
                                        new GridTd { InnerHtml = d.Setor.descricao },
                                        new GridTd { InnerHtml = d.Bairro.descricao },
                                        new GridTd { InnerHtml = d.data_fechamento != null ? Convert.ToDateTime(d.data_fechamento).ToString() : string.Empty },
                                        new GridTd { InnerHtml = d.Fiscal != null ? d.Fiscal.nome : string.Empty },
                                        new GridTd { InnerHtml = d.prioridade },
                                        new GridTd { InnerHtml = d.status },
                                    }) { CssClass = CssClass + " trPersonalBorda1" });
                // Toggles the stripe: rows 1, 3, 5… get only " trPersonalBorda1", and rows 2, 4,
                // 6… get "trPersonalCinza trPersonalBorda1".
                CssClass = string.IsNullOrEmpty(CssClass) ? "trPersonalCinza" : string.Empty;

            }
            return new BaseViewModel(grid) { dados = { { "Titulo", "Detalhamento de Demandas Abertas X Dia da Semana" } } };
        }


        /// <summary>
        /// Starts from EspecificacaoDemandas.AberturaNotNull() and ANDs in one condition for each
        /// filter field that has a value and a recognised type. Fields with another type are
        /// skipped without error.
        /// </summary>
        private IEspecificacao<Demandas> getEspecifications()
        {
            var Especificacao = EspecificacaoDemandas.AberturaNotNull();

            // List fields apply only with type "selecionar"; the value is split on commas, so
            // "3,7" becomes ["3","7"], with no trimming and no removal of empty items.
            if (_filtro.CampoContemValor("macro_setor"))
            {
                var tipo = _filtro.PegarTipoFiltro("macro_setor");
                var valor = _filtro.PegarValorCampo("macro_setor");
                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    Especificacao = Especificacao.And(EspecificacaoDemandas.ListaMacroSetores(lista));
                }
            }
            if (_filtro.CampoContemValor("regiao"))
            {
                var tipo = _filtro.PegarTipoFiltro("regiao");
                var valor = _filtro.PegarValorCampo("regiao");
                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    Especificacao = Especificacao.And(EspecificacaoDemandas.ListaRegioes(lista));
                }
            }
            if (_filtro.CampoContemValor("setor"))
            {
                var tipo = _filtro.PegarTipoFiltro("setor");
                var valor = _filtro.PegarValorCampo("setor");
                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    Especificacao = Especificacao.And(EspecificacaoDemandas.ListaSetores(lista));
                }
            }
            if (_filtro.CampoContemValor("bairro"))
            {
                var tipo = _filtro.PegarTipoFiltro("bairro");
                var valor = _filtro.PegarValorCampo("bairro");
                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    Especificacao = Especificacao.And(EspecificacaoDemandas.ListaBairros(lista));
                }
            }
            if (_filtro.CampoContemValor("responsavel"))
            {
                var tipo = _filtro.PegarTipoFiltro("responsavel");
                var valor = _filtro.PegarValorCampo("responsavel");
                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    Especificacao = Especificacao.And(EspecificacaoDemandas.ListaResponsaveis(lista));
                }
            }
            // Hour applies only with type "igual"; Convert.ToInt32 throws FormatException when the
            // stored value is not numeric.
            if (_filtro.CampoContemValor("horario"))
            {
                var tipo = _filtro.PegarTipoFiltro("horario");
                var valor = _filtro.PegarValorCampo("horario");
                if (tipo.Equals("igual"))
                {
                    Especificacao = Especificacao.And(EspecificacaoDemandas.IgualHorarioAbertura(Convert.ToInt32(valor)));
                }
            }
            // Weekday applies only with type "igual" and is passed through as the day-name string
            // that GetData wrote.
            if (_filtro.CampoContemValor("dia_semana"))
            {
                var tipo = _filtro.PegarTipoFiltro("dia_semana");
                var valor = _filtro.PegarValorCampo("dia_semana");
                if (tipo.Equals("igual"))
                {
                    Especificacao = Especificacao.And(EspecificacaoDemandas.IgualDiaSemanaAbertura(valor));
                }
            }
            return Especificacao;
        }




        /// <summary>
        /// Lists five client-selectable filters, each typed "texto" and paired with a SQL query
        /// whose code column and description or name column supply the options. The "horario" and
        /// "dia_semana" filters are not listed; in the code shown they are set only by GetData.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtrosJson = new FiltroJson();
            filtrosJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
            });

            filtrosJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
            });

            filtrosJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
            });

            filtrosJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
            });

            filtrosJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "responsavel",
                NOMEAMIGAVEL = "Responsável",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM usuarios",
            });
            return filtrosJson.GetJson();
        }

        /// <summary>
        /// Export is not available for this report; callers get NotSupportedException.
        /// </summary>
        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stores the given width minus 25; for example, 400 becomes 375.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }


        /// <summary>
        /// Stores the identifier as given, without checking it.
        /// </summary>
        public void setGraphID(string id)
        {
            graphID = id;
        }
    }
}
