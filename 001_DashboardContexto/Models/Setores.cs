/*
 * Maps the setores table: a sector with a description, nickname, macro-sector and type, plus
 * optional start and end schedule checks. Its descricao and apelido getters mark a deleted sector
 * by appending " *Apagado" whenever apagado is exactly "T".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("setores")]
    public partial class Setores
    {
        [Key]
        public int codigo { get; set; }
        public int? codigoempresa { get; set; }
        /// <summary>
        /// These are private backing stores for descricao and apelido. As non-public properties
        /// they are not mapped by Entity Framework convention, so the columns map to the public
        /// wrappers.
        /// </summary>
        private string _descricao { get; set; }
        private string _apelido { get; set; }
        /// <summary>
        /// For example, _descricao "Centro" with apagado "T" reads as "Centro *Apagado". With "t",
        /// "F" or null it reads "Centro". A null _descricao with "T" reads " *Apagado". The setter
        /// stores the value unchanged.
        /// </summary>
        public string descricao { get { return "T".Equals(this.apagado) ? this._descricao + " *Apagado" : this._descricao; } set { this._descricao = value; } }
        public string apelido { get { return "T".Equals(this.apagado) ? this._apelido + " *Apagado" : this._apelido; } set { this._apelido = value; } }
        public string macro_setor { get; set; }
        public string tipo { get; set; }
        public string apagado { get; set; }
        public string verifica_inicio_operacao { get; set; }
        /// <summary>
        /// horario_previsto_* and tempo_tolerancia_* are nullable and sit beside the string
        /// verifica_* switches for start and end.
        /// </summary>
        public TimeSpan? horario_previsto_inicio { get; set; }
        public int? tempo_tolerancia_inicio { get; set; }
        public string verifica_fim_operacao { get; set; }
        public TimeSpan? horario_previsto_fim { get; set; }
        public int? tempo_tolerancia_fim { get; set; }

        public virtual ICollection<SetoresRealizados> SetoresRealizados { get; set; }

        public virtual ICollection<ViagemColetaOcupacao> ViagensColetaOcupacao { get; set; }
    }
}
