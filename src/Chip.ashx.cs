/*
 * Returns the Chip records for one trace to a logged-in session. Only action=get with
 * type=fetch_by_trace does work: it reads trace as an integer and asks ChipManager.GetChipsByTrace
 * for the list. Unlike the edit handlers, this one needs no sync_token and appends no changeset.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class Chips : AjaxHttpHandler
    {

        public override void ProcessRequest(HttpContext context)
        {
			this.CheckSession = true;
            base.ProcessRequest(context);

            string responseString = "";
            IList<string[]> arrayResults = new List<string[]>();
            IList<string[]> arrayErrors = new List<string[]>();
            string serverSideError = "";

            try
            {
				string action = Requests.GetStringQueryString("action");

                if (action == "get")
                {
					string type = Requests.GetStringQueryString("type");
					// trace is read before the switch, whatever the type.
					int trace = Requests.GetIntQueryString("trace");
					switch (type) {
					case "fetch_by_trace":
						{
							IList<Chip> chips = ChipManager.GetChipsByTrace(trace, ref serverSideError);
							// A null list adds nothing. Any message GetChipsByTrace wrote into
							// serverSideError still produces the errors entry and status 422
							// below.
							if(chips != null) {
								arrayResults.Add(new string[] { "chips", JSONHelper.Serialize<Chip>(chips), "1", "1" });
							}
						}
						break;
					// Unknown types and non-get actions return an empty list without touching the
					// status code.
					default:
						break;
					}
				}
            }
            catch (System.Exception ex)
            {
                serverSideError = ex.Message;
            }

            if (serverSideError.Length > 0)
            {
                arrayErrors.Add(new string[] { "ServerSideError", serverSideError });
            }

            if (arrayErrors.Count > 0)
            {
                arrayResults.Add(new string[] { "errors", Json.Parse(arrayErrors), "1", "1" });
				context.Response.StatusCode = 422;
            }

            responseString = Json.Parse(arrayResults);

            context.Response.Write(responseString);
            context.Response.End();
        }

        public override bool IsReusable
        {
            get { return false; }
        }
    }
}
