/*
 * Predicate factories over LoginMotoristas, each returning a lambda wrapped in EspecificacaoBase
 * so callers can combine them and pass them to repository queries. They filter on driver presence,
 * login day and vehicle identificador.
 */
using System;
using System.Linq.Expressions;
using Dashboard.Dominio.Interfaces;

using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Relatorios;

namespace Dashboard.Dominio.Specifications.Integrador
{
    public class EspecificacaoLoginMotoristas
    {
        public static IEspecificacao<LoginMotoristas> MotoristaNotNull()
        {
            Expression<Func<LoginMotoristas, bool>> specification = (x => x.Motoristas != null);
            IEspecificacao<LoginMotoristas> especificacao = new EspecificacaoBase<LoginMotoristas>(specification);
            return especificacao;
        }

        public static IEspecificacao<LoginMotoristas> DataIgual(DateTime data)
        {
            // datalogin is compared on Day, Month and Year only, so every login on the same
            // calendar day as data matches whatever its time.
            Expression<Func<LoginMotoristas, bool>> specification = (x =>
                x.datalogin.Day == data.Day &&
                x.datalogin.Month == data.Month &&
                x.datalogin.Year == data.Year);
            IEspecificacao<LoginMotoristas> especificacao = new EspecificacaoBase<LoginMotoristas>(specification);
            return especificacao;
        }

        public static IEspecificacao<LoginMotoristas> IdentificadorVeiculoIgual(string identificador)
        {
            // Checks Veiculos for null before reading identificador, so logins with no vehicle
            // give false.
            Expression<Func<LoginMotoristas, bool>> specification = (x => x.Veiculos != null &&
                x.Veiculos.identificador == identificador);
            IEspecificacao<LoginMotoristas> especificacao = new EspecificacaoBase<LoginMotoristas>(specification);
            return especificacao;
        }
    }
}
