/*
 * Builds predicate filters for SetoresRealizados rows, grouped by vehicle, operation, sector,
 * macro-sector, execution date, active flag and foreign-key list. Each static method captures its
 * arguments in a lambda and returns it as an IEspecificacao through EspecificacaoBase, with no
 * state shared between calls. Text filters compare trimmed, lowercased values. Numeric filters
 * compare the code columns on the row itself. List filters test membership of the row's value,
 * sometimes as its string form. Date filters derive their bounds from the clock, either once when
 * the method runs or inside the predicate.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    /// <summary>
    /// Classe dedicada para criação das function parameter do IQueryable que será filtrado
    /// </summary>
    public class EspecificacaoSetoresRealizados
    {
        public static IEspecificacao<SetoresRealizados> CodigoSetorNotNull()
        {
            // Keeps only rows that carry a sector code.
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigosetor != null);
        }

        public static IEspecificacao<SetoresRealizados> ListaEmpresas(List<int> empresas)
        {
            // The company code is cast to int before the lookup, so the list holds plain ints.
            return new EspecificacaoBase<SetoresRealizados>(x => empresas.Contains((int) x.codigoempresa));
        }

        //--------------------------------------- Veiculos --------------------------------------//
        public static IEspecificacao<SetoresRealizados> ContemIdentificador(string identificador)
        {
            // The vehicle, operation and sector text filters read through the Veiculos, Operacoes
            // and Setores navigation properties rather than the row's own code columns.
            return new EspecificacaoBase<SetoresRealizados>(x => x.Veiculos.identificador.Trim().ToLower().Contains(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> IdentificadorIgual(string identificador)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> IdentificadorDiferente(string identificador)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => !x.Veiculos.identificador.Trim().ToLower().Equals(identificador.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> ListaIdentificadores(List<string> identificadores)
        {
            // Only the row side is normalized, so entries must already be trimmed and lowercase to
            // match.
            return new EspecificacaoBase<SetoresRealizados>(x => identificadores.Contains(x.Veiculos.identificador.Trim().ToLower()));
        }

        public static IEspecificacao<SetoresRealizados> ListaCodigoVeiculos(List<string> codigoVeiculos)
        {
            // Vehicle codes are matched by their string form, so the list holds text such as "42"
            // rather than numbers.
            return new EspecificacaoBase<SetoresRealizados>(x => codigoVeiculos.Contains(x.codigoveiculo.ToString()));
        }

        //------------------------------------ Operacoes ------------------------------------//
        public static IEspecificacao<SetoresRealizados> ContemOperacao(string operacao)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.Operacoes.descricao.Trim().ToLower().Contains(operacao.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> OperacaoIgual(string operacao)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.Operacoes.descricao.Trim().ToLower().Equals(operacao.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> OperacaoDiferente(string operacao)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => !x.Operacoes.descricao.Trim().ToLower().Equals(operacao.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> ListaOperacoes(List<string> operacoes)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => operacoes.Contains(x.Operacoes.descricao.Trim().ToLower()));
        }

        public static IEspecificacao<SetoresRealizados> OperacaoIgual(int operacao)
        {
            // The int overloads compare the codigooperacao column directly, with no navigation to
            // Operacoes.
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigooperacao == operacao);
        }

        public static IEspecificacao<SetoresRealizados> OperacaoDiferente(int operacao)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigooperacao != operacao);
        }

        public static IEspecificacao<SetoresRealizados> OperacaoMaior(int operacao)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigooperacao > operacao);
        }

        public static IEspecificacao<SetoresRealizados> OperacaoMenor(int operacao)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigooperacao < operacao);
        }

        public static IEspecificacao<SetoresRealizados> OperacaoEntre(int operacao1, int operacao2)
        {
            // Both bounds are exclusive, so OperacaoEntre(10, 20) matches codes 11 through 19 but
            // not 10 or 20.
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigooperacao > operacao1 && x.codigooperacao < operacao2);
        }

        public static IEspecificacao<SetoresRealizados> ListaCodigoOperacoes(List<string> operacoes)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => operacoes.Contains(x.codigooperacao.ToString()));
        }

        //------------------------------------ Setores ------------------------------------//
        public static IEspecificacao<SetoresRealizados> ContemSetor(string setor)
        {
            // A match on either the sector description or its macro-sector is enough.
            return new EspecificacaoBase<SetoresRealizados>(x => x.Setores.descricao.Trim().ToLower().Contains(setor.ToLower().Trim()) ||
                                                                x.Setores.macro_setor.Trim().ToLower().Contains(setor.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> ListaSetoresCodigo(List<string> setores)
        {
            // Matches the string form of the linked sector's codigo against the list.
            return new EspecificacaoBase<SetoresRealizados>(x => setores.Contains(x.Setores.codigo.ToString()));
        }

        public static IEspecificacao<SetoresRealizados> SetorIgual(string setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.Setores.descricao.Trim().ToLower().Equals(setor.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> SetorDiferente(string setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => !x.Setores.descricao.Trim().ToLower().Equals(setor.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> ListaSetores(List<string> setores)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => setores.Contains(x.Setores.codigo.ToString()));
        }

        public static IEspecificacao<SetoresRealizados> SetorIgual(int setor)
        {
            // These int overloads use the row's codigosetor column rather than the linked Setores
            // entity.
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigosetor.Equals(setor));
        }

        public static IEspecificacao<SetoresRealizados> SetorDiferente(int setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => !x.codigosetor.Equals(setor));
        }

        public static IEspecificacao<SetoresRealizados> SetorMaior(int setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigosetor > setor);
        }

        public static IEspecificacao<SetoresRealizados> SetorMenor(int setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigosetor < setor);
        }

        public static IEspecificacao<SetoresRealizados> SetorEntre(int setor1, int setor2)
        {
            // Exclusive on both ends, like OperacaoEntre: SetorEntre(1, 5) keeps sectors 2, 3 and
            // 4.
            return new EspecificacaoBase<SetoresRealizados>(x => x.codigosetor > setor1 && x.codigosetor < setor2);
        }

        public static IEspecificacao<SetoresRealizados> ListaCodigoSetores(List<string> setores)
        {
            // Compares the string form of codigosetor, so the list holds codes as text.
            return new EspecificacaoBase<SetoresRealizados>(x => setores.Contains(x.codigosetor.ToString()));
        }

        public static IEspecificacao<SetoresRealizados> ContemMacroSetor(string macro_setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.Setores.macro_setor.Trim().ToLower().Contains(macro_setor.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> MacroSetorIgual(string macro_setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.Setores.macro_setor.Trim().ToLower().Equals(macro_setor.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> MacroSetorDiferente(string macro_setor)
        {
            return new EspecificacaoBase<SetoresRealizados>(x => !x.Setores.macro_setor.Trim().ToLower().Equals(macro_setor.ToLower().Trim()));
        }

        public static IEspecificacao<SetoresRealizados> ListaMacroSetores(List<string> macroSetores)
        {
            // List entries need to be trimmed and lowercase, because only the macro-sector side is
            // normalized.
            return new EspecificacaoBase<SetoresRealizados>(x => macroSetores.Contains(x.Setores.macro_setor.Trim().ToLower()));
        }
        //------------------------------------ Datas ------------------------------------//
        public static IEspecificacao<SetoresRealizados> DataIgual(DateTime data)
        {
            // Day, month and year are compared separately, so any time of day on the given date
            // matches.
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao.Day.Equals(data.Day) && x.data_execucao.Month.Equals(data.Month) && x.data_execucao.Year.Equals(data.Year));
        }

        public static IEspecificacao<SetoresRealizados> DataEntre(DateTime inicio, DateTime fim)
        {
            // Both ends are inclusive. A fim at midnight therefore leaves out later times on that
            // same day.
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao >= inicio && x.data_execucao <= fim);
        }

        public static IEspecificacao<SetoresRealizados> DataHoje()
        {
            // The current moment is captured once, when the filter is built, and is not re-read
            // each time the predicate runs.
            var hoje = DateTime.Now;
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao.Day.Equals(hoje.Day) && x.data_execucao.Month.Equals(hoje.Month) && x.data_execucao.Year.Equals(hoje.Year));
        }

        public static IEspecificacao<SetoresRealizados> DataOntem()
        {
            // Subtracting one day from now also handles month and year rollover, so on March 1 it
            // yields the last day of February.
            var ontem = DateTime.Now.AddDays(-1);
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao.Day.Equals(ontem.Day) && x.data_execucao.Month.Equals(ontem.Month) && x.data_execucao.Year.Equals(ontem.Year));
        }

        public static IEspecificacao<SetoresRealizados> DataSemana()
        {
            // DayOfWeek counts Sunday as 0, so the week starts on Sunday. On a Wednesday, 3 days
            // are subtracted, giving Sunday at 00:00.
            var dataInicio = DateTime.Today.AddDays(((int)DateTime.Today.DayOfWeek) * -1);
            // Adding 7 days and removing one tick puts the end at the following Saturday,
            // 23:59:59.9999999, which the inclusive <= comparison can use.
            var dataFim = dataInicio.AddDays(7).AddTicks(-1);
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao >= dataInicio && x.data_execucao <= dataFim);
        }

        public static IEspecificacao<SetoresRealizados> DataMes()
        {
            // DateTime.Now is read inside the predicate rather than captured beforehand.
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao.Year.Equals(DateTime.Now.Year) && x.data_execucao.Month.Equals(DateTime.Now.Month));
        }

        public static IEspecificacao<SetoresRealizados> DataAno()
        {
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao.Year.Equals(DateTime.Now.Year));
        }

        public static IEspecificacao<SetoresRealizados> DataUltimos(int dias)
        {
            // The start keeps the current time of day, so DataUltimos(7) at 15:00 starts seven
            // days earlier at 15:00, not at midnight. There is no upper bound.
            var dataInicio = DateTime.Now.AddDays(-1 * dias);
            return new EspecificacaoBase<SetoresRealizados>(x => x.data_execucao >= dataInicio);
        }

        //------------------------------------ Ativos ------------------------------------//
        public static IEspecificacao<SetoresRealizados> SetoresAtivos()
        {
            // A sector is active when its apagado flag is exactly "F", with no trimming or case
            // change.
            return new EspecificacaoBase<SetoresRealizados> (x => x.Setores.apagado.Equals("F"));
        }

        //------------------------------------ Listas ------------------------------------//
        public static IEspecificacao<SetoresRealizados> ListaMacros(List<string> macros)
        {
            // Foreign keys are matched exactly as stored, with no trimming or lowercasing.
            return new EspecificacaoBase<SetoresRealizados>(x => macros.Contains(x.chave_estrangeira));
        }
    }
}
