/*
 * Maps configuracao_mineiracao as a single string column that is also its key, so each distinct
 * value is one row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("configuracao_mineiracao")]
    public class ConfiguracaoMineracao
    {
        [Key]
        public String operacaocomoempresa { get; set; }
    }
}
