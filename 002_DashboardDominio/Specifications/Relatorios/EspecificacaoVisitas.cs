/*
 * Builds filters over Visitas rows, each factory returning one EspecificacaoBase predicate.
 * Parallel families test data_entrada and data_saida against a given day, an inclusive range,
 * today, yesterday, the current week, month or year, and the last N days. Other factories filter
 * by reference description or code, by vehicle and by company. Relative filters read the clock
 * either once when the factory runs or inside the predicate when it is evaluated.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoVisitas
    {
        public static IEspecificacao<Visitas> ReferenciaNotNull()
        {
            return new EspecificacaoBase<Visitas>(x => x.codigocliref != null);
        }

        public static IEspecificacao<Visitas> VeiculoNotNull()
        {
            return new EspecificacaoBase<Visitas>(x => x.codigoveiculo != null);
        }

        /// <summary>
        /// Compares day, month and year separately so the time of day is ignored; an entrada at
        /// 23:50 on the chegada date still matches.
        /// </summary>
        public static IEspecificacao<Visitas> EntradaIgual(DateTime chegada)
        {
            return new EspecificacaoBase<Visitas>(x => x.data_entrada.Value.Day.Equals(chegada.Day) && x.data_entrada.Value.Month.Equals(chegada.Month) && x.data_entrada.Value.Year.Equals(chegada.Year));
        }

        /// <summary>
        /// Inclusive on both ends and sensitive to the time of day, unlike EntradaIgual.
        /// </summary>
        public static IEspecificacao<Visitas> EntradaEntre(DateTime inicio, DateTime fim)
        {
            return new EspecificacaoBase<Visitas>(x => x.data_entrada >= inicio && x.data_entrada <= fim);
        }

        public static IEspecificacao<Visitas> EntradaHoje()
        {
            // The clock is read once here, so the predicate keeps this calendar day even if it is
            // evaluated after midnight.
            var hoje = DateTime.Now;
            return new EspecificacaoBase<Visitas>(x => x.data_entrada.Value.Day.Equals(hoje.Day) && x.data_entrada.Value.Month.Equals(hoje.Month) && x.data_entrada.Value.Year.Equals(hoje.Year));
        }

        public static IEspecificacao<Visitas> EntradaOntem()
        {
            // AddDays(-1) on the full timestamp handles month and year rollover, so on the first
            // of a month it yields the previous month's last day.
            var ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<Visitas>(x => x.data_entrada.Value.Day.Equals(ontem.Day) && x.data_entrada.Value.Month.Equals(ontem.Month) && x.data_entrada.Value.Year.Equals(ontem.Year));
        }

        public static IEspecificacao<Visitas> EntradaSemana()
        {
            // Weeks start on Sunday because DayOfWeek counts Sunday as 0. On a Wednesday (3), this
            // steps back three days to Sunday at midnight.
            var inicioSemana = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * -1);
            // Seven days later minus one tick is Saturday 23:59:59.9999999, which keeps the
            // inclusive upper bound inside the week.
            var fimSemana = inicioSemana.AddDays(7).AddTicks(-1);
            return new EspecificacaoBase<Visitas>(x => x.data_entrada >= inicioSemana && x.data_entrada <= fimSemana);
        }

        public static IEspecificacao<Visitas> EntradaMes()
        {
            // DateTime.Now is read inside the predicate, so the month and year come from when the
            // predicate is evaluated, not from when the factory ran.
            return new EspecificacaoBase<Visitas>(x => x.data_entrada.Value.Year.Equals(DateTime.Now.Year) && x.data_entrada.Value.Month.Equals(DateTime.Now.Month));
        }

        public static IEspecificacao<Visitas> EntradaAno()
        {
            return new EspecificacaoBase<Visitas>(x => x.data_entrada.Value.Year.Equals(DateTime.Now.Year));
        }

        public static IEspecificacao<Visitas> DataUltimos(int dias)
        {
            // With dias = 7, the cutoff is exactly seven days before now, including the current
            // time of day, and there is no upper bound.
            var Now = DateTime.Now.AddDays(dias * -1);
            return new EspecificacaoBase<Visitas>(x => x.data_entrada >= Now);
        }

        /// <summary>
        /// The data_saida factories from here on mirror the data_entrada ones one for one, with the
        /// same clock and boundary rules.
        /// </summary>
        public static IEspecificacao<Visitas> SaidaIgual(DateTime chegada)
        {
            return new EspecificacaoBase<Visitas>(x => x.data_saida.Value.Day.Equals(chegada.Day) && x.data_saida.Value.Month.Equals(chegada.Month) && x.data_saida.Value.Year.Equals(chegada.Year));
        }

        public static IEspecificacao<Visitas> SaidaEntre(DateTime inicio, DateTime fim)
        {
            return new EspecificacaoBase<Visitas>(x => x.data_saida >= inicio && x.data_saida <= fim);
        }

        public static IEspecificacao<Visitas> SaidaHoje()
        {
            var hoje = DateTime.Now;
            return new EspecificacaoBase<Visitas>(x => x.data_saida.Value.Day.Equals(hoje.Day) && x.data_saida.Value.Month.Equals(hoje.Month) && x.data_saida.Value.Year.Equals(hoje.Year));
        }

        public static IEspecificacao<Visitas> SaidaOntem()
        {
            var ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<Visitas>(x => x.data_saida.Value.Day.Equals(ontem.Day) && x.data_saida.Value.Month.Equals(ontem.Month) && x.data_saida.Value.Year.Equals(ontem.Year));
        }

        public static IEspecificacao<Visitas> SaidaSemana()
        {
            var inicioSemana = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * -1);
            var fimSemana = inicioSemana.AddDays(7).AddTicks(-1);
            return new EspecificacaoBase<Visitas>(x => x.data_saida >= inicioSemana && x.data_saida <= fimSemana);
        }

        public static IEspecificacao<Visitas> SaidaMes()
        {
            return new EspecificacaoBase<Visitas>(x => x.data_saida.Value.Year.Equals(DateTime.Now.Year) && x.data_saida.Value.Month.Equals(DateTime.Now.Month));
        }

        public static IEspecificacao<Visitas> SaidaAno()
        {
            return new EspecificacaoBase<Visitas>(x => x.data_saida.Value.Year.Equals(DateTime.Now.Year));
        }

        public static IEspecificacao<Visitas> DataUltimosSaida(int dias)
        {
            var Now = DateTime.Now.AddDays(dias * -1);
            return new EspecificacaoBase<Visitas>(x => x.data_saida >= Now);
        }

        public static IEspecificacao<Visitas> ReferenciaIgual(string refe)
        {
            // Both sides are trimmed and lowercased, so " Ponto A " matches "ponto a".
            return new EspecificacaoBase<Visitas>(x => x.descricao.Trim().ToLower().Equals(refe.Trim().ToLower()));
        }

        public static IEspecificacao<Visitas> ReferenciaDiferente(string refe)
        {
            // The negation of ReferenciaIgual, under the same normalisation.
            return new EspecificacaoBase<Visitas>(x => !x.descricao.Trim().ToLower().Equals(refe.Trim().ToLower()));
        }

        public static IEspecificacao<Visitas> ReferenciaContem(string refe)
        {
            // A substring match after trimming and lowercasing both sides, so "ponto" matches
            // "Ponto Central".
            return new EspecificacaoBase<Visitas>(x => x.descricao.Trim().ToLower().Contains(refe.Trim().ToLower()));
        }

        public static IEspecificacao<Visitas> ReferenciaLista(List<string> refes)
        {
            // Only the description is normalised. List entries are compared as given, so they must
            // already be trimmed and lowercase to match.
            return new EspecificacaoBase<Visitas>(x => refes.Contains(x.descricao.Trim().ToLower()));
        }

        public static IEspecificacao<Visitas> ReferenciaListaCod(List<string> refes)
        {
            // Reference codes are matched by their text form, so 42 must appear in the list as
            // "42".
            return new EspecificacaoBase<Visitas>(x => refes.Contains(x.codigocliref.ToString()));
        }

        public static IEspecificacao<Visitas> VeiculosLista(List<string> veiculos)
        {
            return new EspecificacaoBase<Visitas>(x => veiculos.Contains(x.codigoveiculo.ToString()));
        }

        public static IEspecificacao<Visitas> EmpresaLista(List<int> empresas)
        {
            // Checks the vehicle's codigoempresa for null before reading Value, so visits whose
            // vehicle has no company never match.
            return new EspecificacaoBase<Visitas>(x => x.Veiculos.codigoempresa != null && empresas.Contains(x.Veiculos.codigoempresa.Value));
        }
    }
}
