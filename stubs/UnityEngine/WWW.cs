// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A download on a background task: GET, or POST when post data is given (sent as
    /// application/json). A coroutine that yields it waits until isDone.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();

        readonly string address;
        volatile bool done;
        string errorText;
        byte[] body = Array.Empty<byte>();
        string bodyText;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, byte[] postData)
        {
            address = url;
            Task.Run(() => Fetch(postData));
        }

        public string url
        {
            get { return address; }
        }

        public bool isDone
        {
            get { return done; }
        }

        /// <summary>
        /// Null on success (and while running); "403 Forbidden" style for a status outside 2xx;
        /// the exception message when the request could not be made.
        /// </summary>
        public string error
        {
            get { return done ? errorText : null; }
        }

        /// <summary>The body, also on an error status; empty while running or when there is none.</summary>
        public byte[] bytes
        {
            get { return done ? body : Array.Empty<byte>(); }
        }

        /// <summary>The body as UTF-8 text; "" while running or when there is none.</summary>
        public string text
        {
            get
            {
                if (!done)
                {
                    return "";
                }
                if (bodyText == null)
                {
                    bodyText = Encoding.UTF8.GetString(body);
                }
                return bodyText;
            }
        }

        async Task Fetch(byte[] postData)
        {
            try
            {
                HttpResponseMessage response;
                if (postData == null)
                {
                    response = await client.GetAsync(address).ConfigureAwait(false);
                }
                else
                {
                    ByteArrayContent content = new ByteArrayContent(postData);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    response = await client.PostAsync(address, content).ConfigureAwait(false);
                }
                using (response)
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) ?? Array.Empty<byte>();
                    if (!response.IsSuccessStatusCode)
                    {
                        string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase;
                        errorText = (int)response.StatusCode + " " + reason;
                    }
                }
            }
            catch (Exception e)
            {
                errorText = string.IsNullOrEmpty(e.Message) ? e.GetType().Name : e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }
}
