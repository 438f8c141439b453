/*
 * Sends a chip through InstanceManager.SendChip when called with action=post. The "consoleChip"
 * form JSON must carry a positive Chip, and it is stamped with the login id and the current time.
 * The resulting model is echoed in a "consoleChip" row. A non-empty sync_token is required,
 * changesets are fetched whenever msg is empty, and the JSON reply is written with content type
 * text/plain.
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
	/// ConsoleChips 的摘要说明
	/// </summary>
	public class ConsoleChips : AjaxHttpHandler
	{
		public override void ProcessRequest(HttpContext context)
		{
            this.CheckSession = true;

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

					// Any other action skips this branch entirely but still reaches the changeset
					// fetch.
					if (action == "post")
					{
						#region Post

						#region Load Requests Param
						string myconsoleChip = Requests.GetStringForm("consoleChip");
						ConsoleChip consoleChipModel = JSONHelper.Deserialize<ConsoleChip>(myconsoleChip);

						#endregion

						//validate
						if (tryValidate(consoleChipModel, ref listMsg))
						{
							tryPost(ref consoleChipModel, out msg);
							listOut.Add(new string[] { "consoleChip", JSONHelper.Serialize<ConsoleChip>(consoleChipModel),"1","1"});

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
            context.Response.ContentType = "text/plain";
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


		private bool tryValidate(ConsoleChip model, ref IList<string[]> listErrors)
		{
			bool isValid = true;
			// A null or non-positive Chip is rejected; zero counts as missing.
			if(!(model.Chip != null && model.Chip > 0)){
				listErrors.Add(new string[] { "ServerSideError", "控制台履历ID不能为空" });
				isValid = false;
				
			}
		
			return isValid;
		}

		private bool tryPost(ref ConsoleChip model, out string errMsg)
		{
			errMsg = "";
			bool result = false;

			// Creator and timestamp are set server-side before the manager sees the model.
			model.Creater = SessionManager.GetLoginId();
			model.CreatedDate = DateTime.Now;
			

			// SendChip receives the model by ref, so any change it makes is what gets serialized
			// into the echo row.
			if (InstanceManager.SendChip(ref model, ref errMsg))
			{
				result = true;
			}

			return result;
		}
	}
}
