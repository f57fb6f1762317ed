/*
 * Maps gcept_participantes, one row per driver and period, holding EmpresaId, MatriculaMotorista,
 * and the totals TotalAcrescimos, TotalDescontos, Pontuacao, HorasTrabalho, QuantidadeConvocacoes
 * and QuantidadeAlarmes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// GCE - Guarda os resultado de cada motorista/participante no Programa de Treinamento
    /// </summary>
    [Table("gcept_participantes")]
    public class GCEPTParticipantes
    {
        [Key]
        public Int32 Id { get; set; }

        public Int32 PeriodoId { get; set; }

        /// <summary>
        /// Pairs with PeriodoId by naming convention and is the inverse of
        /// GCEPTPeriodos.Participantes. It is not virtual, so it is filled only when loaded
        /// explicitly, such as with Include.
        /// </summary>
        public GCEPTPeriodos Periodo { get; set; }

        public Int32 MotoristaId { get; set; }

        public String MatriculaMotorista { get; set; }

        public Int32 EmpresaId { get; set; }

        public Boolean Ativo { get; set; }

        /// <summary>
        /// Kept apart from Ativo, so the two flags can be set independently.
        /// </summary>
        public Boolean EliminadoRegra { get; set; }

        public Double TotalAcrescimos { get; set; }

        public Double TotalDescontos { get; set; }

        public Double Pontuacao { get; set; }

        public Double HorasTrabalho { get; set; }

        public Double QuantidadeConvocacoes { get; set; }

        public Double QuantidadeAlarmes { get; set; }
    }
}
