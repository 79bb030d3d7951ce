/*
 * Static helpers that build the strings the HTTP commands send: booleans as text, a meta fragment
 * of code and description, a version object and MIME types.
 */
using System.Web;
using System.Web.Script.Serialization;
namespace RallaLix.HttpService.Utils
{
    public class LeafServiceUtils
    {
        public static string Convert(bool value)
        {
            return value ? "true" : "false";
        }

        public static bool IsSucceed(string result)
        {
            return result == Convert(true);
        }

        public static string GetMeta(int code)
        {
            return string.Format("code: {0}, desc: {1}", code, new JavaScriptSerializer().Serialize(GetErrorDesc(code)));
        }

        /// <summary>
        /// 456 gets its own text; other codes take the standard HTTP reason, so GetMeta(200) gives
        /// code: 200, desc: "OK".
        /// </summary>
        public static string GetErrorDesc(int code)
        {
            return code == 456 ? "Login Failed" : HttpWorkerRequest.GetStatusDescription(code);
        }

        public static string GetVersion(string version)
        {
            return new JavaScriptSerializer().Serialize(new { version = version });
        }

        public static string GetMimeType(string extension)
        {
            // The extension must include its dot: ".html" makes "file.html", which maps to
            // text/html.
            return MimeMapping.GetMimeMapping("file" + extension);
        }
    }
}
