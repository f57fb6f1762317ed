/*
 * Provides static factories that each wrap one filter over ApcEventos rows in an
 * EspecificacaoBase, ready to be chained with And or Or. The text filters trim and lowercase both
 * sides, which makes them case-insensitive, and the date filters build their windows from the
 * clock.
 */
using Dashboard.Contexto.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoApcEventos
    {
        public static IEspecificacao<ApcEventos> CodigoIgual(int codigo)
        {
            // Equals on codigo here is an exact match, with no normalisation.
            return new EspecificacaoBase<ApcEventos>(x => (x.codigo.Equals(codigo)));
        }

        public static IEspecificacao<ApcEventos> CodigoVeiculoNotNull()
        {
            return new EspecificacaoBase<ApcEventos>(x => (x.codigoveiculo != null));
        }

        public static IEspecificacao<ApcEventos> ListaVeiculos(List<string> veiculos)
        {

            // codigoveiculo is turned into a string before the lookup, so the list entries must
            // hold the codes in the same string form.
            return new EspecificacaoBase<ApcEventos>(x => veiculos.Contains(x.codigoveiculo.ToString()));
        }

        /// <summary>
        /// This factory builds a LinhasTerminais predicate, not an ApcEventos one. It checks
        /// VeiculoChegada for null before reading its codigoempresa.
        /// </summary>
        public static IEspecificacao<LinhasTerminais> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<LinhasTerminais>(x => x.VeiculoChegada != null && empresas.Contains((int)x.VeiculoChegada.codigoempresa));
        }

        public static IEspecificacao<ApcEventos> ContemPlaca(string placa)
        {
            // Contains matches any substring, so the placa "abc" also matches a stored "XABC1".
            return new EspecificacaoBase<ApcEventos>(x => x.Veiculos.placa.Trim().ToLower().Contains(placa.ToLower().Trim()));
        }

        public static IEspecificacao<ApcEventos> PlacaIgual(string placa)
        {
            return new EspecificacaoBase<ApcEventos>(x => x.Veiculos.placa.Trim().ToLower().Equals(placa.ToLower().Trim()));
        }

        public static IEspecificacao<ApcEventos> PlacaDiferente(string placa)
        {
            return new EspecificacaoBase<ApcEventos>(x => !x.Veiculos.placa.Trim().ToLower().Equals(placa.ToLower().Trim()));
        }

        public static IEspecificacao<ApcEventos> ListaPlacas(List<string> placas)
        {
            // Only the stored placa is normalised; the list entries must already be trimmed and
            // lowercase to match.
            return new EspecificacaoBase<ApcEventos>(x => placas.Contains(x.Veiculos.placa.Trim().ToLower()));
        }

        public static IEspecificacao<ApcEventos> ContemIdentificador(string identificador)
        {
            return new EspecificacaoBase<ApcEventos>(x => x.Veiculos.identificador.Trim().ToLower().Contains(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<ApcEventos> IdentificadorIgual(string identificador)
        {
            return new EspecificacaoBase<ApcEventos>(x => x.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<ApcEventos> IdentificadorDiferente(string identificador)
        {
            return new EspecificacaoBase<ApcEventos>(x => !x.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<ApcEventos> ListaIdentificadores(List<string> identificadores)
        {
            return new EspecificacaoBase<ApcEventos>(x => identificadores.Contains(x.Veiculos.identificador.Trim().ToLower()));
        }

        public static IEspecificacao<ApcEventos> DataIgual(DateTime data)
        {
            // Only the date parts are compared, so an event at any time on that calendar day
            // matches.
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora.Day.Equals(data.Day) && x.datahora.Month.Equals(data.Month) && x.datahora.Year.Equals(data.Year)));
        }

        public static IEspecificacao<ApcEventos> DataEntre(DateTime inicio, DateTime fim)
        {
            // Both bounds are inclusive.
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora >= inicio && x.datahora <= fim));
        }

        public static IEspecificacao<ApcEventos> DataHoje()
        {
            var hoje = DateTime.Now;
            // The time is captured once, when the factory is called, so the result stays fixed to
            // that day even if the query runs later.
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora.Day.Equals(hoje.Day) && x.datahora.Month.Equals(hoje.Month) && x.datahora.Year.Equals(hoje.Year)));
        }

        public static IEspecificacao<ApcEventos> DataOntem()
        {
            var ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora.Day.Equals(ontem.Day) && x.datahora.Month.Equals(ontem.Month) && x.datahora.Year.Equals(ontem.Year)));
        }

        public static IEspecificacao<ApcEventos> DataSemana()
        {
            // DayOfWeek counts from Sunday as 0, so the window starts at the most recent Sunday at
            // midnight. On a Wednesday (3) it goes back three days.
            var inicioSemana = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * -1);
            // The end is the following Sunday at midnight and is excluded by the < test.
            var fimSemana = inicioSemana.AddDays(7);
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora >= inicioSemana && x.datahora < fimSemana));
        }

        public static IEspecificacao<ApcEventos> DataMes()
        {
            // DateTime.Now sits inside the expression rather than being captured, so its value
            // depends on when and where the predicate is evaluated.
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora.Year.Equals(DateTime.Now.Year) && x.datahora.Month.Equals(DateTime.Now.Month)));
        }

        public static IEspecificacao<ApcEventos> DataAno()
        {
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora.Year.Equals(DateTime.Now.Year)));
        }

        public static IEspecificacao<ApcEventos> DataUltimos(int dias)
        {
            // The cutoff has no upper bound. With dias = 7 at 10:00, it keeps events from 10:00
            // seven days earlier onward.
            var now = DateTime.Now.AddDays(-dias);
            return new EspecificacaoBase<ApcEventos>(x => (x.datahora >= now));
        }

        public static IEspecificacao<ApcEventos> ListaTerminais(List<string> terminais)
        {
            return new EspecificacaoBase<ApcEventos>(lt => terminais.Contains(lt.identificador_terminal));
        }
    }
}
