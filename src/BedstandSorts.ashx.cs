/*
 * Passes the JSON "BedstandSort" form field to BedstandManager.SortBedstand for an admin session
 * and echoes the model back in a "BedstandSort" row. A non-empty sync_token query value is
 * required. When no server message was produced, ChangesetManager.tryFetch appends further rows to
 * the same listOut. Any message ends up in an errors row and sets status 422.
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
	/// BedstandSorts 的摘要说明
	/// </summary>
	public class BedstandSorts : AjaxHttpHandler
	{
		public override void ProcessRequest(HttpContext context)
		{
            // Both flags are set before base.ProcessRequest, so they are already in place when it
            // runs.
            this.CheckSession = true;
            this.CheckAdmin = true;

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
					string myBedstandSort = Requests.GetStringForm("BedstandSort");
					BedstandSort BedstandSortModel = JSONHelper.Deserialize<BedstandSort>(myBedstandSort);

					#endregion

					//validate
					if (tryValidate(BedstandSortModel, ref listMsg))
					{
						// A SortBedstand failure is reported only through msg; the echo row below
						// is added whatever the outcome.
						tryPut( BedstandSortModel, out msg);
                        listOut.Add(new string[] { "BedstandSort", Utility.JSONHelper.Serialize<BedstandSort>(BedstandSortModel), "1", "1" });

					}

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


		/// <summary>
		/// Returns true for every input and never touches listErrors, so tryPut always runs.
		/// </summary>
		private bool tryValidate(BedstandSort model, ref IList<string[]> listErrors)
		{
			bool isValid = true;
			return isValid;
		}

		

		/// <summary>
		/// Reports whether SortBedstand succeeded; errMsg starts empty and is filled only by the
		/// manager.
		/// </summary>
		private bool tryPut(BedstandSort model, out string errMsg)
		{
			errMsg = "";
			bool result = false;

			if (BedstandManager.SortBedstand(model, ref errMsg))
			{
				result = true;
			}

			return result;
		}

	}
}
