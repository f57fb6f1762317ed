/*
 * Carries one line entry for the km export: the line and its start and end times, all as text.
 */
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.ViewModel.Integrador.Belriro
{
    public class ExportacaoKmLinhasViewModel : IViewModel
    {
        public string linha { get; set; }
        public string hora_inicio { get; set; }
        public string hora_fim { get; set; }

        public ExportacaoKmLinhasViewModel()
        {
        }
    }
}
