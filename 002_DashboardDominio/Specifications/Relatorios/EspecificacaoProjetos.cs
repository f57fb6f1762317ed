/*
 * Builds reusable filters over TfsProjetos rows, and each static method wraps one predicate lambda
 * in an EspecificacaoBase that it returns as IEspecificacao. The methods share no state, so
 * callers can pick and combine them in any order. Single-value text filters trim and lowercase
 * both sides. List filters normalize only the entity's name.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    /// <summary>
    /// Classe dedicada para criação das function parameter do IQueryable que será filtrado
    /// </summary>
    public class EspecificacaoProjetos
    {
        public static IEspecificacao<TfsProjetos> CodigoNotNull()
        {
            // Keeps only projects whose codigo has a value.
            return new EspecificacaoBase<TfsProjetos>(x => x.codigo != null);
        }

        public static IEspecificacao<TfsProjetos> Active()
        {
            // A project counts as active when its deletado value equals 0.
            return new EspecificacaoBase<TfsProjetos>(x => x.deletado.Equals(0));
        }

        public static IEspecificacao<TfsProjetos> ContemNome(string projeto)
        {
            // Both sides are trimmed and lowercased, so a search for " ALP" matches a project
            // named "Alpha ".
            return new EspecificacaoBase<TfsProjetos>(x => x.nome.Trim().ToLower().Contains(projeto.ToLower().Trim()));
        }

        public static IEspecificacao<TfsProjetos> NomeIgual(string projeto)
        {
            return new EspecificacaoBase<TfsProjetos>(x => x.nome.Trim().ToLower().Equals(projeto.ToLower().Trim()));
        }

        public static IEspecificacao<TfsProjetos> NomeDiferente(string projeto)
        {
            // This is the negation of NomeIgual, using the same trim and lowercase rule.
            return new EspecificacaoBase<TfsProjetos>(x => !x.nome.Trim().ToLower().Equals(projeto.ToLower().Trim()));
        }

        public static IEspecificacao<TfsProjetos> ListaNomes(List<string> projeto)
        {
            // Only the project name is trimmed and lowercased here, so the list must already hold
            // trimmed lowercase entries to match.
            return new EspecificacaoBase<TfsProjetos>(x => projeto.Contains(x.nome.Trim().ToLower()));
        }

        public static IEspecificacao<TfsProjetos> ContemPessoa(string pessoa)
        {
            return new EspecificacaoBase<TfsProjetos>(x => x.TfsSprints.Any(s => s.TfsPessoaSprint.Any(ps => ps.Pessoa.nome.Trim().ToLower().Contains(pessoa.ToLower().Trim()))));
        }

        public static IEspecificacao<TfsProjetos> PessoaIgual(string pessoa)
        {
            return new EspecificacaoBase<TfsProjetos>(x => x.TfsSprints.Any(s => s.TfsPessoaSprint.Any(ps => ps.Pessoa.nome.Trim().ToLower().Equals(pessoa.ToLower().Trim()))));
        }

        public static IEspecificacao<TfsProjetos> PessoaDiferente(string pessoa)
        {
            // The negation sits inside the inner Any, so a project matches when at least one
            // person in any of its sprints has a different name. A project whose only person has
            // that name does not match.
            return new EspecificacaoBase<TfsProjetos>(x => x.TfsSprints.Any(s => s.TfsPessoaSprint.Any(ps => !ps.Pessoa.nome.Trim().ToLower().Equals(pessoa.ToLower().Trim()))));
        }

        public static IEspecificacao<TfsProjetos> ListaPessoas(List<string> pessoa)
        {
            // The person filters reach names through sprints and then person-sprint links. As in
            // ListaNomes, the list entries must already be trimmed and lowercase.
            return new EspecificacaoBase<TfsProjetos>(x => x.TfsSprints.Any(s => s.TfsPessoaSprint.Any(ps => pessoa.Contains(ps.Pessoa.nome.Trim().ToLower()))));
        }
    }
}
