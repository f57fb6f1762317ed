/*
 * Static factories that each wrap a single lambda over a Veiculos record in an EspecificacaoBase
 * and return it as an IEspecificacao. They select vehicles by code, company and the apagado flag.
 */
namespace Dashboard.Dominio.Specifications.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Contexto.Models;
    using Interfaces;

    public class EspecificacaoVeiculos
    {
        public static IEspecificacao<Veiculos> CodigoNotNull()
        {
            return new EspecificacaoBase<Veiculos>(x => x.codigo != null);
        }

        public static IEspecificacao<Veiculos> VeiculosAtivo()
        {
            // Only records whose apagado value is exactly "F" pass.
            return new EspecificacaoBase<Veiculos>(x => x.apagado.Equals("F"));
        }

        public static IEspecificacao<Veiculos> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<Veiculos>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<Veiculos> CarregarPorCodigos(List<int> codigos)
        {
            return new EspecificacaoBase<Veiculos>(x => codigos.Contains(x.codigo));
        }
    }
}
