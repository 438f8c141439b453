/*
 * Changes a user's password from the JSON "accountpwd" form field and requires a non-empty
 * sync_token query value. tryUpdatepwd trims and checks the new password, encrypts the old and new
 * values with EncryptType.DesPassword, and hands the model to UserManager.Updatepwd. Any failure
 * comes back through msg. The model is echoed in an "updatepwd" row in every case. Changesets are
 * fetched only while msg is empty, and any message becomes an errors row with status 422.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using BLL;
using Model;
using Utility;
namespace Handler
{
	/// <summary>
	/// Accountpwds 的摘要说明
	/// </summary>
	public class Accountpwds : AjaxHttpHandler
	{
		public override void ProcessRequest(HttpContext context)
		{
            base.ProcessRequest(context);
			
			//一些公共变量
			string json = "";

			//用来记录正常的业务数据
			IList<string[]> listOut = new List<string[]>();

			//用来记录客户端的尝试失败记录
			IList<string[]> listMsg = new List<string[]>();

			//用来记录服务端异常
			string msg = "";
			try
			{


				#region Load Requests Param
				string sync_token = Requests.GetStringQueryString("sync_token");
				if (sync_token.Length == 0)
				{
					msg = "sync_token不能为空";
				}
				#endregion

				else
				{
				
					#region Put

					#region Load Requests Param
					string myAccountpwd = Requests.GetStringForm("accountpwd");
					Accountpwd AccountpwdModel = JSONHelper.Deserialize<Accountpwd>(myAccountpwd);

					#endregion

					// The bool result is not used for branching; failure shows up only as a
					// non-empty msg, which skips the changeset fetch and yields status 422.
					tryUpdatepwd( ref AccountpwdModel, out msg);
					// This row is added even when a check failed, and it holds the model as
					// tryUpdatepwd left it, so password fields may already be trimmed or
					// encrypted.
					listOut.Add(new string[] { "updatepwd", Utility.JSONHelper.Serialize<Accountpwd>(AccountpwdModel), "1", "1" });

					#endregion

					if (msg.Length == 0)
					{
						ChangesetManager.tryFetch(sync_token, ref listOut);
					}
				}

			}
			catch (Exception e)
			{
				msg = e.Message;

			}

			//load server side error to client
			if (msg.Length > 0)
			{
				listMsg.Add(new string[] { "ServerSideError", msg });

			}

			//head to listOut
			if (listMsg.Count > 0)
			{
				listOut.Add(new string[] { "errors", Json.Parse(listMsg),"1","1" });
				context.Response.StatusCode = 422;
			}

			//To Json
			json = Json.Parse(listOut);

			//To Clinet
			context.Response.Write(json);
			context.Response.End();

		}

		public override bool IsReusable
		{
			get
			{
				return false;
			}
		}
		
		
		
		private bool tryUpdatepwd(ref Accountpwd model, out string errMsg)
		{
			errMsg = "";
			// A null NewPassword or ConfirmPassword throws here or below, and ProcessRequest's
			// catch turns the exception message into a ServerSideError.
			model.NewPassword = model.NewPassword.Trim();
			if(model.User == 0)
			{
				errMsg="用户不能为空";
				return false;
			}
			if(model.NewPassword.Length==0)
			{
				errMsg="密码不能为空";
				return false;
			}
			// Both sides are trimmed before comparing, so " abc " and "abc" are treated as equal.
			if(model.NewPassword != model.ConfirmPassword.Trim())
			{
				errMsg="两次输入的密码必须相同";
				return false;
			}
			model.OldPassword = Function.Encrypt(model.OldPassword.Trim(), EncryptType.DesPassword);
			model.NewPassword = Function.Encrypt(model.NewPassword.Trim(), EncryptType.DesPassword);
			if(UserManager.Updatepwd(ref model, ref errMsg)){
					return true;
			}
			return false;
		}
	}
}
