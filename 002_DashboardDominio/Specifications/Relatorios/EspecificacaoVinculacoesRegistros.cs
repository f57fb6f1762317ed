/*
 * Predicate factories over VinculacoesRegistros, each returning a lambda wrapped in
 * EspecificacaoBase for combining and repository queries. They filter on whether a link code is
 * present, on one given link code, and on a list of parent codes.
 */
using System;
using System.Linq.Expressions;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoVinculacoesRegistros
    {
        public static IEspecificacao<VinculacoesRegistros> CodigoVinculacaoNotNull()
        {
            Expression<Func<VinculacoesRegistros, bool>> specification = (x => x.codigo_vinculacao != null);
            IEspecificacao<VinculacoesRegistros> especificacao = new EspecificacaoBase<VinculacoesRegistros>(specification);
            return especificacao;
        }

        public static IEspecificacao<VinculacoesRegistros> GetByCodigoVinculacao(int vinculacao)
        {
            // Matches rows whose codigo_vinculacao equals the given value, using Equals in place
            // of the == operator.
            Expression<Func<VinculacoesRegistros, bool>> specification = (x => x.codigo_vinculacao.Equals(vinculacao));
            IEspecificacao<VinculacoesRegistros> especificacao = new EspecificacaoBase<VinculacoesRegistros>(specification);
            return especificacao;
        }

        public static IEspecificacao<VinculacoesRegistros> ListaVinculosPais(List<string> listVinculos)
        {
            // The parent code is compared through its text form, so entries such as "12" must
            // match codigo_pai.ToString() exactly; an empty list matches nothing.
            Expression<Func<VinculacoesRegistros, bool>> specification = (x => listVinculos.Contains(x.codigo_pai.ToString()));
            IEspecificacao<VinculacoesRegistros> especificacao = new EspecificacaoBase<VinculacoesRegistros>(specification);
            return especificacao;
        }
    }
}
