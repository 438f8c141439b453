/*
 * Answers read-only trace queries for a session user, chosen by the "type" query parameter. Each
 * branch reads its own parameters, parses optional dates with JSONHelper and asks TraceManager for
 * a list, which is added as a "traces" row when it is not null. Any error, whether set by
 * TraceManager through ref or by an exception, replaces the whole reply with a single "errors" row
 * and status 422. An unknown type adds no row.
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
    /// Traces 的摘要说明
    /// </summary>
    public class Traces : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
            base.ProcessRequest(context);
            string data = "";
            IList<string[]> changesetCs = new List<string[]>();
            IList<string[]> errors = new List<string[]>();
            string error = "";

            try
            {
                string type = Requests.GetStringQueryString("type");
                // Unlike the write handlers, no sync_token is needed and no changeset is fetched.
                if (type == "top_traces_by_instance")
                {
                    int instance = Requests.GetIntQueryString("instance");
                    int count = Requests.GetIntQueryString("count");
                    // A null start date here asks for the newest traces; the "more" branch below
                    // passes a date to page further.
                    IList<Trace> traces = TraceManager.GetTraceByInstance(instance, count, null, ref error);
                    // A null list adds no row, leaving the reply empty unless an error was also
                    // set.
                    if (traces != null) changesetCs.Add(new string[] { "traces", JSONHelper.Serialize<Trace>(traces), "1", "1" });
                }
                else if (type == "more_traces_by_instance")
                {
                    int instance = Requests.GetIntQueryString("instance");
                    int count = Requests.GetIntQueryString("count");
                    string start_date = Requests.GetStringQueryString("start_date");
                    DateTime? startDate = null;
                    if (start_date != null && start_date.Length > 0)
                    {
                        // Dates are parsed as JSON values, so start_date must use the format
                        // JSONHelper reads; a bad value throws and becomes a ServerSideError.
                        startDate = JSONHelper.Deserialize<DateTime>(start_date);
                    }
                    IList<Trace> traces = TraceManager.GetTraceByInstance(instance, count, startDate, ref error);
                    if (traces != null) changesetCs.Add(new string[] { "traces", JSONHelper.Serialize<Trace>(traces), "1", "1" });
                }
                else if (type == "traces_by_car")
                {
                    int car = Requests.GetIntQueryString("car");
                    string start_date = Requests.GetStringQueryString("start_date");
                    DateTime? startDate = null;
                    if (start_date != null && start_date.Length > 0)
                    {
                        startDate = JSONHelper.Deserialize<DateTime>(start_date);
                    }
                    string end_date = Requests.GetStringQueryString("end_date");
                    DateTime? endDate = null;
                    if (end_date != null && end_date.Length > 0)
                    {
                        endDate = JSONHelper.Deserialize<DateTime>(end_date);
                    }
                    // Either date may be null here; the car query passes missing bounds through
                    // without defaults or range checks.
                    IList<Trace> traces = TraceManager.GetTraceByCar(car, startDate, endDate, ref error);
                    if (traces != null) changesetCs.Add(new string[] { "traces", JSONHelper.Serialize<Trace>(traces), "1", "1" });
                }
                else if (type == "traces_by_bedstand")
                {
                    int bedstand = Requests.GetIntQueryString("bedstand");
                    string start_date = Requests.GetStringQueryString("start_date");
                    DateTime? startDate = null;
                    if (start_date != null && start_date.Length > 0)
                    {
                        startDate = JSONHelper.Deserialize<DateTime>(start_date);
                    }
                    string end_date = Requests.GetStringQueryString("end_date");
                    DateTime? endDate = null;
                    if (end_date != null && end_date.Length > 0)
                    {
                        endDate = JSONHelper.Deserialize<DateTime>(end_date);
                    }
                    IList<Trace> traces;
                    // A missing end date defaults to the current server time before the range
                    // checks.
                    if (endDate == null)
                    {
                        endDate = DateTime.Now;
                    }
                    // A start date is required for bedstand queries, unlike the car query.
                    if (startDate == null)
                    {
                        error = "开始日期不能为空";
                        traces = null;
                    }
                    else
                    {
                        TimeSpan dateSpan = ((DateTime)endDate).Subtract((DateTime)startDate);
                        // TimeSpan.Days counts whole days and drops the rest. Example: an end 60
                        // days and 23 hours after the start gives Days = 60 and passes; 61 days
                        // fails.
                        if (dateSpan.Days > 60)
                        {
                            error = "开始日期与结束日期间隔不能超出60天";
                            traces = null;
                        }
                        else if (dateSpan.Days < 0)
                        {
                            error = "开始日期不能大于结束日期";
                            traces = null;
                        }
                        else
                        {
                            traces = TraceManager.GetTraceByBedstand(bedstand, startDate, endDate, ref error);
                        }
                    }
                    if (traces != null) changesetCs.Add(new string[] { "traces", JSONHelper.Serialize<Trace>(traces), "1", "1" });
                }
                else if (type == "top_previous_traces")
                {
                    int count = Requests.GetIntQueryString("count");
                    IList<Trace> traces = TraceManager.GetTopPreviousTrace(count, ref error);
                    if (traces != null) changesetCs.Add(new string[] { "traces", JSONHelper.Serialize<Trace>(traces), "1", "1" });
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
                // On error, any rows already added are dropped, so the client gets only the errors
                // row.
                changesetCs.Clear();
                changesetCs.Add(new string[] { "errors", Json.Parse(errors), "1", "1" });
                context.Response.StatusCode = 422;
            }

            data = Json.Parse(changesetCs);

            // The reply is sent as plain text, even though its body is the same JSON form the
            // other handlers write.
            context.Response.ContentType = "text/plain";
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
    }
}
