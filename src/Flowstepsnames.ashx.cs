/*
 * Replaces stored step names. The "flowstepsname" form JSON is deserialized, its Steps text is
 * parsed again into a list of StepName, and the list is given to FlowstepsnameManager.SetSteps. No
 * sync_token or changeset fetch is involved, so a successful call answers with an empty JSON list,
 * while any exception becomes an errors row with status 422.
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
	/// Flowstepsnames 的摘要说明
	/// </summary>
	public class Flowstepsnames : AjaxHttpHandler
	{
		public override void ProcessRequest(HttpContext context)
		{
			this.CheckSession = true;
			//拿到一些公共的类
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
				string myFlowstepsname = Requests.GetStringForm("flowstepsname");
				Flowstepsname modelFlowstepsname = JSONHelper.Deserialize<Flowstepsname>(myFlowstepsname);
				// Steps is itself JSON text, which is why a second, list-valued deserialization is
				// needed.
				IList<StepName> list = JSONHelper.Deserializes<StepName>(modelFlowstepsname.Steps);
				FlowstepsnameManager.SetSteps(list);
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
				listOut.Add(new string[] { "errors", Json.Parse(listMsg), "1", "1" });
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

	}
}
