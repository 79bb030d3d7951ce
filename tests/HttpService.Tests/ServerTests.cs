/*
 * Runs the HTTP server for real and drives it through HttpWebRequest. xUnit makes a new instance
 * for each test; the constructor starts a server and Dispose stops it. Commands are .js URLs that
 * answer as a JSONP call; the Call helper checks its meta code and extracts its result, sending
 * the session cookie that LogIn obtains. Parallel runs are turned off because every test uses the
 * same port, folders and files.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using RallaLix.HttpService;
using RallaLix.HttpService.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HttpService.Tests
{
    public class ServerTests : IDisposable
    {
        private Server server;
        private int port;
        /// <summary>
        /// The session cookie as name=value; it stays null until LogIn, so earlier calls carry no
        /// cookie.
        /// </summary>
        private string cookie;

        public ServerTests()
        {
            server = StartServer(out port);
        }

        public void Dispose()
        {
            server.Stop();
        }

        // A Server as LWinService makes it, on the port that ServiceSettings picks for it.
        public static Server StartServer(out int port)
        {
            RallaLix.Model.utils.Configuration.Initialize(true);
            Directory.CreateDirectory(Path.Combine(RallaLix.Model.utils.Configuration.Instance.InstallDir, "resources"));
            // The port is read from a fresh ServiceSettings, the same way LHTTPServer picks the
            // port for its listener prefix.
            port = new ServiceSettings().HTTPPort;
            Server server = new Server();
            server.Start();
            return server;
        }

        public static string Get(int port, string command, string cookie, out string setCookie)
        {
            HttpWebRequest rq = (HttpWebRequest)WebRequest.Create("http://localhost:" + port + "/" + command);
            if (cookie != null)
                rq.Headers[HttpRequestHeader.Cookie] = cookie;
            // GetResponse throws WebException on an HTTP error status, so every call here must
            // come back with a success status, including calls whose meta code is 401 or 503, and
            // carry its code only in the body.
            using (HttpWebResponse rp = (HttpWebResponse)rq.GetResponse())
            using (StreamReader reader = new StreamReader(rp.GetResponseStream()))
            {
                setCookie = rp.Headers["Set-Cookie"];
                return reader.ReadToEnd();
            }
        }

        // Calls a command with the session cookie, checks the meta code and returns the result.
        private string Call(string command, int code = 200)
        {
            string setCookie;
            // Example: "login.js?userid=x" becomes "login.js?userid=x&jasonCallback=cb", and
            // "getinfo.js" becomes "getinfo.js?jasonCallback=cb".
            string body = Get(port, command + (command.Contains("?") ? "&" : "?") + "jasonCallback=cb", cookie, out setCookie);
            Assert.StartsWith("cb({meta: {code: " + code + ",", body);
            // 8 is the length of "result: ", so the result is the text between that marker and ",
            // func:", quotes included; a boolean comes back as "true" in quotes.
            return body.Substring(body.IndexOf("result: ") + 8, body.IndexOf(", func:") - body.IndexOf("result: ") - 8);
        }

        private void LogIn()
        {
            Assert.Equal("\"true\"", Call("login.js?userid=alice&pwd=secret"));
            string setCookie;
            // The cookie is read from an isloggedin.js request sent without one; Split keeps only
            // name=value and drops any attributes after the first semicolon.
            Get(port, "isloggedin.js?userid=alice", null, out setCookie);
            cookie = setCookie.Split(';')[0];
        }

        [Fact]
        public void ServesFilesFoldersAndProductDescription()
        {
            Directory.CreateDirectory(Path.Combine(server.Folder, "sub"));
            Directory.CreateDirectory(Path.Combine(server.Folder, "empty"));
            File.WriteAllText(Path.Combine(server.Folder, "page.html"), "<p>page</p>");
            File.WriteAllText(Path.Combine(server.Folder, "sub", "default.js"), "var sub = 1;");
            string setCookie;
            // page.html is expected as text/html, a folder as the content of its default.js, and a
            // folder with no such file as a product description page showing version 1.0.0.0.
            HttpWebResponse rp = (HttpWebResponse)WebRequest.Create("http://localhost:" + port + "/page.html").GetResponse();
            Assert.Equal("text/html", rp.ContentType);
            rp.Close();
            Assert.Equal("<p>page</p>", Get(port, "page.html", null, out setCookie));
            Assert.Equal("var sub = 1;", Get(port, "sub", null, out setCookie));
            Assert.Contains("function ProductDescription()", Get(port, "empty", null, out setCookie));
            Assert.Contains("Version: 1.0.0.0", Get(port, "empty", null, out setCookie));
        }

        [Fact]
        public void GetInfoGivesTheVersion()
        {
            Assert.Equal("{\"version\":\"1.0.0.0\"}", Call("getinfo.js"));
            string setCookie;
            // A callback value containing parentheses is not used; the reply is expected to start
            // with the default name jasonCallback instead.
            Assert.StartsWith("jasonCallback({meta: {code: 200,", Get(port, "getinfo.js?jasonCallback=cb()", null, out setCookie));
        }

        [Fact]
        public void StartsAndStopsTheClient()
        {
            Assert.Equal("\"true\"", Call("start.js"));
            Assert.Equal("\"true\"", Call("isstarted.js"));
            Assert.Equal("\"true\"", Call("stop.js"));
            Assert.Equal("\"false\"", Call("isstarted.js"));
        }

        [Fact]
        public void StartFailsWhenTheStandInFileIsMissing()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(DalvaViaRemote.RemoteClient).Assembly.Location), "accounts.txt");
            // The client is stopped first because StartLeafClient returns true at once when a
            // client already runs, which would skip starting a new one.
            Call("stop.js");
            // With accounts.txt moved away from beside the RemoteClient assembly, start.js is
            // expected to report false with code 503; finally moves the file back so later tests
            // can start the client.
            File.Move(file, file + ".away");
            try
            {
                Assert.Equal("\"false\"", Call("start.js", 503));
            }
            finally
            {
                File.Move(file + ".away", file);
            }
            Assert.Equal("\"true\"", Call("start.js"));
        }

        [Fact]
        public void LogsInAndOut()
        {
            // A wrong password is expected to give meta code 456, the code LeafServiceUtils
            // describes as Login Failed.
            Assert.Equal("\"false\"", Call("login.js?userid=alice&pwd=wrong", 456));
            Assert.Equal("\"true\"", Call("isloggedout.js"));
            LogIn();
            Assert.Equal("\"true\"", Call("isloggedin.js?userid=alice"));
            Assert.Equal("\"alice\"", Call("getloggedinuser.js"));
            Assert.Equal("\"true\"", Call("logout.js"));
            Assert.Equal("\"true\"", Call("isloggedout.js"));
        }

        [Fact]
        public void OptionsAreKeptAcrossANewServer()
        {
            // A new Guid makes the value differ from any row left in OPTIONS by earlier runs.
            string options = "{theme: '" + Guid.NewGuid() + "'}";
            Assert.Equal("\"true\"", Call("setoptions.js?options=" + Uri.EscapeDataString(options)));
            Assert.Equal(options, Call("getoptions.js"));
            server.Stop();
            // The value is expected to survive the restart because GetOptions reads the newest row
            // of OPTIONS, not any state held in memory.
            server = StartServer(out port);
            Assert.Equal(options, Call("getoptions.js"));
        }

        [Fact]
        public void DeviceCommandsNeedASession()
        {
            // Without the session cookie, a device command is expected to give 401; after stop.js,
            // the same cookie is expected to stop working.
            Assert.Equal("\"false\"", Call("getdevices.js", 401));
            LogIn();
            Assert.Equal("[{\"id\":\"nas\",\"ip\":\"192.0.2.10\",\"connected\":false},{\"id\":\"backup\",\"ip\":\"192.0.2.11\",\"connected\":false}]", Call("getdevices.js"));
            Assert.Equal("\"true\"", Call("keepalive.js"));
            Assert.Equal("\"true\"", Call("stop.js"));
            Assert.Equal("\"false\"", Call("getdevices.js", 401));
        }

        [Fact]
        public void ConnectsOnlyTheAccountsDevices()
        {
            LogIn();
            // A device the account does not have is expected to be refused, and getip.js gives an
            // empty string before the device is connected.
            Assert.Equal("\"false\"", Call("connect.js?deviceid=office"));
            Assert.Equal("\"\"", Call("getip.js?deviceid=nas"));
            Assert.Equal("\"true\"", Call("connect.js?deviceid=nas"));
            Assert.Equal("\"true\"", Call("isconnected.js?deviceid=nas"));
            Assert.Equal("\"192.0.2.10\"", Call("getip.js?deviceid=nas"));
            Assert.Equal("\"true\"", Call("disconnect.js?deviceid=nas"));
            Assert.Equal("\"false\"", Call("isconnected.js?deviceid=nas"));
        }

        [Fact]
        public void OpensSharesAndMapsDrivesOnAConnectedDevice()
        {
            LogIn();
            // Opening and mapping are expected to fail until the device is connected.
            Assert.Equal("\"false\"", Call("open.js?deviceid=nas&deviceip=192.0.2.10&path=music"));
            Assert.Equal("\"false\"", Call("mapnetworkdrive.js?deviceid=nas&path=music"));
            Call("connect.js?deviceid=nas");
            Assert.Equal("\"true\"", Call("open.js?deviceid=nas&deviceip=192.0.2.10&path=music"));
            Assert.Equal("\"true\"", Call("isopened.js?deviceid=nas&deviceip=192.0.2.10&path=music"));
            Assert.Equal("\"true\"", Call("mapnetworkdrive.js?deviceid=nas&path=music"));
            // Drive letters are expected to be handed out from D: upwards, so the second mapping
            // gets E:.
            Assert.Equal("\"true\"", Call("mapnetworkdrive.js?deviceid=nas&path=photos"));
            Assert.Equal("\"true\"", Call("ismapped.js?deviceid=nas&path=music"));
            // isunmapped.js is expected to give the opposite of ismapped.js for the same path.
            Assert.Equal("\"false\"", Call("isunmapped.js?deviceid=nas&path=music"));
            Assert.Equal("[{\"letter\":\"D:\",\"device\":\"nas\",\"path\":\"music\"},{\"letter\":\"E:\",\"device\":\"nas\",\"path\":\"photos\"}]", Call("getnetworkdrives.js"));
            Assert.Equal("\"true\"", Call("unmapnetworkdrive.js?deviceid=nas&path=music"));
            Assert.Equal("\"true\"", Call("isunmapped.js?deviceid=nas&path=music"));
            Assert.Equal("\"false\"", Call("ismapped.js?deviceid=nas&path=music"));
        }

        [Fact]
        public void RunsSuspendsResumesAndStopsAnRSyncJob()
        {
            LogIn();
            Call("connect.js?deviceid=nas");
            Assert.Equal("\"true\"", Call("startrsync.js?deviceid=nas&deviceip=192.0.2.10&share=music&localpath=/tmp/music&cmd=-a"));
            // Resuming a running job is expected to fail, since only a suspended job can be
            // resumed.
            Assert.Equal("\"false\"", Call("resumersync.js?deviceid=nas&share=music"));
            Assert.Equal("\"true\"", Call("suspendrsync.js?deviceid=nas&share=music"));
            Assert.Equal("{\"state\":\"suspended\",\"localpath\":\"/tmp/music\"}", Call("getrsyncstatus.js?deviceid=nas&share=music"));
            Assert.Equal("\"true\"", Call("resumersync.js?deviceid=nas&share=music"));
            Assert.Equal("\"true\"", Call("stoprsync.js?deviceid=nas&share=music"));
            Assert.Equal("{\"state\":\"stopped\",\"localpath\":\"/tmp/music\"}", Call("getrsyncstatus.js?deviceid=nas&share=music"));
        }

        [Fact]
        public void UnknownCommandIsNotImplemented()
        {
            LogIn();
            Assert.Equal("\"false\"", Call("nosuch.js", 501));
        }

        [Fact]
        public void StopEndsTheListeningThread()
        {
            Server other = new Server();
            // Stop is expected to end the thread that Start returned within five seconds, as
            // LHTTPServer's Answer loop ends once its listener stops.
            System.Threading.Thread thread = other.Start();
            other.Stop();
            Assert.True(thread.Join(5000));
        }

        [Fact]
        public void PathOutsideTheFolderIsRefused()
        {
            MethodInfo isInside = typeof(Server).GetMethod("IsInsideFolder", BindingFlags.NonPublic | BindingFlags.Instance);
            // Expected: ".." parts are resolved before the check, and a sibling folder whose name
            // only begins with the folder's name (the folder followed by 2) counts as outside.
            Assert.True((bool)isInside.Invoke(server, new object[] { server.Folder + "\\sub\\..\\page.html" }));
            Assert.False((bool)isInside.Invoke(server, new object[] { server.Folder + "\\..\\accounts.txt" }));
            Assert.False((bool)isInside.Invoke(server, new object[] { server.Folder + "2\\page.html" }));
        }
    }
}
