/*
 * Drives the export and download handlers end to end. A work order with two step records is
 * counted, then exported one record per request into a named CSV. The CSV is downloaded and
 * decoded as GB2312 to check the header, the rows and CSV quoting. The other tests check the
 * refusals: no matching records, a name that climbs out of the folder, a missing file or name, and
 * 401 without a login.
 */
using System.Text;
using System.Text.Json;
using Xunit;

namespace Tests
{
    public class ExportTests
    {
        [Fact]
        public void Step_records_are_counted_and_exported_in_batches_to_a_gb2312_file()
        {
            Api admin = Api.Admin();
            // Maps step id s1 to a display name, so the export shows 登记 for s1 while the unmapped
            // s2 stays as its raw id.
            admin.Post("Flowstepsnames.ashx", "flowstepsname", new { Steps = "[{\"Id\":\"s1\",\"Name\":\"登记\"}]" });
            JsonElement instance = WorkOrderTests.NewInstance(admin);
            admin.Write("InboxInstances.ashx", "post", "inboxInstance", WorkOrderTests.Send(instance, "s2", info: "通过,\"好\""));
            string car = "&car=" + instance.GetProperty("Car");
            Assert.Equal(401, new Api().Get("Exports.ashx?type=fetch_count" + car).Status);
            // Two records: the closed s1 step and the open s2 step created by the send.
            Assert.Equal(2, admin.Get("Exports.ashx?type=fetch_count" + car).Body.GetProperty("exports")[0].GetProperty("Total").GetInt32());

            string name = Api.Unique("e");
            JsonElement first = admin.Get("Exports.ashx?type=do_export&count=1&last_id=0&name=" + name + car).Body.GetProperty("exports")[0];
            Assert.Equal(1, first.GetProperty("Length").GetInt32());
            // Passing the LastId of the first batch as last_id fetches the next one, so with
            // count=1 each call writes one row to the same file.
            admin.Get("Exports.ashx?type=do_export&count=1&last_id=" + first.GetProperty("LastId") + "&name=" + name + car);
            Assert.Equal(1, admin.Body.GetProperty("exports")[0].GetProperty("Length").GetInt32());

            admin.Get("Downloads.ashx?name=" + name + ".csv");
            Assert.Equal("attachment; filename=" + name + ".csv", admin.Response.Content.Headers.ContentDisposition.ToString());
            // GB2312 is not built into .NET Core; without this registration GetEncoding throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string[] lines = Encoding.GetEncoding("gb2312").GetString(admin.Bytes).Split("\r\n");
            Assert.StartsWith("步骤,开始时间", lines[0]);
            Assert.StartsWith("登记,", lines[1]);
            // The info 通过,"好" holds a comma and quotes, so it is written quoted with each quote
            // doubled: "通过,""好""".
            Assert.EndsWith(",\"通过,\"\"好\"\"\"", lines[1]);
            Assert.StartsWith("s2,", lines[2]);
            // The file ends with a CRLF after the second row, so splitting leaves an empty last
            // element.
            Assert.Equal("", lines[3]);
        }

        [Fact]
        public void An_export_refuses_no_records_and_a_name_outside_the_download_folder()
        {
            Api admin = Api.Admin();
            int car = CarTests.AddCar(admin);
            Assert.Equal("指定条件下没有找到加油单！", admin.Get("Exports.ashx?type=fetch_count&car=" + car).Error());
            JsonElement instance = WorkOrderTests.NewInstance(admin, isBedstand: true);
            Assert.Equal(1, admin.Get("Exports.ashx?type=fetch_count&is_bedstand=true&bedstand=" + instance.GetProperty("Bedstand")).Body.GetProperty("exports")[0].GetProperty("Total").GetInt32());
            // The bedstand has one record, so the refusal comes from the name ../x alone.
            admin.Get("Exports.ashx?type=do_export&count=1&last_id=0&is_bedstand=true&bedstand=" + instance.GetProperty("Bedstand") + "&name=../x");
            Assert.Equal("文件名无效！", admin.Error());
        }

        [Fact]
        public void A_download_of_a_missing_file_or_of_no_name_answers_errMsg()
        {
            Assert.Equal(401, new Api().Get("Downloads.ashx?name=none.csv").Status);
            Api api = Api.Admin();
            Assert.Equal("文件不存在", api.Get("Downloads.ashx?name=none.csv").Body.GetProperty("errMsg").GetString());
            Assert.Equal("参数错误", api.Get("Downloads.ashx").Body.GetProperty("errMsg").GetString());
        }
    }
}
