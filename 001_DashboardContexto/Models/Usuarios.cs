/*
 * Maps the usuarios table, keyed by codigo, with login, access level, company and visibility
 * columns, plus the Demandas linked to each user.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("usuarios")]
    public class Usuarios
    {
        [Key]
        public int codigo { get; set; }
        public string NOME { get; set; }
        public string SENHA { get; set; }
        /// <summary>
        /// APAGADO, the VISUALIZA_ columns and BLOQUEIO_ACESSO are strings, not bools, so callers
        /// compare text values.
        /// </summary>
        public string APAGADO { get; set; }
        /// <summary>
        /// NIVEL_ACESSO, CODIGOEMPRESA and CODIGOTIPOUSUARIO are nullable ints and may be null on
        /// any row.
        /// </summary>
        public int? NIVEL_ACESSO { get; set; }
        public int? CODIGOEMPRESA { get; set; }
        public int? CODIGOTIPOUSUARIO { get; set; }
        public string USUARIO_DATASUL { get; set; }
        public string SENHA_DATASUL { get; set; }
        public string VISUALIZA_MSG_SETORES { get; set; }
        public string VISUALIZA_MSG_CHAT { get; set; }
        public string VISUALIZA_ALARMES_VEICULOS { get; set; }
        public string EMAIL { get; set; }
        public string BLOQUEIO_ACESSO { get; set; }

        public virtual ICollection<Demandas> Demandas { get; set; }
    }
}
