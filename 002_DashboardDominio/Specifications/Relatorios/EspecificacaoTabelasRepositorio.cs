/*
 * Supplies filter conditions over TabelasRepositorio rows. They cover the identifier of the linked
 * Veiculos, the execution date and vehicle code. They also cover foreign key, field/valid-value
 * pair and function id. Date filters take a given day, an inclusive range, or today, yesterday,
 * this week, this month or this year from the local clock. Text filters either normalise both
 * sides or expect pre-normalised list entries, as noted on each.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoTabelasRepositorio
    {
        public static IEspecificacao<TabelasRepositorio> CodigoNotNull()
        {
            return new EspecificacaoBase<TabelasRepositorio>(x => x.codigo != null);
        }

        public static IEspecificacao<TabelasRepositorio> ContemIdentificador(string identificador)
        {
            // Substring match on the linked vehicle's identifier, with both sides trimmed and
            // lowercased.
            return new EspecificacaoBase<TabelasRepositorio>(x => x.Veiculos.identificador.Trim().ToLower().
                                                                   Contains(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<TabelasRepositorio> IdentificadorIgual(string identificador)
        {
            return new EspecificacaoBase<TabelasRepositorio>(x => x.Veiculos.identificador.Trim().ToLower().
                                                                  Equals(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<TabelasRepositorio> IdentificadorDiferente(string identificador)
        {
            return new EspecificacaoBase<TabelasRepositorio>(x => !x.Veiculos.identificador.Trim().ToLower().
                                                                  Equals(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<TabelasRepositorio> ListaIdentificadores(List<string> identificadores)
        {
            // Only the record identifier is normalised, so list entries must already be lowercase
            // and trimmed.
            return new EspecificacaoBase<TabelasRepositorio>(x => identificadores.Contains(x.Veiculos.identificador.Trim().ToLower()));
        }

        public static IEspecificacao<TabelasRepositorio> DataIgual(DateTime data)
        {
            // Day, month and year are compared separately so the time of day is ignored. An
            // execution at 00:00 and one at 23:59 of that date both match.
            return new EspecificacaoBase<TabelasRepositorio>(x => x.data_execucao.Day.Equals(data.Day) &&
                                                                  x.data_execucao.Month.Equals(data.Month) &&
                                                                  x.data_execucao.Year.Equals(data.Year));
        }

        public static IEspecificacao<TabelasRepositorio> DataEntre(DateTime inicio, DateTime fim)
        {
            // Both bounds are inclusive. If fim has no time part, executions later on that same
            // day fall outside the range.
            return new EspecificacaoBase<TabelasRepositorio>(x => x.data_execucao >= inicio &&
                                                                  x.data_execucao <= fim);
        }

        public static IEspecificacao<TabelasRepositorio> DataHoje()
        {
            // The clock is read once, when the specification is built. A specification kept past
            // midnight still matches the day it was created on.
            DateTime hoje = DateTime.Now;

            return new EspecificacaoBase<TabelasRepositorio>(x => x.data_execucao.Day.Equals(hoje.Day) &&
                                                                  x.data_execucao.Month.Equals(hoje.Month) &&
                                                                  x.data_execucao.Year.Equals(hoje.Year));
        }

        public static IEspecificacao<TabelasRepositorio> DataOntem()
        {
            // AddDays(-1) handles month and year rollover. On the first of a month this picks the
            // last day of the previous month.
            DateTime ontem = DateTime.Now.AddDays(-1);

            return new EspecificacaoBase<TabelasRepositorio>(x => x.data_execucao.Day.Equals(ontem.Day) &&
                                                                  x.data_execucao.Month.Equals(ontem.Month) &&
                                                                  x.data_execucao.Year.Equals(ontem.Year));
        }

        public static IEspecificacao<TabelasRepositorio> DataSemana()
        {
            // DayOfWeek counts from Sunday as 0, so subtracting it lands on the most recent Sunday
            // at midnight. On a Wednesday (3) it steps back three days; on a Sunday it stays on
            // today.
            DateTime inicioSemana = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * (-1));
            // Seven days on, minus one tick, gives the last instant of Saturday. The inclusive
            // upper bound then covers the whole week without reaching the next Sunday.
            DateTime fimSemana = inicioSemana.AddDays(7).AddTicks(-1);

            return new EspecificacaoBase<TabelasRepositorio>(x => x.data_execucao >= inicioSemana &&
                                                                  x.data_execucao <= fimSemana);
        }

        public static IEspecificacao<TabelasRepositorio> DataMes()
        {
            // Unlike DataHoje, DateTime.Now sits inside the lambda, so the current year and month
            // are read when the predicate is evaluated, not when the specification is created.
            return new EspecificacaoBase<TabelasRepositorio>(x => x.data_execucao.Year.Equals(DateTime.Now.Year) &&
                                                                    x.data_execucao.Month.Equals(DateTime.Now.Month));
        }

        public static IEspecificacao<TabelasRepositorio> DataAno()
        {
            return new EspecificacaoBase<TabelasRepositorio>(x => x.data_execucao.Year.Equals(DateTime.Now.Year));
        }

        public static IEspecificacao<TabelasRepositorio> ListaVeiculos(List<string> veiculos)
        {
            // Vehicle codes are compared as text, so list entries must match codigoveiculo
            // rendered by ToString.
            return new EspecificacaoBase<TabelasRepositorio>(x => veiculos.Contains(x.codigoveiculo.ToString()));
        }

        public static IEspecificacao<TabelasRepositorio> ListaMacros(List<string> macros)
        {
            // Exact match on chave_estrangeira with no trimming or case folding, unlike
            // ChavesContem.
            return new EspecificacaoBase<TabelasRepositorio>(x => macros.Contains(x.chave_estrangeira));
        }

        public static IEspecificacao<TabelasRepositorio> ListaSessaoMacros(List<string> macros)
        {
            // Builds a "campo-valor" key from the trimmed, lowercased field and valid-value
            // descriptions. A null or empty value leaves a trailing hyphen, so a field
            // "Velocidade" with no value matches the entry "velocidade-".
            return new EspecificacaoBase<TabelasRepositorio>(x => macros.Contains(x.descricao_campo.Trim().ToLower() + "-" +
                                                                                 (string.IsNullOrEmpty(x.descricao_valorvalido) ? "" : x.descricao_valorvalido.Trim().ToLower())));
        }

        public static IEspecificacao<TabelasRepositorio> IdFuncaoIgual(string funcao)
        {
            // Plain == string comparison, with no trimming or case folding.
            return new EspecificacaoBase<TabelasRepositorio>(x => x.id_funcao == funcao);
        }

        public static IEspecificacao<TabelasRepositorio> ChavesContem(List<string> chaves)
        {
            // Only the record key is trimmed and lowercased, so list entries must already be in
            // that form.
            return new EspecificacaoBase<TabelasRepositorio>(x => chaves.Contains(x.chave_estrangeira.Trim().ToLower()));
        }
    }
}
