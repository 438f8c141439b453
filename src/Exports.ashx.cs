/*
 * Exports trace records for a car or a bedstand to CSV in two stages, answering each request with
 * a JSON list. type=fetch_count counts the matching traces in an optional date range and returns
 * one Export entry whose Total is that count. type=do_export fetches a batch using count and
 * last_id and writes it as a GB2312 CSV file named name.csv under the download folder. It then
 * returns how many rows it wrote and the last trace id, so the client can ask for the next batch.
 * On error, the data entries are dropped and the reply carries only the errors entry with status
 * 422.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using BLL;
using Model;
using Utility;

namespace Handler
{
    public class Exports : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
            base.ProcessRequest(context);
            string retJson = "";
            IList<string[]> listReturn = new List<string[]>();
            IList<string[]> listErrors = new List<string[]>();
            string errMsg = "";
            try
            {
                string type = Requests.GetStringQueryString("type");
                int lastId = 0;
                int count = 0;
                // is_bedstand decides which id parameter is read: "bedstand" when true, "car"
                // otherwise. The chosen value is passed to TraceManager together with the flag.
                bool isBedstand = Requests.GetBoolQueryString("is_bedstand");
                int carBedstand = isBedstand ? Requests.GetIntQueryString("bedstand") : Requests.GetIntQueryString("car");
                string name = "";
                IList<Export> exports = new List<Export>();
                switch (type)
                {
                    case "fetch_count":
                        string startDateString = Requests.GetStringQueryString("start_date");
                        DateTime? startDate = null;
                        // Dates are optional. A missing or empty parameter leaves that bound null,
                        // and a non-empty one is parsed as a JSON date.
                        if (startDateString != null && startDateString.Length > 0)
                            startDate = Utility.JSONHelper.Deserialize<DateTime>(startDateString);

                        string endDateString = Requests.GetStringQueryString("end_date");
                        DateTime? endDate = null;
                        if (endDateString != null && endDateString.Length > 0)
                            endDate = Utility.JSONHelper.Deserialize<DateTime>(endDateString);

                        count = TraceManager.GetTracesCountForExport(carBedstand, isBedstand, startDate, endDate, ref errMsg);

                        // A zero count is reported as an error so the client does not start an
                        // export. A negative count adds no entry here.
                        if (count == 0)
                        {
                            errMsg = "指定条件下没有找到加油单！";

                        }
                        else
                        {
                            if (count > 0)
                            {
                                try
                                {
                                    Export export = new Export();
                                    // Length 0 with Total set tells the client how many rows exist
                                    // before any batch has been written.
                                    export.Id = 1;
                                    export.Length = 0;
                                    export.Total = count;
                                    exports.Add(export);

                                    listReturn.Add(new string[] { "exports", Utility.JSONHelper.Serialize(exports), "1", "1" });
                                }
                                catch (Exception e)
                                {
                                    errMsg = e.Message;
                                }
                            }
                        }
                        break;

                    case "do_export":
                        lastId = Requests.GetIntQueryString("last_id");
                        string sdString = Requests.GetStringQueryString("start_date");
                        count = Requests.GetIntQueryString("count");
                        name = Requests.GetStringQueryString("name");
                        DateTime? sDate = null;
                        if (sdString != null && sdString.Length > 0)
                            sDate = Utility.JSONHelper.Deserialize<DateTime>(sdString);

                        string edString = Requests.GetStringQueryString("end_date");
                        DateTime? eDate = null;
                        if (edString != null && edString.Length > 0)
                            eDate = Utility.JSONHelper.Deserialize<DateTime>(edString);

                        IList<TraceExport> tracesForExport = TraceManager.GetTracesForExport(count, carBedstand, isBedstand, lastId, sDate, eDate, ref errMsg);
                        // A null list is handled as "too much data", which is a separate case from
                        // an empty list.
                        if (tracesForExport == null)
                        {
                            errMsg = "数据量过大,请适当缩小时间范围！";
                        }
                        else if (lastId == 0 && tracesForExport.Count == 0)
                        {
                            errMsg = "指定条件下没有找到加油单！";
                        }

                        else
                        {
                            try
                            {
                                Export export = new Export();
                                // last starts as the incoming lastId. If the batch ends with trace
                                // Id 540, last becomes 540, and the client sends last_id=540 to
                                // get the following batch.
                                int last = lastId;
                                if (tracesForExport.Count > 0)
                                {
                                    last = tracesForExport[tracesForExport.Count - 1].Id;
                                    // The header row is written only for the first batch, when
                                    // lastId is 0 or less.
                                    StringBuilder t = GetTracesTextForExport(tracesForExport, lastId <= 0, isBedstand);
                                    byte[] bts = Encoding.GetEncoding("gb2312").GetBytes(t.ToString());
                                    // The folder and the target path are both normalized with
                                    // GetFullPath, and the folder ends in exactly one separator.
                                    // That way the prefix test compares like with like, and a
                                    // sibling folder such as download2 does not match download.
                                    string downloadDir = Path.GetFullPath(HttpContext.Current.Server.MapPath("../download/"))
                                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                    string path = Path.GetFullPath(Path.Combine(downloadDir, name + ".csv"));
                                    // A name that resolves outside the download folder, such as
                                    // one containing ..\, throws here. The inner catch then turns
                                    // the exception message into the reply's error.
                                    if (!path.StartsWith(downloadDir, StringComparison.OrdinalIgnoreCase))
                                    {
                                        throw new ArgumentException("文件名无效！");
                                    }
                                    Function.BytesToFile(bts, path);
                                }

                                export.Id = 1;
                                export.Length = tracesForExport.Count;
                                export.LastId = last;
                                exports.Add(export);

                                listReturn.Add(new string[] { "exports", Utility.JSONHelper.Serialize(exports), "1", "1" });
                            }
                            catch (Exception e)
                            {
                                errMsg = e.Message;
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {

                errMsg = e.Message;
            }
            if (errMsg.Length > 0)
            {
                listErrors.Add(new string[] { "ServerSideError", errMsg });
            }
            if (listErrors.Count > 0)
            {
                // Clearing listReturn drops any partial data, so an error reply holds only the
                // errors entry.
                listReturn.Clear();
                listReturn.Add(new string[] { "errors", Utility.Json.Parse(listErrors), "1", "1" });
                context.Response.StatusCode = 422;
            }
            retJson = Utility.Json.Parse(listReturn);
            context.Response.ContentType = "text/plain";
            context.Response.Write(retJson);
            context.Response.End();
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public override bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 流程履历导出
        /// </summary>
        private StringBuilder GetTracesTextForExport(IList<TraceExport> listTrace, bool isFirst, bool isBedstand)
        {
            // Builds the CSV text: an optional header row, then one CRLF-terminated row per trace
            // with nine columns. The sixth column is the vehicle type for bedstand exports and the
            // bedstand name for car exports, in both the header and the rows.
            StringBuilder tracesText = new StringBuilder();
            TraceExport trace;
            if (isFirst)
            {
                tracesText.Append("步骤");
                tracesText.Append(",");
                tracesText.Append("开始时间");
                tracesText.Append(",");
                tracesText.Append("实际完成时间");
                tracesText.Append(",");
                tracesText.Append("任务期限");
                tracesText.Append(",");
                tracesText.Append("到期时间");
                tracesText.Append(",");
                if (isBedstand)
                {
                    tracesText.Append("车型");
                }
                else
                {
                    tracesText.Append("台架");
                }
                tracesText.Append(",");
                tracesText.Append("处理组织");
                tracesText.Append(",");
                tracesText.Append("处理人");
                tracesText.Append(",");
                tracesText.Append("处理信息");
                tracesText.Append("\r\n");
            }
            for (int i = 0, count = listTrace.Count; i < count; i++)
            {
                trace = listTrace[i];
                // The step id is turned into its name. Text fields go through CsvField, while
                // dates and numbers are appended in their default string form.
                tracesText.Append(CsvField(FlowstepsnameManager.GetStepNameById(trace.Step)));
                tracesText.Append(",");
                tracesText.Append(trace.StartDate);
                tracesText.Append(",");
                tracesText.Append(trace.EndDate);
                tracesText.Append(",");
                tracesText.Append(trace.DueDays);
                tracesText.Append(",");
                tracesText.Append(trace.YellowDue);
                tracesText.Append(",");
                if (isBedstand)
                {
                    tracesText.Append(CsvField(trace.VehicletypeName));
                }
                else
                {
                    tracesText.Append(CsvField(trace.BedstandName));
                }
                tracesText.Append(",");
                tracesText.Append(CsvField(trace.OrganizationName));
                tracesText.Append(",");
                tracesText.Append(CsvField(trace.HandlerName));
                tracesText.Append(",");
                tracesText.Append(CsvField(trace.Info));
                tracesText.Append("\r\n");
            }

            return tracesText;
        }

        /// <summary>
        /// CSV 字段：含逗号、引号或换行时加引号，内部引号加倍
        /// </summary>
        private static string CsvField(string text)
        {
            // Null, or text with no comma, quote, CR or LF, is returned unchanged, and Append adds
            // nothing for null. Otherwise the value is wrapped in quotes with inner quotes
            // doubled, so a,"b" becomes "a,""b""".
            if (text == null || text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
            {
                return text;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
