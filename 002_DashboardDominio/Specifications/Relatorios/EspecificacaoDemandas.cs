/*
 * Builds reusable filter predicates over Demandas records, each wrapped in an EspecificacaoBase
 * behind the IEspecificacao interface so callers can combine them. Time-window filters compute
 * their bounds from DateTime.Now once, when the factory method runs, so a specification keeps the
 * window it was built with. Status-aware filters choose which date column to test from the status
 * string passed in. List filters match record fields against caller-supplied string lists: text
 * fields are trimmed and lowercased first, and numeric codes are turned into strings.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    /// <summary>
    /// Only static factory methods; every call returns a new specification and no state is shared
    /// between them.
    /// </summary>
    class EspecificacaoDemandas
    {

        public static IEspecificacao<Demandas> CodigoNotNull()
        {
            return new EspecificacaoBase<Demandas>(x => x.codigo != null);
        }
        public static IEspecificacao<Demandas> AberturaNotNull()
        {
            return new EspecificacaoBase<Demandas>(x => x.data_abertura != null);
        }
        public static IEspecificacao<Demandas> TempoNotNull()
        {
            return new EspecificacaoBase<Demandas>(x => x.tempo_total != null);
        }
        /// <summary>
        /// Covers the current calendar half-year: in March the range is 1 January up to, but
        /// excluding, 1 July. In September it starts 1 July and ends just before 1 January of the
        /// next year. A demand matches if any of its three dates, or any apontamento date, falls
        /// inside.
        /// </summary>
        public static IEspecificacao<Demandas> AlteradasSemestre()
        {
            DateTime now = DateTime.Now;
            DateTime inicioSemestre = (now.Month <= 6) ? new DateTime(now.Year, 1, 1) : new DateTime(now.Year, 7, 1);
            DateTime fimSemestre = inicioSemestre.AddMonths(6);
            return new EspecificacaoBase<Demandas>(x =>
                (x.data_abertura >= inicioSemestre && x.data_abertura < fimSemestre) ||
                (x.data_atribuido >= inicioSemestre && x.data_atribuido < fimSemestre) ||
                (x.data_fechamento >= inicioSemestre && x.data_fechamento < fimSemestre) ||
                x.DemandasApontamentos.Any(da => da.data >= inicioSemestre && da.data < fimSemestre));
        }

        /// <summary>
        /// Covers the last quantidadeHoras hours up to now, both ends included. For 6 the range is
        /// now minus 6 hours through now. The same four dates as the half-year filter are tested.
        /// </summary>
        public static IEspecificacao<Demandas> AlteradasUltimasHoras(int quantidadeHoras)
        {
            DateTime now = DateTime.Now;
            DateTime menosUmDia = now.AddHours(quantidadeHoras * (-1));
            return new EspecificacaoBase<Demandas>(x =>
                (x.data_abertura >= menosUmDia && x.data_abertura <= now) ||
                (x.data_atribuido >= menosUmDia && x.data_atribuido <= now) ||
                (x.data_fechamento >= menosUmDia && x.data_fechamento <= now) ||
                x.DemandasApontamentos.Any(da => da.data >= menosUmDia && da.data <= now));
        }

        /// <summary>
        /// The window runs from now plus (quantidadeHoras minus intervalo) to now plus
        /// quantidadeHoras. For quantidadeHoras -24 and intervalo 12 that is now-36h to now-24h.
        /// The status argument picks the date column: "NAO ATRIBUIDA" tests data_abertura, "ABERTA"
        /// data_atribuido, "FINALIZADA" data_fechamento. Apontamentos count only when their own
        /// status equals the argument.
        /// </summary>
        public static IEspecificacao<Demandas> QuantidadeHorasDesdeAtualizacao(int quantidadeHoras, int intervalo, string status)
        {
            DateTime horas = DateTime.Now.AddHours(quantidadeHoras);
            DateTime horasFim = DateTime.Now.AddHours(quantidadeHoras + intervalo * (-1));
            return new EspecificacaoBase<Demandas>(x =>
                (x.data_abertura >= horasFim && x.data_abertura <= horas && status == "NAO ATRIBUIDA") ||
                (x.data_atribuido >= horasFim && x.data_atribuido <= horas && status == "ABERTA") ||
                (x.data_fechamento >= horasFim && x.data_fechamento <= horas && status == "FINALIZADA") ||
                x.DemandasApontamentos.Any(da => da.data >= horasFim && da.data <= horas && status == da.status));
        }

        /// <summary>
        /// Expects a full month name in the current culture, then '/', then a year. Input without
        /// '/' throws IndexOutOfRangeException. A month name that does not parse throws
        /// FormatException. The status argument picks the date column the same way as
        /// QuantidadeHorasDesdeAtualizacao.
        /// </summary>
        public static IEspecificacao<Demandas> MesStatus(string mes, string status)
        {
            string[] splitedData = mes.Split('/');
            int month = DateTime.ParseExact(splitedData[0], "MMMM", CultureInfo.CurrentCulture).Month;
            int year = Convert.ToInt32(splitedData[1]);
            return new EspecificacaoBase<Demandas>(x =>
                (x.data_abertura != null && x.data_abertura.Value.Month == month && x.data_abertura.Value.Year == year && status == "NAO ATRIBUIDA") ||
                (x.data_atribuido != null && x.data_atribuido.Value.Month == month && x.data_atribuido.Value.Year == year && status == "ABERTA") ||
                (x.data_fechamento != null && x.data_fechamento.Value.Month == month && x.data_fechamento.Value.Year == year && status == "FINALIZADA") ||
                x.DemandasApontamentos.Any(da => da.data.Month == month && da.data.Year == year && status == da.status));
        }

        /// <summary>
        /// Record values are trimmed and lowercased before the lookup, so list entries must already
        /// be lowercase to match. The same holds for prioridade and origem below.
        /// </summary>
        public static IEspecificacao<Demandas> ListaStatus(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.status.Trim().ToLower()));
        }
        public static IEspecificacao<Demandas> ListaPrioridade(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.prioridade.Trim().ToLower()));
        }
        public static IEspecificacao<Demandas> ListaOrigem(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.origem.Trim().ToLower()));
        }
        /// <summary>
        /// Codes are compared as strings, so the list must hold the codes' decimal text, for
        /// example "12". The same holds for the other code lists below.
        /// </summary>
        public static IEspecificacao<Demandas> ListaMacroSetores(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.codigo_macro_setor.ToString()));
        }
        public static IEspecificacao<Demandas> ListaRegioes(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.codigo_regiao.ToString()));
        }
        public static IEspecificacao<Demandas> ListaSetores(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.codigo_setor.ToString()));
        }
        public static IEspecificacao<Demandas> ListaBairros(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.codigo_bairro.ToString()));
        }
        public static IEspecificacao<Demandas> ListaResponsaveis(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.codigo_responsavel.ToString()));
        }
        public static IEspecificacao<Demandas> ListaFiscais(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.codigo_fiscal.ToString()));
        }
        public static IEspecificacao<Demandas> ListaTipoServico(List<string> registros)
        {
            return new EspecificacaoBase<Demandas>(x => registros.Contains(x.codigo_tipo_servico.ToString()));
        }
        /// <summary>
        /// Both bounds are inclusive and only data_abertura is tested.
        /// </summary>
        public static IEspecificacao<Demandas> DataEntre(DateTime inicio, DateTime fim)
        {
            return new EspecificacaoBase<Demandas>(x => x.data_abertura >= inicio && x.data_abertura <= fim);
        }

        public static IEspecificacao<Demandas> IgualSubTipoServico(int codigo)
        {
            return new EspecificacaoBase<Demandas>(x => x.codigo_sub_tipo_servico.Equals(codigo));
        }

        /// <summary>
        /// Matches on the hour part of the opening time, 0 to 23, and ignores minutes.
        /// </summary>
        public static IEspecificacao<Demandas> IgualHorarioAbertura(int horario)
        {
            return new EspecificacaoBase<Demandas>(x => x.data_abertura.Value.Hour.Equals(horario));
        }
        /// <summary>
        /// Exact, case-sensitive match on the stored weekday text.
        /// </summary>
        public static IEspecificacao<Demandas> IgualDiaSemanaAbertura(string diaSemana)
        {
            return new EspecificacaoBase<Demandas>(x => x.dia_semana.Equals(diaSemana));
        }
    }
}
