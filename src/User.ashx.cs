/*
 * Creates, updates and deletes User records for an admin session, then returns the changeset for
 * the caller's sync token. The record is read from the "user" form field, and on create its
 * password is replaced before validation. tryValidate checks the fields, then checks Phone and
 * Email uniqueness through UserManager. tryPost, tryPut and tryDelete stamp audit fields and call
 * UserManager. Errors are merged into one "errors" entry with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class Users : AjaxHttpHandler
    {

        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
            // Both flags are set before the base call, so user management needs a session with
            // admin rights.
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
                if (sToken.Length == 0)
                {
                    serverSideError = "sync_token不能为空";
                }
                else
                {
                    if (action == "post")
                    {
                        string jsonModel = Requests.GetStringForm("user");
                        User model = JSONHelper.Deserialize<User>(jsonModel);
                        // On create, any password in the JSON is replaced with a fixed value run
                        // through Utility.Function.Encrypt with EncryptType.DesPassword, so each
                        // user added here starts with the same stored password. The put path does
                        // not touch Password.
                        model.Password = Utility.Function.Encrypt("hhhhhh", EncryptType.DesPassword);
                        // Validation runs after the password is set, so the echoed model carries
                        // the encrypted value.
                        if(tryValidate(model, ref arrayErrors))
                        {
                            this.tryPost(ref model, out serverSideError);
                            arrayResults.Add(new string[] { "user", JSONHelper.Serialize<User>(model), "1", "1" });
                        }
                    }
                    else if (action == "put")
                    {
                        if (id > 0)
                        {
                            string jsonModel = Requests.GetStringForm("user");
                            User model = JSONHelper.Deserialize<User>(jsonModel);
                            // The query-string id decides which user is modified, whatever the
                            // body says. An id of 0 or less skips put and delete silently.
                            model.Id = id;
                            if(tryValidate(model, ref arrayErrors))
                            {
								this.tryPut(ref model, out serverSideError);
								arrayResults.Add(new string[] { "user", JSONHelper.Serialize<User>(model), "1", "1" });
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

                    // Reached for every action, so any request that has a sync_token and raises no
                    // server error returns the changeset.
                    if (serverSideError.Length == 0)
                    {
                        ChangesetManager.tryFetch(sToken, ref arrayResults);
                    }
                }
            }
            catch (System.Exception ex)
            {
                serverSideError = ex.Message;
            }
            
            if (serverSideError.Length > 0)
            {
                arrayErrors.Add(new string[] { "ServerSideError", serverSideError });
            }

            if (arrayErrors.Count > 0)
            {
                arrayResults.Add(new string[] { "errors", Json.Parse(arrayErrors), "1", "1" });
				// Field errors and server errors both end here with status 422.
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
        /// Field checks all run and collect errors; the two uniqueness lookups run only while
        /// everything so far is valid.
        /// </summary>
        private bool tryValidate(Model.User model, ref IList<string[]> listErrors)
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
			// Fails only when both Phone and Email are empty. It then adds two entries, one per
			// field, so each input can show the message.
			if (!(model.Phone.Length != 0 || model.Email.Length != 0)){
				listErrors.Add(new string[] { "Phone", "手机号及邮箱至少有一个不能为空" });
				listErrors.Add(new string[] { "Email", "手机号及邮箱至少有一个不能为空" });
				isValid = false;
			}
			if (!(model.Phone.Length <= 20)){
				listErrors.Add(new string[] { "Phone", "长度不能超过20字符" });
				isValid = false;
			}
			// Email has the same 20-character limit as Phone.
			if (!(model.Email.Length <= 20)){
				listErrors.Add(new string[] { "Email", "长度不能超过20字符" });
				isValid = false;
			}
			// Role must be non-null and positive; null, 0 and negative values all give the same
			// error.
			if (!(model.Role != null && model.Role > 0)){
				listErrors.Add(new string[] { "Role", "不能为空" });
				isValid = false;
			}
			if (!(model.Signature.Length <= 200)){
				listErrors.Add(new string[] { "Signature", "长度不能超过200字符" });
				isValid = false;
			}
			// A duplicate phone sets isValid to false, which also skips the Email lookup, so at
			// most one duplicate error is reported per request.
			if (isValid && UserManager.CheckRepeatForPhone(model))
			{
				listErrors.Add(new string[] { "Phone", "不能重复" });
				isValid = false;
			}
			// Reached only when the phone is unique and all field checks passed.
			if (isValid && UserManager.CheckRepeatForEmail(model))
			{
				listErrors.Add(new string[] { "Email", "不能重复" });
				isValid = false;
			}

            return isValid;
        }

        #endregion

        #region 对象操作

        private bool tryPost(ref Model.User model, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;

            // Creator and modifier are both the logged-in id, with separate DateTime.Now calls for
            // each time.
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;
            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;
            if (UserManager.AddUser(ref model, ref errMsg))
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Refreshes only the modifier fields before UserManager.ModifyUserById; other fields are
        /// passed as deserialized.
        /// </summary>
        private bool tryPut(ref Model.User model, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;

            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = DateTime.Now;
            if (UserManager.ModifyUserById(ref model, ref errMsg))
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Called with one id converted to text. An empty string returns false without calling
        /// UserManager.DeleteUserByIds.
        /// </summary>
        private bool tryDelete(string ids, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;

            if (ids != string.Empty)
            {
                if (UserManager.DeleteUserByIds(ids, ref errMsg))
                {
                    isSuccess = true;
                }
            }

            return isSuccess;
        }

        #endregion
    }
}
