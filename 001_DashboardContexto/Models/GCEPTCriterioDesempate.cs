using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// GCE - Critérios de desempate do Programa de Treinamento
    /// </summary>
    [Table("gcept_criteriodesempate")]
    public class GCEPTCriterioDesempate
    {
        [Key]
        public Int32 Id { get; set; }

        public String Descricao { get; set; }

        public Int32 Ordem { get; set; }

        /// <summary>
        /// Ativo is an integer here, while GCEPTParticipantes and GCEPTPeriodos use Boolean for
        /// Ativo.
        /// </summary>
        public Int32 Ativo { get; set; }
    }
}
