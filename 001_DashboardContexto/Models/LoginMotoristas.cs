/*
 * Maps login_motoristas, one login of a driver on a vehicle, identified by driver, login time and
 * vehicle, with an optional logout time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("login_motoristas")]
    public class LoginMotoristas
    {
        #region ATRIBUTOS

        /// <summary>
        /// The three Key attributes form a composite key in the Column Order sequence (motorista,
        /// datalogin, codigoveiculo), so the same driver can log in repeatedly at different times.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string motorista { get; set; }
        public Nullable<int> codigoempresa { get; set; }

        [Key]
        [Column(Order = 1)]
        public DateTime datalogin { get; set; }

        [Key]
        [Column(Order = 2)]
        public int codigoveiculo { get; set; }
        public Nullable<System.DateTime> datalogout { get; set; }

        #endregion

        #region RELACIONAMENTOS

        /// <summary>
        /// A two-column foreign key. codigoempresa is nullable and not part of this table's key, so
        /// the Motoristas link is resolved from both values together.
        /// </summary>
        [ForeignKey("motorista, codigoempresa")]
        public virtual Motoristas Motoristas { get; set; }

        [ForeignKey("codigoveiculo")]
        public virtual Veiculos Veiculos { get; set; }

        #endregion

    }
}
