/*
 * Filters ViagemColetaOcupacao trips by a sector list and by a date window that keeps any trip
 * overlapping it.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoViagemTaxaOcupacao
    {
        public static IEspecificacao<ViagemColetaOcupacao> ListaSetores(List<int> setores)
        {
            return new EspecificacaoBase<ViagemColetaOcupacao>(x => setores.Contains(x.CODIGO_SETOR));
        }

        /// <summary>
        /// This is an overlap test. A trip from 08:00 to 10:00 with a window from 09:00 to 12:00
        /// passes, since DATA_FIM 10:00 &gt;= 09:00 and DATA_INICIO 08:00 &lt;= 12:00.
        /// </summary>
        public static IEspecificacao<ViagemColetaOcupacao> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<ViagemColetaOcupacao>(x => x.DATA_FIM >= dataInicio && x.DATA_INICIO <= dataFim );
        }
    }
}
