/*
 * Declares two mutable value types nested in the service class. TelemetriaAux holds operation,
 * grouping, vehicle and time-window identifiers, plus time, speed-band, engine-speed-band, brake
 * and odometer figures. AlarmesAux holds one alarm's counts and limits. Because both are structs,
 * assigning one or reading it from a collection yields an independent copy, so changing that copy
 * leaves the stored value untouched.
 */
using System;
using FirebirdSql.Data.FirebirdClient;
using System.Data.SqlClient;
using Dapper;
using System.Dynamic;
using Trirand.Web.Mvc;
using System.IO.Compression;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Interfaces.Services
    {
        #region Struct Telemetria com Alarmes
        /// <summary>
        /// Almost every member is nullable, so a default instance reads null rather than zero for
        /// each figure, keeping missing data distinct from a true zero. The one exception is
        /// NaoPossuiMovimento, which defaults to false.
        /// </summary>
        struct TelemetriaAux
        {
             /// <summary>
             /// Here operacao and codigo_veiculo are nullable, but in AlarmesAux they are plain
             /// int, so copying a value across needs a null check or .Value, which throws on null.
             /// </summary>
             public int? operacao { get; set; }
    public string descricaooperacao{ get;set; }
        public string codigo_agrupador { get; set; }
        public string descricaoagrupador { get; set; }
        public string codigo_alarme { get; set; }
        public int? codigo_veiculo { get; set; }
        public string descricaoveiculo { get; set; }
        public DateTime? dataHora { get; set; }
        public DateTime? datainicio { get; set; }
        public DateTime? datafinal { get; set; }
        public int? qtde_veiculos { get; set; }
        public long? velocidademaxima { get; set; }
        public long? consumo_parcial { get; set; }
        public long? tempo_movimento { get; set; }
        public long? tempo_movimento1 { get; set; }
        public long? tempo_movimento2 { get; set; }
        public long? tempo_movimento3 { get; set; }
        public long? tempo_movimento4 { get; set; }
        public long? tempo_parado { get; set; }
        public long? tempo_ocioso_com_motor { get; set; }
        public long? tempo_ocioso_com_motor_parado { get; set; }
        public long? tempo_ocioso_sem_motor { get; set; }
        public long? tempototal { get; set; }
        public long? tempoprimeirogomo { get; set; }
        public long? tempoultimogomo { get; set; }
        public long? tempofaixaverde { get; set; }
        public long? tempodentrofaixaverde { get; set; }
        public int? qtde_freio_pe { get; set; }
        public long? qtde_freio_estacionamento { get; set; }
        public long? qtde_giro_superior { get; set; }
        public long? qtde_giro_inferior { get; set; }
        public long? velocidade1 { get; set; }
        public long? velocidade2 { get; set; }
        public long? velocidade3 { get; set; }
        public long? velocidade4 { get; set; }
        public long? velocidade5 { get; set; }
        public long? velocidade6 { get; set; }
        public long? faixagiro1 { get; set; }
        public long? faixagiro2 { get; set; }
        public long? faixagiro3 { get; set; }
        public long? faixagiro4 { get; set; }
        public long? faixagiro5 { get; set; }
        /// <summary>
        /// Decimal keeps fractional odometer values exact, unlike the whole-number long members
        /// above.
        /// </summary>
        public decimal? hodometrocalc { get; set; }
        public bool NaoPossuiMovimento { get; set; }            
        }
        /// <summary>
        /// Identifier, count, duration and tolerance members are non-nullable ints that default to
        /// 0. Only permitido and peso can hold null, and the strings default to null.
        /// </summary>
        struct AlarmesAux
        {
                public int operacao { get; set; }
                public string descricaoOperacao { get; set; }
                public string descricao{ get;set; }
                public string codigo_agrupador { get; set; }
                public int codigo_alarme { get; set; }
                public int codigo_veiculo { get; set; }
                public int quantidade_vezes { get; set; }
                public decimal? permitido { get; set; }
                public decimal? peso { get; set; }
                public int duracao { get; set; }
                public int toleranciaquantidade { get; set; }

        }
        #endregion
    }
}
