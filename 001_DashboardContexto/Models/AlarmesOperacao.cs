/*
 * Maps alarmesoperacao as one wide row per recorded alarm. Each row carries company, line,
 * operation, vehicle, type, status, treatment, times, position and odometer values. No navigation
 * properties are declared, so related data must be fetched through the raw codes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("alarmesoperacao")]
    public class AlarmesOperacao
    {
        [Key]
        public Int32 codigo { get; set; }

        public Int32 codigolinha { get; set; }

        public Int32 codigoempresa { get; set; }

        public Int32 codigo_operacao { get; set; }

        public Int32 codigoveiculo { get; set; }

        public Int32 codigotipoalarme { get; set; }

        public Int32 codigostatus { get; set; }

        public Int32 codigodescricao { get; set; }

        public Int32 codigotratamento { get; set; }

        /// <summary>
        /// data, data_fim and dataoperacao are non-nullable DateTime values, so a NULL in any of
        /// those columns makes reading the row fail.
        /// </summary>
        public DateTime data { get; set; }

        public DateTime data_fim { get; set; }

        public DateTime dataoperacao { get; set; }

        public String estornado { get; set; }

        public Int32 codigousuario { get; set; }

        public String nomeusurio { get; set; }

        public Int32 regra_origem { get; set; }

        public Int32 codigojustificativa { get; set; }

        public String minerado { get; set; }

        public String motorista { get; set; }

        public String parcial { get; set; }

        public String eventosincronizado { get; set; }

        public Int32 codigoevento { get; set; }

        public String eventoconcatenado { get; set; }

        public String identificadorevento { get; set; }

        public Int32 codigotipodispositivo { get; set; }

        public String naotelemetria { get; set; }

        public String agrupamento1 { get; set; }

        public String agrupamento2 { get; set; }

        /// <summary>
        /// Each *_old field pairs by name with a current one: codigo_operacao, motorista,
        /// agrupamento1, agrupamento2, naotelemetria, codigotratamento and estornado. Nothing in
        /// this class copies values between them.
        /// </summary>
        public Int32 codigo_operacao_old { get; set; }

        public String motorista_old { get; set; }

        public String agrupamento1_old { get; set; }

        public String agrupamento2_old { get; set; }

        public Int32 codigoterminal { get; set; }

        public String mineradocco { get; set; }

        public String informacaoadicional { get; set; }

        /// <summary>
        /// latitude and longitude are whole numbers, as in ApcEventos.
        /// </summary>
        public Int32 latitude { get; set; }

        public Int32 longitude { get; set; }

        public Int32 codigo_alarme_origem { get; set; }

        public String naotelemetria_old { get; set; }

        public Int32 codigotratamento_old { get; set; }

        public String estornado_old { get; set; }

        /// <summary>
        /// hodometro and hodometro_fim are Decimal here, while ApcEventos stores hodometro as
        /// Int32.
        /// </summary>
        public Decimal hodometro { get; set; }

        public Decimal hodometro_fim { get; set; }
    }
}
