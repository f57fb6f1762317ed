/*
 * The same set of single-predicate filters as for the Roa1 alarms, applied to
 * AlarmesRoa2Telemetria and keyed on agrupamento2. The filters cover a present grouping, a company
 * list, an inclusive date window, an operation code and a grouping list.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoAlarmesRoa2Telemetria
    {
        public static IEspecificacao<AlarmesRoa2Telemetria> AgrupamentoNotNull()
        {
            return new EspecificacaoBase<AlarmesRoa2Telemetria>(x => x.agrupamento2 != null);
        }

        public static IEspecificacao<AlarmesRoa2Telemetria> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<AlarmesRoa2Telemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        /// <summary>
        /// Both ends count, so a row stamped exactly at dataInicio or dataFim passes.
        /// </summary>
        public static IEspecificacao<AlarmesRoa2Telemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<AlarmesRoa2Telemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesRoa2Telemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesRoa2Telemetria>(x => x.codigo_operacao.Equals(operacao));
        }

        /// <summary>
        /// agrupamento2 is compared as stored, without trimming or case folding, so the list must
        /// hold identical strings.
        /// </summary>
        public static IEspecificacao<AlarmesRoa2Telemetria> ListaAgrupamento(List<string> agrupamentos)
        {
            return new EspecificacaoBase<AlarmesRoa2Telemetria>(x => agrupamentos.Contains(x.agrupamento2));
        }
    }
}
