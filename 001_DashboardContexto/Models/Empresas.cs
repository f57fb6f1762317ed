using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// The four bus_tolerancia values are non-nullable TimeSpan properties, so a NULL in any of
    /// those columns makes EF fail when loading the row.
    /// </summary>
    [Table("empresas")]
    public class Empresas
    {
        [Key]
        public Int32 codigo { get; set; }

        public String descricao { get; set; }

        public String apelido { get; set; }

        /// <summary>
        /// Chave utilizada para consumir a API do google.
        /// </summary>
        public String chavegoogle { get; set; }

        /// <summary>
        /// Tolerância de Chagada Adiantada para pontos de passgem.
        /// </summary>
        public TimeSpan bus_tolerancia_cheg_adiantada { get; set; }

        /// <summary>
        /// Tolerância de Chegada Atrasada para pontos de passagem.
        /// </summary>
        public TimeSpan bus_tolerancia_cheg_atrasada { get; set; }

        /// <summary>
        /// Tolerancia de Saída Adiantada para pontos de passagem.
        /// </summary>
        public TimeSpan bus_tolerancia_saida_adiantada { get; set; }

        /// <summary>
        /// Tolerância de Saída Atrasada para pontos de passagem.
        /// </summary>
        public TimeSpan bus_tolerancia_saida_atrasada { get; set; }
    }
}
