/*
 * Collects static factories for PontosParada filters, grouped by vehicle, company, client, arrival
 * time (chegada) and departure time (saida). Each factory returns an EspecificacaoBase that can be
 * chained with And or Or. Text filters trim and lowercase both sides. The filters on the Veiculos
 * navigation first check it for null. Because the class has no access modifier, it is internal to
 * its assembly.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    class EspecificacaoPontosDeParada
    {
        public static IEspecificacao<PontosParada> CodigoIgual(int codigo)
        {
            return new EspecificacaoBase<PontosParada>(x => (x.codigo.Equals(codigo)));
        }

        public static IEspecificacao<PontosParada> CodigoVeiculoNotNull()
        {
            return new EspecificacaoBase<PontosParada>(x => (x.codigo_veiculo != null));
        }

        public static IEspecificacao<PontosParada> ListaEmpresas(List<int> empresas)
        {
            // codigoempresa is cast to int before the lookup in the list.
            return new EspecificacaoBase<PontosParada>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<PontosParada> CodigoClienteNotNull()
        {
            return new EspecificacaoBase<PontosParada>(x => x.codigo_cliente_referencia != null);
        }

        public static IEspecificacao<PontosParada> ContemPlaca(string placa)
        {
            // This is a substring match, so a search for "12" matches any placa that contains
            // those digits anywhere.
            return new EspecificacaoBase<PontosParada>(x => x.placa.Trim().ToLower().Contains(placa.ToLower().Trim()));
        }

        public static IEspecificacao<PontosParada> PlacaIgual(string placa)
        {
            return new EspecificacaoBase<PontosParada>(x => x.placa.Trim().ToLower().Equals(placa.ToLower().Trim()));
        }

        public static IEspecificacao<PontosParada> PlacaDiferente(string placa)
        {
            return new EspecificacaoBase<PontosParada>(x => !x.placa.Trim().ToLower().Equals(placa.ToLower().Trim()));
        }

        public static IEspecificacao<PontosParada> NomeClienteContem(string nome_cliente_referencia)
        {
            // The client name is matched as a substring, ignoring case and surrounding spaces.
            return new EspecificacaoBase<PontosParada>(x => x.nome_cliente_referencia.Trim().ToLower().Contains(nome_cliente_referencia.ToLower().Trim()));
        }

        public static IEspecificacao<PontosParada> NomeIgual(string nome_cliente_referencia)
        {
            return new EspecificacaoBase<PontosParada>(x => x.nome_cliente_referencia.Trim().ToLower().Equals(nome_cliente_referencia.ToLower().Trim()));
        }

        public static IEspecificacao<PontosParada> NomeDiferente(string nome_cliente_referencia)
        {
            return new EspecificacaoBase<PontosParada>(x => !x.nome_cliente_referencia.Trim().ToLower().Equals(nome_cliente_referencia.ToLower().Trim()));
        }

        public static IEspecificacao<PontosParada> ListaNomes(List<string> nomes)
        {
            // Only the stored name is normalised, so the list must already hold trimmed, lowercase
            // names.
            return new EspecificacaoBase<PontosParada>(x => nomes.Contains(x.nome_cliente_referencia.Trim().ToLower()));
        }

        public static IEspecificacao<PontosParada> ListaPlacas(List<string> placas)
        {
            return new EspecificacaoBase<PontosParada>(x => placas.Contains(x.placa.Trim().ToLower()));
        }


        public static IEspecificacao<PontosParada> ChegadaIgual(DateTime chegada)
        {
            // The day, month and year are compared separately, so the time of arrival is ignored.
            return new EspecificacaoBase<PontosParada>(x => (x.chegada.Day.Equals(chegada.Day) && x.chegada.Month.Equals(chegada.Month) && x.chegada.Year.Equals(chegada.Year)));
        }

        public static IEspecificacao<PontosParada> ChegadaEntre(DateTime inicio, DateTime fim)
        {
            // Both bounds are inclusive.
            return new EspecificacaoBase<PontosParada>(x => (x.chegada >= inicio && x.chegada <= fim));
        }

        public static IEspecificacao<PontosParada> ChegadaHoje()
        {
            // The current time is captured once, when the factory runs, not when the query runs.
            var hoje = DateTime.Now;
            return new EspecificacaoBase<PontosParada>(x => (x.chegada.Day.Equals(hoje.Day) && x.chegada.Month.Equals(hoje.Month) && x.chegada.Year.Equals(hoje.Year)));
        }

        public static IEspecificacao<PontosParada> ChegadaOntem()
        {
            var ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<PontosParada>(x => (x.chegada.Day.Equals(ontem.Day) && x.chegada.Month.Equals(ontem.Month) && x.chegada.Year.Equals(ontem.Year)));
        }

        public static IEspecificacao<PontosParada> ChegadaSemana()
        {
            // DayOfWeek treats Sunday as 0, so the week starts at midnight on the most recent
            // Sunday. On a Saturday (6) it steps back six days.
            DateTime inicioSemana = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * -1);
            // Subtracting one tick makes the end the last instant before the next Sunday, so the
            // inclusive <= gives the same window as an exclusive midnight bound.
            DateTime fimSemana = inicioSemana.AddDays(7).AddTicks(-1);
            return new EspecificacaoBase<PontosParada>(x => (x.chegada >= inicioSemana && x.chegada <= fimSemana));
        }

        public static IEspecificacao<PontosParada> ChegadaMes()
        {
            // DateTime.Now is part of the expression rather than a captured value, so it is read
            // whenever the predicate is evaluated.
            return new EspecificacaoBase<PontosParada>(x => (x.chegada.Year.Equals(DateTime.Now.Year) && x.chegada.Month.Equals(DateTime.Now.Month)));
        }


        public static IEspecificacao<PontosParada> ChegadaAno()
        {
            return new EspecificacaoBase<PontosParada>(x => (x.chegada.Year.Equals(DateTime.Now.Year)));
        }

        public static IEspecificacao<PontosParada> DataUltimos(int dias)
        {
            // With dias = 3, the result holds arrivals from this moment three days ago onward,
            // with no upper limit.
            var now = DateTime.Now.AddDays(-dias);
            return new EspecificacaoBase<PontosParada>(x => (x.chegada >= now));
        }

        public static IEspecificacao<PontosParada> SaidaIgual(DateTime saida)
        {
            // The cast reads saida as a DateTime, and then only its calendar date is compared.
            return new EspecificacaoBase<PontosParada>(x => (((DateTime)x.saida).Day.Equals(saida.Day) && ((DateTime)x.saida).Month.Equals(saida.Month) && ((DateTime)x.saida).Year.Equals(saida.Year)));
        }

        public static IEspecificacao<PontosParada> SaidaEntre(DateTime inicio, DateTime fim)
        {
            // If saida is null, the lifted comparisons give false, so that row is left out of the
            // range.
            return new EspecificacaoBase<PontosParada>(x => (x.saida >= inicio && x.saida <= fim));
        }

        public static IEspecificacao<PontosParada> SaidaOntem()
        {
            var ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<PontosParada>(x => (((DateTime)x.saida).Day.Equals(ontem.Day) && ((DateTime)x.saida).Month.Equals(ontem.Month) && ((DateTime)x.saida).Year.Equals(ontem.Year)));
        }

        public static IEspecificacao<PontosParada> SaidaSemana()
        {
            // This uses the same Sunday-to-Saturday window as ChegadaSemana, applied to departure
            // times.
            DateTime inicioSemana = DateTime.Today.AddDays((int)DateTime.Today.DayOfWeek * -1);
            DateTime fimSemana = inicioSemana.AddDays(7).AddTicks(-1);
            return new EspecificacaoBase<PontosParada>(x => (x.saida >= inicioSemana && x.saida <= fimSemana));
        }

        public static IEspecificacao<PontosParada> SaidaMes()
        {
            return new EspecificacaoBase<PontosParada>(x => (((DateTime)x.saida).Year.Equals(DateTime.Now.Year) && ((DateTime)x.saida).Month.Equals(DateTime.Now.Month)));
        }

        public static IEspecificacao<PontosParada> SaidaAno()
        {
            return new EspecificacaoBase<PontosParada>(x => (((DateTime)x.saida).Year.Equals(DateTime.Now.Year)));
        }

        public static IEspecificacao<PontosParada> ContemIdentificador(string identificador)
        {
            // The null check comes first, and && short-circuits, so the identificador is read only
            // when the stop has a vehicle.
            return new EspecificacaoBase<PontosParada>(x => (x.Veiculos != null && x.Veiculos.identificador.Trim().ToLower().Contains(identificador.ToLower().Trim())));
        }

        public static IEspecificacao<PontosParada> IdentificadorIgual(string identificador)
        {
            return new EspecificacaoBase<PontosParada>(x => (x.Veiculos != null && x.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim())));
        }

        public static IEspecificacao<PontosParada> IdentificadorDiferente(string identificador)
        {
            // Because the null check is joined with AND, a stop with no vehicle matches neither
            // IdentificadorIgual nor IdentificadorDiferente.
            return new EspecificacaoBase<PontosParada>(x => (x.Veiculos != null && !x.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim())));
        }

        public static IEspecificacao<PontosParada> ListaIdentificadores(List<string> identificadores)
        {
            return new EspecificacaoBase<PontosParada>(x => (x.Veiculos != null && identificadores.Contains(x.Veiculos.identificador.Trim().ToLower())));
        }

        public static IEspecificacao<PontosParada> ListaCodigoVeiculos(List<int> veiculos)
        {
            // codigo_veiculo is compared directly against the integer codes in the list.
            return new EspecificacaoBase<PontosParada>(x => veiculos.Contains(x.codigo_veiculo));
        }


        public static IEspecificacao<PontosParada> CodigosClientesReferencias(List<string> referencias)
        {
            // A stop matches when its own reference client code or its nearby client code appears
            // in the list. Each code is tested only when it is not null.
            return new EspecificacaoBase<PontosParada>(x => (x.codigo_cliente_referencia != null && referencias.Contains(x.codigo_cliente_referencia.ToString())) || (x.codigo_cliente_referencia_perto != null && referencias.Contains(x.codigo_cliente_referencia_perto.ToString())));
        }
    }
}
