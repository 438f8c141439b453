/*
 * Creates, edits and deletes roles for an admin session, depending on whether the action query
 * value is post, put or delete. Post and put deserialize the "role" form JSON and run tryValidate,
 * which gathers per-field messages into listMsg; put also takes its Id from the query id. Delete
 * passes the positive id as a string to RoleManager.DeleteRoleByIds. Manager failures arrive
 * through msg and suppress the changeset fetch. Validation failures do not suppress it, but they
 * still produce an errors row and status 422.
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
	/// Roles 的摘要说明
	/// </summary>
	public class Roles : AjaxHttpHandler
	{
		public override void ProcessRequest(HttpContext context)
		{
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

					if (action == "post")
					{
						#region Post

						#region Load Requests Param
						string myrole = Requests.GetStringForm("role");
						Role roleModel = JSONHelper.Deserialize<Role>(myrole);

						#endregion

						//validate
						if (tryValidate(roleModel, ref listMsg))
						{
							tryPost(ref roleModel, out msg);
							listOut.Add(new string[] { "role", JSONHelper.Serialize<Role>(roleModel),"1","1"});

						}

						#endregion
					}
					
					
					else if (action == "put")
					{
						#region Put

						// With an id of zero or less, put and delete change nothing, yet
						// changesets are still fetched.
						if(id > 0)
						{

							#region Load Requests Param
							string myrole = Requests.GetStringForm("role");
							Role roleModel = JSONHelper.Deserialize<Role>(myrole);
							roleModel.Id = id;
							#endregion

							//validate
							if (tryValidate(roleModel, ref listMsg))
							{
								tryPut(ref roleModel, out msg);
								listOut.Add(new string[] { "role", JSONHelper.Serialize<Role>(roleModel),"1","1"});

							}

						}
						
						#endregion
					}
				
					else if (action == "delete")
					{
						#region Delete

						if(id > 0)
						{
							// The id is turned into a string because the delete helper takes a
							// string of ids.
							tryDelete(id.ToString(), out msg);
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
		/// Collects every failing rule rather than stopping at the first, so one response can flag
		/// Name, Power and Description together.
		/// </summary>
		private bool tryValidate(Role model, ref IList<string[]> listErrors)
		{
			bool isValid = true;
		
			// A null Name, Power or Description throws here, and ProcessRequest's catch turns it
			// into a ServerSideError instead of field messages.
			if(model.Name.Length == 0){
				listErrors.Add(new string[] { "Name", "不能为空" });
				isValid = false;
				
			}
		
			// Example: a 25-character Name fails only this check, adds one "Name" entry and sets
			// isValid to false, so the duplicate check below is skipped.
			if(model.Name.Length > 20){
				listErrors.Add(new string[] { "Name", "长度不能超过20字符" });
				isValid = false;
				
			}
		
			if(model.Power.Length > 1000){
				listErrors.Add(new string[] { "Power", "长度不能超过1000字符" });
				isValid = false;
				
			}
		
			if(model.Description.Length > 200){
				listErrors.Add(new string[] { "Description", "长度不能超过200字符" });
				isValid = false;
				
			}
		
			// CheckRepeat is consulted only when all length checks passed, so an invalid role
			// never reaches the duplicate lookup.
			if(isValid && RoleManager.CheckRepeat(model))
			{
				listErrors.Add(new string[] { "Name", "不能重复" });
				isValid = false;
			}
			return isValid;
		}

		private bool tryPost(ref Role model, out string errMsg)
		{
			errMsg = "";
			bool result = false;

			// GetLoginId and DateTime.Now are each read twice, so CreatedDate and ModifiedDate are
			// separate reads and can differ slightly.
			model.Creater = SessionManager.GetLoginId();
			model.CreatedDate = DateTime.Now;
			model.Modifier = SessionManager.GetLoginId();
			model.ModifiedDate = DateTime.Now;

			if (RoleManager.AddRole(ref model, ref errMsg))
			{
				result = true;
			}


			return result;
		}

		/// <summary>
		/// Unlike tryPost, only the modifier fields are stamped, so creator data stays whatever the
		/// posted JSON held.
		/// </summary>
		private bool tryPut(ref Role model, out string errMsg)
		{
			errMsg = "";
			bool result = false;

			model.Modifier = SessionManager.GetLoginId();
			model.ModifiedDate = DateTime.Now;

			if (RoleManager.ModifyRoleById(ref model, ref errMsg))
			{
				result = true;
			}


			return result;
		}

		
		private bool tryDelete(string ids, out string errMsg)
		{
			errMsg = "";
			bool result = false;
			// On the path from ProcessRequest the id is positive, so ids is never empty there.
			if (ids != string.Empty)
			{



				if (RoleManager.DeleteRoleByIds(ids, ref errMsg))
				{
					result = true;
				}
			}
			return result;
		}
	}
}
