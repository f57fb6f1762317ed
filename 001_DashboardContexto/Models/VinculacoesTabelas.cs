/*
 * Maps vinculacoes_tabelas: each row defines a parent to child link between two tables.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("vinculacoes_tabelas")]
    public class VinculacoesTabelas
    {
        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// Tables are given by codes, and so are the fields that carry each side's key.
        /// </summary>
        public int codigo_tabela_pai { get; set; }
        public int codigo_tabela_filho { get; set; }
        public string descricao { get; set; }
        /// <summary>
        /// Field codes are required, while the index codes and codigo_campo_retorno are nullable.
        /// </summary>
        public int cod_campo_codigo_pai { get; set; }
        public int? codigo_indice_pai { get; set; }
        public int cod_campo_codigo_filho { get; set; }
        public int? codigo_indice_filho { get; set; }
        /// <summary>
        /// apagado and the four aba_ columns, one pair each for parent and child, are text values,
        /// not bools.
        /// </summary>
        public string apagado { get; set; }
        public int? codigo_campo_retorno { get; set; }
        
        public string aba_disponivel_pai { get; set; }
        public string aba_todos_pai { get; set; }
        public string aba_disponivel_filho { get; set; }
        public string aba_todos_filho { get; set; }
        
        /// <summary>
        /// Owns the VinculacoesRegistros created under this definition and its links to operations.
        /// </summary>
        public virtual ICollection<OperacoesVinculacoesTabelas> OperacoesVinculacoesTabelas { get; set; }

        public virtual ICollection<VinculacoesRegistros> VinculacoesRegistros { get; set; }
    }
}
