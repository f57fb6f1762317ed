/*
 * Builds the filter specifications for the per-hour telemetry reports, one private builder for
 * each record type (Hrom, Hroa1, Hroa2, the alarm variants, Ro, Rom, Roa1 and Roa2). Each builder
 * starts from a base "not null" specification for its record type. It then reads optional fields
 * ("empresas", "data", "operacao", "subTipo", "dataHora" or "dataDia") from the shared `_filtro`
 * object and ANDs one condition onto the specification for each field that is present and has the
 * expected filter type. Fields that are absent, or have another filter type, add nothing. The only
 * other input is the driver list passed into the Hrom builder, and every builder returns the
 * combined specification.
 */
using Dashboard.Dominio.Specifications.Relatorios;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Web;
using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHora : Services
    {
        #region Hrom

        /// <summary>
        /// Builds the Hrom specification. Drivers come from the `motorista` argument rather than
        /// from the "subTipo" field, so this builder never reads "subTipo". The list must not be
        /// null, because `Count` is read on it. An empty list applies no driver restriction.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHromByMotoristas(List<string> motorista)
        {
            // Base condition that the other filters narrow. The result of each `And` is assigned
            // back to `espec`, so every filter applied below adds to it.
            var espec = EspecificacaoTelemetriaHrom.MotoristaNotNull();

            // Company filter. It applies only when `_filtro` reports a value for "empresas" and
            // the filter type is "lista".
            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                // The type comparison is ordinal and case-sensitive, so a type such as "Lista" is
                // skipped and no company condition is added.
                if (campoEmpresasTipo.Equals("lista"))
                {
                    // The value is expected to be a JSON array of integer company ids. For
                    // example, "[3,7]" becomes the list {3, 7}. A value that is not valid JSON for
                    // `List<int>` makes Newtonsoft throw a `JsonException`.
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    // An empty array such as "[]" deserializes to a list with zero items and adds
                    // no condition, so it means "all companies" rather than "no companies".
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoTelemetriaHrom.ListaEmpresas(idEmpresas));
                    }
                }
            }

            // Date range on the "data" field. Only the "entre" type is handled; any other type for
            // this field is ignored.
            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                // "entre" uses two values: the first value is the start of the range and
                // `PegarValor2Campo` supplies the end.
                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    // `Convert.ToDateTime(string)` parses with the current thread culture. For
                    // example, "01/02/2024" is 1 February under pt-BR but 2 January under en-US. A
                    // null string gives `DateTime.MinValue`, and text it cannot parse throws
                    // `FormatException`.
                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            // Operation filter. It is read only when `_filtro` reports a value for "operacao".
            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    // The value is converted to an int before the type is checked, so a
                    // non-numeric value throws `FormatException` even when the type is not
                    // "igual".
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // An operation value of 0 adds no condition, so 0 acts as "any operation". For
                // example, "igual" with 5 restricts to operation 5, while "igual" with 0 leaves
                // the specification unchanged.
                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoTelemetriaHrom.OperacaoIgual(campoOperacaoValor));
                }
            }                        

            // Drivers from the caller are applied only when at least one is given. For example,
            // ["123"] adds `ListaMotoristas` and [] adds nothing.
            if(motorista.Count > 0)
            {
                espec = espec.And(EspecificacaoTelemetriaHrom.ListaMotoristas(motorista));
            }

            // "dataHora" is handled like "data" and uses the same `DataEntre` predicate. When both
            // fields are set, a record must fall inside both ranges, which is their overlap.
            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            // Returns the accumulated specification. With no filter fields set, it is only the
            // base `MotoristaNotNull` condition.
            return espec;
        }

        #endregion

        #region Hroa1

        /// <summary>
        /// Builds the Hroa1 specification from `_filtro` alone. It has the same company, date,
        /// operation and dataHora steps as the Hrom builder, and it restricts by grouping through
        /// the "subTipo" field instead of by drivers.
        /// </summary>
        private IEspecificacao<TelemetriaHroa1> getEspecificationsTelemetriaHroa1()
        {
            // The base condition requires a grouping value, which the optional `ListaAgrupamento`
            // filter below can narrow further.
            var espec = EspecificacaoTelemetriaHroa1.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoTelemetriaHroa1.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoTelemetriaHroa1.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoTelemetriaHroa1.OperacaoIgual(campoOperacaoValor));
                }
            }

            // Grouping filter. Unlike the company filter, it has no count check, so it is always
            // applied when the type is "lista".
            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoSubTipoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoSubTipoValor = _filtro.PegarValorCampo("subTipo");

                if (campoSubTipoTipo.Equals("lista"))
                {
                    // The comma split keeps spaces and empty entries. For example, "A, B,,C" gives
                    // ["A", " B", "", "C"], and each entry is passed to `ListaAgrupamento` exactly
                    // as split.
                    List<string> subTipos = campoSubTipoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaHroa1.ListaAgrupamento(subTipos));
                }
            }
            
            // Runs after the "data" step. When both fields are present, `DataEntre` is ANDed
            // twice, so only records inside both ranges match.
            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    espec = espec.And(EspecificacaoTelemetriaHroa1.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            // With no fields set, this is only `AgrupamentoNotNull`.
            return espec;
        }

        #endregion

        #region Hroa2

        /// <summary>
        /// Builds the Hroa2 specification with exactly the same field handling and order as the
        /// Hroa1 builder, using the `EspecificacaoTelemetriaHroa2` predicates.
        /// </summary>
        private IEspecificacao<TelemetriaHroa2> getEspecificationsTelemetriaHroa2()
        {
            // Starts from the Hroa2 grouping-not-null condition.
            var espec = EspecificacaoTelemetriaHroa2.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    // An empty company array leaves the specification unchanged, the same as when
                    // the field is absent.
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoTelemetriaHroa2.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoTelemetriaHroa2.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // A zero operation value is treated as "no operation filter" here as well.
                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoTelemetriaHroa2.OperacaoIgual(campoOperacaoValor));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoSubTipoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoSubTipoValor = _filtro.PegarValorCampo("subTipo");

                if (campoSubTipoTipo.Equals("lista"))
                {
                    // The split has no trimming or empty-entry removal, so "X,,Y" passes an empty
                    // string to `ListaAgrupamento` along with "X" and "Y".
                    List<string> subTipos = campoSubTipoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaHroa2.ListaAgrupamento(subTipos));
                }
            }

            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    // The second date range, taken from "dataHora", is combined with AND onto any
                    // "data" range already applied.
                    espec = espec.And(EspecificacaoTelemetriaHroa2.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            return espec;
        }

        #endregion        

        #region MotoristaAux

        /// <summary>
        /// Returns a driver specification built only from the given registration numbers and does
        /// not read `_filtro`. No company, date or operation filter applies to it.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsMotoristaAux(List<String> matriculas)
        {
            // The `matriculas` list is passed straight to `MotoristaPorMatriculaNotNull`. This
            // method does no empty check and no splitting.
            var espec = EspecificacaoTelemetriaHrom.MotoristaPorMatriculaNotNull(matriculas);

            return espec;
        }

        #endregion

        #region AlarmesHro

        /// <summary>
        /// Builds the specification for alarm records of the Hro kind. In this builder, "subTipo"
        /// is read as a vehicle list instead of a grouping or driver list.
        /// </summary>
        private IEspecificacao<AlarmesHroTelemetria> getEspecificationsAlarmesHroTelemetria()
        {
            // Base condition on vehicles. The optional `ListaVeiculos` filter further down narrows
            // it.
            var espec = EspecificacaoAlarmesHroTelemetria.VeiculosNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    // The company ids must be a JSON integer array, the same format as in the
                    // other builders.
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoAlarmesHroTelemetria.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoAlarmesHroTelemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // Both conditions must hold: the type must be "igual" and the parsed value must
                // not be 0.
                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoAlarmesHroTelemetria.OperacaoIgual(campoOperacaoValor));
                }
            }

            // The "subTipo" field is shared with the other builders, but here its values are read
            // as vehicle identifiers.
            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoVeiculoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoVeiculoValor = _filtro.PegarValorCampo("subTipo");

                if (campoVeiculoTipo.Equals("lista"))
                {
                    // Vehicle ids are split on commas without trimming, so "10,20" gives ["10",
                    // "20"], while "10, 20" gives ["10", " 20"].
                    List<string> veiculos = campoVeiculoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoAlarmesHroTelemetria.ListaVeiculos(veiculos));
                }
            }
                        
            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    // The "dataHora" range is ANDed after the "data" range.
                    espec = espec.And(EspecificacaoAlarmesHroTelemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            return espec;
        }

        #endregion

        #region AlarmesHrom

        /// <summary>
        /// Builds the specification for alarm records of the Hrom kind. In this builder, "subTipo"
        /// carries a comma-separated driver list rather than the argument list used by the Hrom
        /// builder.
        /// </summary>
        private IEspecificacao<AlarmesHromTelemetria> getEspecificationsAlarmesHromTelemetria()
        {
            // Base condition on the driver, matching the Hrom telemetry builder.
            var espec = EspecificacaoAlarmesHromTelemetria.MotoristaNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoAlarmesHromTelemetria.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // An operation value of 0 skips the operation condition.
                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.OperacaoIgual(campoOperacaoValor));
                }
            }

            // Driver filter taken from "subTipo". It has no count check, so an empty field value
            // still adds a condition.
            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoMotoristaTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoMotoristaValor = _filtro.PegarValorCampo("subTipo");

                if (campoMotoristaTipo.Equals("lista"))
                {
                    // Splits on commas with no trimming. For example, "111,222" becomes ["111",
                    // "222"] for `ListaMotoristas`.
                    List<string> motoristas = campoMotoristaValor.Split(',').ToList();

                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.ListaMotoristas(motoristas));
                }
            }

            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    // Adds the second date window. Any earlier "data" window also remains in
                    // force.
                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            return espec;
        }

        #endregion

        #region AlarmesHroa1

        /// <summary>
        /// Builds the specification for alarm records of the Hroa1 kind. It uses the same field
        /// handling and order as the Hroa1 telemetry builder, with the alarm predicates.
        /// </summary>
        private IEspecificacao<AlarmesHroa1Telemetria> getEspecificationsAlarmesHroa1Telemetria()
        {
            // Starts from the grouping-not-null condition for Hroa1 alarms.
            var espec = EspecificacaoAlarmesHroa1Telemetria.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    // An empty company list adds no condition.
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.OperacaoIgual(campoOperacaoValor));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoSubTipoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoSubTipoValor = _filtro.PegarValorCampo("subTipo");

                if (campoSubTipoTipo.Equals("lista"))
                {
                    // Grouping codes are split on commas as given, with no trimming and no removal
                    // of empty entries.
                    List<string> subTipos = campoSubTipoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.ListaAgrupamento(subTipos));
                }
            }
            
            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    // Adds the "dataHora" window with the same `DataEntre` predicate used for
                    // "data".
                    espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            return espec;
        }

        #endregion

        #region AlarmesHroa2

        /// <summary>
        /// Builds the specification for alarm records of the Hroa2 kind. It mirrors the Hroa1 alarm
        /// builder step for step, with the Hroa2 predicates.
        /// </summary>
        private IEspecificacao<AlarmesHroa2Telemetria> getEspecificationsAlarmesHroa2Telemetria()
        {
            // Starts from the grouping-not-null condition for Hroa2 alarms.
            var espec = EspecificacaoAlarmesHroa2Telemetria.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // An operation value of 0 means "any operation" and adds nothing.
                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.OperacaoIgual(campoOperacaoValor));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoSubTipoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoSubTipoValor = _filtro.PegarValorCampo("subTipo");

                if (campoSubTipoTipo.Equals("lista"))
                {
                    // The comma split keeps blanks and empty strings, so "A,,B" yields three
                    // entries.
                    List<string> subTipos = campoSubTipoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.ListaAgrupamento(subTipos));
                }
            }

            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    // When "data" and "dataHora" are both present, records must fall within both
                    // ranges.
                    espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            return espec;
        }

        #endregion        

        #region Ro

        /// <summary>
        /// Builds the Ro specification. Unlike the hourly builders, it reads no "data" or
        /// "dataHora" fields; its only date filter comes from "dataDia". "subTipo" is read as a
        /// vehicle list.
        /// </summary>
        private IEspecificacao<TelemetriaRo> getEspecificationsTelemetriaRo()
        {
            // Base condition on vehicles for Ro records.
            var espec = EspecificacaoTelemetriaRo.VeiculosNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoTelemetriaRo.ListaEmpresas(idEmpresas));
                    }
                }
            }

            // Operation is the second filter here, because this builder has no "data" step.
            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoTelemetriaRo.OperacaoIgual(campoOperacaoValor));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoVeiculoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoVeiculoValor = _filtro.PegarValorCampo("subTipo");

                if (campoVeiculoTipo.Equals("lista"))
                {
                    // Vehicle ids come from splitting on commas with no trimming. "7,8" gives
                    // ["7", "8"].
                    List<string> veiculos = campoVeiculoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaRo.ListaVeiculos(veiculos));
                }
            }
                        
            // The date range is taken only from "dataDia", with the type "entre" and two values
            // converted by `Convert.ToDateTime`.
            if (_filtro.CampoContemValor("dataDia"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataDia"),
                       campoDataValor = _filtro.PegarValorCampo("dataDia");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataDia");

                    // Parsing follows the current culture, and unparsable text throws
                    // `FormatException` before the condition is added.
                    espec = espec.And(EspecificacaoTelemetriaRo.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            // With no fields set, this is only `VeiculosNotNull`.
            return espec;
        }

        #endregion

        #region Rom

        /// <summary>
        /// Builds the Rom specification. Like the Ro builder, it uses "dataDia" as its only date
        /// filter and reads no "data" or "dataHora". "subTipo" is read as a driver list.
        /// </summary>
        private IEspecificacao<TelemetriaRom> getEspecificationsTelemetriaRom()
        {
            // Base condition on the driver for Rom records.
            var espec = EspecificacaoTelemetriaRom.MotoristaNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoTelemetriaRom.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoTelemetriaRom.OperacaoIgual(campoOperacaoValor));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoMotoristaTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoMotoristaValor = _filtro.PegarValorCampo("subTipo");

                if (campoMotoristaTipo.Equals("lista"))
                {
                    // Driver ids are split from "subTipo" on commas, without trimming and with
                    // empty entries kept.
                    List<string> motoristas = campoMotoristaValor.Split(',').ToList();

                    espec = espec.And(EspecificacaoTelemetriaRom.ListaMotoristas(motoristas));
                }
            }

            // Day-range filter. It applies only when the "dataDia" type is "entre".
            if (_filtro.CampoContemValor("dataDia"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataDia"),
                       campoDataValor = _filtro.PegarValorCampo("dataDia");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataDia");

                    espec = espec.And(EspecificacaoTelemetriaRom.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            // Returns the driver condition plus whichever of the company, operation, driver and
            // day filters were applied.
            return espec;
        }

        #endregion

        #region Roa1

        /// <summary>
        /// Builds the Roa1 specification. It uses the hourly date fields "data" and "dataHora"
        /// rather than "dataDia", and "subTipo" restricts by grouping.
        /// </summary>
        private IEspecificacao<TelemetriaRoa1> getEspecificationsTelemetriaRoa1()
        {
            // Starts from the grouping-not-null condition for Roa1 records.
            var espec = EspecificacaoTelemetriaRoa1.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    // A company array with zero ids adds no condition.
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoTelemetriaRoa1.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoTelemetriaRoa1.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // Operation 0 is skipped. Any other value with type "igual" adds `OperacaoIgual`.
                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoTelemetriaRoa1.OperacaoIgual(campoOperacaoValor));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoSubTipoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoSubTipoValor = _filtro.PegarValorCampo("subTipo");

                if (campoSubTipoTipo.Equals("lista"))
                {
                    // Grouping codes are split on commas as given and always applied when the type
                    // is "lista".
                    List<string> subTipos = campoSubTipoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaRoa1.ListaAgrupamento(subTipos));
                }
            }
            
            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    // ANDs the "dataHora" window onto any "data" window.
                    espec = espec.And(EspecificacaoTelemetriaRoa1.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            return espec;
        }

        #endregion

        #region Roa2

        /// <summary>
        /// Builds the Roa2 specification with the same steps and field order as the Roa1 builder,
        /// using the Roa2 predicates.
        /// </summary>
        private IEspecificacao<TelemetriaRoa2> getEspecificationsTelemetriaRoa2()
        {
            // Starts from the grouping-not-null condition for Roa2 records.
            var espec = EspecificacaoTelemetriaRoa2.AgrupamentoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string campoEmpresasTipo = _filtro.PegarTipoFiltro("empresas"),
                       campoEmpresasValor = _filtro.PegarValorCampo("empresas");

                if (campoEmpresasTipo.Equals("lista"))
                {
                    var idEmpresas = JsonConvert.DeserializeObject<List<int>>(campoEmpresasValor);
                    if (idEmpresas.Count > 0)
                    {
                        espec = espec.And(EspecificacaoTelemetriaRoa2.ListaEmpresas(idEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("data"),
                       campoDataValor = _filtro.PegarValorCampo("data");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("data");

                    espec = espec.And(EspecificacaoTelemetriaRoa2.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string campoOperacaoTipo = _filtro.PegarTipoFiltro("operacao");
                    int campoOperacaoValor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                // Both the "igual" type and a non-zero value are needed for an operation condition
                // to be added.
                if (campoOperacaoTipo.Equals("igual") &&
                    !campoOperacaoValor.Equals(0))
                {
                    espec = espec.And(EspecificacaoTelemetriaRoa2.OperacaoIgual(campoOperacaoValor));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string campoSubTipoTipo = _filtro.PegarTipoFiltro("subTipo"),
                       campoSubTipoValor = _filtro.PegarValorCampo("subTipo");

                if (campoSubTipoTipo.Equals("lista"))
                {
                    // Comma-split grouping codes. For example, "G1,G2" gives ["G1", "G2"], and no
                    // trimming is applied.
                    List<string> subTipos = campoSubTipoValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaRoa2.ListaAgrupamento(subTipos));
                }
            }

            if (_filtro.CampoContemValor("dataHora"))
            {
                string campoDataTipo = _filtro.PegarTipoFiltro("dataHora"),
                       campoDataValor = _filtro.PegarValorCampo("dataHora");

                if (campoDataTipo.Equals("entre"))
                {
                    var campoData2Valor = _filtro.PegarValor2Campo("dataHora");

                    espec = espec.And(EspecificacaoTelemetriaRoa2.DataEntre(Convert.ToDateTime(campoDataValor), Convert.ToDateTime(campoData2Valor)));
                }
            }

            // Returns the accumulated Roa2 specification. With no fields set, it is only
            // `AgrupamentoNotNull`.
            return espec;
        }

        #endregion
    }
}
