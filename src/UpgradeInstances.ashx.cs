/*
 * Upgrades a work instance when called with action=post. The "upgradeInstance" form JSON must pass
 * tryValidate's field checks, is stamped with the login id and the current time, and is handed to
 * InstanceManager.UpgradeInstance. The model is then echoed in an "upgradeInstance" row. A
 * non-empty sync_token is required, and changesets are fetched whenever msg is empty, which also
 * covers other actions and failed validation.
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
	/// UpgradeInstances 的摘要说明
	/// </summary>
	public class UpgradeInstances : AjaxHttpHandler
	{
		public override void ProcessRequest(HttpContext context)
		{
            this.CheckSession = true;

			//拿到一些公共的对象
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
				string action = Requests.GetStringQueryString("action");
				int id = Requests.GetIntQueryString("id");
				 
				
				string sync_token = Requests.GetStringQueryString("sync_token");
				if (sync_token.Length == 0)
				{
					msg = "sync_token不能为空";
				}
				#endregion

				else
				{

					// Only the exact string "post" does work; any other action just returns the
					// changeset fetch.
					if (action == "post")
					{
						#region Post

						#region Load Requests Param
						string myupgradeInstance = Requests.GetStringForm("upgradeInstance");
						UpgradeInstance upgradeInstanceModel = JSONHelper.Deserialize<UpgradeInstance>(myupgradeInstance);

						#endregion

						//validate
						if (tryValidate(upgradeInstanceModel, ref listMsg))
						{
							// A manager failure lands in msg, which later skips the changeset
							// fetch; the echo row is added either way.
							tryPost(ref upgradeInstanceModel, out msg);
							listOut.Add(new string[] { "upgradeInstance", JSONHelper.Serialize<UpgradeInstance>(upgradeInstanceModel),"1","1"});

						}

						#endregion
					}
					
					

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


		/// <summary>
		/// All twelve checks run independently, so one reply lists every missing field instead of
		/// stopping at the first, each keyed "ServerSideError" rather than by field name.
		/// </summary>
		private bool tryValidate(UpgradeInstance model, ref IList<string[]> listErrors)
		{
			bool isValid = true;
			// Instance, Trace, Flow and NewFlowversion are tested only for being greater than
			// zero, so zero or a negative value counts as missing.
			if(!(model.Instance > 0)){
				listErrors.Add(new string[] { "ServerSideError", "工作单不能为空" });
				isValid = false;
				
			}
		
			// Bedstand, Car and NewOrganization are null-checked before the range test, so null
			// and zero give the same message.
			if(model.Bedstand==null|| !(model.Bedstand > 0)){
				listErrors.Add(new string[] { "ServerSideError", "台架不能为空" });
				isValid = false;
				
			}
		
			if(!(model.Trace > 0)){
				listErrors.Add(new string[] { "ServerSideError", "流程履历不能为空" });
				isValid = false;
				
			}
		
			if(!(model.Car != null && model.Car > 0)){
				listErrors.Add(new string[] { "ServerSideError", "车辆不能为空" });
				isValid = false;
				
			}
		
			if(!(model.Flow > 0)){
				listErrors.Add(new string[] { "ServerSideError", "流程不能为空" });
				isValid = false;
				
			}
		
			if(!(model.NewFlowversion > 0)){
				listErrors.Add(new string[] { "ServerSideError", "流程版本不能为空" });
				isValid = false;
				
			}
		
			// The three step fields must be non-null and not the empty string; text made only of
			// spaces still passes.
			if(!(model.UpgradeStep != null && model.UpgradeStep != "")){
				listErrors.Add(new string[] { "ServerSideError", "升级步骤不能为空" });
				isValid = false;
				
			}
		
			if(!(model.RecoveStep != null && model.RecoveStep != "")){
				listErrors.Add(new string[] { "ServerSideError", "恢复步骤不能为空" });
				isValid = false;
				
			}
		
			if(!(model.NewStep != null && model.NewStep != "")){
				listErrors.Add(new string[] { "ServerSideError", "升级后新步骤不能为空" });
				isValid = false;
				
			}
		
			if(!(model.NewOrganization != null && model.NewOrganization > 0)){
				listErrors.Add(new string[] { "ServerSideError", "升级后新接收组织不能为空" });
				isValid = false;
				
			}
		
			// The two sender fields need only a non-zero Length; their contents are not inspected
			// here.
			if(!(model.OutboxUsers != null && model.OutboxUsers.Length > 0)){
				listErrors.Add(new string[] { "ServerSideError", "发件人不能为空" });
				isValid = false;
				
			}
		
			if(!(model.NewOutboxUsers != null && model.NewOutboxUsers.Length > 0)){
				listErrors.Add(new string[] { "ServerSideError", "升级后的工作单发件人不能为空" });
				isValid = false;
				
			}
		
			return isValid;
		}

		private bool tryPost(ref UpgradeInstance model, out string errMsg)
		{
			errMsg = "";
			bool result = false;

			// Creator and creation time are set server-side, replacing whatever the client posted.
			model.Creater = SessionManager.GetLoginId();
			model.CreatedDate = DateTime.Now;
			

			// UpgradeInstance gets the model by ref, and the echo row serializes whatever state it
			// leaves.
			if (InstanceManager.UpgradeInstance(ref model, ref errMsg))
			{
				result = true;
			}

			return result;
		}
	}
}
