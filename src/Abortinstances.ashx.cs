/*
 * Handles a request to abort a work-order instance and answers with a JSON list of changeset
 * entries. A "post" action reads the abortinstance form field as JSON and checks it with
 * tryValidate. tryPost then stamps the creator and time and hands the model to
 * InstanceManager.AbortInstance, and the model is echoed back. When sync_token is present and no
 * error message was set, ChangesetManager.tryFetch appends to the same list. Validation errors and
 * any server error message are gathered into one "errors" entry, and the status is set to 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using BLL;

namespace Handler
{
    /// <summary>
    /// Abortinstances 的摘要说明
    /// </summary>
    public class Abortinstances : AjaxHttpHandler
    {

        public override void ProcessRequest(HttpContext context)
        {   
            // Set before base.ProcessRequest, so any check the base handler makes during that call
            // sees it.
            CheckSession = true;
            base.ProcessRequest(context);
            string jsonText = "";

            IList<string[]> changeset = new List<string[]>();
            IList<string[]> listErrors = new List<string[]>();

            string strErrMsg = "";
            try
            {
                string action = Utility.Requests.GetStringQueryString("action");
                string strChangeToken = Utility.Requests.GetStringQueryString("sync_token");

                // A missing sync_token stops all work: no action runs and no changes are fetched,
                // and the message later becomes a 422 error.
                if (strChangeToken.Length <= 0)
                {
                    strErrMsg = "sync_token不能为空";
                }
                else
                {
                    if (action == "post")
                    {

                        string strModel = Utility.Requests.GetStringForm("abortinstance");
                        Model.Abortinstance model = Utility.JSONHelper.Deserialize<Model.Abortinstance>(strModel);
                        if(tryValidate(model,ref listErrors))
                        {
                            tryPost(ref model,out strErrMsg);
                            // The model is echoed whether or not AbortInstance reported an error;
                            // a reported error stays in strErrMsg and is added to the reply below.
                            changeset.Add(new string[4]{"abortinstance", Utility.JSONHelper.Serialize(model),"1", "1"});
                        }

                    }

                    // Only an error message suppresses the fetch. Validation failures go to
                    // listErrors, not strErrMsg, so they still fetch changes.
                    if (strErrMsg.Length == 0)
                    {
                        ChangesetManager.tryFetch(strChangeToken, ref changeset);
                    }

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

            // Validation errors and the server message share one list, so a missing Instance plus
            // a failed abort yields two pairs under "errors".
            if (listErrors.Count > 0)
            {
                changeset.Add(new string[4]{"errors", Utility.Json.Parse(listErrors), "1", "1"});

                context.Response.StatusCode = 422;
            }

            jsonText = Utility.Json.Parse(changeset);            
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

        /// <summary>
        /// Runs all three checks without stopping at the first failure, so every problem is
        /// reported at once, and returns false if any failed. Instance must be positive, AbortStep
        /// non-empty and OutboxUsers non-empty.
        /// </summary>
        private bool tryValidate(Model.Abortinstance model,ref IList<string[]> listErrors)
        {
            bool flag = true;

            if (model.Instance == null || model.Instance <= 0)
            {
                listErrors.Add(new string[2] { "ServerSideError", "工作单编号不能为空" });
                flag = false;
            }
            if (model.AbortStep == null || model.AbortStep == "")
            {
                listErrors.Add(new string[2] { "ServerSideError", "结束步骤不能为空" });
                flag = false;
            }
            if (model.OutboxUsers == null || model.OutboxUsers.Length == 0)
            {
                listErrors.Add(new string[2] { "ServerSideError", "发件人不能为空" });
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Fills Creater from the session login and CreatedDate with local time. It then lets
        /// InstanceManager.AbortInstance fill errMsg. The model goes by ref, so whatever the
        /// manager sets is seen by the caller, which serializes it afterwards.
        /// </summary>
        private bool tryPost(ref Model.Abortinstance model,out string errMsg)
        {
            errMsg = "";
            bool ret = false;
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;
            if (InstanceManager.AbortInstance(ref model,ref errMsg))
            {
                ret = true;
            }
            return ret;
        }
    }
}
