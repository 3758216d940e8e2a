// Stand-in for the absent host platform: the HTTP and JSON helpers of Flight.Util. Requests go out
// for real with HttpClient; a failed or timed-out request answers null.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Flight.Util
{
    /// <summary>Decodes a response body with the encoding; UTF-8 when the encoding is null.</summary>
    public delegate string ResponseText(Encoding encoding = null);

    /// <summary>The body of an HTTP response.</summary>
    public class FlightHttpResponse
    {
        private readonly byte[] _body;

        public FlightHttpResponse(int statusCode, byte[] body)
        {
            StatusCode = statusCode;
            _body = body ?? Array.Empty<byte>();
            @string = encoding => (encoding ?? Encoding.UTF8).GetString(_body);
        }

        public int StatusCode { get; }

        /// <summary>The body as text: <c>@string(encoding)</c> decodes it with the encoding.</summary>
        public ResponseText @string { get; }
    }

    public class FlightHttpRequest
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>GETs the URL; null when the request fails or does not finish within the timeout.</summary>
        public async Task<FlightHttpResponse> get(string url, int timeoutMs = 5000)
        {
            try
            {
                using (var cts = new CancellationTokenSource(timeoutMs))
                using (var response = await Client.GetAsync(url, cts.Token).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    return new FlightHttpResponse((int)response.StatusCode, body);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException || ex is UriFormatException)
            {
                return null;
            }
        }
    }

    public class JsonCovert
    {
        /// <summary>The JSON text as a T; default when the text is empty or not JSON of that shape.</summary>
        public T GetObjectByClass<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }

        /// <summary>The UTF-8 text of a response body as a T.</summary>
        public T GetObjectByClass<T>(ResponseText text) => text == null ? default(T) : GetObjectByClass<T>(text(null));
    }
}
