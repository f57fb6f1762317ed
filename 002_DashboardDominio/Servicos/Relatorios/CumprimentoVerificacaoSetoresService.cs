/*
 * Builds a report of realized sector records as an HTML grid, and exports the same grid to PDF or
 * Excel. GetData checks the date filter first. If the check passes, ApresentarDados queries the
 * repository with a specification that GetEspecifications assembles from the filter fields.
 * PreencheLinha then renders one row per record, using CalculaHodometro for odometer readings and
 * CarregarMotorista for driver names. GeneratePDF and GenerateExcel call GetData and wrap its
 * grid, and GetFilter lists the filters a user can apply. Every path reads the shared _filtro, and
 * a grid with rows also needs both repositories, which only the three-argument constructor sets.
 */
using Grid;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Specifications.Relatorios;
using System.Collections.Generic;
using Dashboard.Dominio.Interfaces;
using System.Linq;
using Dashboard.Dominio.ViewModel;
using System.Web.Mvc;
using System;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class CumprimentoVerificacaoSetoresService : Services
    {
        private readonly IRepository<SetoresRealizados> repositorio;
        private readonly IRepository<Motoristas> motoristas;
        private readonly IFiltro _filtro;

        /// <summary>
        /// Leaves all three fields null, so GetData, GetFilter and both exports cannot run on an
        /// instance built this way, because each of them dereferences _filtro.
        /// </summary>
        public CumprimentoVerificacaoSetoresService() { }

        /// <summary>
        /// Sets only the filter. That is enough for GetFilter, and for GetData when the date check
        /// fails. A passing check reaches ApresentarDados, which reads repositorio, and that field
        /// is still null here.
        /// </summary>
        public CumprimentoVerificacaoSetoresService(IFiltro filtro) => _filtro = filtro;

        public CumprimentoVerificacaoSetoresService(IRepository<SetoresRealizados> repo, IRepository<Motoristas> repoMotoristas, IFiltro filtro)
        {
            repositorio = repo;
            motoristas = repoMotoristas;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel viewModel;
            var gr = new Grid.Grid { gridName = "Cumprimento de Setores", CssClass = "tablePersonalBorda" };
            gr.addAttributes("width", "100%");
            gr.addHeader(new List<string> {
                "Setor", "Apelido", "Macro Setor", "Operação", "Veiculo", "Agenda", "Motorista", "Data Hora Início", "Data Hora Fim", "Duração da Operação", "Hodômetro Início", "Hodômetro Fim", "Horímetro Início", "Horímetro Fim", "Total Pacman", "% Concluído"
            });

            // When result turns false, the grid keeps its header and title but gets no rows. This
            // check runs before SetFiltroData, whose Convert.ToDateTime calls would throw on text
            // that does not parse.
            var result = true;
            var tipoFiltroData = _filtro.PegarTipoFiltro("data");
            var campoData = _filtro.PegarValorCampo("data");
            // An "igual" date must parse and an "ultimos" value must be non-empty. Any other type,
            // or no date filter at all, leaves result true.
            if ((tipoFiltroData == "igual" && !DateTime.TryParse(campoData, out _)) || (tipoFiltroData == "ultimos" && String.IsNullOrEmpty(campoData))) result = false;
            // For "entre", both ends must parse. For example, a valid start with an empty end
            // makes result false.
            if (tipoFiltroData == "entre")
            {
                string campoDataFim = _filtro.PegarValor2Campo("data");
                if (!(DateTime.TryParse(campoData, out _) && DateTime.TryParse(campoDataFim, out _))) result = false;
            }

            if (result) ApresentarDados(gr);

            viewModel = new BaseViewModel(gr);
            viewModel.dados.Add("Titulo", "Relatório de Cumprimento / Verificação de Setores");
            return viewModel;
        }

        /// <summary>
        /// Fills the grid in place. Records are sorted by sector description, then by start time,
        /// and the row shading alternates.
        /// </summary>
        private void ApresentarDados(Grid.Grid grid)
        {
            string cssClass = string.Empty;
            List<int> listaEmpresas = new List<int>();

            // Company codes are read only for the "lista" type. Otherwise the list stays empty,
            // and CarregarMotorista takes an empty list to mean drivers of any company.
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltroEmpresa = _filtro.PegarTipoFiltro("empresas");
                var valorCampoEmpresa = _filtro.PegarValorCampo("empresas");

                if (tipoFiltroEmpresa.Equals("lista"))
                    listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valorCampoEmpresa);
            }

            // The filter-built specification is ANDed with SetoresAtivos, so inactive records
            // never appear, whatever filters the user sets.
            var vetorSetores = repositorio
                .Find(GetEspecifications().And(EspecificacaoSetoresRealizados.SetoresAtivos()))
                .OrderBy(x => x.Setores.descricao)
                .ThenBy(x => x.datahora_inicio)
                .ToList();

            foreach (var setor in vetorSetores)
            {
                var row = new GridRow { CssClass = cssClass + " trPersonalBorda1" };
                PreencheLinha(row, setor, listaEmpresas);
                grid.addRow(row);
                // Toggles the stripe class. Rows 1, 3, 5 get " trPersonalBorda1" and rows 2, 4 get
                // "trPersonalCinza trPersonalBorda1". GeneratePDF's CSS shades the grey class.
                cssClass = string.IsNullOrEmpty(cssClass) ? "trPersonalCinza" : string.Empty;
            }
        }

        /// <summary>
        /// Adds exactly 16 cells in the order of the header list in GetData. Adding, removing or
        /// reordering a cell here needs the same change to the header.
        /// </summary>
        private void PreencheLinha(GridRow row, SetoresRealizados setor, List<int> listaEmpresas)
        {
            row.AddCell(new GridTd { InnerHtml = setor.Setores.descricao });
            row.AddCell(new GridTd { InnerHtml = setor.Setores.apelido });
            row.AddCell(new GridTd { InnerHtml = setor.Setores.macro_setor });
            // A record without an operation gets an empty cell. Setores and Veiculos are
            // dereferenced without such a check.
            row.AddCell(new GridTd { InnerHtml = (setor.Operacoes == null) ? string.Empty : setor.Operacoes.descricao });
            row.AddCell(new GridTd { InnerHtml = setor.Veiculos.identificador });
            row.AddCell(new GridTd { InnerHtml = setor.agenda });
            row.AddCell(new GridTd { InnerHtml = CarregarMotorista(setor.motorista, setor.codigoempresa, listaEmpresas), CssClass = "cellMotorista" });
            row.AddCell(new GridTd { InnerHtml = setor.datahora_inicio.ToString() });
            // A record that has not ended shows "00:00:00" as its end time.
            row.AddCell(new GridTd { InnerHtml = setor.datahora_fim.HasValue ? setor.datahora_fim.ToString() : "00:00:00" });
            // An open record is measured up to the current time. For example, a start of 08:00
            // with no end, read at 10:30, gives 02:30:00.
            var datahora = (setor.datahora_fim ?? DateTime.Now) - setor.datahora_inicio;
            // Durations under 24 hours print as hh:mm:ss. Longer ones add the day count, so 26.5
            // hours prints "1 dia(s) 02:30:00". The hh part holds only 0–23, which is why the days
            // must appear once the duration reaches 24 hours.
            var formatacao = datahora.TotalHours < 24 ? @"{0:hh\:mm\:ss}" : @"{0:d\ \d\i\a\(\s\)\ hh\:mm\:ss}";
            var hodometro = CalculaHodometro(setor);

            row.AddCell(new GridTd { InnerHtml = string.Format(formatacao, datahora) });
            row.AddCell(new GridTd { InnerHtml = hodometro == null ? string.Empty : hodometro.Item1 });
            row.AddCell(new GridTd { InnerHtml = hodometro == null ? string.Empty : hodometro.Item2 });
            int horasHorimetro, minutosHorimetro;
            // Treats horimetro as seconds and splits it into whole hours and minutes. For example,
            // 5400 gives 1 hour, then (1.5 − 1) × 60 = 30, printed "1:30". Minutes are not
            // zero-padded, so 3660 prints "1:1".
            horasHorimetro = (int)(setor.horimetro / 3600);
            minutosHorimetro = (int)((Convert.ToDecimal(setor.horimetro) / 3600 - horasHorimetro) * 60);
            row.AddCell(new GridTd { InnerHtml = horasHorimetro.ToString() + ":" + minutosHorimetro.ToString() });

            // Applies the same hours-and-minutes split to the end reading.
            horasHorimetro = Convert.ToInt32(setor.horimetro_fim) / 3600;
            minutosHorimetro = (int)((Convert.ToDecimal(setor.horimetro_fim) / 3600 - horasHorimetro) * 60);
            row.AddCell(new GridTd { InnerHtml = horasHorimetro.ToString() + ":" + minutosHorimetro.ToString() });
            row.AddCell(new GridTd { InnerHtml = $"{setor.pacman_cumpridos.ToString()}/{setor.pacman_total.ToString()}" });
            // A total of zero short-circuits to "0.00" instead of dividing, because decimal
            // division by zero throws. For example, 3 done of 4 gives 75 and prints "75.00 %"
            // through the culture's "N" format.
            var pacmanPorcentagem = !setor.pacman_total.Equals(0) ? (Convert.ToDecimal(setor.pacman_cumpridos) / Convert.ToDecimal(setor.pacman_total) * 100).ToString("N") : "0.00";
            row.AddCell(new GridTd { InnerHtml = pacmanPorcentagem + " %" });
        }

        /// <summary>
        /// Picks the vehicle's most recent calibration dated at or before the record's start. It
        /// returns null when there is none or its factor is not positive, and both odometer cells
        /// are then left empty.
        /// </summary>
        private Tuple<string, string> CalculaHodometro(SetoresRealizados setor)
        {
            var veiculo = setor.Veiculos.VeiculosFatorCalibragem.Where(x => x.datahora <= setor.datahora_inicio).OrderByDescending(x => x.datahora).FirstOrDefault();

            if (veiculo != null && veiculo.fatorcalibragem > 0)
            {
                string hodometroInicio, hodometroFim;
                double? diferencaTotal, hodometroPorFator, pulsosPorFator;

                // Odometer = (pulse reading − pulses accumulated at the base) / calibration factor
                // + base odometer. For example, (15000 − 5000) / 1000 + 200 = 210, printed
                // "210.00". A null operand makes the sum null, and Convert.ToDecimal turns that
                // into 0.
                hodometroInicio = Convert.ToDecimal((pulsosPorFator = ((diferencaTotal = (setor.hodometro - setor.vei_hod_pulsos_acumulados)) / veiculo.fatorcalibragem)) + setor.vei_hod_hodometro).ToString("N");
                // The end reading uses the same base pulses and base odometer as the start, with
                // hodometro_fim in place of hodometro.
                hodometroPorFator = ((diferencaTotal = (setor.hodometro_fim - setor.vei_hod_pulsos_acumulados)) / veiculo.fatorcalibragem);
                hodometroFim = Convert.ToDecimal((hodometroPorFator) + setor.vei_hod_hodometro).ToString("N");
                return new Tuple<string, string>(hodometroInicio, hodometroFim);
            }

            return null;
        }

        /// <summary>
        /// Resolves a comma-separated list of registration numbers into driver names joined by ",
        /// ". For example, "12,34" where only 12 is found gives "Name, Motorista não encontrado". A
        /// null motorista yields the placeholder alone.
        /// </summary>
        private string CarregarMotorista(string motorista, int? codigoEmpresa, List<int> listaEmpresas)
        {
            string resultado = string.Empty;

            if (motorista != null)
            {
                // Reloads the whole driver list on every call, which happens once per grid row. It
                // keeps drivers that have a registration number and belong to a listed company, or
                // to any company when the list is empty.
                var motoristasEmpresas = motoristas
                    .List()
                    .Where(x => x.matricula != null && (listaEmpresas.Count == 0 || listaEmpresas.Contains(x.codigoempresa)))
                    .ToList();

                List<string> nomes = new List<string>();
                // The split does not trim, so "12, 34" looks up " 34", which matches no
                // registration number.
                string[] codigosIdentificadores = motorista.Split(',');

                for (int i = 0; i < codigosIdentificadores.Length; i++)
                {
                    string identificador = codigosIdentificadores[i];
                    // A driver must also belong to the record's own company. int.Equals against a
                    // null codigoEmpresa is false, so a record with no company never finds a name.
                    var result = motoristasEmpresas.FirstOrDefault(x => x.matricula.Equals(identificador) && x.codigoempresa.Equals(codigoEmpresa));
                    nomes.Add(result == null ? "Motorista não encontrado" : result.nome);
                }

                resultado = string.Join(", ", nomes);
            }
            else
            {
                resultado = "Motorista não encontrado";
            }

            return resultado;
        }

        /// <summary>
        /// Describes the filters offered for this report, each with the SQL that lists its choices.
        /// The company selection narrows those choice lists.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson json = new FiltroJson();
            string filtroEmpresas = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                var values = _filtro.PegarValorCampo("empresas");
                // Company codes are read here as strings, and entries that do not parse as
                // integers are dropped. For example, ["1","x","3"] gives " and CODIGOEMPRESA in
                // (1,3)". If nothing parses, no clause is added.
                var empresas = JsonConvert.DeserializeObject<List<string>>(values);

                var codigosEmpresas = new List<int>();
                foreach (var empresa in empresas)
                    if (int.TryParse(empresa, out int codigo)) codigosEmpresas.Add(codigo);

                if (codigosEmpresas.Count > 0)
                    filtroEmpresas = " and CODIGOEMPRESA in (" + string.Join(",", codigosEmpresas) + ")";
            }

            // The same company clause is appended after APAGADO = 'F' in each of the four choice
            // queries.
            string sqlListaVeiculo = $"SELECT DISTINCT IDENTIFICADOR, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'{filtroEmpresas}";
            json.AddFiltro(new FiltroDisponivel("identificador", "Veículo", "texto", sqlListaVeiculo));
            json.AddFiltro(new FiltroDisponivel("operacao", "Operação", "texto", $"SELECT DISTINCT DESCRICAO FROM operacoes WHERE APAGADO = 'F'{filtroEmpresas}"));
            json.AddFiltro(new FiltroDisponivel("setor", "Setor", "texto", $"SELECT DISTINCT CODIGO, DESCRICAO FROM setores WHERE APAGADO = 'F'{filtroEmpresas}"));
            json.AddFiltro(new FiltroDisponivel("macro_setor", "Macro Setor", "texto", $"SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'{filtroEmpresas}"));
            // The date filter carries no choice query. Its "data" type pairs with the date rules
            // checked in GetData and applied in SetFiltroData.
            json.AddFiltro(new FiltroDisponivel("data", "Data", "data"));

            return json.GetJson();
        }

        /// <summary>
        /// Renders the GetData grid to a landscape PDF and returns the path where the file can be
        /// reached.
        /// </summary>
        public string GeneratePDF()
        {
            var viewModel = (IBaseViewModel)GetData(true);
            List<System.Web.IHtmlString> ObjsGrid = new List<System.Web.IHtmlString>() { viewModel.getGridHtml() };
            PDF pdf = new PDF(ObjsGrid);

            pdf.setFileName("Cumprimento - Verificação de Setores");
            pdf.setHeader("Cumprimento / Verificação de Setores");
            // These class names must match those set on the grid and cells: tablePersonalBorda in
            // GetData, trPersonalCinza in ApresentarDados and cellMotorista in PreencheLinha.
            pdf.AddCss(@"
                        td {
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
                            font-size:8px;
                        }

                        .tdData {
                            width: 79px;
                        }

                        .cellMotorista {
                            width: 120px;
                        }

                        .tablePersonalBorda tr {
                            height:20px;
                        }");

            pdf.setOrientation("landscape");
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        public void setTotalWidth(int width)
        {
        }

        public IViewModel GetDataDetalhamento()
        {
            return null;
        }

        public void setGraphID(string id)
        {
        }

        /// <summary>
        /// Builds the workbook from the same view model as GetData, passing along the current
        /// filter and the list of available filters from GetFilter.
        /// </summary>
        public string GenerateExcel()
        {
            var viewModel = (IBaseViewModel)GetData(true);

            Excel excel = new Excel(viewModel, "CumprimentoVerificacaoSetores", "", true, _filtro, GetFilter());
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        /// <summary>
        /// Starts from records that have a sector code, then ANDs one condition per filled field,
        /// in a fixed order. A field whose filter type matches no case leaves the specification
        /// unchanged.
        /// </summary>
        private IEspecificacao<SetoresRealizados> GetEspecifications()
        {
            IEspecificacao<SetoresRealizados> especificacao = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas")) especificacao = SetFiltroEmpresas(especificacao);
            if (_filtro.CampoContemValor("identificador")) especificacao = SetFiltroIdentificador(especificacao);
            if (_filtro.CampoContemValor("operacao")) especificacao = SetFiltroOperacao(especificacao);
            if (_filtro.CampoContemValor("setor")) especificacao = SetFiltroSetor(especificacao);
            if (_filtro.CampoContemValor("macro_setor")) especificacao = SetFiltroMacroSetor(especificacao);
            if (_filtro.CampoContemValor("data")) especificacao = SetFiltroData(especificacao);

            return especificacao;
        }

        /// <summary>
        /// "igual" and "entre" convert text that GetData has already parsed successfully. For
        /// "ultimos", GetData only rejects an empty value, so a non-numeric count throws
        /// FormatException in Convert.ToInt32. "hoje", "ontem", "semana", "mes" and "ano" need no
        /// value.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroData(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFiltro = _filtro.PegarTipoFiltro("data");
            string campo = _filtro.PegarValorCampo("data");
            string campoExtra;

            switch (tipoFiltro)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(campo)));
                    break;

                case "entre":
                    campoExtra = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(campo), Convert.ToDateTime(campoExtra)));
                    break;

                case "hoje":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataHoje());
                    break;

                case "ontem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataOntem());
                    break;

                case "semana":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataSemana());
                    break;

                case "mes":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataMes());
                    break;

                case "ano":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataAno());
                    break;

                case "ultimos":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(campo)));
                    break;
            }

            return especificacao;
        }

        /// <summary>
        /// Applies the same four-way pattern as the sector, operation and vehicle filters. "lista"
        /// and "selecionar" share one branch that splits on commas without trimming.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroMacroSetor(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
            string campo = _filtro.PegarValorCampo("macro_setor");
            List<string> valores;

            switch (tipoFiltro)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.MacroSetorIgual(campo));
                    break;

                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(campo));
                    break;

                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemMacroSetor(campo));
                    break;

                case "lista":
                case "selecionar":
                    valores = campo.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaMacroSetores(valores));
                    break;
            }

            return especificacao;
        }

        /// <summary>
        /// "igual", "diferente" and "contem" pass the raw text to the matching sector condition. A
        /// list like "A,B" becomes ["A","B"].
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroSetor(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFiltro = _filtro.PegarTipoFiltro("setor");
            string campo = _filtro.PegarValorCampo("setor");
            List<string> valores;

            switch (tipoFiltro)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.SetorIgual(campo));
                    break;

                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.SetorDiferente(campo));
                    break;

                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemSetor(campo));
                    break;

                case "lista":
                case "selecionar":
                    valores = campo.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaSetores(valores));
                    break;
            }

            return especificacao;
        }

        /// <summary>
        /// Unknown filter types fall through the switch and add no operation condition.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroOperacao(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFiltro = _filtro.PegarTipoFiltro("operacao");
            string campo = _filtro.PegarValorCampo("operacao");
            List<string> valores;

            switch (tipoFiltro)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.OperacaoIgual(campo));
                    break;

                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.OperacaoDiferente(campo));
                    break;

                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemOperacao(campo));
                    break;

                case "lista":
                case "selecionar":
                    valores = campo.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaOperacoes(valores));
                    break;
            }

            return especificacao;
        }

        /// <summary>
        /// Filters by vehicle identifier. The choices are the IDENTIFICADOR values that GetFilter
        /// lists from the veiculos table.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroIdentificador(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFiltro = _filtro.PegarTipoFiltro("identificador");
            string campo = _filtro.PegarValorCampo("identificador");
            List<string> valores;

            switch (tipoFiltro)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.IdentificadorIgual(campo));
                    break;

                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(campo));
                    break;

                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemIdentificador(campo));
                    break;

                case "lista":
                case "selecionar":
                    valores = campo.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaIdentificadores(valores));
                    break;
            }

            return especificacao;
        }

        /// <summary>
        /// Only the "lista" type filters. An empty JSON array adds no condition, so records from
        /// every company are kept. ApresentarDados parses the same value again to restrict the
        /// driver lookup.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroEmpresas(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFiltro = _filtro.PegarTipoFiltro("empresas");
            string campo = _filtro.PegarValorCampo("empresas");

            if (tipoFiltro.Equals("lista"))
            {
                var empresas = JsonConvert.DeserializeObject<List<int>>(campo);
                if (empresas.Count > 0) especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaEmpresas(empresas));
            }

            return especificacao;
        }
    }
}
