/*
 * Serves HTTP on a free local port from a background thread, so client code can be tested against
 * a camera without hardware. Serve logs each raw URL. If Scheme is set and the credentials fail,
 * it answers 401 with a challenge; otherwise it passes the request to the Respond delegate, whose
 * result becomes the status and body. Tests may replace Respond, Scheme, User and Password after
 * construction. Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    /// <summary>
    /// A camera on this machine: an HttpListener on a free port that records each request and answers
    /// it through Respond. It checks Basic or Digest credentials itself when asked to.
    /// </summary>
    internal sealed class FakeCamera : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly int Port = HttpCommandTests.FreePort();
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// Receives the request and its 1-based position among all logged requests, refused ones
        /// included. A digest login that is first challenged therefore reaches Respond with count
        /// 2.
        /// </summary>
        public Func<HttpListenerRequest, int, Tuple<int, byte[]>> Respond = (request, count) => Answer(200, "OK");
        /// <summary>
        /// Null turns authentication off; "Basic" asks for Basic, and any other value asks for
        /// Digest.
        /// </summary>
        public string Scheme;
        public string User = "admin";
        public string Password = "Passw0rd";
        private const string Realm = "camera";
        private const string Nonce = "4d2f0c1b9e";

        public FakeCamera()
        {
            _listener.Prefixes.Add("http://+:" + Port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static Tuple<int, byte[]> Answer(int status, string body)
        {
            return Tuple.Create(status, Encoding.UTF8.GetBytes(body));
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed, which ends the thread.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    int count;
                    // The list is shared with the test thread, so the add and the count are taken
                    // together under the lock.
                    lock (Requests)
                    {
                        Requests.Add(context.Request.RawUrl);
                        count = Requests.Count;
                    }
                    Tuple<int, byte[]> answer;
                    if (Scheme != null && !Authorized(context.Request))
                    {
                        context.Response.AddHeader("WWW-Authenticate", Scheme == "Basic"
                            ? "Basic realm=\"" + Realm + "\""
                            : "Digest realm=\"" + Realm + "\", nonce=\"" + Nonce + "\", qop=\"auth\", algorithm=MD5");
                        answer = Answer(401, "Unauthorized");
                    }
                    else
                    {
                        answer = Respond(context.Request, count);
                    }
                    context.Response.StatusCode = answer.Item1;
                    context.Response.ContentLength64 = answer.Item2.Length;
                    context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client gave up (a timeout test): serve the next request.
                }
            }
        }

        private bool Authorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null)
                return false;
            if (Scheme == "Basic")
                return header == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
            if (!header.StartsWith("Digest "))
                return false;
            var fields = new Dictionary<string, string>();
            // Skips the 7 characters of "Digest ", splits fields on commas and each field on its
            // first '=', and drops the quotes, so a value containing '=' stays whole.
            foreach (string part in header.Substring(7).Split(','))
            {
                string[] pair = part.Trim().Split(new[] { '=' }, 2);
                fields[pair[0]] = pair[1].Trim('"');
            }
            string ha1 = Md5(User + ":" + Realm + ":" + Password);
            string ha2 = Md5(request.HttpMethod + ":" + fields["uri"]);
            // Rebuilds the expected answer from the fixed realm and nonce and the client's nc,
            // cnonce, qop and uri; a request passes only if both username and response match.
            string expected = Md5(ha1 + ":" + Nonce + ":" + fields["nc"] + ":" + fields["cnonce"] + ":" + fields["qop"] + ":" + ha2);
            return fields["username"] == User && fields["response"] == expected;
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
