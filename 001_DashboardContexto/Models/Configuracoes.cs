/*
 * Maps configuracoes with one row per codigoempresa, since the company code is the key, holding
 * editor_RD.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("configuracoes")]
    public class Configuracoes
    {
        [Key]
        public Int32 codigoempresa { get; set; }

        public String editor_RD { get; set; }
    }
}
