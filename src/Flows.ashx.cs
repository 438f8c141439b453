/*
 * Handles updates to a flow definition and replies with a JSON list of entries. For action "put"
 * with a positive id, the form field flow is deserialized and given the id from the query string.
 * It is validated by tryValidate, saved through FlowManager.ModifyFlowById in tryPut, and echoed
 * back. Any request with a sync_token then gets the changes since that token from
 * ChangesetManager.tryFetch. Errors are returned as an errors entry with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class Flows : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            CheckSession = true;
            // Unlike the other handlers in this group, this one also sets CheckAdmin alongside
            // CheckSession before the base call.
            CheckAdmin = true;
            base.ProcessRequest(context);
            string retJson = "";
            IList<string[]> listReturn = new List<string[]>();
            IList<string[]> listErrors = new List<string[]>();
            string errMsg = "";

            try
            {
                string action = Requests.GetStringQueryString("action");
                int id = Requests.GetIntQueryString("id");
                string syncToken = Requests.GetStringQueryString("sync_token");
                if (syncToken.Length == 0)
                {
                    errMsg = "sync_token不能为空";
                }
                else
                {
                    if (action == "put")
                    {
                        // A put without a positive id does nothing, and only the changeset fetch
                        // runs.
                        if (id > 0)
                        {
                            string strFlow = Requests.GetStringForm("flow");
                            Model.Flow model = JSONHelper.Deserialize<Model.Flow>(strFlow);
                            // The id from the query string replaces any id inside the posted JSON.
                            model.Id = id;
                            if (tryValidate(model, ref listErrors))
                            {
                                tryPut(ref model, out errMsg);
                                listReturn.Add(new string[] { "flow", Utility.JSONHelper.Serialize(model), "1", "1" });
                            }
                        }
                    }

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

        private bool tryValidate(Model.Flow model, ref IList<string[]> listErrors)
        {
            bool result = true;
            // Name, Description and HelpText are read with no null checks. A null value throws,
            // and the outer catch turns the message into a ServerSideError.
            if (model.Name.Length == 0)
            {
                listErrors.Add(new string[] { "Name", "不能为空" });
                result = false;
            }
            // Name must be 1 to 20 characters, and Description and HelpText at most 200. Every
            // failing field adds its own message rather than stopping at the first one.
            if (model.Name.Length > 20)
            {
                listErrors.Add(new string[] { "Name", "长度不能超过20字符" });
                result = false;
            }
            if (model.Description.Length > 200)
            {
                listErrors.Add(new string[] { "Description", "长度不能超过200字符" });
                result = false;
            }
            if (model.HelpText.Length > 200)
            {
                listErrors.Add(new string[] { "HelpText", "长度不能超过200字符" });
                result = false;
            }

            // The duplicate-name check runs only after every field check has passed, so input that
            // was already rejected never reaches FlowManager.CheckRepeat.
            if (result && FlowManager.CheckRepeat(model))
            {
                listErrors.Add(new string[] { "Name", "不能重复" });
                result = false;
            }
            return result;

        }

        private bool tryPut(ref Model.Flow model, out string errMsg)
        {
            errMsg = "";
            bool result = false;

            // The modifier and modified time are set on the server just before ModifyFlowById
            // saves the flow.
            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;

            if (FlowManager.ModifyFlowById(ref model, ref errMsg))
            {
                result = true;
            }

            return result;
        }
    }
}
