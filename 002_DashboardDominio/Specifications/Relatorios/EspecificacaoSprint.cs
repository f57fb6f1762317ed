/*
 * Supplies filter conditions for TfsSprint records by code presence, sprint name, project name,
 * and member names reached through TfsPessoaSprint. The single-value filters trim and lowercase
 * both sides before Contains or Equals, so " Sprint 3 " equals "sprint 3". The list filters
 * normalise only the record side, so their lists must already hold lowercase, trimmed names.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class EspecificacaoSprint
    {
        public static IEspecificacao<TfsSprint> CodigoNotNull()
        {
            return new EspecificacaoBase<TfsSprint>(x => x.codigo != null);
        }

        public static IEspecificacao<TfsSprint> ContemNome(string nome)
        {
            // This is a substring match after both sides are normalised. An empty nome matches
            // every sprint, because any string contains the empty string.
            return new EspecificacaoBase<TfsSprint>(x => x.nome.Trim().ToLower().
                                                             Contains(nome.ToLower().Trim()));
        }

        public static IEspecificacao<TfsSprint> NomeIgual(string nome)
        {
            return new EspecificacaoBase<TfsSprint>(x => x.nome.Trim().ToLower().
                                                             Equals(nome.ToLower().Trim()));
        }

        public static IEspecificacao<TfsSprint> NomeDiferente(string nome)
        {
            // Negation of the NomeIgual test: keeps sprints whose normalised name differs from the
            // argument.
            return new EspecificacaoBase<TfsSprint>(x => !x.nome.Trim().ToLower().
                                                             Equals(nome.ToLower().Trim()));
        }

        public static IEspecificacao<TfsSprint> ListaNomes(List<string> nome)
        {
            // Only the record side is normalised. A list entry "Sprint 3" never matches, because
            // the record name becomes "sprint 3".
            return new EspecificacaoBase<TfsSprint>(x => nome.Contains(x.nome.Trim().ToLower()));
        }

        public static IEspecificacao<TfsSprint> ListaCodigos(List<string> codigos)
        {
            return new EspecificacaoBase<TfsSprint>(x => codigos.Contains(x.codigo.ToString()));
        }

        public static IEspecificacao<TfsSprint> ContemProjeto(string projeto)
        {
            // Filters on the name of the related TfsProjetos, with the same trim-and-lowercase
            // treatment of both sides as ContemNome.
            return new EspecificacaoBase<TfsSprint>(x => x.TfsProjetos.nome.Trim().ToLower().
                                                              Contains(projeto.ToLower().Trim()));
        }

        public static IEspecificacao<TfsSprint> ProjetoIgual(string projeto)
        {
            return new EspecificacaoBase<TfsSprint>(x => x.TfsProjetos.nome.Trim().ToLower().
                                                             Equals(projeto.ToLower().Trim()));
        }

        public static IEspecificacao<TfsSprint> ProjetoDiferente(string projeto)
        {
            return new EspecificacaoBase<TfsSprint>(x => !x.TfsProjetos.nome.Trim().ToLower().
                                                             Equals(projeto.ToLower().Trim()));
        }

        public static IEspecificacao<TfsSprint> ListaProjetos(List<string> projeto)
        {
            // As with ListaNomes, project names in the list must already be lowercase and trimmed.
            return new EspecificacaoBase<TfsSprint>(x => projeto.Contains(x.TfsProjetos.nome.Trim().ToLower()));
        }

        public static IEspecificacao<TfsSprint> ContemMembro(string membro)
        {
            // True when at least one TfsPessoaSprint link points to a person whose name contains
            // membro, so a sprint with no links never matches.
            return new EspecificacaoBase<TfsSprint>(x => x.TfsPessoaSprint.Any(ps => ps.Pessoa.nome.Trim().ToLower().
                                                             Contains(membro.ToLower().Trim())));
        }

        public static IEspecificacao<TfsSprint> MembroIgual(string membro)
        {
            return new EspecificacaoBase<TfsSprint>(x => x.TfsPessoaSprint.Any(ps => ps.Pessoa.nome.Trim().ToLower().
                                                             Equals(membro.ToLower().Trim())));
        }

        public static IEspecificacao<TfsSprint> MembroDiferente(string membro)
        {
            // The negation wraps the whole Any. A sprint is kept only when no member's name equals
            // membro, so a sprint with no members always passes.
            return new EspecificacaoBase<TfsSprint>(x => !x.TfsPessoaSprint.Any(ps => ps.Pessoa.nome.Trim().ToLower().
                                                             Equals(membro.ToLower().Trim())));
        }

        public static IEspecificacao<TfsSprint> ListaMembros(List<string> membros)
        {
            // ToLower runs before Trim here, the reverse of ListaNomes; the result is the same,
            // and list entries must again be lowercase and trimmed.
            return new EspecificacaoBase<TfsSprint>(x => x.TfsPessoaSprint.Any(ps => membros.Contains(ps.Pessoa.nome.ToLower().Trim())));
        }
    }
}
