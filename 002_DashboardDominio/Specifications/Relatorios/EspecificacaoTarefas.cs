/*
 * Filters over Tarefas: null checks, lists of codes or statuses, and time windows. Several windows
 * test the start, sent or end timestamps, or any of the task's TarefasApontamentos entries. Where
 * a status argument is taken, it chooses which date counts: "AGENDADA" checks the start,
 * "FINALIZADA" checks the end, and any status matches apontamentos carrying that same status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    class EspecificacaoTarefas
    {
        public static IEspecificacao<Tarefas> CodigoNotNull()
        {
            return new EspecificacaoBase<Tarefas>(x => x.codigo != null);
        }

        public static IEspecificacao<Tarefas> AberturaNotNull()
        {
            return new EspecificacaoBase<Tarefas>(x => x.data_hora_inicio != null);
        }

        public static IEspecificacao<Tarefas> TempoNotNull()
        {
            return new EspecificacaoBase<Tarefas>(x => x.tempo_total != null);
        }

        /// <summary>
        /// Uses the half-year containing now, January–June or July–December, with an exclusive end.
        /// In month 8 that is July 1 up to January 1 of the next year.
        /// </summary>
        public static IEspecificacao<Tarefas> AlteradasSemestre()
        {
            var now = DateTime.Now;
            var inicioSemestre = now.Month <= 6 ? new DateTime(now.Year, 1, 1) : new DateTime(now.Year, 7, 1);
            var fimSemestre = inicioSemestre.AddMonths(6);

            return new EspecificacaoBase<Tarefas>(x => 
                (x.data_hora_inicio >= inicioSemestre && x.data_hora_inicio < fimSemestre) ||
                (x.data_hora_enviado >= inicioSemestre && x.data_hora_enviado < fimSemestre) ||
                (x.data_hora_fim >= inicioSemestre && x.data_hora_fim < fimSemestre) ||
                x.TarefasApontamentos.Any(da => da.data >= inicioSemestre && da.data < fimSemestre));
        }

        /// <summary>
        /// The window runs from quantidadeHoras before now up to now, inclusive. An argument of 24
        /// covers the last day.
        /// </summary>
        public static IEspecificacao<Tarefas> AlteradasUltimasHoras(int quantidadeHoras)
        {
            var now = DateTime.Now;
            var menosUmDia = now.AddHours(quantidadeHoras*-1);

            return new EspecificacaoBase<Tarefas>(x =>
                (x.data_hora_inicio >= menosUmDia && x.data_hora_inicio <= now) ||
                (x.data_hora_enviado >= menosUmDia && x.data_hora_enviado <= now) ||
                (x.data_hora_fim >= menosUmDia && x.data_hora_fim <= now) ||
                x.TarefasApontamentos.Any(da => da.data >= menosUmDia && da.data <= now));
        }

        /// <summary>
        /// The window is [now + quantidadeHoras − intervalo, now + quantidadeHoras]. With
        /// quantidadeHoras −2 and intervalo 1 it spans from three hours ago to two hours ago. Both
        /// bounds are fixed at construction.
        /// </summary>
        public static IEspecificacao<Tarefas> QuantidadeHorasDesdeAtualizacao(int quantidadeHoras, int intervalo, string status)
        {
            var horas = DateTime.Now.AddHours(quantidadeHoras);
            var horasFim = DateTime.Now.AddHours( quantidadeHoras + intervalo * -1 );

            return new EspecificacaoBase<Tarefas>(x =>
                (x.data_hora_inicio >= horasFim && x.data_hora_inicio <= horas && status == "AGENDADA") ||
                (x.data_hora_fim >= horasFim && x.data_hora_fim <= horas && status == "FINALIZADA") ||
                x.TarefasApontamentos.Any(da => da.data >= horasFim && da.data <= horas && status == da.status));
        }

        /// <summary>
        /// Mes is "monthName/year". The full month name is parsed in the current culture, so a name
        /// from another language makes ParseExact throw.
        /// </summary>
        public static IEspecificacao<Tarefas> MesStatus(string mes, string status)
        {
            var vetorMesAno = mes.Split('/');
            var month = DateTime.ParseExact(vetorMesAno[0], "MMMM", CultureInfo.CurrentCulture).Month;
            var year = Convert.ToInt32(vetorMesAno[1]);

            // Compares calendar month and year only. The casts run only after the null checks.
            return new EspecificacaoBase<Tarefas>(x =>
                (x.data_hora_inicio != null && ((DateTime)x.data_hora_inicio).Month == month && ((DateTime)x.data_hora_inicio).Year == year && status == "AGENDADA") ||
                (x.data_hora_fim != null && ((DateTime)x.data_hora_fim).Month == month && ((DateTime)x.data_hora_fim).Year == year && status == "FINALIZADA") ||
                x.TarefasApontamentos.Any(da => da.data.Month == month && da.data.Year == year && status == da.status));
        }

        /// <summary>
        /// Statuses are trimmed and lowercased before lookup, so list entries must match that form.
        /// </summary>
        public static IEspecificacao<Tarefas> ListaStatus(List<string> registros)
        {
            return new EspecificacaoBase<Tarefas>(x => registros.Contains(x.status.Trim().ToLower()));
        }

        public static IEspecificacao<Tarefas> ListaMacroSetores(List<string> registros)
        {
            // Codes are compared as their string form, as in the other list filters below.
            return new EspecificacaoBase<Tarefas>(x => registros.Contains(x.codigo_macro_setor.ToString()));
        }

        public static IEspecificacao<Tarefas> ListaRegioes(List<string> registros)
        {
            return new EspecificacaoBase<Tarefas>(x => registros.Contains(x.codigo_regiao.ToString()));
        }

        public static IEspecificacao<Tarefas> ListaSetores(List<string> registros)
        {
            return new EspecificacaoBase<Tarefas>(x => registros.Contains(x.codigo_setor.ToString()));
        }

        public static IEspecificacao<Tarefas> ListaBairros(List<string> registros)
        {
            return new EspecificacaoBase<Tarefas>(x => registros.Contains(x.codigo_bairro.ToString()));
        }

        public static IEspecificacao<Tarefas> ListaEquipes(List<string> registros)
        {
            return new EspecificacaoBase<Tarefas>(x => registros.Contains(x.codigo_equipe.ToString()));
        }

        public static IEspecificacao<Tarefas> ListaFiscais(List<string> registros)
        {
            return new EspecificacaoBase<Tarefas>(x => registros.Contains(x.codigo_fiscal.ToString()));
        }

        /// <summary>
        /// Checks only the start timestamp, inclusive on both ends, without the one-minute widening
        /// used in EspecificacaoLinhasTerminais.DataEntre.
        /// </summary>
        public static IEspecificacao<Tarefas> DataEntre(DateTime inicio, DateTime fim)
        {
            return new EspecificacaoBase<Tarefas>(x => x.data_hora_inicio >= inicio && x.data_hora_inicio <= fim);
        }

        public static IEspecificacao<Tarefas> IgualEquipe(int codigo)
        {
            return new EspecificacaoBase<Tarefas>(x => x.codigo_equipe.Equals(codigo));
        }
    }
}
