/*
 * Filters over Operacoes: active records, records whose company code is in a given list, and
 * records with a non-null codigo.
 */
using System.Collections.Generic;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoOperacao
    {
        public static IEspecificacao<Operacoes> Ativos()
        {
            // Lowercasing makes both "F" and "f" count as not deleted.
            return new EspecificacaoBase<Operacoes>(x => x.apagado.ToLower().Equals("f"));
        }

        public static IEspecificacao<Operacoes> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<Operacoes>(x => empresas.Contains((int) x.codigoempresa));
        }

        public static IEspecificacao<Operacoes> CodigoNotNull()
        {
            return new EspecificacaoBase<Operacoes>(x => x.codigo != null);
        }
    }
}
