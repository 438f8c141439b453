/*
 * Creates, updates and deletes Testtype records, then returns the changeset for the caller's sync
 * token. The action and id come from the query string and the record from the "testtype" form
 * field. tryValidate gates each write, and tryPost, tryPut and tryDelete stamp audit fields before
 * calling TesttypeManager. Field errors and server errors are merged into one "errors" entry with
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
    public class Testtypes : AjaxHttpHandler
    {

        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
			// Unlike the Bedstand handler, this one sets CheckAdmin to true before the base call.
			this.CheckAdmin = true;
            base.ProcessRequest(context);

            string responseString = "";
            IList<string[]> arrayResults = new List<string[]>();
            IList<string[]> arrayErrors = new List<string[]>();
            string serverSideError = "";

            try
            {
                string action = Requests.GetStringQueryString("action");
                int id = Requests.GetIntQueryString("id");

                string sToken = Requests.GetStringQueryString("sync_token");
                // An empty sync_token skips every action and the changeset fetch, leaving only
                // this message in the response.
                if (sToken.Length == 0)
                {
                    serverSideError = "sync_token不能为空";
                }
                else
                {
                    if (action == "post")
                    {
                        string jsonModel = Requests.GetStringForm("testtype");
                        Testtype model = JSONHelper.Deserialize<Testtype>(jsonModel);
                        // Field errors are written into arrayErrors; when any exist, nothing is
                        // saved or echoed.
                        if(tryValidate(model, ref arrayErrors))
                        {
                            // The echo comes after tryPost, so it carries whatever AddTesttype set
                            // through the ref parameter.
                            this.tryPost(ref model, out serverSideError);
                            arrayResults.Add(new string[] { "testtype", JSONHelper.Serialize<Testtype>(model), "1", "1" });
                        }
                    }
                    else if (action == "put")
                    {
                        if (id > 0)
                        {
                            string jsonModel = Requests.GetStringForm("testtype");
                            Testtype model = JSONHelper.Deserialize<Testtype>(jsonModel);
                            // The URL id overrides the Id in the JSON body. With id 0 or less, put
                            // and delete are skipped without an error.
                            model.Id = id;
                            if(tryValidate(model, ref arrayErrors))
                            {
								this.tryPut(ref model, out serverSideError);
								arrayResults.Add(new string[] { "testtype", JSONHelper.Serialize<Testtype>(model), "1", "1" });
							}
                        }
                    }
                    else if (action == "delete")
                    {
                        if (id > 0)
                        {
                            this.tryDelete(id.ToString(), out serverSideError);
                        }
                    }

                    // The fetch is skipped only when a server-side error exists; validation errors
                    // alone still let the changeset be returned.
                    if (serverSideError.Length == 0)
                    {
                        ChangesetManager.tryFetch(sToken, ref arrayResults);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception thrown in the try block becomes a ServerSideError entry holding
                // its message.
                serverSideError = ex.Message;
            }
            
            if (serverSideError.Length > 0)
            {
                arrayErrors.Add(new string[] { "ServerSideError", serverSideError });
            }

            if (arrayErrors.Count > 0)
            {
                arrayResults.Add(new string[] { "errors", Json.Parse(arrayErrors), "1", "1" });
				// Status 422 covers both validation and server failures; the client must read the
				// "errors" entry to tell them apart.
				context.Response.StatusCode = 422;
            }

            responseString = Json.Parse(arrayResults);

            context.Response.Write(responseString);
            context.Response.End();
        }

        public override bool IsReusable
        {
            get { return false; }
        }

        #region 数据验证Validate

        /// <summary>
        /// Same rules as for Bedstand but with no Tag check. Every field failure is collected.
        /// Example: a 30-character Name and an Organization of 0 give two errors, one under Name
        /// and one under Organization.
        /// </summary>
        private bool tryValidate(Model.Testtype model, ref IList<string[]> listErrors)
        {
            bool isValid = true;

            if (!(model.Name.Length != 0)){
				listErrors.Add(new string[] { "Name", "不能为空" });
				isValid = false;
			}
			if (!(model.Name.Length <= 20)){
				listErrors.Add(new string[] { "Name", "长度不能超过20字符" });
				isValid = false;
			}
			if (!(model.Nickname.Length <= 50)){
				listErrors.Add(new string[] { "Nickname", "长度不能超过50字符" });
				isValid = false;
			}
			// Organization must be positive; 0 and negative values are both reported as empty.
			if (!(model.Organization > 0)){
				listErrors.Add(new string[] { "Organization", "不能为空" });
				isValid = false;
			}
			if (!(model.Description.Length <= 200)){
				listErrors.Add(new string[] { "Description", "长度不能超过200字符" });
				isValid = false;
			}
			// The duplicate check calls TesttypeManager.CheckRepeat only when all field checks
			// have passed.
			if (isValid && TesttypeManager.CheckRepeat(model))
			{
				listErrors.Add(new string[] { "Name", "不能重复" });
				isValid = false;
			}

            return isValid;
        }

        #endregion

        #region 对象操作

        private bool tryPost(ref Model.Testtype model, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;

            // Creator and modifier both take the current login id, and each timestamp comes from
            // its own DateTime.Now call.
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;
            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;
            if (TesttypeManager.AddTesttype(ref model, ref errMsg))
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        private bool tryPut(ref Model.Testtype model, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;

            // Only the modifier id and time are refreshed on update.
            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;
            if (TesttypeManager.ModifyTesttypeById(ref model, ref errMsg))
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Receives a single id as text from ProcessRequest. An empty string returns false without
        /// calling TesttypeManager.DeleteTesttypeByIds.
        /// </summary>
        private bool tryDelete(string ids, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;

            if (ids != string.Empty)
            {
                if (TesttypeManager.DeleteTesttypeByIds(ids, ref errMsg))
                {
                    isSuccess = true;
                }
            }

            return isSuccess;
        }

        #endregion
    }
}
