/*
 * Maps vinculacao_usuarios_gis: each row pairs a GISEYES user code with a dashboard user code,
 * with no navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("vinculacao_usuarios_gis")]
    public class VinculacaoUsuarioGiseyes
    {
        [Key]
        public int CODIGO { get; set; }
        public int CODIGO_USUARIO_GISEYES { get; set; }
        public int CODIGO_USUARIO_DASHBOARD { get; set; }
        

    }
}
