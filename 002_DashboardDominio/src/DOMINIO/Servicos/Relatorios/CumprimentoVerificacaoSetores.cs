/*
 * Builds a sector-completion report from completed-sector records and exports it as a grid, a PDF
 * or an Excel file. The filter object is shared by every step. GetData checks the date filter
 * first and only then calls ApresentarDados. ApresentarDados combines the specifications from
 * GetEspecifications, queries the repository and turns each record into a row through
 * PreencheLinha, which relies on CalculaHodometro and CarregarMotorista. GetFilter describes the
 * filters the user may choose, and GeneratePDF and GenerateExcel both reuse GetData to produce
 * their content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Specifications.Relatorios;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class CumprimentoVerificacaoSetores : Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Source of the completed-sector records that become report rows; it is queried once per
        /// report in ApresentarDados.
        /// </summary>
        private readonly IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Driver repository, read by CarregarMotorista to turn registration numbers into names.
        /// </summary>
        private readonly IRepository<Motoristas> motoristas;
        /// <summary>
        /// Supplies each filter field's type (such as "igual", "entre" or "lista") and its values;
        /// every query, validation and filter-definition step reads from it.
        /// </summary>
        private readonly IFiltro _filtro;

        public CumprimentoVerificacaoSetores() { }
        /// <summary>
        /// Only the filter is set here, so the repositories stay unassigned.
        /// </summary>
        public CumprimentoVerificacaoSetores(IFiltro filtro)
        {
            _filtro = filtro;
        }

        /// <summary>
        /// Full constructor that supplies both repositories and the filter needed to fill the grid.
        /// </summary>
        public CumprimentoVerificacaoSetores(IRepository<SetoresRealizados> repo, IRepository<Motoristas> repoMotoristas, IFiltro filtro)
        {
            repositorio = repo;
            motoristas = repoMotoristas;
            _filtro = filtro;
        }

        /// <summary>
        /// The grid is always returned with its header and title; rows are added only when the date
        /// filter passes validation.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            Grid.Grid grid = new Grid.Grid()
            {
                gridName = "Cumprimento de Setores",
                CssClass = "tablePersonalBorda"
            };

            grid.addAttributes("width", "100%");

            // The order of these sixteen headers must match the order of the AddCell calls in
            // PreencheLinha, or values land under the wrong column.
            grid.addHeader(new List<string>() {
                "Setor", "Apelido" ,"Macro Setor", "Operação", "Veiculo", "Agenda", "Motorista", "Data Hora Início", "Data Hora Fim","Duração da Operação", "Hodômetro Início", "Hodômetro Fim", "Horímetro Início", "Horímetro Fim",
                "Total Pacman", "% Concluído"
            });

            var validarFiltro = true;
            string tipoData = _filtro.PegarTipoFiltro("data");
            string valorData = _filtro.PegarValorCampo("data");
            DateTime dataValidar;

            // These checks run before any query so that SetFiltroData's Convert.ToDateTime never
            // gets an unparseable "igual" or "entre" value; an empty "ultimos" count is also
            // rejected.
            if ((tipoData == "igual" && !DateTime.TryParse(valorData, out dataValidar)) ||
                tipoData == "ultimos" && string.IsNullOrEmpty(valorData))
                validarFiltro = false;

            if (tipoData == "entre")
            {
                string valorData2 = _filtro.PegarValor2Campo("data");
                // Both ends of an "entre" range must parse; dataValidar is only a scratch target
                // for TryParse.
                if (!DateTime.TryParse(valorData, out dataValidar) ||
                    !DateTime.TryParse(valorData2, out dataValidar))
                    validarFiltro = false;
            }

            if (validarFiltro)
                ApresentarDados(grid);

            var viewModel = new BaseViewModel(grid);
            viewModel.dados.Add("Titulo", "Relatório de Cumprimento / Verificação de Setores");

            return viewModel;
        }

        /// <summary>
        /// Fills the grid with one row per matching record, ordered by sector description and then
        /// by start time.
        /// </summary>
        private void ApresentarDados(Grid.Grid grid)
        {
            string classTr = string.Empty;
            // An empty list means no company restriction; CarregarMotorista then searches drivers
            // from every company.
            List<int> listaEmpresas = new List<int>();
            if (_filtro.CampoContemValor("empresas"))
            {
                string tipo = _filtro.PegarTipoFiltro("empresas"), valor = _filtro.PegarValorCampo("empresas");
                // Only the "lista" filter type carries a JSON array of integer company codes, for
                // example "[3,7]"; any other type leaves the list empty.
                if (tipo.Equals("lista"))
                    listaEmpresas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(valor);
            }
                   
            // The user's filters are ANDed with the active-sector specification, and ToList runs
            // the query once before the rows are built.
            var setores = repositorio.Find(GetEspecifications().And(EspecificacaoSetoresRealizados.SetoresAtivos())).OrderBy(x => x.Setores.descricao).ThenBy(x => x.datahora_inicio).ToList();
            foreach (var setor in setores)
            {
                Grid.GridRow row = new Grid.GridRow()
                {
                    CssClass = classTr + " trPersonalBorda1"
                };

                PreencheLinha(row, setor, listaEmpresas);
                grid.addRow(row);

                // Alternates the row class to stripe the grid: the first row gets no extra class,
                // the second gets "trPersonalCinza", the third none again, and so on.
                classTr = string.IsNullOrEmpty(classTr) ? "trPersonalCinza" : string.Empty;
            }
        }


        /// <summary>
        /// Adds the cells in the same order as the headers built in GetData.
        /// </summary>
        private void PreencheLinha(GridRow row, SetoresRealizados setor, List<int> listaEmpresas)
        {
            row.AddCell(new GridTd() { InnerHtml = setor.Setores.descricao });
            row.AddCell(new GridTd() { InnerHtml = setor.Setores.apelido });
            row.AddCell(new GridTd() { InnerHtml = setor.Setores.macro_setor });
            // The operation may be missing, so its cell is left empty rather than dereferenced.
            row.AddCell(new GridTd() { InnerHtml = setor.Operacoes == null ? string.Empty : setor.Operacoes.descricao });
            row.AddCell(new GridTd() { InnerHtml = setor.Veiculos.identificador });
            row.AddCell(new GridTd() { InnerHtml = setor.agenda });
            row.AddCell(new GridTd() { InnerHtml = CarregarMotorista(setor.motorista, setor.codigoempresa, listaEmpresas), CssClass = "cellMotorista" });
            row.AddCell(new GridTd() { InnerHtml = setor.datahora_inicio.ToString() });
            // A record with no end time is shown as "00:00:00".
            row.AddCell(new GridTd() { InnerHtml = setor.datahora_fim == null ? "00:00:00" : setor.datahora_fim.ToString() });

            // For a record that is still open, the duration runs up to the current time, so it
            // grows on each reload.
            TimeSpan tempo = ((setor.datahora_fim == null) ? DateTime.Now - setor.datahora_inicio : (DateTime)setor.datahora_fim - setor.datahora_inicio);
            // Durations under a day print as hh:mm:ss; longer ones add a day count, so 26h30m
            // prints "1 dia(s) 02:30:00".
            string format = (tempo.TotalHours < 24) ? @"{0:hh\:mm\:ss}" : @"{0:d\ \d\i\a\(\s\)\ hh\:mm\:ss}";
            var hodometro = CalculaHodometro(setor);

            row.AddCell(new GridTd() { InnerHtml = string.Format(format, tempo) });
            // Both odometer cells stay empty when no usable calibration factor exists.
            row.AddCell(new GridTd() { InnerHtml = hodometro == null ? string.Empty : hodometro.Item1 });
            row.AddCell(new GridTd() { InnerHtml = hodometro == null ? string.Empty : hodometro.Item2 });

            // The hour meter is a seconds count split into hours and whole minutes; 5400 gives hrs
            // 1 and min (1.5 − 1) × 60 = 30, shown as "1:30". Minutes are not zero-padded, so 3660
            // prints "1:1".
            int hrs = (int)setor.horimetro / 3600;
            Int32 min = (Int32)(((Convert.ToDecimal(setor.horimetro) / 3600) - hrs) * 60);
            row.AddCell(new GridTd() { InnerHtml = hrs.ToString() + ":" + min.ToString() });

            // The end hour meter uses the same conversion, with Convert.ToInt32 in place of a
            // cast.
            hrs = Convert.ToInt32(setor.horimetro_fim) / 3600;
            min = (Int32)(((Convert.ToDecimal(setor.horimetro_fim) / 3600) - hrs) * 60);
            row.AddCell(new GridTd() { InnerHtml = hrs.ToString() + ":" + min.ToString() });

            row.AddCell(new GridTd() { InnerHtml = setor.pacman_cumpridos + "/" + setor.pacman_total });

            // The percentage of pacman points completed uses decimal division; 3 of 4 gives
            // "75.00" (the separator depends on culture). A total of zero yields "0.00" and avoids
            // a division by zero.
            string porcentagem = (!setor.pacman_total.Equals(0) ? (Convert.ToDecimal(setor.pacman_cumpridos) / Convert.ToDecimal(setor.pacman_total) * 100).ToString("N") : "0.00");
            row.AddCell(new GridTd() { InnerHtml = porcentagem + " %" });
        }

        /// <summary>
        /// Converts the raw start and end odometer pulse readings into distances using the
        /// vehicle's calibration factor; it returns null when no factor applies.
        /// </summary>
        private Tuple<string, string> CalculaHodometro(SetoresRealizados setor)
        {
            // Picks the most recent calibration whose timestamp is at or before the sector's
            // start, so a later recalibration does not change past records.
            var fatorCalibragem = setor.Veiculos.VeiculosFatorCalibragem.Where(x => x.datahora <= (DateTime)setor.datahora_inicio).OrderByDescending(x => x.datahora).FirstOrDefault();

            // A factor of zero or less is treated like having no calibration, which keeps the
            // division below from failing.
            if (fatorCalibragem != null && fatorCalibragem.fatorcalibragem > 0)
            {
                // Distance = (pulses − accumulated pulses) / factor + base odometer. With 15000
                // pulses, 5000 accumulated, factor 100 and base 200, the result is 100 + 200 =
                // 300, formatted as "300.00".
                var hodometroInicio = Convert.ToDecimal(((setor.hodometro - setor.vei_hod_pulsos_acumulados) / fatorCalibragem.fatorcalibragem) + setor.vei_hod_hodometro).ToString("N");
                var hodometroFinal = Convert.ToDecimal(((setor.hodometro_fim - setor.vei_hod_pulsos_acumulados) / fatorCalibragem.fatorcalibragem) + setor.vei_hod_hodometro).ToString("N");

                return new Tuple<string, string>(hodometroInicio, hodometroFinal);
            }

            return null;
        }

        /// <summary>
        /// Turns a comma-separated list of driver registration numbers into a comma-separated list
        /// of names, such as "12,15" → "Ana, Motorista não encontrado" when only the first one
        /// matches.
        /// </summary>
        private string CarregarMotorista(string motorista, int? codigoEmpresa, List<int> listaEmpresas)
        {
            string man = string.Empty;
            if (motorista != null)
            {
                // Loads the drivers that have a registration number, limited to the selected
                // companies when any are selected; this runs on every call, so once per row.
                var listaMotoristas = motoristas.List().Where(x => x.matricula != null && (listaEmpresas.Count == 0 || listaEmpresas.Contains(x.codigoempresa))).ToList();

                List<string> lista = new List<string>();
                string[] idMotorista = motorista.Split(',');

                for (int i = 0; i < idMotorista.Length; i++)
                {
                    var identificador = idMotorista[i];
                    // A match needs both the registration number and the record's own company
                    // code, because the same registration number can appear in different
                    // companies.
                    var findMotorista = listaMotoristas.FirstOrDefault(x => x.matricula.Equals(identificador) && x.codigoempresa.Equals(codigoEmpresa));

                    lista.Add((findMotorista == null) ? "Motorista não encontrado" : findMotorista.nome);
                }
                man = string.Join(", ", lista);
            }
            else
            {
                // A record with no driver value shows a single "not found" text.
                man = "Motorista não encontrado";
            }

            return man;
        }

        /// <summary>
        /// Describes the filters the report offers; each text filter carries a SQL query that lists
        /// its selectable options.
        /// </summary>
        public JsonResult GetFilter()
        {
            FiltroJson json = new FiltroJson();

            string condicao = string.Empty;
            if (_filtro.CampoContemValor("empresas"))
            {
                // Company codes are read here as strings, and only entries that parse as integers
                // are kept before they are joined into the IN clause.
                List<string> codigoEmpresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                int codigo;
                codigoEmpresas = codigoEmpresas.Where(c => int.TryParse(c, out codigo)).ToList();
                // If nothing is valid, no company condition is added and the option lists cover
                // every company.
                if (codigoEmpresas.Count > 0)
                    condicao = " and CODIGOEMPRESA in (" + string.Join(",", codigoEmpresas) + ")";
            }

            // The same company condition is appended to each of the four option queries; the date
            // filter needs no option list.
            string parameter = "SELECT DISTINCT IDENTIFICADOR, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + condicao;
            json.AddFiltro(new FiltroDisponivel("identificador", "Veículo", "texto", parameter));
            json.AddFiltro(new FiltroDisponivel("operacao", "Operação", "texto", "SELECT DISTINCT DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + condicao));
            json.AddFiltro(new FiltroDisponivel("setor", "Setor", "texto", "SELECT DISTINCT CODIGO, DESCRICAO FROM setores WHERE APAGADO = 'F'" + condicao));
            json.AddFiltro(new FiltroDisponivel("macro_setor", "Macro Setor", "texto", "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + condicao)); 
            json.AddFiltro(new FiltroDisponivel("data", "Data", "data"));
            

            return json.GetJson();
        }

        /// <summary>
        /// Renders the grid HTML to a landscape PDF and returns the URL path of the file.
        /// </summary>
        public string GeneratePDF()
        {
            var viewModel = (BaseViewModel)GetData(true);

            PDF pdf = new PDF(new List<IHtmlString>() { viewModel.getGridHtml() });
            pdf.setFileName("Cumprimento - Verificação de Setores");
            pdf.setHeader("Cumprimento / Verificação de Setores");
            // These CSS class names match those set on the grid, the rows and the driver cells, so
            // the striping and widths carry over into the PDF.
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

        public string GenerateExcel()
        {
            var viewModel = (BaseViewModel)GetData(true);

            // The filter and the filter definitions from GetFilter are passed along with the grid
            // data to build the spreadsheet.
            Excel excel = new Excel(viewModel, "CumprimentoVerificacaoSetores", "", true, _filtro, GetFilter(), false);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public void setTotalWidth(int width)
        {
        }

        /// <summary>
        /// Starts from records that have a sector code and ANDs one specification for each filter
        /// field that holds a value; fields without a value add no restriction.
        /// </summary>
        private IEspecificacao<SetoresRealizados> GetEspecifications()
        {
            IEspecificacao<SetoresRealizados> espec = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas"))
                espec = SetFiltroEmpresas(espec);

            if (_filtro.CampoContemValor("identificador"))
                espec = SetFiltroIdentificador(espec);

            if (_filtro.CampoContemValor("operacao"))
                espec = SetFiltroOperacao(espec);

            if (_filtro.CampoContemValor("setor"))
                espec = SetFiltroSetor(espec);
            
            if (_filtro.CampoContemValor("macro_setor"))
                espec = SetFiltroMacroSetor(espec);
            
            if (_filtro.CampoContemValor("data"))
                espec = SetFiltroData(espec);

            return espec;
        }

        /// <summary>
        /// Maps the date filter type to a specification; an unknown type leaves the specification
        /// unchanged.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroData(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFilter = _filtro.PegarTipoFiltro("data"), value = _filtro.PegarValorCampo("data");
            switch (tipoFilter)
            {
                case "igual":
                    // Convert.ToDateTime throws on bad input, which is why GetData validates
                    // "igual" and "entre" before ApresentarDados can reach this point.
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(value)));
                    break;
                case "entre":
                    string valor = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(value), Convert.ToDateTime(valor)));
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
                    // For "ultimos", the value is read as a count and converted with
                    // Convert.ToInt32.
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(value)));
                    break;
            }
            return especificacao;
        }

        /// <summary>
        /// Macro-sector filter: exact match, exclusion, substring match, or a comma-separated list
        /// for both "lista" and "selecionar".
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroMacroSetor(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFilter = _filtro.PegarTipoFiltro("macro_setor"), value = _filtro.PegarValorCampo("macro_setor");
            switch (tipoFilter)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.MacroSetorIgual(value));
                    break;
                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(value));
                    break;
                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemMacroSetor(value));
                    break;
                case "lista":
                case "selecionar":
                    // The value is split on commas without trimming, so "A, B" produces the
                    // entries "A" and " B".
                    List<string> listaOperacoes = value.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaMacroSetores(listaOperacoes));
                    break;
            }
            return especificacao;
        }

        /// <summary>
        /// Sector filter with the same four match types as the macro-sector filter.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroSetor(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFilter = _filtro.PegarTipoFiltro("setor"), value = _filtro.PegarValorCampo("setor");
            switch (tipoFilter)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.SetorIgual(value));
                    break;
                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.SetorDiferente(value));
                    break;
                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemSetor(value));
                    break;
                case "lista":
                case "selecionar":
                    List<string> listaOperacoes = value.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaSetores(listaOperacoes));
                    break;
            }
            return especificacao;
        }
        /// <summary>
        /// Operation filter with the same four match types; unknown types add nothing.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroOperacao(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFilter = _filtro.PegarTipoFiltro("operacao"), value = _filtro.PegarValorCampo("operacao");
            switch (tipoFilter)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.OperacaoIgual(value));
                    break;
                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.OperacaoDiferente(value));
                    break;
                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemOperacao(value));
                    break;
                case "lista":
                case "selecionar":
                    List<string> listaOperacoes = value.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaOperacoes(listaOperacoes));
                    break;            
            }
            return especificacao;
        }

        /// <summary>
        /// Vehicle identifier filter; a list value such as "V1,V2" becomes two identifiers.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroIdentificador(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFilter = _filtro.PegarTipoFiltro("identificador"), value = _filtro.PegarValorCampo("identificador");
            switch (tipoFilter)
            {
                case "igual":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.IdentificadorIgual(value));
                    break;
                case "diferente":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(value));
                    break;
                case "contem":
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemIdentificador(value));
                    break;
                case "lista":
                case "selecionar":
                    List<string> listaIdentificadores = value.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaIdentificadores(listaIdentificadores));
                    break;
            }
            return especificacao;
        }

        /// <summary>
        /// Restricts the records to the selected companies only when the type is "lista" and the
        /// JSON array is not empty.
        /// </summary>
        private IEspecificacao<SetoresRealizados> SetFiltroEmpresas(IEspecificacao<SetoresRealizados> especificacao)
        {
            string tipoFilter = _filtro.PegarTipoFiltro("empresas"), value = _filtro.PegarValorCampo("empresas");
            if (tipoFilter.Equals("lista"))
            {
                List<int> listaEmpresas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(value);
                if (listaEmpresas.Count > 0)
                    especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaEmpresas(listaEmpresas));
            }
            return especificacao;
        }

        public IViewModel GetDataDetalhamento()
        {
            return null;
        }
        public void setGraphID(string id)
        {
        }


    }
}
