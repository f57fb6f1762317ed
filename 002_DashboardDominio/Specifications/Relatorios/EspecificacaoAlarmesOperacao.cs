/*
 * Builds AlarmesOperacao specifications for a list of terminals or for one terminal. Both
 * overloads also drop every row whose codigotratamento equals 5.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoAlarmesOperacao
    {
        /// <summary>
        /// Matches a row when its codigoterminal is in codigos; an empty list matches nothing.
        /// </summary>
        public static IEspecificacao<AlarmesOperacao> AlarmesPorTerminal(List<int> codigos)
        {
            return new EspecificacaoBase<AlarmesOperacao>(x => codigos.Contains(x.codigoterminal) && x.codigotratamento != 5);
        }
        public static IEspecificacao<AlarmesOperacao> AlarmesPorTerminal(int codigoTerminal)
        {
            return new EspecificacaoBase<AlarmesOperacao>(x => codigoTerminal == x.codigoterminal && x.codigotratamento != 5);
        }

    }
}
