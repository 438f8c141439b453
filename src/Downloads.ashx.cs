/*
 * Sends a file from the download folder to a logged-in user as an attachment. The name query value
 * is cut to its file name with Path.GetFileName, so any directory part is dropped. An existing
 * file is read whole into memory and written as application/octet-stream. Otherwise a JSON list
 * with one errMsg pair is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Text;
using System.IO;
using BLL;
using Utility;

namespace Handler
{
    /// <summary>
    /// Downloads 的摘要说明
    /// </summary>
    public class Downloads : AjaxHttpHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            this.CheckSession = true;
            base.ProcessRequest(context);
            string jsonText = "";

            IList<string[]> changeset = new List<string[]>();

            try
            {
                string name = Requests.GetStringQueryString("name");
                if (name != "")
                {
                    // Example: a name of "a/b/report.xls" becomes "report.xls" before it is mapped
                    // under the download folder.
                    string filePath = context.Server.MapPath("../download//" + Path.GetFileName(name));
                    FileInfo fi = new FileInfo(filePath);
                    if (fi.Exists)
                    {
                        FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // The whole file is buffered in one byte array sized from the stream
                        // length cast to int.
                        byte[] bytes = new byte[(int)fs.Length];
                        fs.Read(bytes, 0, bytes.Length);
                        fs.Close();

                        context.Response.ContentType = "application/octet-stream";
                        // The name is URL-encoded as UTF-8, so non-ASCII file names can travel in
                        // the header.
                        context.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fi.Name, System.Text.Encoding.UTF8));
                        context.Response.BinaryWrite(bytes);
                        context.Response.Flush();
                        context.Response.End();
                    }
                    else
                    {
                        changeset.Add(new string[2] { "errMsg", "文件不存在" });
                    }
                }
                else
                {
                    changeset.Add(new string[2] { "errMsg", "参数错误" });
                }
            }
            catch (Exception)
            {
                // The exception detail is not sent; the client sees only a generic message.
                changeset.Add(new string[2] { "errMsg", "异常错误" });
            }

            jsonText = Utility.Json.Parse(changeset);
            context.Response.Write(jsonText);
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
