/*
 * Sends an instance on to its next step from the user's inbox and replies with a JSON list of
 * entries. For action "post", the form field inboxInstance is deserialized and checked by
 * tryValidate against the session user and the chosen next step. tryPost then stamps it and passes
 * it to InstanceManager.SendInstance, and the model is echoed back. Afterwards, the changes since
 * sync_token are fetched with ChangesetManager.tryFetch unless error text was set. Errors become
 * an errors entry with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class InboxInstances : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            CheckSession = true;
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
                    if (action == "post")
                    {
                        string strInboxInstance = Requests.GetStringForm("inboxInstance");
                        InboxInstance model = JSONHelper.Deserialize<InboxInstance>(strInboxInstance);
                        if (tryValidate(model, ref listErrors))
                        {
                            tryPost(ref model, out errMsg);
                            listReturn.Add(new string[] { "inboxInstance", Utility.JSONHelper.Serialize(model), "1", "1" });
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

        private bool tryValidate(Model.InboxInstance model, ref IList<string[]> listErrors)
        {
            bool result = true;
            // Every check runs and adds its own message, so the client sees all missing fields at
            // once. Instance, Trace and CurrentHandler must each be a positive id.
            if (!(model.Instance != null && model.Instance > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "工作单不能为空" });
                result = false;
            }
            if (model.Description.Length > 200)
            {
                listErrors.Add(new string[] { "Description", "长度不能超过200字符" });
                result = false;
            }
            if (!(model.Trace != null && model.Trace > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "流程履历不能为空" });
                result = false;
            }
            // OutboxUsers must hold at least one element, and CurrentInfo and NextStep must be
            // non-empty strings.
            if (!(model.OutboxUsers != null && model.OutboxUsers.Length > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "发件人不能为空" });
                result = false;
            }
            if (!(model.CurrentInfo != null && model.CurrentInfo != ""))
            {
                listErrors.Add(new string[] { "ServerSideError", "处理内容不能为空" });
                result = false;
            }
            if (!(model.CurrentHandler != null && model.CurrentHandler > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "处理人不能为空" });
                result = false;
            }
            // When the handler is locked, CurrentHandler must equal the logged-in user. For
            // example, login id 7 with CurrentHandler 9 fails, and so does a null CurrentHandler.
            if (model.CurrentIsHandlerLocked && !(model.CurrentHandler == SessionManager.GetLoginId() && model.CurrentHandler != null))
            {
                listErrors.Add(new string[] { "ServerSideError", "处理人被锁定为当前登录用户，不能选择其他用户作为处理人" });
                result = false;
            }
            // A positive CurrentUser fixes who must handle the step: CurrentUser 5 requires
            // CurrentHandler 5. Otherwise this check is skipped.
            if (model.CurrentUser > 0 && model.CurrentUser != model.CurrentHandler)
            {
                listErrors.Add(new string[] { "ServerSideError", "处理人不等于预定用户或当前步骤指定用户" });
                result = false;
            }

            if (!(model.NextStep != null && model.NextStep != ""))
            {
                listErrors.Add(new string[] { "ServerSideError", "下一步骤不能为空" });
                result = false;
            }

            // A receiving organization is required unless NextStepType is "end".
            if (model.NextStepType != "end" && !(model.NextOrganization != null && model.NextOrganization > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "接收组织不能为空" });
                result = false;
            }

            return result;

        }

        private bool tryPost(ref Model.InboxInstance model, out string errMsg)
        {
            errMsg = "";
            bool result = false;

            // The creator and creation time come from the session and the server clock before
            // SendInstance is called.
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;

            if (InstanceManager.SendInstance(ref model, ref errMsg))
            {
                result = true;
            }

            return result;
        }
    }
}
