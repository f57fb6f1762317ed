/*
 * Turns a coordinate pair into an address by calling the Google Geocoding web service and
 * deserializing its JSON reply with Newtonsoft.Json into the GoogleGeoCode classes below, which
 * mirror the reply's field names. All the work happens in the Geocode constructor, and
 * getAddressResponse only returns the stored result. Any failure during the request or the parsing
 * leaves an empty response object instead.
 */
using System.Globalization;
using System.Net;
using System.Text;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Components
{
    public class Geocode
    {
        private decimal latitude { get; set; }
        private decimal longitude { get; set; }
        private GoogleGeoCodeResponse response { get; set; }

        /// <summary>
        /// Coordinates arrive as integers in millionths of a degree. They are stored as decimal, so
        /// dividing by 1000000 keeps the fraction instead of truncating it.
        /// </summary>
        public Geocode(int latitude, int longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;

            try
            {
                // en-US formatting makes the decimal separator a dot whatever the server culture
                // is, and N6 gives six places. For example, -23550520 becomes -23.550520.
                var nfi = new CultureInfo("en-US", false).NumberFormat;
                string lat = (this.latitude / 1000000).ToString("N6", nfi);
                string lon = (this.longitude / 1000000).ToString("N6", nfi);

                // The language parameter asks the service for address text in Brazilian
                // Portuguese.
                string url = string.Format("http://maps.googleapis.com/maps/api/geocode/json?latlng="+lat+","+lon+"&language=pt-br");

                WebClient client = new WebClient();
                client.Encoding = Encoding.UTF8;
                string resultado = client.DownloadString(url);

                response = JsonConvert.DeserializeObject<GoogleGeoCodeResponse>(resultado);
            }
            catch
            {
                // On any exception (network, HTTP or bad JSON), a blank response is stored so
                // callers get an object rather than null. Its results and status are null, so
                // check them before use.
                response = new GoogleGeoCodeResponse();
            }

        }

        public GoogleGeoCodeResponse getAddressResponse()
        {
            return response;
        }
    }

    public class GoogleGeoCodeAddressComponent
    {
        public string long_name { get; set; }

        public string short_name { get; set; }

        public System.Collections.Generic.List<string> types { get; set; }
    }

    public class GoogleGeoCodeBounds
    {
        public GoogleGeoCodeLocation northeast { get; set; }

        public GoogleGeoCodeLocation southwest { get; set; }
    }

    public class GoogleGeoCodeLocation
    {
        public double lat { get; set; }

        public double lng { get; set; }
    }

    public class GoogleGeoCodeGeometry
    {
        public GoogleGeoCodeBounds bounds { get; set; }

        public GoogleGeoCodeLocation location { get; set; }

        public string location_type { get; set; }

        public GoogleGeoCodeBounds viewport { get; set; }
    }

    public class GoogleGeoCodeResult
    {
        public System.Collections.Generic.List<GoogleGeoCodeAddressComponent> address_components { get; set; }

        public string formatted_address { get; set; }

        public GoogleGeoCodeGeometry geometry { get; set; }

        public bool partial_match { get; set; }

        public System.Collections.Generic.List<string> types { get; set; }
    }

    /// <summary>
    /// Top-level reply: the list of matching results plus the service's status text.
    /// </summary>
    public class GoogleGeoCodeResponse
    {
        public System.Collections.Generic.List<GoogleGeoCodeResult> results { get; set; }

        public string status { get; set; }
    }

}
