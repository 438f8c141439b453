/*
 * Checks the create, update and delete rules of the master-data handlers through an admin session.
 * Names must be unique and at most 20 characters, and an organization is required where the
 * handler has one. A delete leaves the row readable with IsDeleted set. Seeded consoles,
 * workshops, flows and flow versions are edited in place by fixed ids. The step-name handler
 * accepts only a JSON list and only from a logged-in caller.
 */
using Xunit;

namespace Tests
{
    public class MasterDataTests
    {
        [Fact]
        public void Vehicle_types_are_added_changed_and_deleted()
        {
            Api admin = Api.Admin();
            string name = Api.Unique("车型");
            int id = admin.Write("Vehicletypes.ashx", "post", "vehicleType", new { Name = name, Description = "" }).Id("vehicletype");
            // The second post reuses the name just created, so it must fail the uniqueness check
            // reported under Name.
            Assert.Equal("不能重复", admin.Write("Vehicletypes.ashx", "post", "vehicleType", new { Name = name, Description = "" }).Error("Name"));
            // 21 characters, one past the 20-character limit.
            admin.Write("Vehicletypes.ashx", "put", "vehicleType", new { Name = new string('v', 21), Description = "" }, id);
            Assert.Equal("长度不能超过20字符", admin.Error("Name"));
            admin.Write("Vehicletypes.ashx", "put", "vehicleType", new { Name = name, Description = "d" }, id);
            Assert.Equal("d", admin.Row("Vehicletypes", id).Value.GetProperty("Description").GetString());
            // Delete is soft: the row can still be read afterwards, flagged by IsDeleted.
            admin.Write("Vehicletypes.ashx", "delete", "vehicleType", "", id);
            Assert.True(admin.Row("Vehicletypes", id).Value.GetProperty("IsDeleted").GetBoolean());
        }

        [Fact]
        public void Test_types_need_a_unique_name_and_an_organization()
        {
            Api admin = Api.Admin();
            string name = Api.Unique("试验");
            int id = admin.Write("Testtype.ashx", "post", "testtype", new { Name = name, Nickname = "", Organization = 1, Description = "" }).Id("testtype");
            // An Organization of 0 counts as empty.
            Assert.Equal("不能为空", admin.Write("Testtype.ashx", "put", "testtype", new { Name = name, Nickname = "", Organization = 0, Description = "" }, id).Error("Organization"));
            Assert.Equal("不能重复", admin.Write("Testtype.ashx", "post", "testtype", new { Name = name, Nickname = "", Organization = 1, Description = "" }).Error("Name"));
            admin.Write("Testtype.ashx", "put", "testtype", new { Name = name, Nickname = "n", Organization = 2, Description = "" }, id);
            Assert.Equal(2, admin.Row("Testtypes", id).Value.GetProperty("Organization").GetInt32());
            admin.Write("Testtype.ashx", "delete", "testtype", "", id);
            Assert.True(admin.Row("Testtypes", id).Value.GetProperty("IsDeleted").GetBoolean());
        }

        [Fact]
        public void A_seeded_console_is_edited()
        {
            Api admin = Api.Admin();
            admin.Write("consoles.ashx", "put", "console", new { Name = "一号控制台", Organization = 1, Description = "d", HelpText = "帮助" }, 1);
            Assert.Equal("帮助", admin.Row("Consoles", 1).Value.GetProperty("HelpText").GetString());
            Assert.Equal("不能为空", admin.Write("consoles.ashx", "put", "console", new { Name = "一号控制台", Organization = 0, Description = "", HelpText = "" }, 1).Error("Organization"));
            // 二号控制台 is the name of another seeded console, so giving it to console 1 is refused.
            Assert.Equal("不能重复", admin.Write("consoles.ashx", "put", "console", new { Name = "二号控制台", Organization = 1, Description = "", HelpText = "" }, 1).Error("Name"));
        }

        [Fact]
        public void A_seeded_workshop_is_edited()
        {
            Api admin = Api.Admin();
            // Moves seeded workshop 1 to organization 2, then reads the row back by its id to
            // confirm.
            admin.Write("workshops.ashx", "put", "workshop", new { Number = "W01", Organization = 2, Description = "d" }, 1);
            Assert.Equal(2, admin.Row("Workshops", 1).Value.GetProperty("Organization").GetInt32());
            // The duplicate Number is reported under the Name key, not under Number.
            Assert.Equal("不能重复", admin.Write("workshops.ashx", "put", "workshop", new { Number = "W02", Organization = 1, Description = "" }, 1).Error("Name"));
            // A null Organization is refused here, as 0 is in the other handlers.
            Assert.Equal("不能为空", admin.Write("workshops.ashx", "put", "workshop", new { Number = "W01", Organization = (int?)null, Description = "" }, 1).Error("Organization"));
        }

        [Fact]
        public void A_seeded_flow_is_edited()
        {
            Api admin = Api.Admin();
            admin.Write("Flows.ashx", "put", "flow", new { Name = "台架试验", Description = "d", HelpText = "h" }, 2);
            Assert.Equal("h", admin.Row("Flows", 2).Value.GetProperty("HelpText").GetString());
            // 整车试验 is held by another seeded flow, so renaming flow 2 to it is refused.
            Assert.Equal("不能重复", admin.Write("Flows.ashx", "put", "flow", new { Name = "整车试验", Description = "", HelpText = "" }, 2).Error("Name"));
        }

        [Fact]
        public void A_seeded_flow_version_is_edited()
        {
            Api admin = Api.Admin();
            // Version 3 is written with Flow 2; the test checks only for status 200 and the new
            // Description.
            admin.Write("Flowversions.ashx", "put", "flowversion", new { Flow = 2, Name = "V1", Description = "改过" }, 3);
            Assert.Equal(200, admin.Status);
            Assert.Equal("改过", admin.Row("Flowversions", 3).Value.GetProperty("Description").GetString());
        }

        [Fact]
        public void Step_names_must_be_a_json_list()
        {
            Assert.Equal(401, new Api().Post("Flowstepsnames.ashx", "flowstepsname", new { Steps = "[]" }).Status);
            // Text that does not parse as JSON is refused with 422; the same Api then posts a
            // valid list and gets 200.
            Api api = Api.Admin().Post("Flowstepsnames.ashx", "flowstepsname", new { Steps = "not json" });
            Assert.Equal(422, api.Status);
            Assert.Equal(200, api.Post("Flowstepsnames.ashx", "flowstepsname", new { Steps = "[{\"Id\":\"s0\",\"Name\":\"登记\"}]" }).Status);
        }
    }
}
