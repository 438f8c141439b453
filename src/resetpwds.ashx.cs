/*
 * Resets a user's password for an admin session and returns the changes since the client's sync
 * token. The "resetpwd" form field is deserialized and passed to tryResetpwd, which trims, checks,
 * encrypts and saves the new password through UserManager. The record is echoed with its password
 * blanked, and any failure becomes a ServerSideError with status 422.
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
    /// Resetpwds 的摘要说明
    /// </summary>
    public class Resetpwds : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
            this.CheckAdmin = true;
            base.ProcessRequest(context);

            string data = "";
            IList<string[]> changesetCs = new List<string[]>();
            IList<string[]> errors = new List<string[]>();
            string error = "";

            try
            {
                string sync_token = Requests.GetStringQueryString("sync_token");
                if (sync_token.Length == 0)
                {
                    error = "sync_token不能为空";
                }
                else
                {
                    string resetpwdForm = Requests.GetStringForm("resetpwd");
                    Resetpwd resetpwd = JSONHelper.Deserialize<Resetpwd>(resetpwdForm);

                    // The return value is ignored; error alone decides whether the fetch runs and
                    // whether 422 is sent.
                    this.tryResetpwd(ref resetpwd, out error);
                    // Blanked before serializing, so the encrypted password set in tryResetpwd is
                    // never sent back.
                    resetpwd.NewPassword = "";
                    changesetCs.Add(new string[] { "resetpwd", JSONHelper.Serialize<Resetpwd>(resetpwd), "1", "1" });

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

        private bool tryResetpwd(ref Resetpwd resetpwd, out string errMsg)
        {
            errMsg = "";
            // Trimming comes before the emptiness check, so a password of only spaces counts as
            // empty. A null NewPassword throws here and becomes a ServerSideError.
            resetpwd.NewPassword = resetpwd.NewPassword.Trim();
            // The user is checked first, so a request missing both user and password reports only
            // the user message.
            if (resetpwd.User == 0)
            {
                errMsg = "用户不能为空";
                return false;
            }
            else if (resetpwd.NewPassword.Length == 0)
            {
                errMsg = "密码不能为空";
                return false;
            }

            // The second Trim changes nothing, since the value was already trimmed; encryption
            // uses the same scheme as login.
            resetpwd.NewPassword = Function.Encrypt(resetpwd.NewPassword.Trim(), EncryptType.DesPassword);
            if (UserManager.Resetpwd(ref resetpwd, ref errMsg))
            {
                return true;
            }

            return false;
        }
    }
}
