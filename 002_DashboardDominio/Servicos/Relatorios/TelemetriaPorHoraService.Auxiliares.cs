/*
 * Declares plain data holders nested in TelemetriaPorHoraService. They have auto-properties only
 * and no logic, so every value is set and read by the code that fills them. TelemetriaViewData
 * gains nota, green-band times, a report type and an alarm list. TelemetriaAux holds one telemetry
 * record, with almost all fields nullable. AlarmesAux holds per-alarm counts, limits and
 * deductions. The remaining small classes carry codes and descriptions for links, groupings,
 * drivers, vehicles and grouper entries.
 */
using System;
using System.Collections.Generic;

// Referência do Acesso a Dados 

using Dashboard.Contexto.Models;

using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Services
    {
        public partial class TelemetriaViewData
        {
            public int freioEstacionamento { get; set; }
            /// <summary>
            /// These are int, while the matching TelemetriaAux fields are long?, so copying across
            /// needs an explicit narrowing cast and a decision about what null becomes.
            /// </summary>
            public int tempoFaixaVerde { get; set; }
            public int tempoDentroFaixaVerde { get; set; }
            public decimal nota { get; set; }
            public string tipo_relatorio { get; set; }

            /// <summary>
            /// Só é informado o valor TRUE no caso de uma operação ter sido filtrada 
            /// </summary>
            public bool filroPorOperacao { get; set; }
            /// <summary>
            /// The property has no initializer, so it stays null until a list is assigned; readers
            /// must check for null or assign a list before adding to it.
            /// </summary>
            public List<AlarmesAux> alarmes { get; set; }
        }

        /// <summary>
        /// Nearly every value is Nullable, so an absent value stays null rather than 0. With C#'s
        /// lifted operators, any sum or comparison involving a null operand yields null or false;
        /// for example, 5 + null is null.
        /// </summary>
        public class TelemetriaAux
        {
            public Nullable<int> operacao { get; set; }
            public Nullable<int> codigo_veiculo { get; set; }
            public string codigo_agrupador { get; set; }
            /// <summary>
            /// Unlike its neighbours, this is a plain int and reads as 0 when never set.
            /// </summary>
            public int codigoEmpresa { get; set; }
            public string identificador_agrupador { get; set; }

            public Nullable<System.DateTime> dataHora { get; set; }
            public Nullable<System.DateTime> datainicio { get; set; }
            public Nullable<System.DateTime> datafinal { get; set; }

            public Nullable<int> qtde_veiculos { get; set; }
            public Nullable<int> qtde_freio_pe { get; set; }
            public Nullable<decimal> hodometrocalc { get; set; }

            public string descricaoveiculo { get; set; }
            public string descricaooperacao { get; set; }
            public string descricaoagrupador { get; set; }

            public Nullable<long> velocidademaxima { get; set; }
            public Nullable<long> consumo_parcial { get; set; }
            public Nullable<long> tempo_movimento { get; set; }
            /// <summary>
            /// The numbered fields here, velocidade1 to velocidade6 and faixagiro1 to faixagiro5,
            /// are separate properties, not a collection, so code must name each one individually.
            /// </summary>
            public Nullable<long> tempo_movimento1 { get; set; }
            public Nullable<long> tempo_movimento2 { get; set; }
            public Nullable<long> tempo_movimento3 { get; set; }
            public Nullable<long> tempo_movimento4 { get; set; }
            public Nullable<long> tempototal { get; set; }
            public Nullable<long> tempoprimeirogomo { get; set; }
            public Nullable<long> tempoultimogomo { get; set; }
            public Nullable<long> tempofaixaverde { get; set; }
            public Nullable<long> tempodentrofaixaverde { get; set; }
            public Nullable<long> qtde_freio_estacionamento { get; set; }
            public Nullable<long> velocidade1 { get; set; }
            public Nullable<long> velocidade2 { get; set; }
            public Nullable<long> velocidade3 { get; set; }
            public Nullable<long> velocidade4 { get; set; }
            public Nullable<long> velocidade5 { get; set; }
            public Nullable<long> velocidade6 { get; set; }
            public Nullable<long> faixagiro1 { get; set; }
            public Nullable<long> faixagiro2 { get; set; }
            public Nullable<long> faixagiro3 { get; set; }
            public Nullable<long> faixagiro4 { get; set; }
            public Nullable<long> faixagiro5 { get; set; }
        }

        /// <summary>
        /// Mixes non-nullable and nullable members; the non-nullable ones default to 0 or null for
        /// strings when not set.
        /// </summary>
        public class AlarmesAux
        {
            public int operacao { get; set; }
            public string descricaoOperacao { get; set; }
            public DateTime datahora { get; set; }
            public int codigo_veiculo { get; set; }
            public string codigo_agrupador { get; set; }
            public int codigo_alarme { get; set; }
            public int quantidade_vezes { get; set; }
            //Minutos
            public int duracao { get; set; }
            /// <summary>
            /// strPermitido and permitido hold the same idea as a string and as a decimal?; nothing
            /// here keeps them in step, so each must be set separately.
            /// </summary>
            public string strPermitido { get; set; }
            public Nullable<decimal> permitido { get; set; }
            public string registrado { get; set; }
            /// <summary>
            /// Like strPermitido and permitido, excedido and strExcedido are independent and must
            /// be filled separately.
            /// </summary>
            public decimal excedido { get; set; }
            public string strExcedido { get; set; }
            /// <summary>
            /// peso may be null, while descontos and the efficiency values below default to 0 when
            /// unset.
            /// </summary>
            public Nullable<decimal> peso { get; set; }
            public decimal descontos { get; set; }
            public decimal eficienciaMotorista { get; set; }
            public decimal eficienciaMotPonderado { get; set; }
            public decimal descontosOperacao { get; set; }
            public decimal tempoFaixaVerdeOperacao { get; set; }
            public decimal tempoDentroFaixaVerdeOperacao { get; set; }
            public string descricao { get; set; }
            public string toleranciaquantidade { get; set; }
        }

        public class VinculacoesRegistrosAux
        {
            public string descricao { get; set; }
            public string codigo { get; set; }
            /// <summary>
            /// The property shares its type's name, which C# allows and resolves by context.
            /// </summary>
            public VinculacoesTabelas VinculacoesTabelas { get; set; }
        }

        public class AgrupamentoAux
        {
            public string identificador { get; set; }
            public string descricao { get; set; }
        }

        public class MotoristaAux
        {
            public string codigo { get; set; }
            /// <summary>
            /// This is a string, while codigoEmpresa in TelemetriaAux and Agrupadores is int, so
            /// matching them needs a conversion.
            /// </summary>
            public string codigo_empresa { get; set; }
            public string nome { get; set; }
            public string matricula { get; set; }
        }

        public class VeiculoAux
        {
            /// <summary>
            /// This is a plain int, while TelemetriaAux.codigo_veiculo is int?; a lifted equality
            /// with a null never matches.
            /// </summary>
            public int codigo { get; set; }
            public string identificador { get; set; }
            public string placa { get; set; }
            public string descricao { get; set; }
        }

        public class Agrupadores
        {
            public string codigo { get; set; }
            public string descricao { get; set; }
            public string matriculaMotorista { get; set; }
            public int codigoEmpresa { get; set; }
        }
    }
}
