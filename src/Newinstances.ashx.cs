/*
 * Starts a new instance of a flow for a car or a bedstand and replies with a JSON list of entries.
 * For action "post", the form field newinstance is deserialized and validated by tryValidate.
 * tryPost then stamps it with the session user and time and stores it through
 * InstanceManager.AddInstance, and the model is echoed back. The changes since sync_token are
 * added by ChangesetManager.tryFetch when no error text was set. Any errors are returned as an
 * errors entry with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class Newinstances : AjaxHttpHandler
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
                        string strNewinstance = Requests.GetStringForm("newinstance");
                        Model.Newinstance model = JSONHelper.Deserialize<Model.Newinstance>(strNewinstance);
                        if (tryValidate(model, ref listErrors))
                        {
                            tryPost(ref model, out errMsg);
                            // The model is serialized after tryPost, so the Creater and
                            // CreatedDate it sets appear in the reply.
                            listReturn.Add(new string[] { "newinstance", Utility.JSONHelper.Serialize(model), "1", "1" });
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

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public override bool IsReusable
        {
            get
            {
                return false;
            }
        }

        private bool tryValidate(Model.Newinstance model, ref IList<string[]> listErrors)
        {
            bool result = true;
            // Flow and Flowversion must both be positive ids.
            if (!(model.Flow != null && model.Flow > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "流程不能为空" });
                result = false;
            }
            if (!(model.Flowversion != null && model.Flowversion > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "流程版本不能为空" });
                result = false;
            }
            // A car id is required only for non-bedstand instances. IsBedstand true passes even
            // with Car null, while IsBedstand false or null needs Car above 0.
            if (!(model.IsBedstand == true || (model.Car != null && model.Car > 0)))
            {
                listErrors.Add(new string[] { "ServerSideError", "车辆不能为空" });
                result = false;
            }
            if (model.Description.Length > 200)
            {
                listErrors.Add(new string[] { "Description", "长度不能超过200字符" });
                result = false;
            }
            if (!(model.NextStep != null && model.NextStep != ""))
            {
                listErrors.Add(new string[] { "ServerSideError", "下一步骤不能为空" });
                result = false;
            }
            // Unlike a send from the inbox, a new instance always needs a receiving organization,
            // with no exception for an end step.
            if (!(model.NextOrganization != null && model.NextOrganization > 0))
            {
                listErrors.Add(new string[] { "ServerSideError", "接收组织不能为空" });
                result = false;
            }

            return result;

        }

        private bool tryPost(ref Model.Newinstance model, out string errMsg)
        {
            errMsg = "";
            bool result = false;

            // The creator and creation time are set on the server before AddInstance stores the
            // instance.
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;

            if (InstanceManager.AddInstance(ref model, ref errMsg))
            {
                result = true;
            }

            return result;
        }
    }
}
