using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Web.Configuration;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Components
{
    // The reverse geocode the reports call as GeocodeService.Instance.GetAddress(latitude, longitude) (PontosDeHistoricoService,
    // RotasExecutasComEnderecoService, RotasPlanejadasGeoCodeService), declared nowhere in the tree. Written from those callers
    // (an Endereco, or null when there is no address) and the MapLink socket protocol of the reports' own GetAddress helpers
    // (PontosDeHistorico, PontosDeParada): MAPLINK_SOCKET_SERVER / MAPLINK_SOCKET_PORT / MAPLINK_SOCKET_EMPRESA.
    public class GeocodeService
    {
        /// <summary>
        /// A single shared instance with no per-call state. Every GetAddress call opens its own
        /// connection.
        /// </summary>
        public static readonly GeocodeService Instance = new GeocodeService();

        public Endereco GetAddress(decimal latitude, decimal longitude)
        {
            try
            {
                // The invariant culture keeps "." as the decimal mark, so the comma only separates
                // the two values. For example, "-23.5,-46.6" is 11 characters long and is
                // announced as "00011".
                string coordenadas = latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
                // A fixed-width command: "End", two 16-character space-padded fields, a 5-digit
                // length, then the coordinates. PadRight never shortens a value, so both names
                // must fit in 16 characters to keep the layout.
                string CommandSocket = "End" + "PontosDeParada".PadRight(16, ' ') + WebConfigurationManager.AppSettings["MAPLINK_SOCKET_EMPRESA"].PadRight(16, ' ') + coordenadas.Length.ToString().PadLeft(5, '0') + coordenadas;
                int Port = Convert.ToInt32(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_PORT"]);

                using (TcpClient tcpClient = new TcpClient(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_SERVER"], Port))
                {
                    NetworkStream networkStream = tcpClient.GetStream();
                    Byte[] sendBytes = Encoding.ASCII.GetBytes(CommandSocket);
                    networkStream.Write(sendBytes, 0, sendBytes.Length);
                    // The first three characters of the reply are dropped before the JSON parse. A
                    // reply body of "null" parses to null and yields null. A missing key throws
                    // and ends in the catch below.
                    var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(LerResposta(networkStream, Encoding.UTF7).Remove(0, 3));
                    if (result == null)
                        return null;
                    return new Endereco { Rua = result["rua"], Numero = result["numero"], Bairro = result["bairro"], Cidade = result["cidade"], Estado = result["estado"], Latitude = (double)latitude, Longitude = (double)longitude };
                }
            }
            catch (Exception e)
            {
                // Every failure here (missing setting, connection, parse) is logged and returned
                // as null. Callers therefore see it exactly like a point with no address.
                Logger.Error(e);
                return null;
            }
        }

        // MapLink's answer, read until it is whole: a JSON object, or null when there is no address
        public static string LerResposta(Stream stream, Encoding encoding)
        {
            MemoryStream resposta = new MemoryStream();
            Byte[] buffer = new Byte[256];
            string texto = string.Empty;
            Int32 bytes;
            // Reads in 256-byte chunks and re-decodes the whole buffer after each one. It stops
            // when the text ends in "}" or "null", or when the peer closes, and returns whatever
            // has arrived by then.
            while ((bytes = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                resposta.Write(buffer, 0, bytes);
                texto = encoding.GetString(resposta.ToArray()).TrimEnd();
                if (texto.EndsWith("}") || texto.EndsWith("null"))
                    break;
            }
            return texto;
        }
    }
}
