// Stands in for the Connect service's client library: query URLs, call results, cursor-paged
// arrays and the JSON helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdaLin.Connect.SDK.Client.Tools
{
    public class Url
    {
        protected string url;
        protected List<string> query = new List<string>();

        public Url(Connection connection, string path)
        {
            this.url = connection.Auth.host + path;
        }

        /// <summary>
        /// A null value is left out of the query.
        /// </summary>
        public void Add(string key, object value)
        {
            if (value != null)
                query.Add(key + "=" + Uri.EscapeDataString(value.ToString()));
        }

        public Uri ToUri()
        {
            return new Uri(query.Count == 0 ? url : url + "?" + string.Join("&", query));
        }
    }

    public class Result
    {
        /// <summary>
        /// 0 when the service could not be reached.
        /// </summary>
        public HttpStatusCode status;

        /// <summary>
        /// The raw body of the reply.
        /// </summary>
        public string result;

        /// <summary>
        /// The body read as T, or default when it is not.
        /// </summary>
        public T Value<T>()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(result);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Reads a page {"data": [...], "cursor": {"next": …}}; null when the body is not one.
        /// </summary>
        public Array<T> Array<T>()
        {
            try
            {
                var token = JObject.Parse(result);
                var array = new Array<T> { Cursor = token["cursor"].ToObject<Cursor>() };
                array.AddRange(token["data"].ToObject<List<T>>());
                return array;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Result Send(string method, Uri uri, string token, object body)
        {
            var ret = new Result();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                // The services are local; no proxy of the environment is asked.
                request.Proxy = null;
                if (!string.IsNullOrEmpty(token))
                    request.Headers["Authorization"] = "Bearer " + token;
                if (body != null || method == "POST" || method == "PUT")
                {
                    var data = body as byte[] ?? Encoding.UTF8.GetBytes(body == null ? "" : JTools.Serialize(body));
                    request.ContentType = body is byte[] ? "application/octet-stream" : "application/json";
                    request.ContentLength = data.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    ret.status = response.StatusCode;
                    ret.result = reader.ReadToEnd();
                }
            }
            catch (WebException e)
            {
                ret.result = e.Message;
            }
            return ret;
        }
    }

    public class Cursor
    {
        public int? next;
    }

    /// <summary>
    /// One page of a listing; Cursor.next is null on the last page.
    /// </summary>
    public class Array<T> : List<T>
    {
        public Cursor Cursor;
    }

    /// <summary>
    /// An error reply of the service.
    /// </summary>
    public class ApiError
    {
        public string message;
        public int code;
    }

    public static class JTools
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
