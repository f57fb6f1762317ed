using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Web.Configuration;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Components
{
    // The reverse geocode the route reports call as GeocodeService.Instance.GetAddress(latitude, longitude) (decimal degrees):
    // asks the MapLink socket server (MAPLINK_SOCKET_SERVER, MAPLINK_SOCKET_PORT, MAPLINK_SOCKET_EMPRESA) as the reports' own
    // GetAddress helpers do (PontosDeHistorico, PassageirosPorFCV); null when it has no address or cannot be reached.
    public class GeocodeService
    {
        public static readonly GeocodeService Instance = new GeocodeService();

        public Endereco GetAddress(decimal latitude, decimal longitude)
        {
            try
            {
                string coordenadas = latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
                string comando = "End" + "PontosDeParada".PadRight(16, ' ') + WebConfigurationManager.AppSettings["MAPLINK_SOCKET_EMPRESA"].PadRight(16, ' ') +
                                 coordenadas.Length.ToString().PadLeft(5, '0') + coordenadas;

                using (var client = new TcpClient(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_SERVER"], Convert.ToInt32(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_PORT"])))
                {
                    var stream = client.GetStream();
                    byte[] bytes = Encoding.ASCII.GetBytes(comando);
                    stream.Write(bytes, 0, bytes.Length);
                    bytes = new byte[256];
                    string json = Encoding.UTF7.GetString(bytes, 0, stream.Read(bytes, 0, bytes.Length)).Remove(0, 3);

                    var resultado = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    if (resultado == null)
                        return null;
                    return new Endereco { Rua = resultado["rua"], Numero = resultado["numero"], Bairro = resultado["bairro"], Cidade = resultado["cidade"], Estado = resultado["estado"] };
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
    }
}
