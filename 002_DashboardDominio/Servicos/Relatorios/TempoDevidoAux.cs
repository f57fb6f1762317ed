/*
 * Plain data holders for report code, with no behaviour of their own. ConsumoAux carries one
 * consumption record. The other four classes pair the same execution, start and end dates with a
 * line-terminal collection, an operation, a driver list or a vehicle. Nullable members stay null
 * until assigned.
 */
using Dashboard.Contexto.Models;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ConsumoAux
    {
        public int? consumo { get; set; }
        public DateTime? fim { get; set; }
        public DateTime? inicio { get; set; }
        public int? km { get; set; }
        public string linha { get; set; }
        public string veiculo { get; set; }
    }

    public class LinhasTabelasAux
    {

        /// <summary>
        /// Non-nullable, so it reads 0 rather than null until set.
        /// </summary>
        public int consumoLinha { get; set; }
        /// <summary>
        /// These three dates have internal setters, so only code in this assembly can assign them.
        /// </summary>
        public DateTime? data_execucao { get; internal set; }
        public DateTime? data_fim { get; internal set; }
        public DateTime? data_inicio { get; internal set; }
        public ICollection<LinhasTerminais> LinhasTerminais { get; set; }

    }

    public class ParamsOperacaoAux
    {
        public DateTime? data_execucao { get; set; }
        public DateTime? data_fim { get; set; }
        public DateTime? data_inicio { get; set; }
        public Operacoes operacao { get; set; }
    }

    public class ParamsMotoristaAux
    {
        public DateTime? data_execucao { get; set; }
        public DateTime? data_fim { get; set; }
        public DateTime? data_inicio { get; set; }
        public List<LinhasMotoristas> motoristas { get; set; }
    }

    public class ParamsVeiculosAux
    {
        public DateTime? data_execucao { get; set; }
        public DateTime? data_fim { get; set; }
        public DateTime? data_inicio { get; set; }
        public Veiculos Veiculo { get; set; }
    }
}
