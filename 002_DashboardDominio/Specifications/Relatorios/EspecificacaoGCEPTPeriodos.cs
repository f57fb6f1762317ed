/*
 * Offers three GCEPTPeriodos filters: active periods, periods of the listed companies by
 * EmpresaId, and periods whose Id is in a given list.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoGCEPTPeriodos
    {
        public static IEspecificacao<GCEPTPeriodos> Ativos()
        {
            return new EspecificacaoBase<GCEPTPeriodos>(x => x.Ativo);
        }
        /// <summary>
        /// Takes any IEnumerable, so arrays work as well as lists; empty input selects no period.
        /// </summary>
        public static IEspecificacao<GCEPTPeriodos> ListaEmpresas(IEnumerable<int> empresas)
        {
            return new EspecificacaoBase<GCEPTPeriodos>(x => empresas.Contains(x.EmpresaId));
        }
        public static IEspecificacao<GCEPTPeriodos> ListaPeriodos(IEnumerable<int> periodos)
        {
            return new EspecificacaoBase<GCEPTPeriodos>(x => periodos.Contains(x.Id));
        }
    }
}
