/*
 * Records a car restore, then returns the changes since the client's sync token as a JSON
 * changeset. ProcessRequest requires a session and reads action and sync_token from the query
 * string. For action "post" it deserializes the "carRestore" form field, checks it with
 * tryValidate and saves it with tryPost. Validation messages and any single server error end up in
 * one "errors" row sent with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Utility;
using Model;
using BLL;

namespace Handler
{
    /// <summary>
    /// CarRestores 的摘要说明
    /// </summary>
    public class CarRestores : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
            base.ProcessRequest(context);

            string data = "";
            IList<string[]> changesetCs = new List<string[]>();
            IList<string[]> errors = new List<string[]>();
            string error = "";

            try
            {
                string action = Requests.GetStringQueryString("action");
                string sync_token = Requests.GetStringQueryString("sync_token");

                // An empty sync_token skips both the save and the fetch; only the error message is
                // returned.
                if (sync_token.Length == 0)
                {
                    error = "sync_token不能为空";
                }
                else
                {
                    if (action == "post")
                    {
                        string carRestoreForm = Requests.GetStringForm("carRestore");
                        CarRestore carRestore = JSONHelper.Deserialize<CarRestore>(carRestoreForm);

                        // A failed validation adds to errors but leaves error empty, so the
                        // changeset fetch below still runs and the reply carries both the fetched
                        // rows and the 422 errors row.
                        if (this.tryValidate(carRestore, ref errors))
                        {
                            // The boolean result is not read; failure shows only through error.
                            // The record, now carrying Creater and CreatedDate, is echoed whether
                            // or not the save succeeded.
                            this.tryPost(ref carRestore, out error);
                            changesetCs.Add(new string[] { "carRestore", JSONHelper.Serialize<CarRestore>(carRestore), "1", "1" });
                        }
                    }

                    if (error.Length == 0)
                    {
                        ChangesetManager.tryFetch(sync_token, ref changesetCs);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            if (error.Length > 0)
            {
                errors.Add(new string[] { "ServerSideError", error });
            }

            if (errors.Count > 0)
            {
                changesetCs.Add(new string[] { "errors", Json.Parse(errors), "1", "1" });
                context.Response.StatusCode = 422;
            }

            data = Json.Parse(changesetCs);

            context.Response.Write(data);
            context.Response.End();
        }

        public override bool IsReusable
        {
            get
            {
                return false;
            }
        }

        private bool tryValidate(CarRestore model, ref IList<string[]> listErrors)
        {
            bool valid = true;
            // The null check comes first, so a missing Car and a zero or negative one both produce
            // the same message.
            if (model.Car == null || model.Car <= 0)
            {
                listErrors.Add(new string[] { "ServerSideError", "车辆编号不能为空" });
                valid = false;
            }

            return valid;
        }

        private bool tryPost(ref CarRestore model, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;
            // Creater is taken from the session, overwriting whatever the posted JSON held; the
            // model goes by ref so RestoreCar can update it before it is serialized.
            model.Creater = SessionManager.GetLoginId();
            model.CreatedDate = System.DateTime.Now;

            if (CarManager.RestoreCar(ref model, ref errMsg))
            {
                isSuccess = true;
            }

            return isSuccess;
        }
    }
}
