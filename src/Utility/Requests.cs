/*
 * Reads query-string and form values of the current HttpContext request, turning a missing value
 * into an empty string, 0 or false.
 */
using System.Web;

namespace Utility
{
    /// <summary>
    /// 读取请求参数
    /// </summary>
    public static class Requests
    {
        public static string GetStringQueryString(string name)
        {
            return HttpContext.Current.Request.QueryString[name] ?? "";
        }

        public static string GetStringForm(string name)
        {
            return HttpContext.Current.Request.Form[name] ?? "";
        }

        public static int GetIntQueryString(string name)
        {
            int value;
            // Missing or non-numeric input gives 0, which cannot be told apart from a real 0.
            return int.TryParse(GetStringQueryString(name), out value) ? value : 0;
        }

        public static bool GetBoolQueryString(string name)
        {
            bool value;
            // bool.TryParse accepts only true or false in any letter case, so "1" reads as false.
            return bool.TryParse(GetStringQueryString(name), out value) && value;
        }
    }
}
