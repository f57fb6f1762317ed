/*
 * Builds reusable filter conditions over AlarmesHroTelemetria records. Each factory wraps one
 * lambda in an EspecificacaoBase, and a report picks the ones it needs: linked vehicle present,
 * company list, time window, operation code or vehicle list.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoAlarmesHroTelemetria
    {
        public static IEspecificacao<AlarmesHroTelemetria> VeiculosNotNull()
        {
            return new EspecificacaoBase<AlarmesHroTelemetria>(x => x.Veiculo != null);
        }

        public static IEspecificacao<AlarmesHroTelemetria> ListaEmpresas(List<int> empresas)
        {
            // codigoempresa is cast to int before the lookup, and an empty list matches no record.
            return new EspecificacaoBase<AlarmesHroTelemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<AlarmesHroTelemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive, so a record stamped exactly at dataFim is kept.
            return new EspecificacaoBase<AlarmesHroTelemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesHroTelemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesHroTelemetria>(x => x.codigo_operacao.Equals(operacao));
        }

        public static IEspecificacao<AlarmesHroTelemetria> ListaVeiculos(List<string> veiculos)
        {
            // Vehicle codes are matched as text, so the list must hold codigo_veiculo rendered by
            // ToString; the entry "125" matches code 125.
            return new EspecificacaoBase<AlarmesHroTelemetria>(x => veiculos.Contains(x.codigo_veiculo.ToString()));
        }
    }
}
