/*
 * Sends single HTTP requests, each with its own HttpClient. The GET returns the body as text, and
 * the POST sends an object serialized to JSON with Newtonsoft.Json. Both throw through
 * EnsureSuccessStatusCode on a non-success status.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace VelroTia.Helpers
{
    public class HttpHelper
    {
        public async Task<string> GetRestServiceDataAsync(string ServiceAdress)
        {

            using HttpClient _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromMinutes(3);
            // The full address becomes BaseAddress and is passed again as the request URI, so it
            // must be absolute or the Uri constructor throws.
            _httpClient.BaseAddress = new Uri(ServiceAdress);
            using HttpResponseMessage response = await _httpClient.GetAsync(_httpClient.BaseAddress);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> PostJsonStringAsync<T>(string ServiceAdress, T objEnvio)
        {
            string json = JsonConvert.SerializeObject(objEnvio);
            using HttpClient _httpClient = new HttpClient();
            using var httpcontent = new StringContent(json, Encoding.UTF8, "application/json");

            // No timeout is set here, so the POST uses HttpClient's default of 100 seconds, unlike
            // the three-minute GET.
            _httpClient.BaseAddress = new Uri(ServiceAdress);
            using HttpResponseMessage response = await _httpClient.PostAsync(_httpClient.BaseAddress, httpcontent);
            response.EnsureSuccessStatusCode();            
            // Returns the status enum name, e.g. "OK" for 200, not the response body.
            return response.StatusCode.ToString();
        }
    }
}
