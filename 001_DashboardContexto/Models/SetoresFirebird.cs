/*
 * Plain class with no table or key attributes, holding a code, a description and a company code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    public class SetoresFirebird
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
        public int CodigoEmpresa { get; set; }
        
    }
}
