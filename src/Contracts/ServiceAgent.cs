/*
 * Posts to the web shop's ErpLink service through one HttpClient whose base address is the service
 * URL: customer numbers go as form fields and export files as UTF-8 XML text. Each call blocks
 * until the reply arrives and turns a non-success status into an ApplicationException.
 * ProgramBase.Start creates the agent and stores it in Current.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using log4net;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// Client of the web shop's ErpLink service.
    /// </summary>
    public class ServiceAgent
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ServiceAgent));
        private readonly HttpClient _client;

        public ServiceAgent(string serviceUrl)
        {
            if (string.IsNullOrEmpty(serviceUrl)) throw new ArgumentNullException("serviceUrl");

            _client = new HttpClient { BaseAddress = new Uri(serviceUrl) };
        }

        /// <summary>
        /// The agent of the running program.
        /// </summary>
        public static ServiceAgent Current { get; set; }

        public void SaveCustomerNumber(string key, string number)
        {
            Post("SaveCustomerNumber", new FormUrlEncodedContent(new Dictionary<string, string> { { "key", key }, { "number", number } }));
        }

        public void UploadFile(string uploadHandlerName, string fileName, string content)
        {
            // For example, handler Products.ashx and file a b.xml post to
            // Products.ashx?fileName=a%20b.xml, resolved against the base address.
            Post(string.Format("{0}?fileName={1}", uploadHandlerName, Uri.EscapeDataString(fileName)), new StringContent(content, Encoding.UTF8, "text/xml"));
        }

        private void Post(string path, HttpContent content)
        {
            _log.Debug(string.Format("POST {0}{1}", _client.BaseAddress, path));
            // GetAwaiter().GetResult() rethrows network failures directly rather than wrapped in
            // an AggregateException.
            using (var response = _client.PostAsync(path, content).GetAwaiter().GetResult())
            {
                if (!response.IsSuccessStatusCode)
                {
                    // The reply body is included so the web shop's error text reaches the log
                    // through ProgramBase's catch.
                    throw new ApplicationException(string.Format("Web shop answered {0} {1}: {2}", (int)response.StatusCode, response.ReasonPhrase,
                        response.Content.ReadAsStringAsync().GetAwaiter().GetResult()));
                }
            }
        }
    }
}
