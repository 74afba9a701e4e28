/*
 * Tests the HTTP remote-control listener by sending real requests to it on a free loopback port.
 * Each test checks either the status code or the single event the request raised. Each test gets a
 * new listener, started in the constructor, which then polls up to 100 times 50 ms apart until the
 * root path answers 404; Dispose stops it. ConstantManager.OptionList is emptied on both ends
 * because the multi-picture option widens the accepted ranges for every reader.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.HttpCommandLib;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    /// <summary>The remote-control listener on a free local port; OptionList is shared, so it runs with the constants tests.</summary>
    [Collection("Constants")]
    public class HttpCommandTests : IDisposable
    {
        private readonly HttpCommandListener _listener = new HttpCommandListener();
        /// <summary>
        /// Filled by the event handler on the listener's side and read by the test thread, hence
        /// the locks around it.
        /// </summary>
        private readonly List<HttpCommandEventArgs> _received = new List<HttpCommandEventArgs>();
        private readonly int _port = FreePort();

        public HttpCommandTests()
        {
            ConstantManager.OptionList = new List<LicenceKeyManage.OptionFunction>();
            _listener.ListeningPort = _port;
            _listener.HttpCommandArrval += (sender, e) => { lock (_received) _received.Add(e); };
            _listener.Start();
            // Wait until the listener answers.
            for (int i = 0; i < 100 && Status("/") != HttpStatusCode.NotFound; i++)
                System.Threading.Thread.Sleep(50);
        }

        public void Dispose()
        {
            _listener.Stop();
            ConstantManager.OptionList = new List<LicenceKeyManage.OptionFunction>();
        }

        internal static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read and then released so
            // another listener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private HttpStatusCode Status(string pathAndQuery)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _port + pathAndQuery);
            // Each request opens its own connection, so no request reuses a socket left by an
            // earlier one.
            request.KeepAlive = false;
            request.Timeout = 5000;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return ((HttpWebResponse)ex.Response).StatusCode;
            }
            catch (WebException)
            {
                // No response at all, as when the listener is not up yet, gives 0, which matches
                // no real status, so the constructor's wait keeps polling.
                return 0;
            }
        }

        private HttpCommandEventArgs Send(string pathAndQuery)
        {
            // Clearing first and expecting exactly one event right after the OK answer means the
            // listener must raise the event before it finishes the response.
            lock (_received) _received.Clear();
            Assert.Equal(HttpStatusCode.OK, Status(pathAndQuery));
            lock (_received) return Assert.Single(_received);
        }

        [Fact]
        public void ScreenWithCountAndWithLayout()
        {
            // "off" maps to camera 0, and PosInfo keeps the positions in query order.
            HttpCommandEventArgs e = Send("/cgi-bin/dispctl?screen=4&pos1=cam1&pos2=cam2&pos3=off&pos4=cam4");
            Assert.Equal(HttpCgiType.DisplayControl, e.CgiType);
            Assert.Equal(HttpCommandType.Screen, e.CommandType);
            Assert.Equal(4, e.ScreenCount);
            Assert.Equal(4, e.JudgeScreenType);
            Assert.Equal(new[] { 1, 2, 0, 4 }, e.PosInfo.ConvertAll(p => p.camereNo).ToArray());

            // The "4a" screen value still gives four screens but selects a named layout instead of
            // the plain count.
            e = Send("/cgi-bin/dispctl.cgi?screen=4a&pos1=cam1&pos2=cam2&pos3=cam3&pos4=cam4");
            Assert.Equal(4, e.ScreenCount);
            Assert.Equal((int)WindowPositionManager.JudgeScreenType.FourScreenLefT1Right23, e.JudgeScreenType);

            // These are refused: a camera used twice, fewer positions than screens, and positions
            // out of order when a screen count is given.
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?screen=2&pos1=cam1&pos2=cam1"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?screen=3&pos1=cam1&pos2=cam2"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?screen=2&pos2=cam1&pos1=cam2"));
        }

        [Fact]
        public void PositionsGroupAndPageSuffix()
        {
            // Without a screen count, positions may come in any order and PosInfo keeps the query
            // order; the page parameter is accepted alongside them.
            HttpCommandEventArgs e = Send("/cgi-bin/dispctl?pos2=cam5&pos1=off&page=1234567");
            Assert.Equal(HttpCommandType.Pos, e.CommandType);
            Assert.Equal(2, e.PosInfo[0].position);
            Assert.Equal(5, e.PosInfo[0].camereNo);
            Assert.Equal(0, e.PosInfo[1].camereNo);
            // A repeated position, a repeated camera or a camera number that is too large each
            // gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?pos1=cam1&pos1=cam2"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?pos1=cam1&pos2=cam1"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?pos1=cam100000"));

            e = Send("/cgi-bin/dispctl?group=12");
            Assert.Equal(HttpCommandType.Group, e.CommandType);
            Assert.Equal(12, e.GroupNo);
            // Group numbers start at 1.
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?group=0"));
        }

        [Fact]
        public void SequenceCommands()
        {
            // gseq and interval may come in any order; a missing interval is reported as -1.
            HttpCommandEventArgs e = Send("/cgi-bin/dispctl?cmdseq=start&gseq=3&interval=10");
            Assert.Equal(HttpCommandType.SequenceStart, e.CommandType);
            Assert.Equal(3, e.SequenceNo);
            Assert.Equal(10, e.SequenceInterval);
            e = Send("/cgi-bin/dispctl?gseq=7&cmdseq=start");
            Assert.Equal(7, e.SequenceNo);
            Assert.Equal(-1, e.SequenceInterval);
            e = Send("/cgi-bin/dispctl?interval=5&cmdseq=start&gseq=2");
            Assert.Equal(2, e.SequenceNo);
            Assert.Equal(5, e.SequenceInterval);
            Assert.Equal(HttpCommandType.SequencePause, Send("/cgi-bin/dispctl?cmdseq=pause").CommandType);
            Assert.Equal(HttpCommandType.SequenceRestart, Send("/cgi-bin/dispctl?cmdseq=restart").CommandType);
            // An interval of 2 is refused where 5 and 10 pass, and pause takes no group number.
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?cmdseq=start&gseq=3&interval=2"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?cmdseq=pause&gseq=3"));
        }

        [Fact]
        public void AlarmFramesAndApplicationCommands()
        {
            // %23 is an encoded '#', so the colour parses as hex 0xFF0000 with the frame on; "off"
            // turns the frame off, and a colour name is refused.
            HttpCommandEventArgs e = Send("/cgi-bin/dispctl?alarm1=%23FF0000&alarm2=off");
            Assert.Equal(HttpCommandType.AlarmFrame, e.CommandType);
            Assert.Equal(0xFF0000u, e.AlarmFrame[0].color);
            Assert.True(e.AlarmFrame[0].effect);
            Assert.False(e.AlarmFrame[1].effect);
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?alarm1=red"));

            e = Send("/cgi-bin/appctl?cmd=stop");
            Assert.Equal(HttpCgiType.ApplicationControl, e.CgiType);
            Assert.Equal(HttpCommandType.ApplicationStop, e.CommandType);
            e = Send("/cgi-bin/sysctl?cmd=restart");
            Assert.Equal(HttpCgiType.SystemControl, e.CgiType);
            Assert.Equal(HttpCommandType.SystemRestart, e.CommandType);
            Assert.Equal(HttpCommandType.SystemShutdown, Send("/cgi-bin/sysctl?cmd=shutdown").CommandType);
            // Cleared so that the check below covers only the refused and unknown requests, none
            // of which may raise an event.
            lock (_received) _received.Clear();
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/sysctl?cmd=reboot"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?unknown=1"));
            // An unknown CGI path gives 404 rather than 400.
            Assert.Equal(HttpStatusCode.NotFound, Status("/cgi-bin/other?cmd=stop"));
            lock (_received) Assert.Empty(_received);
        }

        [Fact]
        public void MultiPictureOptionWidensRanges()
        {
            // Without the option, position 17, alarm frame 17 and 25 screens are out of range.
            // After MultiPicture is added, each is accepted, and a 25-screen request with all 25
            // positions gives ScreenCount 25.
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?pos17=cam1"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?alarm17=off"));
            Assert.Equal(HttpStatusCode.BadRequest, Status("/cgi-bin/dispctl?screen=25"));
            ConstantManager.OptionList = new List<LicenceKeyManage.OptionFunction> { LicenceKeyManage.OptionFunction.MultiPicture };
            Assert.Equal(17, Send("/cgi-bin/dispctl?pos17=cam1").PosInfo[0].position);
            Assert.Equal(HttpCommandType.AlarmFrame, Send("/cgi-bin/dispctl?alarm17=off").CommandType);
            var query = "screen=25";
            for (int i = 1; i <= 25; i++)
                query += "&pos" + i + "=cam" + i;
            Assert.Equal(25, Send("/cgi-bin/dispctl?" + query).ScreenCount);
        }

        [Fact]
        public void FailingSubscriberStillGetsAnAnswerAndTheListenerGoesOn()
        {
            bool fail = true;
            // Added after the recording handler, so the recorder still sees the first request. The
            // throw happens only once, and the OK answer and the following Send show the listener
            // keeps serving.
            _listener.HttpCommandArrval += (sender, e) => { if (fail) { fail = false; throw new InvalidOperationException(); } };
            Assert.Equal(HttpStatusCode.OK, Status("/cgi-bin/appctl?cmd=stop"));
            Assert.Equal(HttpCommandType.ApplicationStop, Send("/cgi-bin/appctl?cmd=stop").CommandType);
        }

        [Fact]
        public void PortInUseIsReported()
        {
            // The port this listener holds reports as unusable, and a newly chosen port as usable.
            Assert.False(_listener.CheckUsableListenePort(_port));
            Assert.True(_listener.CheckUsableListenePort(FreePort()));
        }
    }
}
