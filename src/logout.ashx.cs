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

            IList<string[]> le = new List<string[]>();
            string str = "";
            SessionManager.Logout();
            le.Add(new string[] { "isSuccess", "true", "1", "1" });
            str = Json.Parse(le);
            context.Response.Write(str);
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
