/*
 * Filters over Setores rows on a non-null code, the apagado flag, a company list and a code list,
 * each returned as its own EspecificacaoBase.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoSetores
    {
        public static IEspecificacao<Setores> CodigoNotNull()
        {
            return new EspecificacaoBase<Setores>(x => x.codigo != null);
        }

        public static IEspecificacao<Setores> VeiculosAtivo()
        {
            // Keeps only rows whose apagado equals the literal "F" exactly, and every other value
            // is excluded.
            return new EspecificacaoBase<Setores>(x => x.apagado.Equals("F"));
        }

        public static IEspecificacao<Setores> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<Setores>(x => empresas.Contains(x.codigoempresa.Value));
        }

        /// <summary>
        /// Sector codes are compared as ints, not as text as the vehicle and driver lists are
        /// elsewhere.
        /// </summary>
        public static IEspecificacao<Setores> Codigos(List<int> codigos)
        {
            return new EspecificacaoBase<Setores>(x => codigos.Contains(x.codigo));
        }
    }
}
