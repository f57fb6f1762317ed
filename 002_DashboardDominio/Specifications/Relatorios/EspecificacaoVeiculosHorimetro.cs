/*
 * Static factories that wrap lambdas over VeiculosHorimetro records in EspecificacaoBase instances
 * and return them as IEspecificacao. They filter by vehicle code, company, control group and many
 * date windows. Company and control-group filters go through the Veiculos navigation, which
 * VeiculoNotNUll tests. Some date windows capture the current time when the factory runs; others
 * read DateTime.Now inside the predicate.
 */
namespace Dashboard.Dominio.Specifications.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Contexto.Models;
    using Interfaces;

    public class EspecificacaoVeiculosHorimetro
    {
        public static IEspecificacao<VeiculosHorimetro> VeiculoNotNUll()
        {
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.Veiculos != null);
        }

        public static IEspecificacao<VeiculosHorimetro> ListaEmpresas(List<int> empresas)
        {
            // This reads Veiculos.codigoempresa, so it relies on Veiculos being present. Combine
            // it with VeiculoNotNUll where that may be absent.
            return new EspecificacaoBase<VeiculosHorimetro>(x => empresas.Contains((int)x.Veiculos.codigoempresa));
        }

        public static IEspecificacao<VeiculosHorimetro> VeiculoIgual(int idVeiculo)
        {
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.codigoveiculo == idVeiculo);
        }
        public static IEspecificacao<VeiculosHorimetro> VeiculoDiferente(int idVeiculo)
        {
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.codigoveiculo != idVeiculo);
        }
        public static IEspecificacao<VeiculosHorimetro> VeiculoMaior(int idVeiculo)
        {
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.codigoveiculo > idVeiculo);
        }
        public static IEspecificacao<VeiculosHorimetro> VeiculoMenor(int idVeiculo)
        {
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.codigoveiculo < idVeiculo);
        }
        public static IEspecificacao<VeiculosHorimetro> VeiculoEntre(int idVeiculo, int idVeiculo2)
        {
            // Both bounds are exclusive, so (10, 20) matches codes 11 through 19.
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.codigoveiculo > idVeiculo && x.codigoveiculo < idVeiculo2);
        }
        public static IEspecificacao<VeiculosHorimetro> ListaVeiculos(List<string> idVeiculos)
        {
            // Codes are compared as strings, so "007" does not match vehicle 7.
            return new EspecificacaoBase<VeiculosHorimetro>(x => idVeiculos.Contains(x.codigoveiculo.ToString()));
        }
        public static IEspecificacao<VeiculosHorimetro> ListaGrupoControle(List<string> idGrupos)
        {
            // A record passes if any one of its vehicle's control groups has a code in the list,
            // compared as text.
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.Veiculos.GruposControleVeiculos.Any(gc => idGrupos.Contains(gc.codigogrupocontrole.ToString())));
        }
        public static IEspecificacao<VeiculosHorimetro> DataIgual(DateTime data)
        {
            // Compares day, month and year separately, so any time of day on that date matches.
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data.Day.Equals(data.Day) && x.data.Month.Equals(data.Month) && x.data.Year.Equals(data.Year));
        }

        public static IEspecificacao<VeiculosHorimetro> DataEntre(DateTime inicio, DateTime fim)
        {
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data >= inicio && x.data <= fim);
        }

        public static IEspecificacao<VeiculosHorimetro> DataHoje()
        {
            // The current time is taken once, when the factory runs. A specification built just
            // before midnight keeps matching the previous day afterwards.
            var hoje = DateTime.Now;
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data.Day.Equals(hoje.Day) && x.data.Month.Equals(hoje.Month) && x.data.Year.Equals(hoje.Year));
        }
        public static IEspecificacao<VeiculosHorimetro> DataOntem()
        {
            var ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data.Day.Equals(ontem.Day) && x.data.Month.Equals(ontem.Month) && x.data.Year.Equals(ontem.Year));
        }

        public static IEspecificacao<VeiculosHorimetro> DataSemana()
        {
            // DayOfWeek is zero on Sunday, so the window starts at Sunday 00:00. If today is
            // Wednesday (3), it goes back three days. The end is one tick before the next Sunday.
            var inicioSemana = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * -1);
            var fimSemana = inicioSemana.AddDays(7).AddTicks(-1);
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data >= inicioSemana && x.data <= fimSemana);
        }
        public static IEspecificacao<VeiculosHorimetro> DataMes()
        {
            // DateTime.Now sits inside the lambda, so it is read when the predicate is evaluated,
            // not when the specification is built.
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data.Year.Equals(DateTime.Now.Year) && x.data.Month.Equals(DateTime.Now.Month));
        }
        public static IEspecificacao<VeiculosHorimetro> DataAno()
        {
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data.Year.Equals(DateTime.Now.Year));
        }

        public static IEspecificacao<VeiculosHorimetro> DataUltimos(int dias)
        {
            // The cutoff keeps the current time of day, and there is no upper bound. With dias = 7
            // at 14:00, records from 14:00 seven days earlier onward pass, including any dated in
            // the future.
            var agora = DateTime.Now.AddDays(dias*-1);
            return new EspecificacaoBase<VeiculosHorimetro>(x => x.data >= agora);
        }
    }
}
