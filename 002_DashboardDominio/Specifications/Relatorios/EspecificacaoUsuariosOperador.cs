/*
 * Builds filter predicates over SetoresAtivos records, each wrapped in an EspecificacaoBase so
 * callers can combine them through IEspecificacao. Most text filters reach through
 * SetoresRealizados to a vehicle identifier, an operation description, a sector description or a
 * macro sector. For each of these four values there is a "contains", an "equals", a "not equals"
 * and a "list" variant. Both sides are trimmed and lowercased except in the list variants, where
 * only the record side is, so list entries must already be lowercase. Date filters test
 * data_execucao, either against fixed arguments or against windows computed from the current
 * clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;
using System.Linq.Expressions;


namespace Dashboard.Dominio.Specifications.Relatorios

{
    /// <summary>
    /// Only static factory methods; each call returns a new specification and keeps no state of its
    /// own.
    /// </summary>
    public class EspecificacaoOperacionalSintetico
    {
        public static IEspecificacao<SetoresAtivos> CodigoSetorNotNull()
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.codigosetor != null);
        }

        /// <summary>
        /// Records without a SetoresRealizados are excluded before codigoempresa is cast to int for
        /// the membership test.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados != null && empresas.Contains((int)x.SetoresRealizados.codigoempresa));
        }

        /// <summary>
        /// Substring match that ignores case and surrounding spaces. For input " ab " the predicate
        /// tests whether the identifier contains "ab".
        /// </summary>
        public static IEspecificacao<SetoresAtivos> ContemIdentificador(string identificador)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Veiculos.identificador.Trim().ToLower().Contains(identificador.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> IdentificadorIgual(string identificador)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim()));
        }
        /// <summary>
        /// Exact negation of IdentificadorIgual, so a record passes whenever the normalized values
        /// differ.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> IdentificadorDiferente(string identificador)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => !x.SetoresRealizados.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim()));
        }
        /// <summary>
        /// Only the record side is trimmed and lowercased, so an entry "ABC" never matches. It must
        /// be given as "abc".
        /// </summary>
        public static IEspecificacao<SetoresAtivos> ListaIdentificadores(List<string> identificadores)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => identificadores.Contains(x.SetoresRealizados.Veiculos.identificador.Trim().ToLower()));
        }

        public static IEspecificacao<SetoresAtivos> ContemOperacao(string operacao)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Operacoes.descricao.Trim().ToLower().Contains(operacao.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> OperacaoIgual(string operacao)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Operacoes.descricao.Trim().ToLower().Equals(operacao.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> OperacaoDiferente(string operacao)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => !x.SetoresRealizados.Operacoes.descricao.Trim().ToLower().Equals(operacao.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> ListaOperacoes(List<string> operacoes)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => operacoes.Contains(x.SetoresRealizados.Operacoes.descricao.Trim().ToLower()));
        }

        public static IEspecificacao<SetoresAtivos> ContemSetor(string setor)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Setores.descricao.Trim().ToLower().Contains(setor.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> SetorIgual(string setor)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Setores.descricao.Trim().ToLower().Equals(setor.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> SetorDiferente(string setor)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => !x.SetoresRealizados.Setores.descricao.Trim().ToLower().Equals(setor.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> ListaSetores(List<string> setores)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => setores.Contains(x.SetoresRealizados.Setores.descricao.Trim().ToLower()));
        }

        /// <summary>
        /// The macro sector is a text field on Setores, so it gets the same normalization as the
        /// sector description.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> ContemMacroSetor(string macro_setor)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Setores.macro_setor.Trim().ToLower().Contains(macro_setor.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> MacroSetorIgual(string macro_setor)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.SetoresRealizados.Setores.macro_setor.Trim().ToLower().Equals(macro_setor.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> MacroSetorDiferente(string macro_setor)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => !x.SetoresRealizados.Setores.macro_setor.Trim().ToLower().Equals(macro_setor.ToLower().Trim()));
        }
        public static IEspecificacao<SetoresAtivos> ListaMacroSetores(List<string> macroSetores)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => macroSetores.Contains(x.SetoresRealizados.Setores.macro_setor.Trim().ToLower()));
        }

        /// <summary>
        /// Compares day, month and year separately, so the time of day on either value is ignored.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> DataIgual(DateTime data)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao.Day.Equals(data.Day) && x.data_execucao.Month.Equals(data.Month) && x.data_execucao.Year.Equals(data.Year));
        }
        /// <summary>
        /// Both bounds are inclusive. A fim at midnight excludes the rest of that day.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> DataEntre(DateTime inicio, DateTime fim)
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao >= inicio && x.data_execucao <= fim);
        }
        /// <summary>
        /// The current date is read once, when the specification is built, and stays fixed after
        /// that.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> DataHoje()
        {
            DateTime hoje = DateTime.Now;
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao.Day.Equals(hoje.Day) && x.data_execucao.Month.Equals(hoje.Month) && x.data_execucao.Year.Equals(hoje.Year));
        }
        public static IEspecificacao<SetoresAtivos> DataOntem()
        {
            DateTime ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao.Day.Equals(ontem.Day) && x.data_execucao.Month.Equals(ontem.Month) && x.data_execucao.Year.Equals(ontem.Year));
        }
        /// <summary>
        /// DayOfWeek counts Sunday as 0, so the week starts on the most recent Sunday at midnight.
        /// On a Wednesday (3) the start is three days back. The end is the last tick before the
        /// following Sunday.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> DataSemana()
        {
            DateTime dataInicio = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * -1);
            DateTime dataFim = dataInicio.AddDays(7).AddTicks(-1);
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao >= dataInicio && x.data_execucao <= dataFim);
        }
        /// <summary>
        /// DateTime.Now is read inside the predicate, not captured beforehand, so the month is
        /// taken whenever the predicate is evaluated. DataAno works the same way.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> DataMes()
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao.Year.Equals(DateTime.Now.Year) && x.data_execucao.Month.Equals(DateTime.Now.Month));
        }
        public static IEspecificacao<SetoresAtivos> DataAno()
        {
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao.Year.Equals(DateTime.Now.Year));
        }
        /// <summary>
        /// Sets only a lower bound of now minus dias days, with the time of day kept. For 7 that is
        /// exactly 168 hours back. Records dated after now also match.
        /// </summary>
        public static IEspecificacao<SetoresAtivos> DataUltimos(int dias)
        {
            DateTime dataUltimoAcesso = DateTime.Now.AddDays(dias * -1);
            return new EspecificacaoBase<SetoresAtivos>(x => x.data_execucao >= dataUltimoAcesso);
        }
    }
}
