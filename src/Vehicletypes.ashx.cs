/*
 * Creates, changes and deletes vehicle types and replies with the changes since the client's
 * sync_token. Session and admin checks are both switched on before the base handler runs. A post
 * or put reads the vehicleType form field as JSON, checks it with tryValidate and saves it through
 * tryPost or tryPut. A delete removes one id through tryDelete. Validation or manager errors end
 * up in an "errors" entry with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using BLL;

namespace Handler
{
    /// <summary>
    /// Vehicletype 的摘要说明
    /// </summary>
    public class Vehicletypes : AjaxHttpHandler
    {

        public override void ProcessRequest(HttpContext context)
        {

            CheckSession = true;
            CheckAdmin = true;
            base.ProcessRequest(context);
            string jsonText = "";

            IList<string[]> changeset = new List<string[]>();
            IList<string[]> listErrors = new List<string[]>();

            string strErrMsg = "";
            try
            {
                string action = Utility.Requests.GetStringQueryString("action");
                int id = Utility.Requests.GetIntQueryString("id");
                string strChangeToken = Utility.Requests.GetStringQueryString("sync_token");

                // Without a token no action runs and no changes are fetched.
                if (strChangeToken.Length <= 0)
                {
                    strErrMsg = "sync_token不能为空";
                }
                else
                {
                    if (action == "post")
                    {

                        string strModel = Utility.Requests.GetStringForm("vehicleType");
                        Model.Vehicletype model = Utility.JSONHelper.Deserialize<Model.Vehicletype>(strModel);
                        if(tryValidate(model,ref listErrors))
                        {
                            tryPost(ref model,out strErrMsg);
                            changeset.Add(new string[4]{"vehicletype", Utility.JSONHelper.Serialize(model),"1", "1"});
                        }

                    }
                    else
                    {
                        if (action == "put")
                        {
                            // A missing or zero id skips the update, yet the changes since the
                            // token are still fetched.
                            if (id > 0)
                            {

                                string strModel = Utility.Requests.GetStringForm("vehicleType");
                                Model.Vehicletype model = Utility.JSONHelper.Deserialize<Model.Vehicletype>(strModel);
                                // The URL id overrides any Id in the posted JSON, so the row
                                // changed is the one named in the query string.
                                model.Id = id;
                                if (tryValidate(model, ref listErrors))
                                {
                                    tryPut(ref model, out strErrMsg);
                                    changeset.Add(new string[4] { "vehicleType", Utility.JSONHelper.Serialize(model), "1", "1" });
                                }
                            }
                        }
                        else
                        {
                            if (action == "delete")
                            {
                                // One id is passed as text because DeleteVehicletypeByIds takes
                                // its ids as a string.
                                if (id > 0)
                                {
                                    tryDelete(id.ToString(),out strErrMsg);
                                }
                            }
                        }

                    }

                    // Only a token or manager error message suppresses the fetch; validation
                    // failures go to listErrors and do not.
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
        /// Name must be 1–20 characters and Description at most 200, with every failure listed.
        /// VehicletypeManager.CheckRepeat runs only when these pass, so a valid name already in use
        /// returns a single "Name" error.
        /// </summary>
        private bool tryValidate(Model.Vehicletype model,ref IList<string[]> listErrors)
        {
            bool flag = true;

            if (model.Name.Length == 0)
            {
                listErrors.Add(new string[2] { "Name", "不能为空" });
                flag = false;
            }
            if (model.Name.Length > 20)
            {
                listErrors.Add(new string[2] { "Name", "长度不能超过20字符" });
                flag = false;
            }
            if (model.Description.Length > 200)
            {
                listErrors.Add(new string[2] { "Description", "长度不能超过200字符" });
                flag = false;
            }
            if (flag && VehicletypeManager.CheckRepeat(model))
            {
                listErrors.Add(new string[2] { "Name", "不能重复" });
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// A new type gets the current login as both creator and modifier, with times from two
        /// separate DateTime.Now reads.
        /// </summary>
        private bool tryPost(ref Model.Vehicletype model,out string errMsg)
        {
            errMsg = "";
            bool ret = false;

            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;

            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;

            if(VehicletypeManager.AddVehicletype(ref model,ref errMsg))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Only the modifier fields are stamped; the model goes by ref, so the echoed JSON shows
        /// whatever ModifyVehicletypeById left in it.
        /// </summary>
        private bool tryPut(ref Model.Vehicletype model,out string errMsg)
        {
            errMsg = "";
            bool ret = false;

            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;

            if (VehicletypeManager.ModifyVehicletypeById(ref model, ref errMsg))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// An empty string skips the manager call and returns false with no message.
        /// </summary>
        private bool tryDelete(string ids,out string errMsg)
        {
            errMsg = "";
            bool ret = false;

            if (ids != string.Empty)
            {
                if (VehicletypeManager.DeleteVehicletypeByIds(ids, ref errMsg))
                {
                    ret = true;
                }
            }

            return ret;
        }



    }
}
