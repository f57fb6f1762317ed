/*
 * Collects the LinhasTabelas filters used by reports. They cover presence of line and operation,
 * company, operation, line, driver, vehicle and vehicle-type lists, and ways to limit
 * data_execucao to a day, a range, or the current week, month or year. Each method returns its own
 * EspecificacaoBase around one predicate. Each nullable code or date test checks HasValue first,
 * so rows with null values are left out.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoLinhasTabelas
    {
        public static IEspecificacao<LinhasTabelas> LinhaOperacaoIsNotNull()
        {
            return new EspecificacaoBase<LinhasTabelas>(x => x.codigo_linha.HasValue && x.codigo_operacao.HasValue);
        }
        public static IEspecificacao<LinhasTabelas> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<LinhasTabelas>(x => x.codigoempresa.HasValue && empresas.Contains(x.codigoempresa.Value));
        }
        /// <summary>
        /// Reads DateTime.Now inside the predicate instead of capturing it once. The month compared
        /// is therefore the one current when the predicate runs, not when it was built.
        /// </summary>
        public static IEspecificacao<LinhasTabelas> DataMes()
        {
            return new EspecificacaoBase<LinhasTabelas>(x => x.data_execucao.HasValue && x.data_execucao.Value.Year.Equals(DateTime.Now.Year) && x.data_execucao.Value.Month.Equals(DateTime.Now.Month));
        }
        public static IEspecificacao<LinhasTabelas> DataIgual(DateTime data)
        {
            // Compares only day, month and year, so any time on that day matches and the time part
            // of data is ignored.
            return new EspecificacaoBase<LinhasTabelas>(x => x.data_execucao.HasValue && x.data_execucao.Value.Day.Equals(data.Day) && x.data_execucao.Value.Month.Equals(data.Month) && x.data_execucao.Value.Year.Equals(data.Year));
        }
        public static IEspecificacao<LinhasTabelas> DataEntre(DateTime data1, DateTime data2)
        {
            // Both ends are inclusive and their time parts count: with data2 at 00:00 of some day,
            // a row executed at 10:00 that day is left out.
            return new EspecificacaoBase<LinhasTabelas>(x => x.data_execucao.HasValue && x.data_execucao.Value >= data1 && x.data_execucao.Value <= data2);
        }
        public static IEspecificacao<LinhasTabelas> DataHoje()
        {
            // hoje is fixed when the specification is created, so a specification kept past
            // midnight still selects the earlier day.
            DateTime hoje = DateTime.Now;
            return new EspecificacaoBase<LinhasTabelas>(x => x.data_execucao.HasValue && x.data_execucao.Value.Day.Equals(hoje.Day) && x.data_execucao.Value.Month.Equals(hoje.Month) && x.data_execucao.Value.Year.Equals(hoje.Year));
        }
        public static IEspecificacao<LinhasTabelas> DataOntem()
        {
            DateTime ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<LinhasTabelas>(x => x.data_execucao.HasValue && x.data_execucao.Value.Day.Equals(ontem.Day) && x.data_execucao.Value.Month.Equals(ontem.Month) && x.data_execucao.Value.Year.Equals(ontem.Year));
        }
        internal static IEspecificacao<LinhasTabelas> DataSemana()
        {
            // DayOfWeek counts from Sunday as 0, so this steps back to Sunday 00:00 of the current
            // week; on a Wednesday (3) it subtracts three days.
            DateTime dataInicio = DateTime.Today.AddDays((Double)DateTime.Today.DayOfWeek * -1);
            // Ends one tick before the next Sunday, so the inclusive <= test covers all of
            // Saturday up to 23:59:59.9999999.
            DateTime dataFim = dataInicio.AddDays(7).AddTicks(-1);

            return new EspecificacaoBase<LinhasTabelas>(x => x.data_execucao.HasValue && x.data_execucao.Value >= dataInicio && x.data_execucao.Value <= dataFim);
        }
        public static IEspecificacao<LinhasTabelas> DataAno()
        {
            return new EspecificacaoBase<LinhasTabelas>(x => x.data_execucao.HasValue && x.data_execucao.Value.Year.Equals(DateTime.Now.Year));
        }
        public static IEspecificacao<LinhasTabelas> ListaOperacoes(List<int> operacoes)
        {
            return new EspecificacaoBase<LinhasTabelas>(x => x.codigo_operacao.HasValue && operacoes.Contains(x.codigo_operacao.Value));
        }
        public static IEspecificacao<LinhasTabelas> ListaMotoristas(List<string> motoristas)
        {
            // Matches when at least one linked LinhasMotoristas entry has an
            // identificador_motorista in the list.
            return new EspecificacaoBase<LinhasTabelas>(x => x.LinhasMotoristas.Count > 0 && x.LinhasMotoristas.Any(m => motoristas.Contains(m.identificador_motorista)));
        }
        public static IEspecificacao<LinhasTabelas> ListaTiposVeiculos(List<string> tiposVeiculos)
        {
            // Checks the arrival vehicle (VeiculoChegada) of each LinhasTerminais entry, skips
            // entries without one, and matches its descricao.
            return new EspecificacaoBase<LinhasTabelas>(x => x.LinhasTerminais.Count > 0 && x.LinhasTerminais.Any(v => v.VeiculoChegada != null && tiposVeiculos.Contains(v.VeiculoChegada.descricao)));
        }
        public static IEspecificacao<LinhasTabelas> ListaVeiculos(List<int> veiculos)
        {
            return new EspecificacaoBase<LinhasTabelas>(x => x.LinhasTerminais.Count > 0 && x.LinhasTerminais.Any(v => v.VeiculoChegada != null && veiculos.Contains(v.VeiculoChegada.codigo)));
        }
        public static IEspecificacao<LinhasTabelas> ListaLinhas(List<int> linhas)
        {
            return new EspecificacaoBase<LinhasTabelas>(x => x.codigo_linha.HasValue && linhas.Contains(x.codigo_linha.Value));
        }
    }
}
