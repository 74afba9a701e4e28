/*
 * Drives the CGI layer against a local fake camera. It covers definition-driven calls through the
 * CgiSender singleton, the raw HttpConnection send paths, and the host table that switches a
 * camera to encrypted queries. CgiSender loads its definitions from a test XML whose entries name
 * the two analyser classes here. Each call's result is whatever the analyser returns, so
 * assertions compare status-and-text strings or tuples. All three test classes share the Camera
 * collection because the sender, its loaded definitions and the encrypted-host table are
 * process-wide and must not be changed by two tests at once.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Web;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    /// <summary>The analyser plug-in that the test definitions name: status and response text.</summary>
    public class TextAnalyzer : ICgiRetAnalyzer
    {
        /// <summary>
        /// Builds the numeric status, a colon and the response text; for example, 503 with empty
        /// text gives "503:". The communication-error flag is ignored.
        /// </summary>
        public object Analyze(string response, HttpStatusCode status, bool isComErr)
        {
            return (int)status + ":" + response;
        }
    }

    /// <summary>The download analyser plug-in: status, response text and the bytes received.</summary>
    public class DownloadAnalyzer : ICgiDlRetAnalyzer
    {
        /// <summary>
        /// Hands back the status, text and bytes unchanged so that tests can check each part.
        /// </summary>
        public object Analyze(string response, byte[] data, HttpStatusCode status, bool isComErr)
        {
            return Tuple.Create(status, response, data);
        }
    }

    [Collection("Camera")]
    public class CgiSenderTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new fake camera, with its own port and request log. Dispose
        /// shuts it down.
        /// </summary>
        private readonly FakeCamera _camera = new FakeCamera();

        public CgiSenderTests()
        {
            // xUnit builds a new instance for every test, so each test reloads the test
            // definitions. This undoes any switch to the shipped file made by an earlier test.
            CgiSender.XmlPath = ConstantManager.GetAssemblyPath() + "\\data\\CgiLib.test.xml";
            CgiSender.Instance.Load();
        }

        public void Dispose()
        {
            _camera.Dispose();
        }

        private HttpConnection Connection()
        {
            // Plain HTTP to the fake camera on the loopback address, with Digest and no
            // credentials.
            return new HttpConnection("127.0.0.1", _camera.Port, false, HttpConnection.AuthenticationType.Digest);
        }

        [Fact]
        public void ShippedDefinitionsAreRead()
        {
            // Switches to the shipped definitions. The next test's constructor puts the test file
            // back.
            CgiSender.XmlPath = ConstantManager.GetApplicationXmlPath() + "\\CgiLib.xml";
            CgiSender.Instance.Load();
            Assert.Equal(2, CgiSender.Instance.GetRetryFrequency("GetCameraInfo"));
            Assert.Equal(1000, CgiSender.Instance.GetRetryWaitingTime("GetCameraInfo"));
            Assert.Equal(0, CgiSender.Instance.GetRetryFrequency("GetVersion"));
            // MovePreset yields null and sends exactly one request, whose query carries the
            // parameter 3 as the preset.
            Assert.Null(CgiSender.Instance.CallCgi(Connection(), "MovePreset", "3"));
            Assert.Equal("/cgi-bin/camctrl?preset=3", Assert.Single(_camera.Requests));
            // The long constructor form, with no credentials and more settings given, is expected
            // to make the same call and also return null.
            var cal = new HttpConnection("127.0.0.1", _camera.Port, null, 0, false, null, null, false, true, null, HttpConnection.AuthenticationType.Digest);
            Assert.Null(CgiSender.Instance.CallCgi(cal, "MovePreset", "4"));
            // An unknown CGI name throws ArgumentException instead of returning null.
            Assert.Throws<ArgumentException>(() => CgiSender.Instance.CallCgi(Connection(), "NoSuchCgi"));
            // GetRandomValue is a numeric string from 0 to 9999.
            Assert.InRange(int.Parse(CgiSender.GetRandomValue), 0, 9999);
        }

        [Fact]
        public void CommandWithParametersRetriesUntilAnswered()
        {
            // The count passed to Respond starts at 1, so requests 1 and 2 get 503 and the third
            // gets 200. This matches the three requests logged.
            _camera.Respond = (request, count) => count < 3 ? FakeCamera.Answer(503, "busy") : FakeCamera.Answer(200, "preset=ok");
            var extra = new Dictionary<string, string> { { "speed", "5" } };
            // Magnification 1.0 keeps the defined timeout. The extra key-value pairs follow the
            // defined query, and the trailing "3" fills the preset.
            Assert.Equal("200:preset=ok", CgiSender.Instance.CallCgi(Connection(), "Command", 1.0f, extra, "3"));
            Assert.Equal(3, _camera.Requests.Count);
            // Each retry sends the same query: the defined mode first, then the parameter, then
            // the extras.
            Assert.Equal("/cgi-bin/command?mode=1&preset=3&speed=5", _camera.Requests[2]);
        }

        [Fact]
        public void NotRetryCallSendsOnceAndParametersWithoutDefinitionGetQuestionMark()
        {
            _camera.Respond = (request, count) => FakeCamera.Answer(503, "busy");
            // CallCgiNotRetry stops after one 503. The analyser receives empty text, not the body
            // the camera sent.
            Assert.Equal("503:", CgiSender.Instance.CallCgiNotRetry(Connection(), "Command", "4"));
            Assert.Single(_camera.Requests);
            _camera.Respond = (request, count) => FakeCamera.Answer(200, "done");
            // A definition without parameters still gains a "?" before the extra pairs.
            Assert.Equal("200:done", CgiSender.Instance.CallCgi(Connection(), "Plain", 1.0f, new Dictionary<string, string> { { "k", "v" } }));
            Assert.Equal("/cgi-bin/plain?k=v", _camera.Requests[1]);
        }

        [Fact]
        public void TimeoutIsMultipliedByMagnification()
        {
            // Each answer arrives after 1500 ms. The test therefore needs the defined timeout to
            // be below 1500 ms while three times that timeout is above it.
            _camera.Respond = (request, count) => { Thread.Sleep(1500); return FakeCamera.Answer(200, "slow"); };
            Assert.Equal("200:slow", CgiSender.Instance.CallCgi(Connection(), "Plain", 3.0f));
            Assert.Throws<WebException>(() => CgiSender.Instance.CallCgi(Connection(), "Plain", 1.0f));
            // A magnification of 0 is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => CgiSender.Instance.CallCgi(Connection(), "Plain", 0.0f));
        }

        [Fact]
        public void DownloadHandsBytesToItsAnalyser()
        {
            byte[] movie = { 0, 1, 2, 0xFF, 0x66 };
            // The body is raw bytes, including 0xFF, and must arrive byte for byte unchanged.
            _camera.Respond = (request, count) => Tuple.Create(200, movie);
            var result = (Tuple<HttpStatusCode, string, byte[]>)CgiSender.Instance.CallDlCgi(Connection(), "Download", 1.0f, 5000, null, "a.mp4");
            Assert.Equal(HttpStatusCode.OK, result.Item1);
            // For a binary answer the text part is empty.
            Assert.Equal("", result.Item2);
            Assert.Equal(movie, result.Item3);
            Assert.Equal("/cgi-bin/get_mp4_file?file=a.mp4", _camera.Requests[0]);

            // A text answer such as this error line is passed to the analyser as the response text
            // instead.
            _camera.Respond = (request, count) => FakeCamera.Answer(200, "ErrorNo=3");
            result = (Tuple<HttpStatusCode, string, byte[]>)CgiSender.Instance.CallDlCgi(Connection(), "Download", 1.0f, 5000, null, "b.mp4");
            Assert.Equal("ErrorNo=3", result.Item2);
        }
    }

    /// <summary>
    /// Calls HttpConnection.Send directly against the fake camera, covering authentication schemes,
    /// error statuses, timeouts, downloads, HTTPS and proxying.
    /// </summary>
    [Collection("Camera")]
    public class HttpConnectionTests : IDisposable
    {
        private readonly FakeCamera _camera = new FakeCamera();

        public void Dispose()
        {
            _camera.Dispose();
        }

        /// <summary>
        /// Wraps the long Send signature by fixing the arguments these tests never vary, and
        /// returns the status. Callers can shorten the 2000 ms default timeout.
        /// </summary>
        private static HttpStatusCode Send(HttpConnection connection, string cgi, out string response, out bool authenticationErr, int timeout = 2000)
        {
            HttpStatusCode status;
            connection.Send(cgi, timeout, 0, 0, false, out status, out response, false, out authenticationErr);
            return status;
        }

        [Fact]
        public void BasicAndDigestAuthentication()
        {
            string response;
            bool authErr;
            // On each pass the camera demands the scheme the connection uses, so a wrong password
            // gives 401 without a scheme mismatch. The last pass leaves the camera on Digest,
            // which the check after the loop relies on.
            foreach (var type in new[] { HttpConnection.AuthenticationType.Basic, HttpConnection.AuthenticationType.Digest })
            {
                _camera.Scheme = type.ToString();
                var connection = new HttpConnection("127.0.0.1", _camera.Port, null, 0, false, "admin", SecureStringConverter.Encode("Passw0rd"), false, type);
                Assert.Equal(HttpStatusCode.OK, Send(connection, "/cgi-bin/getinfo", out response, out authErr));
                Assert.Equal("OK", response);
                var wrong = new HttpConnection("127.0.0.1", _camera.Port, null, 0, false, "admin", SecureStringConverter.Encode("wrong"), false, type);
                Assert.Equal(HttpStatusCode.Unauthorized, Send(wrong, "/cgi-bin/getinfo", out response, out authErr));
                Assert.False(authErr);
            }
            // The camera asks for Digest while the connection speaks Basic.
            var basic = new HttpConnection("127.0.0.1", _camera.Port, null, 0, false, "admin", SecureStringConverter.Encode("Passw0rd"), false, HttpConnection.AuthenticationType.Basic);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(basic, "/cgi-bin/getinfo", out response, out authErr));
            // A true authErr tells the caller that the schemes differ, unlike the wrong-password
            // case, where it stayed false.
            Assert.True(authErr);
            // Once the camera speaks Basic, the same connection reports no mismatch.
            _camera.Scheme = "Basic";
            Assert.Equal(HttpStatusCode.OK, Send(basic, "/cgi-bin/getinfo", out response, out authErr));
            Assert.False(authErr);
        }

        [Fact]
        public void NotFoundTimeoutAndRecovery()
        {
            var connection = new HttpConnection("127.0.0.1", _camera.Port, false, HttpConnection.AuthenticationType.Digest);
            string response;
            bool authErr;
            _camera.Respond = (request, count) => FakeCamera.Answer(404, "none");
            // A 404 comes back as a status, not as an exception.
            Assert.Equal(HttpStatusCode.NotFound, Send(connection, "/cgi-bin/none", out response, out authErr));

            _camera.Respond = (request, count) => { Thread.Sleep(1500); return FakeCamera.Answer(200, "late"); };
            // A 500 ms timeout against a 1500 ms reply surfaces as WebException.
            Assert.Throws<WebException>(() => Send(connection, "/cgi-bin/slow", out response, out authErr, 500));

            // The same connection works again once the camera answers.
            _camera.Respond = (request, count) => FakeCamera.Answer(200, "back");
            Assert.Equal(HttpStatusCode.OK, Send(connection, "/cgi-bin/getinfo", out response, out authErr));
            Assert.Equal("back", response);
            // A zero timeout is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => Send(connection, "/cgi-bin/getinfo", out response, out authErr, 0));
        }

        [Fact]
        public void DownloadBytesAreFreshForEachSend()
        {
            var connection = new HttpConnection("127.0.0.1", _camera.Port, false, HttpConnection.AuthenticationType.Digest);
            HttpStatusCode status;
            string response;
            byte[] body;
            bool authErr;
            _camera.Respond = (request, count) => Tuple.Create(200, new byte[] { 7, 8, 9 });
            // This overload returns the body in a separate byte array.
            connection.Send("/cgi-bin/get_mov", 2000, 0, 0, 5000, out status, out response, out body, out authErr);
            Assert.Equal(new byte[] { 7, 8, 9 }, body);
            _camera.Respond = (request, count) => { Thread.Sleep(1500); return FakeCamera.Answer(200, "late"); };
            Assert.Throws<WebException>(() => connection.Send("/cgi-bin/get_mov", 500, 0, 0, 5000, out status, out response, out body, out authErr));
            _camera.Respond = (request, count) => Tuple.Create(404, new byte[0]);
            // After the timeout, a 404 with an empty body leaves the array null instead of holding
            // the bytes from the first call.
            connection.Send("/cgi-bin/get_mov", 2000, 0, 0, 5000, out status, out response, out body, out authErr);
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Null(body);
        }

        [Fact]
        public void HttpsAcceptsTheCameraButCalChecksItsIssuer()
        {
            var certificate = new X509Certificate2(ConstantManager.GetAssemblyPath() + "/data/camera.pfx", "camera");
            // Port 0 lets the operating system pick a free port, which is then read back from the
            // listener's endpoint.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            var serving = new Thread(() =>
            {
                // The loop accepts two connections, one for each connection below. A handshake the
                // client rejects throws here, and the catch swallows it so the loop continues.
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        using (TcpClient client = server.AcceptTcpClient())
                        using (var tls = new SslStream(client.GetStream()))
                        {
                            tls.AuthenticateAsServer(certificate);
                            var reader = new StreamReader(tls);
                            // Reads request header lines up to the blank line that ends them, then
                            // sends a fixed reply.
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            // Content-Length 6 matches the six-byte body, and Connection: close
                            // ends the exchange after one reply.
                            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 6\r\nConnection: close\r\n\r\nsecure");
                            tls.Write(answer, 0, answer.Length);
                        }
                    }
                    catch (Exception)
                    {
                        // The client refused the certificate.
                    }
                }
            }) { IsBackground = true };
            // A background thread does not keep the test process alive if an accept is still
            // pending.
            serving.Start();
            try
            {
                string response;
                bool authErr;
                var https = new HttpConnection("127.0.0.1", port, true, HttpConnection.AuthenticationType.Digest);
                // The plain HTTPS connection accepts the test certificate and reads the body.
                Assert.Equal(HttpStatusCode.OK, Send(https, "/cgi-bin/getinfo", out response, out authErr));
                Assert.Equal("secure", response);
                // The camera's certificate rule is the request's own, not the whole process's.
                Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
                // This connection, built with a key, refuses the same certificate, so the send
                // fails with WebException. The server thread's catch absorbs its side of the
                // failed handshake.
                var cal = new HttpConnection("127.0.0.1", port, null, 0, false, null, null, true, true, SecureStringConverter.Encode("key"), HttpConnection.AuthenticationType.Digest);
                Assert.Throws<WebException>(() => Send(cal, "/cgi-bin/getinfo", out response, out authErr));
            }
            finally
            {
                // Stopping the listener also breaks any accept still waiting, which the thread's
                // catch absorbs.
                server.Stop();
            }
        }

        [Fact]
        public void RequestsGoThroughTheProxy()
        {
            // The camera host is never contacted, so its name need not resolve. Every request goes
            // to the proxy, which here is the fake camera.
            var connection = new HttpConnection("camera.invalid", 80, "127.0.0.1", _camera.Port, true, false);
            string response;
            bool authErr;
            Assert.Equal(HttpStatusCode.OK, Send(connection, "/cgi-bin/getinfo?FILE=1", out response, out authErr));
            // A proxied request line carries the absolute URI, so the fake camera logs the full
            // address instead of just a path.
            Assert.Equal("http://camera.invalid/cgi-bin/getinfo?FILE=1", Assert.Single(_camera.Requests));
        }
    }

    [Collection("Camera")]
    public class HsSecurityTests : IDisposable
    {
        /// <summary>
        /// A second handle on the named mutex that HsSecurity uses, so a test can hold the mutex
        /// and make HsSecurity wait.
        /// </summary>
        private readonly Mutex _mutex = new Mutex(false, HsSecurity.MUTEX_NAME);
        private readonly FakeCamera _camera = new FakeCamera();

        public void Dispose()
        {
            _camera.Dispose();
        }

        [Fact]
        public void EncryptedCameraRoundTrip()
        {
            // The camera refuses the plain login with AS60_ERR="98": its host goes into the shared table.
            _camera.Respond = (request, count) => FakeCamera.Answer(200, "AS60_ERR=\"98\"");
            var connection = new HttpConnection("localhost", _camera.Port, false, HttpConnection.AuthenticationType.Digest);
            CgiSender.XmlPath = ConstantManager.GetAssemblyPath() + "\\data\\CgiLib.test.xml";
            CgiSender.Instance.Load();
            CgiSender.Instance.CallCgi(connection, "Login");
            var security = new HsSecurity();
            Assert.True(security.IsEnCrypt("localhost"));
            // The table is keyed on host text. The connection used localhost, so only that name
            // was registered, not the loopback address.
            Assert.False(security.IsEnCrypt("127.0.0.1"));

            // From now on the query is sent encrypted and the encrypted answer is decoded.
            string seen = null;
            _camera.Respond = (request, count) =>
            {
                // Takes everything after ?ASPECIAL= (ten characters), URL-decodes it to bytes and
                // decrypts it to recover the original query.
                seen = TripleDESCrypt.Decode(HttpUtility.UrlDecodeToBytes(request.RawUrl.Substring(request.RawUrl.IndexOf("?ASPECIAL=") + 10)));
                // TripleDESCrypt.Encode returns URL-encoded text. Decoding it to bytes gives the
                // raw ciphertext that the camera sends as its body.
                return Tuple.Create(200, HttpUtility.UrlDecodeToBytes(TripleDESCrypt.Encode("result=ok")));
            };
            Assert.Equal("200:result=ok", CgiSender.Instance.CallCgi(connection, "Command", "7"));
            // The camera received the same query the plain form would carry: the defined mode,
            // then the preset.
            Assert.Equal("mode=1&preset=7", seen);

            string uri = "http://localhost:80/cgi-bin/x?a=1";
            // GetParamUri replaces the query with an ASPECIAL parameter only for hosts in the
            // table. Other URIs come back unchanged.
            Assert.StartsWith("http://localhost:80/cgi-bin/x?ASPECIAL=", security.GetParamUri(uri));
            Assert.Equal("http://127.0.0.1:80/cgi-bin/x?a=1", security.GetParamUri("http://127.0.0.1:80/cgi-bin/x?a=1"));
            Assert.Equal("http://127.0.0.1/cgi-bin/x?a=1", security.GetUri("http://127.0.0.1/cgi-bin/x?a=1").ToString());
            // For a host not in the table, the answer is only decoded as UTF-8 with the leading
            // byte order mark removed.
            Assert.Equal("plain", security.DecodResponse(Encoding.UTF8.GetBytes("\uFEFFplain"), "127.0.0.1", Encoding.UTF8));
        }

        [Fact]
        public void RegisteringAHostWaitsForTheTableMutex()
        {
            var security = new HsSecurity { CryptMode = "0" };
            System.Threading.Tasks.Task adding;
            // Holding the mutex first makes UidCtl, which needs it to change the table, wait.
            _mutex.WaitOne();
            try
            {
                adding = System.Threading.Tasks.Task.Run(() => security.UidCtl(new Uri("http://waiting.invalid/"), "AS60_ERR=\"98\""));
                // The call is still unfinished after 300 ms, which shows it waits while the mutex
                // is held.
                Assert.False(adding.Wait(300));
            }
            finally
            {
                // ReleaseMutex must run on the thread that called WaitOne, here the test thread.
                _mutex.ReleaseMutex();
            }
            Assert.True(adding.Wait(5000));
            // A new HsSecurity instance sees the host, so the table is shared rather than held per
            // instance.
            Assert.True(new HsSecurity().IsEnCrypt("waiting.invalid"));
        }

        [Fact]
        public void PasswordRule()
        {
            // Eight characters with upper case, lower case and a digit pass. Seven characters, a
            // missing character class, a symbol, 33 characters or null all fail.
            Assert.True(HsSecurity.IsPassword("Abcdefg1"));
            Assert.False(HsSecurity.IsPassword("Abcdef1"));
            Assert.False(HsSecurity.IsPassword("abcdefg1"));
            Assert.False(HsSecurity.IsPassword("ABCDEFG1"));
            Assert.False(HsSecurity.IsPassword("Abcdefgh"));
            Assert.False(HsSecurity.IsPassword("Abcdefg1!"));
            Assert.False(HsSecurity.IsPassword("Abcdefg1" + new string('x', 25)));
            Assert.False(HsSecurity.IsPassword(null));
        }
    }
}
