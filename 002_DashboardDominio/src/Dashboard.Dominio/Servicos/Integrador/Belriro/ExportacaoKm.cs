/*
 * Builds an odometer export in which each telemetry group, keyed by vehicle and reading time,
 * carries its summed odometer value plus the line runs and driver logins recorded for the same
 * vehicle. GetData runs three repository queries, and each is narrowed by a specification built
 * from the shared IFiltro, so the optional data and veiculo equality filters apply alike to
 * telemetry, terminal lines and logins. The results are grouped in memory, matched to each
 * telemetry group by vehicle code and formatted as strings into view models. The private nested
 * classes only carry projected values between the queries and that loop.
 */
using System;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel.Integrador;
using Dashboard.Dominio.Interfaces.Integrador;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Integrador;
using Dashboard.Dominio.ViewModel.Integrador.Belriro;


namespace Dashboard.Dominio.Servicos.Integrador.Belriro
{
    public class ExportacaoKm : ServicesIntegrador
    {
        private IRepository<TelemetriaRo> telemetriaRo;
        private IRepository<LinhasTerminais> linhasTerminais;
        private IRepository<LoginMotoristas> loginMotoristas;
        /// <summary>
        /// Read by all three specification builders, so one filter state shapes every query of a
        /// GetData call.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Only stores the dependencies; no query runs until GetData is called.
        /// </summary>
        public ExportacaoKm(IRepository<TelemetriaRo> telemetriaRo, IRepository<LinhasTerminais> linhasTerminais, IRepository<LoginMotoristas> loginMotoristas, IFiltro filtro)
        {
            this.telemetriaRo = telemetriaRo;
            this.linhasTerminais = linhasTerminais;
            this.loginMotoristas = loginMotoristas;
            this._filtro = filtro;
        }

        public IViewModelIntegrador GetData()
        {
            IViewModelIntegrador viewIntegrador = new ViewModelIntegrador();

            // The projection never sets hora, so it stays null on every row and adds nothing to
            // the grouping below.
            var telemetriaKm = telemetriaRo.Find(getEspecificationsTelemetriaRo(), x => new TelemetriaExportacaoKm
            {
                data = x.datahora,
                km_hodometro = x.hodometro,
                codigo_veiculo = x.codigo_veiculo,
                veiculo = x.Veiculo.identificador
            });

            // Because hora is always null, rows are effectively merged by vehicle, code and exact
            // timestamp, and their hodometro values are added; two readings with the same
            // timestamp of 100 and 150 become one row of 250.
            var telemetriaGroup = telemetriaKm.GroupBy(x => new { x.veiculo, x.hora, x.data, x.codigo_veiculo })
                                    .Select(x => new TelemetriaExportacaoKm
                                    {
                                        data = x.Key.data,
                                        hora = x.Key.hora,
                                        veiculo = x.Key.veiculo,
                                        codigo_veiculo = x.Key.codigo_veiculo,
                                        km_hodometro = x.Sum(s => s.km_hodometro)
                                    }).ToList();

            // linha joins three identifiers with slashes, for example "10/2/1"; the specification
            // has already excluded rows without LinhasTabelas or an arrival vehicle.
            var linhasTerminaisModel = linhasTerminais.Find(getEspecificationsLinhasTerminais(), x => new LinhaExportacaoKm
            {
                codigo_veiculo = x.codigo_veiculo_chegada,
                hora_inicio = x.LinhasTabelas.data_hora_ativacao,
                hora_fim = x.LinhasTabelas.data_hora_fim_realizado,
                linha = x.LinhasTabelas.identificador_linha + "/" + x.LinhasTabelas.identificador_tabela + "/" + x.LinhasTabelas.identificador_jornada,
                data_execucao = x.LinhasTabelas.data_execucao
            });


            // Grouping on every projected field removes rows that are fully identical, so each
            // distinct run appears once.
            var linhasTerminaisGroup = linhasTerminaisModel.GroupBy(x => new { x.codigo_veiculo, x.hora_fim, x.hora_inicio, x.linha, x.data_execucao })
                                    .Select(x => new LinhaExportacaoKm
                                    {
                                        codigo_veiculo = x.Key.codigo_veiculo,
                                        hora_fim = x.Key.hora_fim,
                                        hora_inicio = x.Key.hora_inicio,
                                        linha = x.Key.linha,
                                        data_execucao = x.Key.data_execucao
                                    }).ToList();

            // Materialised once and reused for every telemetry group in the loop below.
            var loginMotoristaTerminal = loginMotoristas.Find(getEspecificationsLoginMotoristas(), x => new MotoristaExportacaoKm
            {
                dataLogin = x.datalogin,
                dataLogOut = x.datalogout,
                matricula = x.Motoristas.matricula,
                codigoveiculo = x.codigoveiculo
            }).ToList();

            foreach (var registro in telemetriaGroup)
            {

                ExportacaoKmViewModel viewModel = new ExportacaoKmViewModel();
                // The "N" format uses the current culture, with group separators and two decimals.
                viewModel.km_hodometro = registro.km_hodometro.ToString("N");
                viewModel.data = registro.data == null ? null : Convert.ToDateTime(registro.data).ToShortDateString();
                // Takes the second space-separated token of the default culture's date-time
                // string, that is the time part such as "14:30:00"; both data and hora stay null
                // when the reading has no timestamp.
                viewModel.hora = registro.data == null ? null : Convert.ToDateTime(registro.data).ToString().Split(' ')[1];
                viewModel.veiculo = registro.veiculo;

                // codigo_veiculo is nullable here, so lines with a null code never match a
                // telemetry vehicle; matches are listed by start time.
                foreach (var linha in linhasTerminaisGroup.Where(x => x.codigo_veiculo == registro.codigo_veiculo).OrderBy(x => x.hora_inicio))
                {
                    // Keeps only runs executed on the same calendar day as the reading; when both
                    // dates are null the two nullable values compare equal and the run is kept.
                    if ((linha.data_execucao.HasValue ? linha.data_execucao.Value.Date : (DateTime?)null) != (registro.data.HasValue ? registro.data.Value.Date : (DateTime?)null))
                        continue;

                    ExportacaoKmLinhasViewModel linhaViewModel = new ExportacaoKmLinhasViewModel();
                    linhaViewModel.linha = linha.linha;
                    linhaViewModel.hora_inicio = linha.hora_inicio == null ? null : linha.hora_inicio.ToString();
                    linhaViewModel.hora_fim = linha.hora_fim == null ? null : linha.hora_fim.ToString();


                    viewModel.linhas.Add(linhaViewModel);
                }


                // Unlike lines, logins are matched only by vehicle code with no day check, so
                // every login returned for a vehicle is attached to each of that vehicle's
                // telemetry groups, ordered by login time.
                foreach (var motorista in loginMotoristaTerminal.Where(x => x.codigoveiculo == registro.codigo_veiculo).OrderBy(x => x.dataLogin))
                {
                    ExportacaoKmMotoristasViewModel motoristaViewModel = new ExportacaoKmMotoristasViewModel();
                    motoristaViewModel.matricula = motorista.matricula;
                    // dataLogin is non-nullable, so this always yields a string, while an open
                    // session leaves hora_fim null.
                    motoristaViewModel.hora_inicio = motorista.dataLogin.ToString();
                    motoristaViewModel.hora_fim = motorista.dataLogOut == null ? null : motorista.dataLogOut.ToString();

                    viewModel.motoristas.Add(motoristaViewModel);

                }

                // One view model is added per telemetry group, so empty telemetry gives an empty
                // result even when lines or logins exist.
                viewIntegrador.add(viewModel);
            }

            return viewIntegrador;

        }

        /// <summary>
        /// Always requires a linked vehicle; the date and vehicle filters are added only when the
        /// field has a value and its filter type is "igual".
        /// </summary>
        private IEspecificacao<TelemetriaRo> getEspecificationsTelemetriaRo()
        {
            IEspecificacao<TelemetriaRo> especificacoes = EspecificacaoTelemetriaRo.VeiculosNotNull();

            if (_filtro.CampoContemValor("data") && _filtro.PegarTipoFiltro("data").Equals("igual"))
                especificacoes = especificacoes.And(EspecificacaoTelemetriaRo.DataIgual(Convert.ToDateTime(_filtro.PegarValorCampo("data"))));

            if (_filtro.CampoContemValor("veiculo") && _filtro.PegarTipoFiltro("veiculo").Equals("igual"))
                especificacoes = especificacoes.And(EspecificacaoTelemetriaRo.IdentificadorVeiculoIgual(_filtro.PegarValorCampo("veiculo")));

            return especificacoes;

        }

        private IEspecificacao<LinhasTerminais> getEspecificationsLinhasTerminais()
        {
            // Lines need both a table record and an arrival vehicle, since the projection reads
            // LinhasTabelas and codigo_veiculo_chegada.
            IEspecificacao<LinhasTerminais> especificacoes = EspecificacaoLinhasTerminais.LinhasTabelasNotNull();
            especificacoes = especificacoes.And(EspecificacaoLinhasTerminais.ChegadaNotNull());

            if (_filtro.CampoContemValor("data") && _filtro.PegarTipoFiltro("data").Equals("igual"))
                especificacoes = especificacoes.And(EspecificacaoLinhasTerminais.DataIgual(Convert.ToDateTime(_filtro.PegarValorCampo("data"))));

            if (_filtro.CampoContemValor("veiculo") && _filtro.PegarTipoFiltro("veiculo").Equals("igual"))
                especificacoes = especificacoes.And(EspecificacaoLinhasTerminais.IdentificadorVeiculoIgual(_filtro.PegarValorCampo("veiculo")));

            return especificacoes;

        }

        private IEspecificacao<LoginMotoristas> getEspecificationsLoginMotoristas()
        {
            // Same filter rules as the other builders, so logins are narrowed to the same day and
            // vehicle as the telemetry.
            IEspecificacao<LoginMotoristas> especificacoes = EspecificacaoLoginMotoristas.MotoristaNotNull();

            if (_filtro.CampoContemValor("data") && _filtro.PegarTipoFiltro("data").Equals("igual"))
                especificacoes = especificacoes.And(EspecificacaoLoginMotoristas.DataIgual(Convert.ToDateTime(_filtro.PegarValorCampo("data"))));

            if (_filtro.CampoContemValor("veiculo") && _filtro.PegarTipoFiltro("veiculo").Equals("igual"))
                especificacoes = especificacoes.And(EspecificacaoLoginMotoristas.IdentificadorVeiculoIgual(_filtro.PegarValorCampo("veiculo")));

            return especificacoes;

        }

        /// <summary>
        /// Holds one telemetry row after projection and, once grouped, the summed odometer per key.
        /// </summary>
        private class TelemetriaExportacaoKm
        {
            public DateTime? data
            {
                get;
                set;
            }

            /// <summary>
            /// Never assigned in this file, so it is always null.
            /// </summary>
            public string hora
            {
                get;
                set;
            }

            public string veiculo
            {
                get;
                set;
            }

            public int codigo_veiculo
            {
                get;
                set;
            }

            public decimal km_hodometro
            {
                get;
                set;
            }

        }

        /// <summary>
        /// Holds one line run: the composite identifier, its start and end, vehicle code and
        /// execution date.
        /// </summary>
        private class LinhaExportacaoKm
        {
            public string linha
            {
                get;
                set;
            }

            public DateTime? hora_inicio
            {
                get;
                set;
            }

            public DateTime? hora_fim
            {
                get;
                set;
            }

            public int? codigo_veiculo
            {
                get;
                set;
            }

            public DateTime? data_execucao
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Holds one driver session, with a null dataLogOut when the session has no logout.
        /// </summary>
        private class MotoristaExportacaoKm
        {
            public string matricula
            {
                get;
                set;
            }

            public DateTime dataLogin
            {
                get;
                set;
            }

            public DateTime? dataLogOut
            {
                get;
                set;
            }

            public int codigoveiculo
            {
                get;
                set;
            }

        }

    }
}
