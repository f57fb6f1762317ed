// Stand-in for the MapLink reverse-geocode socket server, an outside server the reports call directly (the GetAddress
// helpers of PontosDeParada, PassageirosPorFCV and PontosDeHistorico). It answers each waypoint with the nearest address
// of a small data file (enderecos.csv beside the program, or the file named on the command line).
//   mono MapLink.exe [port (default 9321)] [data file]
// The protocol, as the callers use it (one request per connection, then the caller closes it):
//   request  (ASCII): "End" + origin padded to 16 ("PontosDeParada") + company padded to 16 (MAPLINK_SOCKET_EMPRESA)
//                     + waypoint length in 5 digits + waypoint "latitude,longitude" (decimal degrees, '.' as separator)
//   answer: 3 bytes (this stand-in echoes the request's "End") + a JSON object {rua, numero, bairro, cidade, estado},
//           or "null" when it has no address. The callers read it with a single Read of at most 256 bytes and decode it
//           as UTF-7 or as ISO-8859-1, so the answer is written at once, in plain ASCII, with every other character
//           (and '+', UTF-7's shift character) as a JSON \u escape.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MapLink
{
    public class Endereco
    {
        public double Latitude, Longitude;
        public string Rua, Numero, Bairro, Cidade, Estado;

        public string ToJson()
        {
            return "{\"rua\":" + Json(Rua) + ",\"numero\":" + Json(Numero) + ",\"bairro\":" + Json(Bairro) +
                   ",\"cidade\":" + Json(Cidade) + ",\"estado\":" + Json(Estado) + "}";
        }

        static string Json(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (var c in s)
                sb.Append(c >= ' ' && c < 127 && c != '"' && c != '\\' && c != '+' ? c.ToString() : "\\u" + ((int)c).ToString("x4"));
            return sb.Append('"').ToString();
        }
    }

    public static class Program
    {
        const int HeaderLength = 3 + 16 + 16 + 5;
        const int AnswerLimit = 256;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], Inv) : 9321;
            string arquivo = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "enderecos.csv");
            var enderecos = Carregar(arquivo);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("MapLink stand-in on 127.0.0.1:" + port + " (" + enderecos.Count + " addresses from " + arquivo + ")");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Atender(client, enderecos)) { IsBackground = true }.Start();
            }
        }

        // enderecos.csv: a header line, then latitude;longitude;rua;numero;bairro;cidade;estado (UTF-8, degrees with '.').
        static List<Endereco> Carregar(string arquivo)
        {
            var lista = File.ReadAllLines(arquivo, Encoding.UTF8).Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split(';'))
                .Select(c => new Endereco { Latitude = double.Parse(c[0], Inv), Longitude = double.Parse(c[1], Inv),
                    Rua = c[2], Numero = c[3], Bairro = c[4], Cidade = c[5], Estado = c[6].Trim() }).ToList();
            foreach (var e in lista.Where(e => 3 + e.ToJson().Length > AnswerLimit))
                throw new InvalidDataException("the answer for " + e.Rua + " does not fit the callers' " + AnswerLimit + " bytes");
            return lista;
        }

        static void Atender(TcpClient client, List<Endereco> enderecos)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    stream.ReadTimeout = 30000;
                    byte[] cabecalho;
                    while ((cabecalho = Ler(stream, HeaderLength)) != null)
                    {
                        var texto = Encoding.GetEncoding("iso-8859-1").GetString(cabecalho);
                        int tamanho = int.Parse(texto.Substring(35, 5), Inv);
                        var waypoint = Encoding.GetEncoding("iso-8859-1").GetString(Ler(stream, tamanho) ?? new byte[0]);
                        var endereco = texto.StartsWith("End", StringComparison.Ordinal) ? MaisProximo(enderecos, waypoint) : null;
                        var resposta = Encoding.ASCII.GetBytes(texto.Substring(0, 3) + (endereco == null ? "null" : endereco.ToJson()));
                        stream.Write(resposta, 0, resposta.Length);
                        Console.WriteLine(texto.Substring(3, 32).Trim() + " " + waypoint + " -> " + (endereco == null ? "null" : endereco.Rua));
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MapLink stand-in: " + e.Message);
            }
        }

        // Exactly n bytes, or null at the end of the stream before the first of them.
        static byte[] Ler(Stream stream, int n)
        {
            var buffer = new byte[n];
            int lidos = 0;
            while (lidos < n)
            {
                int r = stream.Read(buffer, lidos, n - lidos);
                if (r == 0)
                {
                    if (lidos == 0) return null;
                    throw new EndOfStreamException("request cut after " + lidos + " of " + n + " bytes");
                }
                lidos += r;
            }
            return buffer;
        }

        // The address nearest to "latitude,longitude" (great-circle distance), or null if the waypoint cannot be read.
        public static Endereco MaisProximo(List<Endereco> enderecos, string waypoint)
        {
            var partes = waypoint.Split(',');
            double lat, lon;
            if (partes.Length != 2 || !double.TryParse(partes[0], NumberStyles.Float, Inv, out lat) ||
                !double.TryParse(partes[1], NumberStyles.Float, Inv, out lon) || Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
                return null;
            return enderecos.OrderBy(e => Distancia(lat, lon, e.Latitude, e.Longitude)).FirstOrDefault();
        }

        static double Distancia(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(a));
        }
    }
}
