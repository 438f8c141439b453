/*
 * Handles a logged-in request to retire a bedstand and replies with a JSON list of named entries.
 * For action "post", the form field bedstandRetire is deserialized and checked by tryValidate.
 * tryPost then stamps it and passes it to BedstandManager.RetireBedstand, and the model is echoed
 * back. After that, the changes since sync_token are added through ChangesetManager.tryFetch.
 * Validation messages and error text are gathered in listErrors and sent as an "errors" entry with
 * status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class BedstandRetires : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            CheckSession = true;
            // CheckSession is set before base.ProcessRequest so the flag is already in place when
            // the base call runs.
            base.ProcessRequest(context);
            string retJson = "";
            IList<string[]> listReturn = new List<string[]>();
            IList<string[]> listErrors = new List<string[]>();
            string errMsg = "";

            try
            {
                string action = Requests.GetStringQueryString("action");
                string syncToken = Requests.GetStringQueryString("sync_token");
                // A missing sync_token skips both the post and the fetch, so the reply holds only
                // the error entry.
                if (syncToken.Length == 0)
                {
                    errMsg = "sync_token不能为空";
                }
                else
                {
                    if (action == "post")
                    {
                        string strBedstandRetire = Requests.GetStringForm("bedstandRetire");
                        Model.BedstandRetire model = JSONHelper.Deserialize<Model.BedstandRetire>(strBedstandRetire);
                        if (tryValidate(model, ref listErrors))
                        {
                            tryPost(ref model, out errMsg);
                            listReturn.Add(new string[] { "bedstandRetire", Utility.JSONHelper.Serialize(model), "1", "1" });
                        }
                    }

                    // The fetch runs only when no error text was set. Validation failures go to
                    // listErrors instead, so they do not block it.
                    if (errMsg.Length == 0)
                    {
                        ChangesetManager.tryFetch(syncToken, ref listReturn);
                    }
                }
            }
            catch (Exception e)
            {

                errMsg = e.Message;
            }
            if (errMsg.Length > 0)
            {
                listErrors.Add(new string[] { "ServerSideError", errMsg });
            }
            if (listErrors.Count > 0)
            {
                listReturn.Add(new string[] { "errors", Utility.Json.Parse(listErrors), "1", "1" });
                // The errors entry is appended after any data entries already in listReturn, and
                // the status becomes 422.
                context.Response.StatusCode = 422;
            }
            retJson = Utility.Json.Parse(listReturn);
            context.Response.Write(retJson);
            context.Response.End();
        }

        public override bool IsReusable
        {
            get
            {
                return false;
            }
        }

        private bool tryValidate(Model.BedstandRetire model, ref IList<string[]> listErrors)
        {
            bool result = true;
            // Bedstand must be a positive id, so both null and 0 fail.
            if (model.Bedstand == null || model.Bedstand <= 0)
            {
                listErrors.Add(new string[] { "ServerSideError", "车辆编号不能为空" });
                result = false;
            }
            return result;

        }

        private bool tryPost(ref Model.BedstandRetire model, out string errMsg)
        {
            errMsg = "";
            bool result = false;

            // The creator and creation time come from the session and the server clock, overriding
            // anything the client sent.
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;

            if (BedstandManager.RetireBedstand(ref model, ref errMsg))
            {
                result = true;
            }

            return result;
        }
    }
}
