/*
 * Holds one km export record for a vehicle, with date, time, codes and odometer reading kept as
 * strings.
 */
using Dashboard.Dominio.Interfaces;
using System.Collections.Generic;

namespace Dashboard.Dominio.ViewModel.Integrador.Belriro
{
    public class ExportacaoKmViewModel : IViewModel
    {
        public ExportacaoKmViewModel()
        {
            // Both lists start empty so entries can be added at once; they accept any IViewModel.
            linhas = new List<IViewModel>();
            motoristas = new List<IViewModel>();
        }
        public string data { get; set; }
        public string hora { get; set; }
        public string veiculo { get; set; }
        public string codigo_ekt { get; set; }
        public List<IViewModel> linhas { get; set; }
        public List<IViewModel> motoristas { get; set; }
        public string km_hodometro { get; set; }

    }
}
