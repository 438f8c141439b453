/*
 * Reports whether the current session is logged in. When SessionManager.GetLoginId returns a
 * positive id, the response holds isLogined=true and the userId. Otherwise it holds an empty list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class Session : AjaxHttpHandler
    {

        public override void ProcessRequest(HttpContext context)
        {
            // Neither CheckSession nor CheckAdmin is assigned here, so the base call runs with
            // their default values.
            base.ProcessRequest(context);

            IList<string[]> arrayResults = new List<string[]>();
            string responseString = "";

            try
            {
                int loginId = SessionManager.GetLoginId();
                if (loginId > 0)
                {
                    arrayResults.Add(new string[] { "isLogined", "true", "1", "1" });
                    arrayResults.Add(new string[] { "userId", loginId.ToString(), "1", "1" });
                }
            }
            catch (System.Exception)
            {
                // A failure throws away partial results, so the client sees the same empty list as
                // for a logged-out session, with no error entry and no 422.
                arrayResults.Clear();
            }
            responseString = Json.Parse(arrayResults);
            
            context.Response.Write(responseString);
            context.Response.End();
        }

        public override bool IsReusable
        {
            get { return false; }
        }
    }
}
