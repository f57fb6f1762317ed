/*
 * Maps setores_rotas, a route linked optionally to Setores. Its descricao and apelido getters
 * append " *Apagado" when apagado is "T".
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("setores_rotas")]
    public class SetoresRotas
    {
        #region ATRIBUTOS

        [Key]
        public int codigo { get; set; }
        public Nullable<int> codigosetor { get; set; }
        /// <summary>
        /// These private properties hold the raw text. EF maps public properties by default, so the
        /// public descricao and apelido are the mapped columns.
        /// </summary>
        string _descricao { get; set; }
        string _apelido { get; set; }
        public string descricao
        {
            get
            {
                // The comparison is case-sensitive and "T".Equals(null) is false. For example,
                // "Rota 1" with apagado "T" reads as "Rota 1 *Apagado", while apagado "t" or null
                // returns "Rota 1". A null description with "T" reads as " *Apagado".
                if (!"T".Equals(apagado)) return _descricao;
                else return _descricao + " *Apagado";
            }
            set
            {
                _descricao = value;
            }
        }
        public string apelido
        {
            get
            {
                // The same rule as descricao: only an exact "T" adds the suffix.
                if (!"T".Equals(apagado)) return _apelido;
                else return _apelido + " *Apagado";
            }
            set
            {
                _apelido = value;
            }
        }
        public string tipo { get; set; }
        public string apagado { get; set; }
        public string ativo { get; set; }

        #endregion

        #region RELACIONAMENTOS

        [ForeignKey("codigosetor")]
        public virtual Setores Setores { get; set; }

        #endregion
    }
}
