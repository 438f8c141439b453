/*
 * Base ASP.NET handler for JSON endpoints. ProcessRequest sets a UTF-8 JSON response and then
 * checks the login and power flags in order. On the first failed check it writes an error body
 * with status 401 or 403 and ends the response. The flags are read when ProcessRequest runs, so
 * they must be set before it, and session access comes from IRequiresSessionState.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.SessionState;
using BLL;
using Utility;

namespace Handler
{
    /// <summary>
    /// 所有处理程序的基类：设置 JSON 输出，并按标志检查登录与权限
    /// </summary>
    public class AjaxHttpHandler : IHttpHandler, IRequiresSessionState
    {
        public bool CheckSession { get; set; }

        public bool CheckAdmin { get; set; }

        public bool CheckCarOwners { get; set; }

        public virtual void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;

            // GetLoginId gives 0 when no one is logged in. The checks are chained, so an anonymous
            // caller with CheckAdmin also set gets 401, not 403.
            if (CheckSession && SessionManager.GetLoginId() <= 0)
            {
                Deny(context, 401, "请先登录");
            }
            else if (CheckAdmin && !SessionManager.HasPower("admin"))
            {
                Deny(context, 403, "没有管理员权限");
            }
            else if (CheckCarOwners && !SessionManager.HasPower("car_owner"))
            {
                Deny(context, 403, "没有车辆管理权限");
            }
        }

        public virtual bool IsReusable
        {
            get { return false; }
        }

        private void Deny(HttpContext context, int statusCode, string message)
        {
            IList<string[]> errors = new List<string[]>();
            errors.Add(new string[] { "ServerSideError", message });
            IList<string[]> result = new List<string[]>();
            result.Add(new string[] { "errors", Json.Parse(errors), "1", "1" });

            context.Response.StatusCode = statusCode;
            context.Response.Write(Json.Parse(result));
            context.Response.End();
        }
    }
}
