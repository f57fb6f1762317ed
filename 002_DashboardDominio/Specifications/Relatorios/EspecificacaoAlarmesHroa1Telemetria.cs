/*
 * Static factories that each wrap a single lambda over an AlarmesHroa1Telemetria record in an
 * EspecificacaoBase and return it as an IEspecificacao. Callers use them to filter by company,
 * time window, operation code and agrupamento1. The methods share no state, and every call builds
 * a new, independent specification.
 */
namespace Dashboard.Dominio.Specifications.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Contexto.Models;
    using Interfaces;

    public class EspecificacaoAlarmesHroa1Telemetria
    {

        public static IEspecificacao<AlarmesHroa1Telemetria> AgrupamentoNotNull()
        {
            return new EspecificacaoBase<AlarmesHroa1Telemetria>(x => x.agrupamento1 != null);
        }

        public static IEspecificacao<AlarmesHroa1Telemetria> ListaEmpresas(List<int> empresas)
        {
            // The list is captured by reference, so entries added to it after this call still
            // count when the predicate runs.
            return new EspecificacaoBase<AlarmesHroa1Telemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<AlarmesHroa1Telemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive, so a record stamped exactly at dataFim is kept.
            return new EspecificacaoBase<AlarmesHroa1Telemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesHroa1Telemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesHroa1Telemetria>(x => x.codigo_operacao.Equals(operacao));
        }

        public static IEspecificacao<AlarmesHroa1Telemetria> ListaAgrupamento(List<string> agrupamentos)
        {
            return new EspecificacaoBase<AlarmesHroa1Telemetria>(x => agrupamentos.Contains(x.agrupamento1));
        }
    }
}
