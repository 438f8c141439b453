/*
 * Serves car records over AJAX. "get" actions read lists of cars, while "post", "put" and "delete"
 * change one car and then return the changes since the client's sync_token. Reads only keep the
 * session check, because CheckCarOwners is turned off for "get" before the base handler runs.
 * Write actions validate the posted JSON with tryValidate, then go through tryPost, tryPut or
 * tryDelete to CarManager, which may set an error message. Every reply is a JSON list of string
 * arrays; any validation or server error adds an "errors" entry and status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using BLL;

namespace Handler
{
    /// <summary>
    /// Car 的摘要说明
    /// </summary>
    public class Cars : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            // The action is read before base.ProcessRequest because it decides whether the owner
            // check is on while the base handler runs.
            CheckSession = true;
            CheckCarOwners = true;
            string action = Utility.Requests.GetStringQueryString("action");
            if (action == "get")
            {
                CheckCarOwners = false;
            }
            base.ProcessRequest(context);
            string jsonText = "";

            IList<string[]> changeset = new List<string[]>();
            IList<string[]> listErrors = new List<string[]>();

            string strErrMsg = "";
            try
            {
                int id = Utility.Requests.GetIntQueryString("id");
                // The get branch needs no sync_token and never calls ChangesetManager.tryFetch. An
                // unknown type adds nothing, so the reply is an empty list.
                if (action == "get")
                {
                    string getType = Utility.Requests.GetStringQueryString("type");
                    switch (getType)
                    {
                        case "top_retired":
                            {
                                int count = Utility.Requests.GetIntQueryString("count");

                                string searchKey = Utility.Requests.GetStringQueryString("search_key");

                                // No modified date is passed here. If the manager returns null,
                                // changeset stays empty and strErrMsg carries the reason into the
                                // errors entry.
                                IList<Model.Car> cars = CarManager.GetRetiredCars(count, searchKey, null, ref strErrMsg);
                                if (cars != null)
                                {
                                    changeset.Add(new string[4] { "cars", Utility.JSONHelper.Serialize<Model.Car>(cars), "1", "1" });
                                }


                            }
                            break;
                        case "more_retired":
                            {
                                int count = Utility.Requests.GetIntQueryString("count");

                                string searchKey = Utility.Requests.GetStringQueryString("search_key");

                                string strModifiedDate = Utility.Requests.GetStringQueryString("modified_date");
                                DateTime? modifiedDate = null;
                                // An absent or empty modified_date leaves the filter null, which
                                // makes this case the same call as top_retired.
                                if (strModifiedDate != null && strModifiedDate.Length > 0)
                                {
                                    // The value is parsed as a JSON date string, the same form the
                                    // serializer writes.
                                    modifiedDate = Utility.JSONHelper.Deserialize<DateTime>(strModifiedDate);
                                }

                                IList<Model.Car> cars = CarManager.GetRetiredCars(count, searchKey, modifiedDate, ref strErrMsg);
                                if (cars != null)
                                {
                                    changeset.Add(new string[4] { "cars", Utility.JSONHelper.Serialize<Model.Car>(cars), "1", "1" });
                                }

                            }
                            break;
                        case "fetch_by_ids":
                            {
                                string ids = Utility.Requests.GetStringQueryString("ids");

                                // ids is handed to CarManager as the raw query value, with no
                                // parsing in this handler.
                                IList<Model.Car> cars = CarManager.GetCarsByIds(ids, ref strErrMsg);
                                if (cars != null)
                                {
                                    changeset.Add(new string[4] { "cars", Utility.JSONHelper.Serialize<Model.Car>(cars), "1", "1" });
                                }
                            }
                            break;
                    }

                }
                else
                {
                    string strChangeToken = Utility.Requests.GetStringQueryString("sync_token");

                    // For write actions a missing sync_token blocks the action and the fetch, and
                    // becomes a 422 error.
                    if (strChangeToken.Length <= 0)
                    {
                        strErrMsg = "sync_token不能为空";
                    }
                    else
                    {
                        if (action == "post")
                        {
                            string strModel = Utility.Requests.GetStringForm("car");
                            Model.Car model = Utility.JSONHelper.Deserialize<Model.Car>(strModel);
                            if (tryValidate(model, ref listErrors))
                            {
                                tryPost(ref model, out strErrMsg);
                                changeset.Add(new string[4] { "car", Utility.JSONHelper.Serialize<Model.Car>(model), "1", "1" });
                            }
                        }
                        else
                        {
                            if (action == "put")
                            {
                                // put and delete need id > 0. With id missing or zero they do
                                // nothing, yet the changes since the token are still fetched.
                                if (id > 0)
                                {
                                    string strModel = Utility.Requests.GetStringForm("car");
                                    Model.Car model = Utility.JSONHelper.Deserialize<Model.Car>(strModel);
                                    // The id from the query string overrides any Id in the posted
                                    // JSON, so the row changed is the one named in the URL.
                                    model.Id = id;
                                    if (tryValidate(model, ref listErrors))
                                    {
                                        tryPut(ref model, out strErrMsg);
                                        changeset.Add(new string[4] { "car", Utility.JSONHelper.Serialize<Model.Car>(model), "1", "1" });
                                    }
                                }
                            }
                            else
                            {
                                if (action == "delete")
                                {
                                    if (id > 0)
                                    {
                                        // One id is turned into text because DeleteCarByIds takes
                                        // its ids as a string.
                                        tryDelete(id.ToString(), out strErrMsg);
                                    }
                                }
                            }
                        }

                        // Only a token or manager error message suppresses the fetch. Validation
                        // failures sit in listErrors and do not.
                        if (strErrMsg.Length == 0)
                        {
                            ChangesetManager.tryFetch(strChangeToken, ref changeset);
                        }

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
                changeset.Add(new string[4] { "errors", Utility.Json.Parse(listErrors), "1", "1" });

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
        /// Collects every field error rather than stopping at the first. Number must be 1–20
        /// characters; Owner, Testtype and Vehicletype must be positive; Status may have at most 10
        /// characters and Description at most 200. Example: Number "" with Owner 0 gives two
        /// entries and returns false.
        /// </summary>
        private bool tryValidate(Model.Car model, ref IList<string[]> listErrors)
        {
            bool flag = true;

            if (model.Number.Length == 0)
            {
                listErrors.Add(new string[2] { "Number", "不能为空" });
                flag = false;
            }
            if (model.Number.Length > 20)
            {
                listErrors.Add(new string[2] { "Number", "长度不能超过20字符" });
                flag = false;
            }

            if (model.Owner <= 0)
            {
                listErrors.Add(new string[2] { "Owner", "不能为空" });
                flag = false;
            }

            if (model.Testtype <= 0)
            {
                listErrors.Add(new string[2] { "Testtype", "不能为空" });
                flag = false;
            }

            if (model.Vehicletype <= 0)
            {
                listErrors.Add(new string[2] { "Vehicletype", "不能为空" });
                flag = false;
            }

            if (model.Status.Length > 10)
            {
                listErrors.Add(new string[2] { "Status", "长度不能超过10字符" });
                flag = false;
            }
            if (model.Description.Length > 200)
            {
                listErrors.Add(new string[2] { "Description", "长度不能超过200字符" });
                flag = false;
            }
            // The duplicate check runs only when all field checks passed, so a duplicate number is
            // reported on its own and an invalid record never reaches CarManager.CheckRepeat.
            if (flag && CarManager.CheckRepeat(model))
            {
                listErrors.Add(new string[2] { "Number", "不能重复" });
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// A new car gets the current login as both creator and modifier, with times from two
        /// separate DateTime.Now reads.
        /// </summary>
        private bool tryPost(ref Model.Car model, out string errMsg)
        {
            errMsg = "";
            bool ret = false;

            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;

            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;
            if (CarManager.AddCar(ref model, ref errMsg))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Only the modifier stamps are set here; the creator fields are left as the posted JSON
        /// gave them.
        /// </summary>
        private bool tryPut(ref Model.Car model, out string errMsg)
        {
            errMsg = "";
            bool ret = false;

            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;

            if (CarManager.ModifyCarById(ref model, ref errMsg))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// An empty ids string skips the manager call and returns false with errMsg still empty.
        /// </summary>
        private bool tryDelete(string ids, out string errMsg)
        {
            errMsg = "";
            bool ret = false;

            if (ids != string.Empty)
            {
                if (CarManager.DeleteCarByIds(ids, ref errMsg))
                {
                    ret = true;
                }
            }

            return ret;
        }

    }
}
