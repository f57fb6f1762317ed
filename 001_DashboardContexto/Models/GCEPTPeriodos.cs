/*
 * Maps gcept_periodos, spanning DataInicio to DataFim for one EmpresaId. It reaches its
 * participants through Participantes, which EF pairs with their Periodo and PeriodoId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// GCE - Período de um Programa de Treinamento
    /// </summary>
    [Table("gcept_periodos")]
    public class GCEPTPeriodos
    {
        [Key]
        public Int32 Id { get; set; }

        public String Nome { get; set; }

        public DateTime DataInicio { get; set; }

        public DateTime DataFim { get; set; }

        public Boolean Ativo { get; set; }

        public Int32 EmpresaId { get; set; }

        public virtual ICollection<GCEPTParticipantes> Participantes { get; set; }
    }
}
