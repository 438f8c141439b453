/*
 * Records a restore of a Bedstand for a logged-in session and returns the changeset for the
 * caller's sync token. Only action=post changes anything. The JSON in the "BedstandRestore" form
 * field is deserialized and tryValidate checks that it names a Bedstand. tryPost then stamps the
 * creator and time and calls BedstandManager.RestoreBedstand. Errors take the same path as in the
 * edit handlers and end in an "errors" entry with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class BedstandRestores : AjaxHttpHandler
    {

        public override void ProcessRequest(HttpContext context)
        {
            // Only CheckSession is set before the base call, so CheckAdmin keeps whatever value
            // the base class gives it.
            this.CheckSession = true;
            base.ProcessRequest(context);

            string responseString = "";
            IList<string[]> arrayResults = new List<string[]>();
            IList<string[]> arrayErrors = new List<string[]>();
            string serverSideError = "";

            try
            {
                string action = Requests.GetStringQueryString("action");

                // Without a sync_token nothing is restored and no changeset is fetched.
                string sToken = Requests.GetStringQueryString("sync_token");
                if (sToken.Length == 0)
                {
                    serverSideError = "sync_token不能为空";
                }
                else
                {
                    if (action == "post")
                    {
                        // The form key and the echoed result key are both "BedstandRestore" with a
                        // capital B, and the client must match that spelling exactly.
                        string jsonModel = Requests.GetStringForm("BedstandRestore");
                        BedstandRestore model = JSONHelper.Deserialize<BedstandRestore>(jsonModel);
                        if(tryValidate(model, ref arrayErrors))
                        {
                            this.tryPost(ref model, out serverSideError);
                            // The model is echoed after tryPost, so it shows what RestoreBedstand
                            // left in it through the ref parameter.
                            arrayResults.Add(new string[] { "BedstandRestore", JSONHelper.Serialize<BedstandRestore>(model), "1", "1" });
                        }
                    }

                    // Any action other than post skips straight to this changeset fetch.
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

        private bool tryValidate(Model.BedstandRestore model, ref IList<string[]> listErrors)
        {
            bool isValid = true;

            // A null Bedstand and a value of 0 or less fail alike. The message is filed under
            // "ServerSideError" instead of a field name, so the client receives it as a general
            // error.
            if (!(model.Bedstand != null && model.Bedstand > 0)){
				listErrors.Add(new string[] { "ServerSideError", "车辆编号不能为空" });
				isValid = false;
			}

            return isValid;
        }

        #endregion

        #region 对象操作

        private bool tryPost(ref Model.BedstandRestore model, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;

            // Only the creator and creation time are stamped; a restore sets no modifier fields.
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = DateTime.Now;
            if (BedstandManager.RestoreBedstand(ref model, ref errMsg))
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        #endregion
    }
}
