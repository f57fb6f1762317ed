/*
 * Carries one alarm's vehicle, operation, start and end times, limits, weight and discounts, and
 * derives duracao from the two timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// Relatório de alarmes realizados
    /// </summary>
    public class AlarmesFirebird
    {
        public int codigo_operacao { get; set; }

        public int codigo_veiculo { get; set; }

        /// <summary>
        /// Seconds from datahora_alarme to datahora_fim, recomputed on every read. For example,
        /// 10:00:00 to 10:02:30 gives 150, and an end earlier than the start gives a negative
        /// value.
        /// </summary>
        public Int32 duracao
        {
            get
            {
                return Convert.ToInt32((datahora_fim - datahora_alarme).TotalSeconds);
            }

            set
            {
                // Assigned values are discarded.
                ;
            }
        }

        public DateTime datahora_alarme { get; set; }

        public DateTime datahora_fim { get; set; }

        public Int32 quantidade_vezes { get; set; }

        public Double? permitido { get; set; }

        public Decimal? excedido { get; set; }

        public Int32? peso { get; set; }

        public Decimal? descontos { get; set; }

        public String descricao { get; set; }

        public String toleranciaquantidade { get; set; }
    }
}
