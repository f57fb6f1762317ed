/*
 * Maps referencias, a described location with integer coordinates, a radius, address fields and
 * contacts. Four child collections point back to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("referencias")]
    public class Referencias
    {
        #region ATRIBUTOS

        [Key]
        public int codigo { get; set; }
        public string descricao { get; set; }
        public string tipo { get; set; }
        public string tipo_cliente_refencia { get; set; }
        public Nullable<int> codigoempresa { get; set; }
        /// <summary>
        /// Coordinates and raio are nullable ints, so a reference may lack a position and code
        /// using them must handle null.
        /// </summary>
        public Nullable<int> latitude { get; set; }
        public Nullable<int> longitude { get; set; }
        public Nullable<int> raio { get; set; }
        public string endereco { get; set; }
        public Nullable<int> numero { get; set; }
        public string complemento { get; set; }
        public string cep { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }
        public string bairro { get; set; }
        public string contato { get; set; }
        public string contato_fone { get; set; }
        public string observacao { get; set; }
        public string chaveestrangeira { get; set; }
        public string rfid { get; set; }

        #endregion

        #region RELACIONAMENTOS

        public virtual ICollection<VeiculosUltimaParada> VeiculosUltimaParada { get; set; }

        /// <summary>
        /// PontosParadas and PontosParadasProximas share the element type PontosParada. EF cannot
        /// pair two such relationships by convention, so each must be matched to its own foreign
        /// key through configuration.
        /// </summary>
        public virtual ICollection<PontosParada> PontosParadas { get; set; }

        public virtual ICollection<PontosParada> PontosParadasProximas { get; set; }

        public virtual ICollection<Visitas> Visitas { get; set; }

        #endregion
    }
}
