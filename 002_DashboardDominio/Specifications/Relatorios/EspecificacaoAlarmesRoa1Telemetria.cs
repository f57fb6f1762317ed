/*
 * Builds single-predicate filters over AlarmesRoa1Telemetria rows, wrapping each lambda in
 * EspecificacaoBase. The filters cover a present grouping, a company list, an inclusive date
 * window, an operation code and a grouping list.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoAlarmesRoa1Telemetria
    {
        public static IEspecificacao<AlarmesRoa1Telemetria> AgrupamentoNotNull()
        {
            return new EspecificacaoBase<AlarmesRoa1Telemetria>(x => x.agrupamento1 != null);
        }

        /// <summary>
        /// An empty empresas list matches no row, because Contains is then false for every code.
        /// </summary>
        public static IEspecificacao<AlarmesRoa1Telemetria> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<AlarmesRoa1Telemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<AlarmesRoa1Telemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<AlarmesRoa1Telemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesRoa1Telemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesRoa1Telemetria>(x => x.codigo_operacao.Equals(operacao));
        }

        /// <summary>
        /// Matches agrupamento1 against the list directly, with no trimming or case change, so each
        /// entry must equal the stored text.
        /// </summary>
        public static IEspecificacao<AlarmesRoa1Telemetria> ListaAgrupamento(List<string> agrupamentos)
        {
            return new EspecificacaoBase<AlarmesRoa1Telemetria>(x => agrupamentos.Contains(x.agrupamento1));
        }
    }
}
