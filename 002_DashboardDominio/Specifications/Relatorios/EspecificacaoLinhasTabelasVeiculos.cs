/*
 * Repeats the LinhasTabelas date filters for LinhasTabelasVeiculos rows, reaching data_execucao
 * through the LinhaTabela navigation. It also adds filters on the linked Veiculo. The date rules
 * are the same: day tests ignore the time, ranges are inclusive, and the week runs from Sunday
 * 00:00 to one tick before the next Sunday.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoLinhasTabelasVeiculos
    {
        public static IEspecificacao<LinhasTabelasVeiculos> VeiculosNotNull()
        {
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.Veiculo != null);
        }
        public static IEspecificacao<LinhasTabelasVeiculos> ListaEmpresas(List<int> empresas)
        {
            // The company comes from the linked Veiculo, cast to int, not from the line itself.
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => empresas.Contains((int)x.Veiculo.codigoempresa));
        }
        public static IEspecificacao<LinhasTabelasVeiculos> DataIgual(DateTime data)
        {
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.LinhaTabela.data_execucao.HasValue && x.LinhaTabela.data_execucao.Value.Day.Equals(data.Day) && x.LinhaTabela.data_execucao.Value.Month.Equals(data.Month) && x.LinhaTabela.data_execucao.Value.Year.Equals(data.Year));
        }
        public static IEspecificacao<LinhasTabelasVeiculos> DataEntre(DateTime data1, DateTime data2)
        {
            // data1 and data2 bound the execution time inclusively, time parts included.
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.LinhaTabela.data_execucao.HasValue && x.LinhaTabela.data_execucao.Value >= data1 && x.LinhaTabela.data_execucao.Value <= data2);
        }
        public static IEspecificacao<LinhasTabelasVeiculos> DataHoje()
        {
            // hoje and ontem are fixed when the specification is built, while DataMes and DataAno
            // read DateTime.Now inside the predicate.
            DateTime hoje = DateTime.Now;
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.LinhaTabela.data_execucao.HasValue && x.LinhaTabela.data_execucao.Value.Day.Equals(hoje.Day) && x.LinhaTabela.data_execucao.Value.Month.Equals(hoje.Month) && x.LinhaTabela.data_execucao.Value.Year.Equals(hoje.Year));
        }
        public static IEspecificacao<LinhasTabelasVeiculos> DataOntem()
        {
            // AddDays(-1) crosses month and year boundaries, so on the first of January this
            // selects 31 December of the year before.
            DateTime ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.LinhaTabela.data_execucao.HasValue && x.LinhaTabela.data_execucao.Value.Day.Equals(ontem.Day) && x.LinhaTabela.data_execucao.Value.Month.Equals(ontem.Month) && x.LinhaTabela.data_execucao.Value.Year.Equals(ontem.Year));
        }
        public static IEspecificacao<LinhasTabelasVeiculos> DataSemana()
        {
            // Sunday is DayOfWeek 0, so on a Sunday dataInicio is today and on a Saturday it is
            // six days back.
            DateTime dataInicio = DateTime.Today.AddDays((Double)DateTime.Today.DayOfWeek * -1);
            DateTime dataFim = dataInicio.AddDays(7).AddTicks(-1);

            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.LinhaTabela.data_execucao.HasValue && x.LinhaTabela.data_execucao.Value >= dataInicio && x.LinhaTabela.data_execucao.Value <= dataFim);
        }
        public static IEspecificacao<LinhasTabelasVeiculos> DataMes()
        {
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.LinhaTabela.data_execucao.HasValue && x.LinhaTabela.data_execucao.Value.Year.Equals(DateTime.Now.Year) && x.LinhaTabela.data_execucao.Value.Month.Equals(DateTime.Now.Month));
        }
        public static IEspecificacao<LinhasTabelasVeiculos> DataAno()
        {
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.LinhaTabela.data_execucao.HasValue && x.LinhaTabela.data_execucao.Value.Year.Equals(DateTime.Now.Year));
        }
        public static IEspecificacao<LinhasTabelasVeiculos> ListaTiposVeiculos(List<string> tiposVeiculos)
        {
            // Rows without a Veiculo are excluded before descricao is compared with the list.
            return new EspecificacaoBase<LinhasTabelasVeiculos>(x => x.Veiculo != null && tiposVeiculos.Contains(x.Veiculo.descricao));
        }
    }
}
