/*
 * Logs a user in from the JSON "login" form field and returns the login record without its
 * password. No session is required and no sync token is read. tryLogin trims and encrypts the
 * credentials, asks UserManager to check them and stores the result in the session on success. A
 * failure message becomes a ServerSideError row with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Dynamic;
using Model;
using BLL;
using Utility;

namespace Handler
{
    /// <summary>
    /// Logins 的摘要说明
    /// </summary>
    public class Logins : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            base.ProcessRequest(context);
            string data = "";
            IList<string[]> changesetCs = new List<string[]>();
            IList<string[]> errors = new List<string[]>();
            string error = "";

            try
            {
                string loginForm = Requests.GetStringForm("login");
                Login login = JSONHelper.Deserialize<Login>(loginForm);

                this.tryLogin(ref login, out error);
                // The password is blanked after tryLogin, so neither the typed value nor its
                // encrypted form is echoed back.
                login.LogPassword = "";
                changesetCs.Add(new string[] { "login", JSONHelper.Serialize<Login>(login), "1", "1" });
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

        private bool tryLogin(ref Login login, out string errMsg)
        {
            errMsg = "";
            // The limits are applied before trimming, so surrounding spaces count: a 19-character
            // password with two leading spaces is rejected.
            if (login.LogName.Length > 20 || login.LogPassword.Length > 20)
            {
                errMsg = "用户名或密码不正确";
                return false;
            }

            login.LogName = login.LogName.Trim();
            // Encryption happens after trimming, so "abc" and " abc " produce the same stored
            // form.
            login.LogPassword = Function.Encrypt(login.LogPassword.Trim(), EncryptType.DesPassword);

            if (UserManager.Login(ref login, ref errMsg))
            {
                //加入session中
                SessionManager.Login(login);
                // The session is filled only when UserManager.Login reports success.
                return true;
            }
            return false;
        }
    }
}
