/*
 * Carries one driver entry for the km export: the matricula and the start and end times, all as
 * text.
 */
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.ViewModel.Integrador.Belriro
{
    public class ExportacaoKmMotoristasViewModel : IViewModel
    {
        public string matricula { get; set; }
        public string hora_inicio { get; set; }
        public string hora_fim { get; set; }

        public ExportacaoKmMotoristasViewModel()
        {
        }
    }
}
