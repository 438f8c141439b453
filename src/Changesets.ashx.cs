/*
 * Returns everything changed since the client's sync_token as one "changeset" entry. The token is
 * parsed as a JSON date. A new Changeset is seeded with the login id and the current time, then
 * ChangesetManager.GetChangeset fills it. Unlike the other handlers, no session flag is set before
 * the base call. On any error the list is cleared, so only the "errors" entry is sent.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using BLL;

namespace Handler
{
    /// <summary>
    /// Changeset 的摘要说明
    /// </summary>
    public class Changesets : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            base.ProcessRequest(context);
            string jsonText = "";

            IList<string[]> changeset = new List<string[]>();
            IList<string[]> listErrors = new List<string[]>();

            string strErrMsg = "";
            try
            {
                string strChangeToken = Utility.Requests.GetStringQueryString("sync_token");

                DateTime syncToken = Utility.JSONHelper.Deserialize<DateTime>(strChangeToken);
                Model.Changeset retChangeset = new Model.Changeset();
                retChangeset.User = BLL.SessionManager.GetLoginId();
                // The returned token is the server time taken before GetChangeset runs, not the
                // token the client sent.
                retChangeset.SyncToken = DateTime.Now;

                if (ChangesetManager.GetChangeset(syncToken, ref retChangeset, ref strErrMsg))
                {
                    changeset.Add(new string[4] { "changeset", Utility.JSONHelper.Serialize<Model.Changeset>(retChangeset), "1", "1" });
                }

            }
            catch (Exception exp)
            {
                strErrMsg = exp.Message;
            }

            if (strErrMsg.Length > 0)
            {
                listErrors.Add(new string[2] { "ServerSideError", strErrMsg });
            }
            if (listErrors.Count > 0)
            {
                // Clearing drops any partly built entry, so the client never receives change data
                // together with an error.
                changeset.Clear();
                changeset.Add(new string[4] { "errors", Utility.Json.Parse(listErrors), "1", "1" });

                context.Response.StatusCode = 422;
            }

            jsonText = Utility.Json.Parse(changeset);
            // The JSON is sent with a text/plain content type.
            context.Response.ContentType = "text/plain";
            context.Response.Write(jsonText);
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
