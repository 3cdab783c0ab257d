// Stand-in for Silverlight's System.Windows.Browser.Net: web service calls as JSON over HTTP, with the
// one cookie jar that the browser keeps for all of them.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace System.Windows.Browser.Net
{
    public class ServiceParameter
    {
        public ServiceParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class SoapHttpClientProtocol
    {
        static readonly HttpClient _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        // calls whose callbacks the host has not run yet, in the order they were started
        static readonly Queue<KeyValuePair<Task<object[]>, AsyncCallback>> _started = new Queue<KeyValuePair<Task<object[]>, AsyncCallback>>();

        public string Url { get; set; }

        /// <summary>
        /// POSTs the parameters by name as one JSON object to Url/methodName and reads the JSON answer
        /// as returnType; a status that isn't success throws.
        /// </summary>
        protected object[] Invoke(string methodName, ServiceParameter[] parameters, Type returnType)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            foreach (ServiceParameter parameter in parameters)
                body.Add(parameter.Name, parameter.Value);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Url + "/" + methodName);
            request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = _client.Send(request))
            {
                response.EnsureSuccessStatusCode();
                return new object[] { JsonSerializer.Deserialize(response.Content.ReadAsStream(), returnType) };
            }
        }

        /// <summary>
        /// Starts the call without waiting; the callback runs when the host calls RunCallbacks.
        /// </summary>
        protected IAsyncResult BeginInvoke(string methodName, ServiceParameter[] parameters, Type returnType, AsyncCallback callback, object asyncState)
        {
            Task<object[]> call = Task.Factory.StartNew(state => Invoke(methodName, parameters, returnType), asyncState);
            if (callback != null)
                _started.Enqueue(new KeyValuePair<Task<object[]>, AsyncCallback>(call, callback));
            return call;
        }

        protected object[] EndInvoke(IAsyncResult asyncResult)
        {
            return ((Task<object[]>)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Called by the host on its own thread, as the browser runs callbacks on its UI thread: waits
        /// for each started call in turn and runs its callback.
        /// </summary>
        public static void RunCallbacks()
        {
            while (_started.Count > 0)
            {
                KeyValuePair<Task<object[]>, AsyncCallback> call = _started.Dequeue();
                Task.WaitAny(call.Key);
                call.Value(call.Key);
            }
        }
    }
}
