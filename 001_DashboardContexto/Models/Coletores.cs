/*
 * Maps coletores, keyed by codigo, giving nome and matricula for entries scoped to a
 * codigoempresa, with no navigation links.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("coletores")]
    public class Coletores
    {
        [Key]
        public Int32 codigo { get; set; }

        public Int32 codigoempresa { get; set; }

        public String nome { get; set; }

        public String matricula { get; set; }
    }
}
