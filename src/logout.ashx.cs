/*
 * Ends the session through SessionManager.Logout and replies with a single "isSuccess" row set to
 * "true"; it does no error handling of its own.
 */
using System.Collections.Generic;
using System.Web;
using Utility;
using BLL;

namespace Handler
{
    /// <summary>
    /// Logout 的摘要说明
    /// </summary>
    public class Logout : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            base.ProcessRequest(context);

            IList<string[]> listOut = new List<string[]>();
            string json = "";
            SessionManager.Logout();
            listOut.Add(new string[] { "isSuccess", "true", "1", "1" });
            json = Json.Parse(listOut);
            context.Response.Write(json);
            context.Response.End();
        }

        public override bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
