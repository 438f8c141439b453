/*
 * Updates a console record for an admin session and returns the changes since the client's sync
 * token. ProcessRequest handles only action "put" with a positive id: it deserializes the
 * "console" form field, forces its Id to the query-string id, validates it with tryValidate and
 * saves it with tryPut. Field messages from validation and one free-form server error are merged
 * into an "errors" row and answered with status 422, while the fetched changeset is still written.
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
    /// Consoles 的摘要说明
    /// </summary>
    public class Consoles : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
            // Both flags are set before base.ProcessRequest is called, so the base handler can act
            // on them for this request.
            this.CheckAdmin = true;
            base.ProcessRequest(context);

            string data = "";
            IList<string[]> changesetCs = new List<string[]>();
            IList<string[]> errors = new List<string[]>();
            string error = "";

            try
            {
                string action = Requests.GetStringQueryString("action");
                int id = Requests.GetIntQueryString("id");
                string sync_token = Requests.GetStringQueryString("sync_token");

                if (sync_token.Length == 0)
                {
                    error = "sync_token不能为空";
                }
                else 
                {
                    if (action == "put")
                    {
                        // A "put" with a missing or non-positive id, or any other action, saves
                        // nothing and falls through to the plain fetch.
                        if (id > 0)
                        {
                            string consoleForm = Requests.GetStringForm("console");
                            Model.Console console = JSONHelper.Deserialize<Model.Console>(consoleForm);
                            // The id in the query string wins over any Id in the posted JSON, so
                            // the body cannot point the update at another row.
                            console.Id = id;

                            if (this.tryValidate(console, ref errors))
                            {
                                // The result of tryPut is ignored; only error tells whether the
                                // save failed, and the console is echoed in either case.
                                this.tryPut(ref console, out error);
                                changesetCs.Add(new string[] { "console", JSONHelper.Serialize<Model.Console>(console), "1", "1" });    
                            }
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

        private bool tryValidate(Model.Console model, ref IList<string[]> listErrors)
        {
            bool valid = true;
            // If Name, Description or HelpText arrive as null, their Length throws; the catch in
            // ProcessRequest turns that into a ServerSideError instead of a field message.
            if (model.Name.Length == 0)
            {
                listErrors.Add(new string[] { "Name", "不能为空" });
                valid = false;
            }
            // The empty and over-length checks cannot both fire, so Name gets at most one of these
            // two messages. Example: a 21-character name fails only this check.
            if (model.Name.Length > 20)
            {
                listErrors.Add(new string[] { "Name", "长度不能超过20字符" });
                valid = false;
            }
            if (model.Organization <= 0)
            {
                listErrors.Add(new string[] { "Organization", "不能为空" });
                valid = false;
            }
            if (model.Description.Length > 200)
            {
                listErrors.Add(new string[] { "Description", "长度不能超过200字符" });
                valid = false;
            }
            if (model.HelpText.Length > 200)
            {
                listErrors.Add(new string[] { "HelpText", "长度不能超过200字符" });
                valid = false;
            }
            // The duplicate lookup runs only when every field check passed, so an invalid model
            // never reaches ConsoleManager.CheckRepeat.
            if (valid && ConsoleManager.CheckRepeat(model))
            {
                listErrors.Add(new string[] { "Name", "不能重复" });
                valid = false;
            }

            return valid;
        }

        private bool tryPut(ref Model.Console model, out string errMsg)
        {
            errMsg = "";
            bool isSuccess = false;
            // Modifier comes from the session and ModifiedDate from the server clock, overwriting
            // any values sent by the client.
            model.Modifier = SessionManager.GetLoginId();
            model.ModifiedDate = System.DateTime.Now;

            if (ConsoleManager.ModifyConsoleById(ref model, ref errMsg))
            {
                isSuccess = true;
            }

            return isSuccess;
        }
    }
}
