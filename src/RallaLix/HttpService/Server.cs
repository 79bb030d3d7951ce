/*
 * Serves a folder of static files and a set of JSONP commands over HttpListener, with one
 * OnResponse call per request. A request path that resolves to a file or directory inside Folder
 * is served from disk. Every other path is treated as a command name and goes through three nested
 * switches: commands needing no session, commands that run without one but may create or refresh
 * it, and commands refused with 401 unless the session cookie is valid. Sessions live in a
 * KeepAliveMgr keyed by the "sessionid" cookie, and Start and Stop run its timer alongside the
 * listener.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using System.IO;
using Microsoft.Win32;
using RallaLix.Model;
using RallaLix.Model.utils;
using RallaLix.HttpService.LeafCient;
using RallaLix.HttpService.Utils;
namespace RallaLix.HttpService
{
    public class Server : LHTTPServer, IKeepAlive
    {

        /// <summary>
        /// Cookie name shared by InitSession, ValidateSession, CloseSession and Cookie; changing it
        /// would orphan every session a browser already holds.
        /// </summary>
        private const string sessionId = "sessionid";
        /// <summary>
        /// Created in the constructor with this server as owner, so the manager's timer can call
        /// back StartClient and LogoutClient through IKeepAlive.
        /// </summary>
        private KeepAliveMgr keepalive = null;

        public Server()
        {  
            keepalive = new KeepAliveMgr(this);
        }

        /// <summary>
        /// Every branch sets the header and cookie before writing the body, because
        /// HttpListenerResponse sends its headers with the first write to OutputStream; the finally
        /// block closes the response on every path, including the early returns.
        /// </summary>
        public override void OnResponse(HttpListenerRequest rq, HttpListenerResponse rp)
        {
            // Turns the URL path into a Windows-style path appended to Folder; for example
            // "/img/a.png" becomes "\img\a.png", so with Folder "C:\www" the disk path is
            // "C:\www\img\a.png".
            string url = rq.Url.LocalPath.Replace("/", "\\");
            string path = Folder + url;
            NameValueCollection values = HttpUtility.ParseQueryString(rq.Url.Query);
            // The callback name is written into the response as script, so it is accepted only
            // when it starts with a letter, underscore or dollar and continues with those, digits
            // or dots up to the very end (\z also rejects a trailing newline); "app.cb" passes,
            // while "x();y" or a missing value falls back to "jasonCallback".
            string jasonCallback = System.Text.RegularExpressions.Regex.IsMatch(values["jasonCallback"] ?? "", @"^[A-Za-z_$][A-Za-z0-9_$.]*\z") ? values["jasonCallback"] : "jasonCallback"; 
            try
            {
                // Computed once and required by both disk branches, so a path such as
                // "\..\secret.txt" that resolves outside Folder is never read and falls through to
                // the command switch instead.
                bool insideFolder = IsInsideFolder(path);
                if (insideFolder && Directory.Exists(path))
                {
                    // A directory containing default.js is served as that file by the file branch
                    // below; otherwise a small script reporting the product description and
                    // current version is returned.
                    if (File.Exists(path + "\\default.js"))
                        path += "\\default.js";
                    else
                    {
                        string defaultResult = "<script language=\"JavaScript\" type=\"text/javascript\">\r\n" +
                            "ProductDescription = function ProductDescription()\r\n" + "{\r\n " +
                            "return \"" + LeafResources.Resources.SERVICE_DESCRIPTION +
                            ", Version: " + RallaLix.Model.utils.Configuration.Instance.LeafRegistry.CurrentVersion +
                            "\";\r\n" + "};\r\n" + "ProductDescription();</script>";
                        byte[] defBodyBuff = System.Text.Encoding.UTF8.GetBytes(defaultResult);
                        // This fallback page goes out with 404 and an HTML content type, and the
                        // early return still passes through the finally block that closes the
                        // response.
                        Header(rp, (int)HttpStatusCode.NotFound, "text/html,application/xhtml+xml,application/xml");
                        Cookie(rq, rp);
                        rp.OutputStream.Write(defBodyBuff, 0, defBodyBuff.Length);
                        WriteInfoToLog("Respopnse no exist default.js");
                        return;
                    }
                }
                if (insideFolder && File.Exists(path))
                {
                    string extension = Path.GetExtension(path);
                    // The MIME type comes from the HKEY_CLASSES_ROOT entry for the extension when
                    // one exists, otherwise from LeafServiceUtils.GetMimeType; an empty or missing
                    // result is sent as text/html.
                    RegistryKey rk = Registry.ClassesRoot.OpenSubKey(extension, true);
                    string contentType = null;
                    if (rk != null)
                        using (rk) contentType = (string)rk.GetValue("Content Type");
                    else
                        contentType = LeafServiceUtils.GetMimeType(extension);
                    if (!string.IsNullOrEmpty(contentType))
                        Header(rp, (int)HttpStatusCode.OK, contentType);
                    else
                        Header(rp, (int)HttpStatusCode.OK, "text/html");
                    Cookie(rq, rp);
                    using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            // Reads in chunks of at most 1024 bytes: a 3000-byte file goes out as
                            // 1024, 1024 and 952 bytes, and the loop ends when ReadBytes returns
                            // an empty array; for an empty file the chunk size is 0, so nothing is
                            // written.
                            long numBytes = new FileInfo(path).Length > 1024 ? 1024 : new FileInfo(path).Length;
                            for (byte[] buf = br.ReadBytes((int)numBytes); buf.Length > 0; buf = br.ReadBytes((int)numBytes))
                                rp.OutputStream.Write(buf, 0, buf.Length);
                        }
                    WriteInfoToLog(string.Format("Respopnse - {0}", path));
                    return;
                }
                // Command names are matched with every backslash removed, so "/start.js" is
                // matched as "start.js", while a deeper path like "/a/start.js" becomes
                // "astart.js" and lands in the default cases.
                switch (url.Replace("\\", ""))
                {
                    // When the client fails to start, a second Header call overwrites the first
                    // with 503.
                    case "start.js":
                        Header(rp, (int)HttpStatusCode.OK);                        
                        if (StartClient())
                        {
                            // ValidateSession also pushes the stored expiry forward, and the
                            // session cookie is echoed only when the session is still valid.
                            if (ValidateSession(rq, rp))
                                Cookie(rq, rp);
                            Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(true) + "\"", (int)HttpStatusCode.OK);
                        }
                        else
                        {
                            Header(rp, (int)HttpStatusCode.ServiceUnavailable);
                            if (ValidateSession(rq, rp))
                                Cookie(rq, rp);
                            Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(false) + "\"", (int)HttpStatusCode.ServiceUnavailable);
                        }
                        break;
                    // Before the client stops, the session is removed on the server and an expired
                    // cookie is sent, so later calls need a new login.
                    case "stop.js":
                        Header(rp, (int)HttpStatusCode.OK);
                        CloseSession(rq, rp);
                        StopClient();
                        Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(true) + "\"", (int)HttpStatusCode.OK);
                        break;
                    case "isstarted.js":
                        Header(rp, (int)HttpStatusCode.OK);
                        Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(ServiceClient.Instance.IsReady()) + "\"", (int)HttpStatusCode.OK);
                        break;
                    default:
                        // These commands also run without a session; getinfo, getloggedinuser and
                        // login refresh an existing one, and isloggedin is the only place a new
                        // session is created.
                        switch (url.Replace("\\", ""))
                        {
                            case "getinfo.js":
                                Header(rp, (int)HttpStatusCode.OK);
                                if (ValidateSession(rq, rp))
                                    Cookie(rq, rp);
                                Body(rq, rp, jasonCallback, values, LeafServiceUtils.GetVersion(RallaLix.Model.utils.Configuration.Instance.LeafRegistry.CurrentVersion), (int)HttpStatusCode.OK);
                                break;
                            case "isloggedin.js":
                                // StartClient's result is ignored here and in every later command;
                                // only start.js reports it.
                                StartClient();
                                Header(rp, (int)HttpStatusCode.OK);
                                // A new session and its cookie are issued only when
                                // LeafServiceUtils.IsSucceed accepts the reply; the raw reply
                                // string is returned either way.
                                string loginIsSucceed = ServiceClient.Instance.IsLoggedIn(values["userid"]);
                                if (LeafServiceUtils.IsSucceed(loginIsSucceed))
                                    InitSession(rq, rp);
                                Body(rq, rp, jasonCallback, values, "\"" + loginIsSucceed + "\"", (int)HttpStatusCode.OK);
                                break;
                            case "isloggedout.js":
                                StartClient();
                                Header(rp, (int)HttpStatusCode.OK);
                                Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.IsLoggedOut() + "\"", (int)HttpStatusCode.OK);
                                break;
                            case "getloggedinuser.js":
                                StartClient();
                                Header(rp, (int)HttpStatusCode.OK);
                                if (ValidateSession(rq, rp))
                                    Cookie(rq, rp);
                                Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.GetLoggedInUser() + "\"", (int)HttpStatusCode.OK);
                                break;
                            case "login.js":
                                StartClient();
                                // A refused login is reported with the non-standard code 456, both
                                // in the header and in the body's meta.
                                if (ServiceClient.Instance.LogInAsync(values["userid"], values["pwd"]))
                                {
                                    Header(rp, (int)HttpStatusCode.OK);
                                    if (ValidateSession(rq, rp))
                                        Cookie(rq, rp);
                                    Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(true) + "\"", (int)HttpStatusCode.OK);
                                }
                                else
                                {
                                    Header(rp, 456);
                                    if (ValidateSession(rq, rp))
                                        Cookie(rq, rp);
                                    Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(false) + "\"", 456);
                                }
                                break;
                            case "getoptions.js":
                                StartClient();
                                Header(rp, (int)HttpStatusCode.OK);
                                Cookie(rq, rp);
                                Body(rq, rp, jasonCallback, values, ServiceClient.Instance.GetOptions(), (int)HttpStatusCode.OK);
                                break;
                            case "setoptions.js": 
                                StartClient();
                                Header(rp, (int)HttpStatusCode.OK);
                                Cookie(rq, rp);
                                // The options value is passed through HttpUtility.UrlDecode before
                                // it reaches the client.
                                ServiceClient.Instance.SetOptions(HttpUtility.UrlDecode(values["options"]));
                                Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(true) + "\"", (int)HttpStatusCode.OK);
                                break;
                            default:
                                // Every command below needs a session cookie that KeepAliveMgr
                                // still holds and whose expiry has not passed; the check also
                                // extends that expiry, and without a valid session the reply is
                                // 401.
                                if (ValidateSession(rq, rp))
                                {
                                    switch (url.Replace("\\", ""))
                                    {

                                        // Device commands pass query values such as deviceid,
                                        // deviceip and path straight to ServiceClient; a parameter
                                        // missing from the query arrives as null.
                                        case "isconnected.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.IsConnected(values["deviceid"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "connect.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.ConnectAsync(values["deviceid"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "open.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.OpenAsync(values["deviceid"], values["deviceip"], values["path"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "mapnetworkdrive.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.MapNetworkDriveAsync(values["deviceid"], values["path"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "unmapnetworkdrive.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.UnMapNetworkDriveAsync(values["deviceid"], values["path"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "isopened.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.IsOpened(values["deviceid"], values["deviceip"], values["path"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "ismapped.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.IsMapped(values["deviceid"], values["path"], true) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "isunmapped.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.IsMapped(values["deviceid"], values["path"], false) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "disconnect.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.DisconnectAsync(values["deviceid"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "getip.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.GetIp(values["deviceid"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "getnetworkdrives.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            // List results are inserted without added quotes, so
                                            // GetNetworkDrives and GetDevices, like GetOptions and
                                            // GetRSyncStatus, have to return text that already
                                            // forms a valid script value.
                                            Body(rq, rp, jasonCallback, values, ServiceClient.Instance.GetNetworkDrives(), (int)HttpStatusCode.OK);
                                            break;
                                        case "getdevices.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, ServiceClient.Instance.GetDevices(), (int)HttpStatusCode.OK);
                                            break;

                                        case "startrsync.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            // cmd is URL-decoded as UTF-8 when present; an absent
                                            // or empty value becomes an empty string rather than
                                            // null.
                                            string cmd = !string.IsNullOrEmpty(values["cmd"]) ? HttpUtility.UrlDecode(values["cmd"], System.Text.Encoding.UTF8) : string.Empty;
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.StartRSync(values["deviceid"], values["deviceip"], values["share"], values["localpath"], cmd) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "stoprsync.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.StopRSync(values["deviceid"], values["deviceip"], values["share"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "suspendrsync.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.SuspendRSync(values["deviceid"], values["deviceip"], values["share"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "resumersync.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + ServiceClient.Instance.ResumeRSync(values["deviceid"], values["deviceip"], values["share"]) + "\"", (int)HttpStatusCode.OK);
                                            break;
                                        case "getrsyncstatus.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, ServiceClient.Instance.GetRSyncStatus(values["deviceid"], values["deviceip"], values["share"]), (int)HttpStatusCode.OK);
                                            break;

                                        // logout.js logs the client out without removing the
                                        // server-side session or touching the cookie, so the entry
                                        // stays in KeepAliveMgr until it expires or is cleared.
                                        case "logout.js":
                                            Header(rp, (int)HttpStatusCode.OK);
                                            LogoutClient();
                                            Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(true) + "\"", (int)HttpStatusCode.OK);
                                            break;

                                        // keepalive.js only starts the client; reaching it has
                                        // already refreshed the session through the check above.
                                        case "keepalive.js":
                                            StartClient();
                                            Header(rp, (int)HttpStatusCode.OK);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(true) + "\"", (int)HttpStatusCode.OK);
                                            break;

                                        // An unknown command from a valid session gets 501.
                                        default:
                                            Header(rp, (int)HttpStatusCode.NotImplemented);
                                            Cookie(rq, rp);
                                            Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(false) + "\"", (int)HttpStatusCode.NotImplemented);
                                            break;
                                    }

                                }
                                else
                                {
                                    // Without a valid session no cookie is echoed.
                                    Header(rp, (int)HttpStatusCode.Unauthorized);
                                    Body(rq, rp, jasonCallback, values, "\"" + LeafServiceUtils.Convert(false) + "\"", (int)HttpStatusCode.Unauthorized);
                                }
                                break;
                        }
                        break;

                }
            }
            catch (Exception e)
            {
                // Any exception in the handler is logged with the raw URL and answered with 500,
                // with the message JSON-encoded and quoted so it fits the result slot; if part of
                // a body was already written, this reply follows it.
                WriteInfoToLog(string.Format("When running http request: \"{0}\" server has threw exception - {1}", rq.RawUrl, e.Message));
                Header(rp, (int)HttpStatusCode.InternalServerError);
                Cookie(rq, rp);
                Body(rq, rp, jasonCallback, values, HttpUtility.JavaScriptStringEncode(e.Message, true), (int)HttpStatusCode.InternalServerError);
            }
            finally
            {
                // Runs on every path, including the early returns, so each response is flushed and
                // closed here.
                rp.OutputStream.Flush();
                rp.OutputStream.Close();
                rp.Close();
            }
        }

        /// <summary>
        /// Commands answer with the JSON content type unless a caller passes its own.
        /// </summary>
        private void Header(HttpListenerResponse rp, int code)
        {
            Header(rp, code, "application/json");
        }

        /// <summary>
        /// Normalises Folder to a full path ending in exactly one separator, so "C:\www" cannot
        /// match "C:\wwwroot\x"; a target is accepted when its full path starts with that root or
        /// is the root itself. For example, "C:\www\..\Windows\win.ini" resolves to
        /// "C:\Windows\win.ini" and is rejected. An empty Folder means the root of the current
        /// drive, and any exception from GetFullPath counts as outside.
        /// </summary>
        private bool IsInsideFolder(string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(Folder) ? "\\" : Folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                    || (full.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// The code is sent in a custom "Response" header together with its description from
        /// LeafServiceUtils.GetErrorDesc; rp.StatusCode is not set here, and callers pass the same
        /// code to Body for the meta block.
        /// </summary>
        private void Header(HttpListenerResponse rp, int code, string contenttype)
        {
            rp.Headers["Response"] = string.Format("HTTP/1.1 {0} {1}", code.ToString(), LeafServiceUtils.GetErrorDesc(code));
            rp.ContentType = contenttype;
        }

        /// <summary>
        /// Echoes the request's session cookie unchanged; nothing is sent when the request has
        /// none.
        /// </summary>
        private void Cookie(HttpListenerRequest rq, HttpListenerResponse rp)
        {
            Cookie c = rq.Cookies[sessionId];
            if (c != null)
                rp.SetCookie(c);
        }

        private void Body(HttpListenerRequest rq, HttpListenerResponse rp, string callbackName, NameValueCollection args, string result, int errorcode)
        {
            // Builds a JSONP call of the form cb({meta: {...}, args: {}, result: ..., func: ...});
            // result is inserted verbatim, which is why callers wrap scalar replies in quotes
            // themselves.
            string strout = callbackName + "({meta: {" + LeafServiceUtils.GetMeta(errorcode) + "}, args: {}, result: " + result + ", func: function(args){alert(args);}})";
            byte[] buf = System.Text.Encoding.UTF8.GetBytes(strout);

            rp.OutputStream.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Issues a fresh random ID, stores its expiry from GetTimeStamp as ticks, and sets the
        /// cookie on path "/" so every command URL sends it back.
        /// </summary>
        private void InitSession(HttpListenerRequest rq, HttpListenerResponse rp)
        {
            string session = keepalive.CreateSessionID();
            keepalive.InitSession(session, GetTimeStamp(rq).Ticks);
            rp.SetCookie(new Cookie(sessionId, session, "/"));
        }

       
        /// <summary>
        /// False when the cookie is absent, unknown or expired; otherwise the stored expiry is
        /// replaced by a new one from GetTimeStamp.
        /// </summary>
        private bool ValidateSession(HttpListenerRequest rq, HttpListenerResponse rp)
        {
            Cookie c = rq.Cookies[sessionId];
            return c != null && keepalive.UpdateSession(c.Value, GetTimeStamp(rq).Ticks);
        }

        /// <summary>
        /// Removes the server-side entry if there is one, and always sends an empty, expired cookie
        /// so the browser drops it.
        /// </summary>
        private void CloseSession(HttpListenerRequest rq, HttpListenerResponse rp)
        {
            Cookie c = rq.Cookies[sessionId];
            if (c != null)
                keepalive.RemoveSession(c.Value);
            Cookie newCookie = new Cookie(sessionId, "", "/");
            newCookie.Expired = true;
            rp.SetCookie(newCookie);
            
        }

        /// <summary>
        /// Returns an expiry, not the request time. A request at 10:00 expires at 10:00 the next
        /// day when its user agent equals the configured USER_AGENT, and at 11:00 otherwise. Times
        /// are local, matching the DateTime.Now comparison in KeepAliveMgr.
        /// </summary>
        private DateTime GetTimeStamp(HttpListenerRequest rq)
        {
            DateTime stamp = DateTime.Now;
            if (rq.UserAgent == RallaLix.Model.Properties.Settings.Default.USER_AGENT)
                stamp = stamp.AddDays(1);
            else
                stamp = stamp.AddHours(1);
            return stamp;
        }
      
        /// <summary>
        /// The keep-alive timer is started before the listener.
        /// </summary>
        public override System.Threading.Thread Start()
        {
            keepalive.Start();
            return base.Start();
        }

        /// <summary>
        /// Stops the timer, drops every session, then stops the listener; after a restart every
        /// client has to create a session again.
        /// </summary>
        public override void Stop()
        {
            keepalive.Stop();
            keepalive.CleanupSessions();
            base.Stop();
        }

        public override void Suspend()
        {
            base.Suspend();
        }

        public override void Resume()
        {
            base.Resume();
        }

        /// <summary>
        /// Starts the remote client through ServiceClient and logs its error text, or "no error
        /// message" when that text is empty. Called before most commands, and by KeepAliveMgr's
        /// timer when a session is still alive.
        /// </summary>
        public bool StartClient()
        {
            bool isOk = false;
            string err = string.Empty;
            isOk = ServiceClient.Instance.StartLeafClient(out err);
            WriteInfoToLog(string.Format("Starting DalvaViaRemote message - {0}", StringUtils.IsEmpty(err) ? "no error message" : err));
            return isOk;
        }

        public void StopClient()
        {
            ServiceClient.Instance.StopLeafClient();
        }

        /// <summary>
        /// Used by logout.js and by KeepAliveMgr when no session survives a timer check.
        /// </summary>
        public void LogoutClient()
        {
            ServiceClient.Instance.LogOutAsync();
        }

    }
}
