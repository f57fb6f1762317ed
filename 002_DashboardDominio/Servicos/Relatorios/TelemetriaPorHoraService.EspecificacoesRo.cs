/*
 * Turns the request filter in the shared _filtro field into composed specifications, with one
 * builder per entity: telemetry rows, the alarm views, telemetry configuration, operations and
 * record links. Each builder starts from a base specification that is always present. It then
 * checks its known filter keys one after another. When a key has a value and its filter type
 * matches the expected one, it ANDs on a further condition and reassigns the result. A key sent
 * with any other filter type is skipped without error, so the result is simply broader, and every
 * builder depends on _filtro being loaded before it runs.
 */
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Contexto.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dashboard.Dominio.Interfaces;
using Newtonsoft.Json;
using Dashboard.Dominio.Servicos;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using Dapper;

namespace Dashboard.Dominio.Servicos.Relatorios
{      
    public partial class TelemetriaPorHoraService : Services
    {
        #region Especificações Telemetria

        /// <summary>
        /// Builds the TelemetriaRoa1 filter from five keys: empresas, data, operacao, subTipo and
        /// dataHora. Every match is joined with And, so each applicable key narrows the result
        /// further and none can widen it.
        /// </summary>
        private IEspecificacao<TelemetriaRoa1> getEspecificationsTelemetriaRoa1()
        {
            // The base condition is always included, so the method returns a usable specification
            // even when the filter has no recognised keys.
            IEspecificacao<TelemetriaRoa1> specification = EspecificacaoTelemetriaRoa1.AgrupamentoNotNull();

            // The company filter expects its value as a JSON array of integers; for example
            // "[3,7]" becomes the list 3, 7.
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                // Only the "lista" type is handled for companies; any other type adds no
                // condition.
                if (tipoEmpresas.Equals("lista"))
                {
                    // A value that is not a JSON array of integers, such as "3,7" without
                    // brackets, makes the deserialize call throw instead of being ignored.
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    // An empty array "[]" adds no company condition, so it keeps all companies
                    // rather than matching none.
                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoTelemetriaRoa1.ListaEmpresas(listaEmp));
                }
            }

            // The date range uses type "entre": the main value is passed to DataEntre first and
            // the second value after it.
            if (_filtro.CampoContemValor("data"))
            {
                var tipoDatas = _filtro.PegarTipoFiltro("data");
                var valDatas = _filtro.PegarValorCampo("data");

                if (tipoDatas.Equals("entre"))
                {
                    var valDatas2 = _filtro.PegarValor2Campo("data");

                    // Convert.ToDateTime parses both strings with the current culture's date
                    // format, so the same text can be read differently on servers with other
                    // settings, and a non-date string throws FormatException.
                    specification = specification.And(EspecificacaoTelemetriaRoa1.DataEntre(Convert.ToDateTime(valDatas), Convert.ToDateTime(valDatas2)));
                }
            }

            // The operation filter needs type "igual" and a non-zero value to have any effect.
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipoOperacao = _filtro.PegarTipoFiltro("operacao");
                // The value is converted to int before the type is checked. Whenever this key has
                // a value it must be an integer string, or Convert.ToInt32 throws even when the
                // type is not "igual".
                int valOperacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // Zero means no operation is selected: with value 0 no condition is added and
                // every operation is kept.
                if (tipoOperacao.Equals("igual") && !valOperacao.Equals(0))
                    specification = specification.And(EspecificacaoTelemetriaRoa1.OperacaoIgual(valOperacao));
            }

            // The sub-type filter takes a comma-separated string of grouping values and compares
            // them as text.
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoSubTipo = _filtro.PegarTipoFiltro("subTipo");
                var valSubTipo = _filtro.PegarValorCampo("subTipo");

                if (tipoSubTipo.Equals("lista"))
                {
                    // Split keeps each piece as it is, with no trimming and no removal of empty
                    // entries. "A,B" gives A and B, "A, B" gives A and " B" with a leading space,
                    // and a trailing comma adds an empty string.
                    List<string> listaTag = valSubTipo.Split(',').ToList();
                    specification = specification.And(EspecificacaoTelemetriaRoa1.ListaAgrupamento(listaTag));
                }
            }

            // A second date range under another key also feeds DataEntre. When both data and
            // dataHora are sent, the two ranges are ANDed and a row must fall inside both.
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoDataHora = _filtro.PegarTipoFiltro("dataHora");
                var valDataHora = _filtro.PegarValorCampo("dataHora");

                if (tipoDataHora.Equals("entre"))
                {
                    var valDataHora2 = _filtro.PegarValor2Campo("dataHora");

                    specification = specification.And(EspecificacaoTelemetriaRoa1.DataEntre(Convert.ToDateTime(valDataHora), Convert.ToDateTime(valDataHora2)));
                }
            }

            return specification;
        }

        /// <summary>
        /// Uses the same keys and steps as the TelemetriaRoa1 builder but takes its conditions from
        /// EspecificacaoTelemetriaRoa2 for TelemetriaRoa2 rows. Keep the two in step when the
        /// filter rules change.
        /// </summary>
        private IEspecificacao<TelemetriaRoa2> getEspecificationsTelemetriaRoa2()
        {
            // Same AgrupamentoNotNull base as Roa1, so a request with no keys still gets this
            // single condition.
            IEspecificacao<TelemetriaRoa2> specification = EspecificacaoTelemetriaRoa2.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresas.Equals("lista"))
                {
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoTelemetriaRoa2.ListaEmpresas(listaEmp));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                var tipoDatas = _filtro.PegarTipoFiltro("data");
                var valDatas = _filtro.PegarValorCampo("data");

                if (tipoDatas.Equals("entre"))
                {
                    var valDatas2 = _filtro.PegarValor2Campo("data");

                    specification = specification.And(EspecificacaoTelemetriaRoa2.DataEntre(Convert.ToDateTime(valDatas), Convert.ToDateTime(valDatas2)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                var tipoOperacao = _filtro.PegarTipoFiltro("operacao");
                int valOperacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipoOperacao.Equals("igual") && !valOperacao.Equals(0))
                    specification = specification.And(EspecificacaoTelemetriaRoa2.OperacaoIgual(valOperacao));
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoSubTipo = _filtro.PegarTipoFiltro("subTipo");
                var valSubTipo = _filtro.PegarValorCampo("subTipo");

                if (tipoSubTipo.Equals("lista"))
                {
                    List<string> listaTag = valSubTipo.Split(',').ToList();
                    specification = specification.And(EspecificacaoTelemetriaRoa2.ListaAgrupamento(listaTag));
                }
            }

            // As in the Roa1 builder, data and dataHora both map to DataEntre, so sending both
            // intersects the two ranges.
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoDataHora = _filtro.PegarTipoFiltro("dataHora");
                var valDataHora = _filtro.PegarValorCampo("dataHora");

                if (tipoDataHora.Equals("entre"))
                {
                    var valDataHora2 = _filtro.PegarValor2Campo("dataHora");

                    specification = specification.And(EspecificacaoTelemetriaRoa2.DataEntre(Convert.ToDateTime(valDataHora), Convert.ToDateTime(valDataHora2)));
                }
            }

            return specification;
        }

        #endregion

        #region Especificações de Alarmes

        /// <summary>
        /// Builds the AlarmesRoTelemetria filter. Unlike the telemetry builders, it reads the date
        /// range from dataDia instead of data, has no dataHora key, and maps subTipo to a vehicle
        /// list.
        /// </summary>
        private IEspecificacao<AlarmesRoTelemetria> getEspecificationsAlarmesRoTelemetria()
        {
            // The base is VeiculosNotNull rather than AgrupamentoNotNull, in line with the vehicle
            // list that subTipo filters on below.
            IEspecificacao<AlarmesRoTelemetria> specification = EspecificacaoAlarmesRoTelemetria.VeiculosNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresas.Equals("lista"))
                {
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoAlarmesRoTelemetria.ListaEmpresas(listaEmp));
                }
            }

            // Alarm builders only read the dataDia key, so a range sent under data or dataHora
            // adds no date condition here.
            if (_filtro.CampoContemValor("dataDia"))
            {
                var tipoDatas = _filtro.PegarTipoFiltro("dataDia");
                var valDatas = _filtro.PegarValorCampo("dataDia");

                if (tipoDatas.Equals("entre"))
                {
                    var valDatas2 = _filtro.PegarValor2Campo("dataDia");

                    specification = specification.And(EspecificacaoAlarmesRoTelemetria.DataEntre(Convert.ToDateTime(valDatas), Convert.ToDateTime(valDatas2)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                var tipoOperacao = _filtro.PegarTipoFiltro("operacao");
                // Converted before the type check, as in the telemetry builders, so a non-numeric
                // value throws here too.
                int valOperacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipoOperacao.Equals("igual") && !valOperacao.Equals(0))
                    specification = specification.And(EspecificacaoAlarmesRoTelemetria.OperacaoIgual(valOperacao));
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoSubTipo = _filtro.PegarTipoFiltro("subTipo");
                var valSubTipo = _filtro.PegarValorCampo("subTipo");

                if (tipoSubTipo.Equals("lista"))
                {
                    List<string> listaTag = valSubTipo.Split(',').ToList();
                    // Here the comma-separated subTipo values become a vehicle list, split without
                    // trimming as elsewhere.
                    specification = specification.And(EspecificacaoAlarmesRoTelemetria.ListaVeiculos(listaTag));
                }
            }

            return specification;
        }

        /// <summary>
        /// Builds the AlarmesRomTelemetria filter with the same keys as the vehicle alarm builder
        /// (empresas, dataDia, operacao, subTipo). Its base condition and subTipo list use
        /// MotoristaNotNull and ListaMotoristas.
        /// </summary>
        private IEspecificacao<AlarmesRomTelemetria> getEspecificationsAlarmesRomTelemetria()
        {
            IEspecificacao<AlarmesRomTelemetria> specification = EspecificacaoAlarmesRomTelemetria.MotoristaNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresas.Equals("lista"))
                {
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoAlarmesRomTelemetria.ListaEmpresas(listaEmp));
                }
            }

            if (_filtro.CampoContemValor("dataDia"))
            {
                var tipoDatas = _filtro.PegarTipoFiltro("dataDia");
                var valDatas = _filtro.PegarValorCampo("dataDia");

                if (tipoDatas.Equals("entre"))
                {
                    var valDatas2 = _filtro.PegarValor2Campo("dataDia");

                    specification = specification.And(EspecificacaoAlarmesRomTelemetria.DataEntre(Convert.ToDateTime(valDatas), Convert.ToDateTime(valDatas2)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                var tipoOperacao = _filtro.PegarTipoFiltro("operacao");
                int valOperacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipoOperacao.Equals("igual") && !valOperacao.Equals(0))
                    specification = specification.And(EspecificacaoAlarmesRomTelemetria.OperacaoIgual(valOperacao));
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoSubTipo = _filtro.PegarTipoFiltro("subTipo");
                var valSubTipo = _filtro.PegarValorCampo("subTipo");

                if (tipoSubTipo.Equals("lista"))
                {
                    List<string> listaTag = valSubTipo.Split(',').ToList();
                    // Each comma-separated piece goes to ListaMotoristas as a string; "12,15"
                    // gives "12" and "15".
                    specification = specification.And(EspecificacaoAlarmesRomTelemetria.ListaMotoristas(listaTag));
                }
            }

            return specification;
        }

        /// <summary>
        /// Builds the AlarmesRoa1Telemetria filter. It reads the alarm keys, including dataDia for
        /// dates, but maps subTipo to ListaAgrupamento as the telemetry builders do.
        /// </summary>
        private IEspecificacao<AlarmesRoa1Telemetria> getEspecificationsAlarmesRoa1Telemetria()
        {
            // AgrupamentoNotNull is the base here, matching the grouping list used for subTipo.
            IEspecificacao<AlarmesRoa1Telemetria> specification = EspecificacaoAlarmesRoa1Telemetria.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresas.Equals("lista"))
                {
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoAlarmesRoa1Telemetria.ListaEmpresas(listaEmp));
                }
            }

            if (_filtro.CampoContemValor("dataDia"))
            {
                var tipoDatas = _filtro.PegarTipoFiltro("dataDia");
                var valDatas = _filtro.PegarValorCampo("dataDia");

                if (tipoDatas.Equals("entre"))
                {
                    var valDatas2 = _filtro.PegarValor2Campo("dataDia");

                    specification = specification.And(EspecificacaoAlarmesRoa1Telemetria.DataEntre(Convert.ToDateTime(valDatas), Convert.ToDateTime(valDatas2)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                var tipoOperacao = _filtro.PegarTipoFiltro("operacao");
                int valOperacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipoOperacao.Equals("igual") && !valOperacao.Equals(0))
                    specification = specification.And(EspecificacaoAlarmesRoa1Telemetria.OperacaoIgual(valOperacao));
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoSubTipo = _filtro.PegarTipoFiltro("subTipo");
                var valSubTipo = _filtro.PegarValorCampo("subTipo");

                if (tipoSubTipo.Equals("lista"))
                {
                    List<string> listaTag = valSubTipo.Split(',').ToList();
                    specification = specification.And(EspecificacaoAlarmesRoa1Telemetria.ListaAgrupamento(listaTag));
                }
            }

            return specification;
        }

        /// <summary>
        /// Same steps as the AlarmesRoa1Telemetria builder, with conditions from
        /// EspecificacaoAlarmesRoa2Telemetria for AlarmesRoa2Telemetria rows.
        /// </summary>
        private IEspecificacao<AlarmesRoa2Telemetria> getEspecificationsAlarmesRoa2Telemetria()
        {
            IEspecificacao<AlarmesRoa2Telemetria> specification = EspecificacaoAlarmesRoa2Telemetria.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresas.Equals("lista"))
                {
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoAlarmesRoa2Telemetria.ListaEmpresas(listaEmp));
                }
            }

            if (_filtro.CampoContemValor("dataDia"))
            {
                var tipoDatas = _filtro.PegarTipoFiltro("dataDia");
                var valDatas = _filtro.PegarValorCampo("dataDia");

                if (tipoDatas.Equals("entre"))
                {
                    var valDatas2 = _filtro.PegarValor2Campo("dataDia");

                    // dataDia start and end are passed in that order; when either is not a date
                    // string, Convert.ToDateTime throws before any condition is added.
                    specification = specification.And(EspecificacaoAlarmesRoa2Telemetria.DataEntre(Convert.ToDateTime(valDatas), Convert.ToDateTime(valDatas2)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                var tipoOperacao = _filtro.PegarTipoFiltro("operacao");
                int valOperacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipoOperacao.Equals("igual") && !valOperacao.Equals(0))
                    specification = specification.And(EspecificacaoAlarmesRoa2Telemetria.OperacaoIgual(valOperacao));
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoSubTipo = _filtro.PegarTipoFiltro("subTipo");
                var valSubTipo = _filtro.PegarValorCampo("subTipo");

                if (tipoSubTipo.Equals("lista"))
                {
                    List<string> listaTag = valSubTipo.Split(',').ToList();
                    specification = specification.And(EspecificacaoAlarmesRoa2Telemetria.ListaAgrupamento(listaTag));
                }
            }

            return specification;
        }

        #endregion

        #region Especificações de Configurações da Telemetria

        /// <summary>
        /// Builds the ConfiguracoesTelemetria filter. It reads only the empresas key, so dates,
        /// operation and sub-type in the same request do not affect configurations.
        /// </summary>
        private IEspecificacao<ConfiguracoesTelemetria> getEspecificationsConfiguracaoTelemetria()
        {
            // Without a non-empty company list, the result is just the CodigoNotNull condition.
            IEspecificacao<ConfiguracoesTelemetria> specification = EspecificacaoConfiguracaoTelemtria.CodigoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresas.Equals("lista"))
                {
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoConfiguracaoTelemtria.ListaEmpresas(listaEmp));
                }
            }

            return specification;
        }

        #endregion

        #region Especificações de Operações
        /// <summary>
        /// Builds the Operacoes filter. Its base is EspecificacaoOperacao.Ativos instead of a
        /// not-null check, and only the empresas key can narrow it.
        /// </summary>
        private IEspecificacao<Operacoes> getEspecificationsOperacoes()
        {
            IEspecificacao<Operacoes> specification = EspecificacaoOperacao.Ativos();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoEmpresas = _filtro.PegarTipoFiltro("empresas");
                var valEmpresas = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresas.Equals("lista"))
                {
                    // Uses the same JSON integer array format as the other builders; an empty
                    // array leaves only the Ativos condition.
                    List<int> listaEmp = JsonConvert.DeserializeObject<List<int>>(valEmpresas);

                    if (listaEmp.Count > 0)
                        specification = specification.And(EspecificacaoOperacao.ListaEmpresas(listaEmp));
                }
            }

            return specification;
        }

        #endregion

        #region Especificações de Vinculações

        /// <summary>
        /// Builds the VinculacoesRegistros filter from its own keys, tipo and vinculoPai, which no
        /// other builder here reads. The empresas key is not applied to this entity.
        /// </summary>
        private IEspecificacao<VinculacoesRegistros> getEspecificationsVinculacoesRegistros()
        {
            // CodigoVinculacaoNotNull is the base, so with neither key present that is the only
            // condition.
            IEspecificacao<VinculacoesRegistros> specification = EspecificacaoVinculacoesRegistros.CodigoVinculacaoNotNull();

            if (_filtro.CampoContemValor("tipo"))
            {
                var tipoVinculo = _filtro.PegarTipoFiltro("tipo");
                var valVinculo = _filtro.PegarValorCampo("tipo");

                if (tipoVinculo.Equals("igual"))
                {
                    // With type "igual", tipo selects one link code. Unlike operacao, the value is
                    // converted only inside this branch and zero is not treated as empty, so "0"
                    // filters on code 0 and "abc" throws.
                    specification = specification.And(EspecificacaoVinculacoesRegistros.GetByCodigoVinculacao(Convert.ToInt32(valVinculo)));
                }
            }

            // Parent links use type "lista"; any other type for vinculoPai is ignored.
            if (_filtro.CampoContemValor("vinculoPai"))
            {
                var tipoVinculoPai = _filtro.PegarTipoFiltro("vinculoPai");
                var valVinculoPai = _filtro.PegarValorCampo("vinculoPai");

                if (tipoVinculoPai.Equals("lista"))
                {
                    // Parent link values are split on commas and stay strings; "10,20" gives "10"
                    // and "20", with no trimming and no number conversion.
                    List<string> listaVincPai = valVinculoPai.Split(',').ToList();

                    specification = specification.And(EspecificacaoVinculacoesRegistros.ListaVinculosPais(listaVincPai));
                }
            }
             

            return specification;
        }

        #endregion
    }
}
