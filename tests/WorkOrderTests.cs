/*
 * Tests the work-order life cycle: opening an instance on a car or bedstand, sending it from step
 * to step, and ending, aborting and upgrading it. It also covers the console records a step
 * creates and the paged queries over step records. NewInstance and Send are shared with the export
 * tests. NewInstance returns the instance row, whose Trace is its current step record, and Send
 * builds the inbox payload that closes that record and opens the next. A send must use the Trace
 * of the latest instance row, because an already handled record is refused.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    public class WorkOrderTests
    {
        /// <summary>
        /// Wraps Unix milliseconds as a quoted JSON date string and URL-escapes it. For a time 1000
        /// ms after the epoch, the text before escaping is "\/Date(1000)\/", quotes included.
        /// DateTimeOffset applies the local offset to a local time such as DateTime.Now.
        /// </summary>
        internal static string Date(DateTime time) =>
            Uri.EscapeDataString("\"\\/Date(" + new DateTimeOffset(time).ToUnixTimeMilliseconds() + ")\\/\"");

        /// <summary>Opens a work order for a new car (or for a new bedstand) at step s1; returns the instance.</summary>
        internal static JsonElement NewInstance(Api admin, bool isBedstand = false)
        {
            // A bedstand id goes into the same Car field of the payload, and IsBedstand tells the
            // two cases apart.
            int subject = isBedstand ? CarTests.AddBedstand(admin) : CarTests.AddCar(admin);
            admin.Write("Newinstances.ashx", "post", "newinstance",
                new { Flow = 1, Flowversion = 1, IsBedstand = isBedstand, Car = subject, Description = "", NextStep = "s1", NextOrganization = 1 });
            Assert.Equal(200, admin.Status);
            // The ValueKind check skips rows whose Car or Bedstand is null. Single fails the test
            // unless exactly one instance matches the new subject.
            return admin.Rows("Instances").Single(i => i.GetProperty(isBedstand ? "Bedstand" : "Car").ValueKind == JsonValueKind.Number
                && i.GetProperty(isBedstand ? "Bedstand" : "Car").GetInt32() == subject);
        }

        /// <summary>
        /// By default the send goes with handler 1, unlocked and info 通过, to organization 2, with
        /// user 1 in the outbox. A nextStepType of end makes the send end the work order.
        /// </summary>
        internal static object Send(JsonElement instance, string nextStep, string nextStepType = "", int handler = 1, bool locked = false, string info = "通过") => new
        {
            Instance = instance.GetProperty("Id").GetInt32(), Trace = instance.GetProperty("Trace").GetInt32(), Description = "", OutboxUsers = new[] { 1 },
            CurrentInfo = info, CurrentHandler = handler, CurrentIsHandlerLocked = locked, CurrentUser = 0,
            NextStep = nextStep, NextStepType = nextStepType, NextOrganization = 2
        };

        /// <summary>
        /// Reads the instance row again, because Step, Trace and IsEnded change after each handler
        /// call while the JsonElement passed in does not.
        /// </summary>
        private static JsonElement Instance(Api api, JsonElement instance) => api.Row("Instances", instance.GetProperty("Id").GetInt32()).Value;

        [Fact]
        public void A_work_order_opens_with_its_first_step_and_needs_a_car()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin);
            Assert.Equal("s1", instance.GetProperty("Step").GetString());
            Assert.False(instance.GetProperty("IsEnded").GetBoolean());
            // A fresh instance has exactly one step record, the one its Trace points to.
            JsonElement trace = admin.Get("traces.ashx?type=top_traces_by_instance&count=5&instance=" + instance.GetProperty("Id")).Body.GetProperty("traces").EnumerateArray().Single();
            Assert.Equal(instance.GetProperty("Trace").GetInt32(), trace.GetProperty("Id").GetInt32());
            Assert.Equal(1, trace.GetProperty("Organization").GetInt32());

            admin.Write("Newinstances.ashx", "post", "newinstance", new { Flow = 1, Flowversion = 1, IsBedstand = false, Car = (int?)null, Description = "", NextStep = "s1", NextOrganization = 1 });
            Assert.Equal("车辆不能为空", admin.Error());
        }

        [Fact]
        public void A_work_order_is_sent_on_and_ends()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin);
            admin.Write("InboxInstances.ashx", "post", "inboxInstance", Send(instance, "s2"));
            JsonElement sent = Instance(admin, instance);
            Assert.Equal("s2", sent.GetProperty("Step").GetString());
            // Sending closes the current record and opens a new one, so Trace changes.
            Assert.NotEqual(instance.GetProperty("Trace").GetInt32(), sent.GetProperty("Trace").GetInt32());
            // Records come newest first, so index 1 is the closed s1 record, which keeps the info
            // and handler given in the send.
            JsonElement closed = admin.Get("traces.ashx?type=top_traces_by_instance&count=5&instance=" + sent.GetProperty("Id")).Body.GetProperty("traces")[1];
            Assert.Equal("通过", closed.GetProperty("Info").GetString());
            Assert.Equal(1, closed.GetProperty("Handler").GetInt32());

            // The old row still points at the closed record, so a second send from it is refused.
            admin.Write("InboxInstances.ashx", "post", "inboxInstance", Send(instance, "s2"));
            Assert.Equal("流程履历不存在或已处理", admin.Error());

            // Sent from the updated row with step type end, the order ends on step done.
            admin.Write("InboxInstances.ashx", "post", "inboxInstance", Send(sent, "done", "end"));
            JsonElement ended = Instance(admin, instance);
            Assert.True(ended.GetProperty("IsEnded").GetBoolean());
            Assert.Equal("done", ended.GetProperty("Step").GetString());
        }

        [Fact]
        public void Only_the_logged_in_user_may_handle_a_locked_step()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin);
            // With locked set, a handler other than the logged-in admin, user 1, is refused.
            admin.Write("InboxInstances.ashx", "post", "inboxInstance", Send(instance, "s2", handler: 99, locked: true));
            Assert.Equal("处理人被锁定为当前登录用户，不能选择其他用户作为处理人", admin.Error());
        }

        [Fact]
        public void A_work_order_is_aborted_and_every_missing_field_is_reported()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin);
            admin.Write("Abortinstances.ashx", "post", "abortinstance", new { Instance = instance.GetProperty("Id").GetInt32(), AbortStep = "终止", OutboxUsers = new[] { 1 } });
            JsonElement aborted = Instance(admin, instance);
            Assert.True(aborted.GetProperty("IsEnded").GetBoolean());
            Assert.Equal("终止", aborted.GetProperty("Step").GetString());

            // A second abort of an order that has already ended is refused.
            admin.Write("Abortinstances.ashx", "post", "abortinstance", new { Instance = instance.GetProperty("Id").GetInt32(), AbortStep = "终止", OutboxUsers = new[] { 1 } });
            Assert.Equal("工作单不存在或已结束", admin.Error());
            // All three missing fields are reported at once, joined by | in one message.
            admin.Write("Abortinstances.ashx", "post", "abortinstance", new { Instance = (int?)null, AbortStep = "", OutboxUsers = new int[0] });
            Assert.Equal("工作单编号不能为空|结束步骤不能为空|发件人不能为空", admin.Error());
        }

        [Fact]
        public void An_upgrade_ends_the_work_order_and_opens_one_on_the_new_flow_version()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin);
            int bedstand = CarTests.AddBedstand(admin), car = instance.GetProperty("Car").GetInt32();
            // Per the assertions below, the old order moves to UpgradeStep. A new order opens on
            // NewFlowversion for the bedstand, at NewStep, keeping the car and storing RecoveStep.
            admin.Write("UpgradeInstances.ashx", "post", "upgradeInstance", new
            {
                Instance = instance.GetProperty("Id").GetInt32(), Bedstand = bedstand, Trace = instance.GetProperty("Trace").GetInt32(), Car = car, Flow = 1,
                NewFlowversion = 2, UpgradeStep = "升级", RecoveStep = "s1", NewStep = "n1", NewOrganization = 1, OutboxUsers = new[] { 1 }, NewOutboxUsers = new[] { 1 }
            });
            Assert.Equal("升级", Instance(admin, instance).GetProperty("Step").GetString());
            // The new order is found by the bedstand just added, since only it refers to that
            // bedstand.
            JsonElement upgraded = admin.Rows("Instances").Single(i => i.GetProperty("Bedstand").ValueKind == JsonValueKind.Number && i.GetProperty("Bedstand").GetInt32() == bedstand);
            Assert.Equal(2, upgraded.GetProperty("Flowversion").GetInt32());
            Assert.Equal("n1", upgraded.GetProperty("Step").GetString());
            Assert.Equal("s1", upgraded.GetProperty("RecoveStep").GetString());
            Assert.Equal(car, upgraded.GetProperty("Car").GetInt32());
        }

        [Fact]
        public void A_step_opens_a_console_record_for_each_console_of_its_organization()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin);
            // The first step went to organization 1, so there is one console record per console of
            // that organization.
            JsonElement[] chips = admin.Get("Chip.ashx?action=get&type=fetch_by_trace&trace=" + instance.GetProperty("Trace")).Body.GetProperty("chips").EnumerateArray().ToArray();
            int[] consoles = admin.Get("Startups.ashx").Rows("Consoles", "startup").Where(c => c.GetProperty("Organization").GetInt32() == 1).Select(c => c.GetProperty("Id").GetInt32()).OrderBy(c => c).ToArray();
            // Both id lists are sorted, so the order the handlers return them in does not matter.
            Assert.Equal(consoles, chips.Select(c => c.GetProperty("Console").GetInt32()).OrderBy(c => c).ToArray());
            Assert.False(chips[0].GetProperty("IsSent").GetBoolean());

            // This call builds the query itself and so adds the sync token explicitly.
            admin.Post("ConsoleChips.ashx?action=post&sync_token=" + Uri.EscapeDataString(Api.Token), "consoleChip", new { Chip = chips[0].GetProperty("Id").GetInt32() });
            JsonElement sent = admin.Get("Chip.ashx?action=get&type=fetch_by_trace&trace=" + instance.GetProperty("Trace")).Body.GetProperty("chips")[0];
            Assert.True(sent.GetProperty("IsSent").GetBoolean());
            // Sender is the logged-in admin, user 1.
            Assert.Equal(1, sent.GetProperty("Sender").GetInt32());
            Assert.Equal("控制台履历ID不能为空", admin.Post("ConsoleChips.ashx?action=post&sync_token=" + Uri.EscapeDataString(Api.Token), "consoleChip", new { Chip = 0 }).Error());
        }

        [Fact]
        public void Step_records_are_paged_by_work_order_and_found_by_car_and_user()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin);
            admin.Write("InboxInstances.ashx", "post", "inboxInstance", Send(instance, "s2"));
            string id = instance.GetProperty("Id").ToString();
            JsonElement newest = admin.Get("traces.ashx?type=top_traces_by_instance&count=1&instance=" + id).Body.GetProperty("traces").EnumerateArray().Single();
            Assert.Equal("s2", newest.GetProperty("Step").GetString());
            // The StartDate of the newest record, sent as a JSON string, is the cursor. The next
            // query returns the record before it, here the original s1 record.
            string start = Uri.EscapeDataString(JsonSerializer.Serialize(newest.GetProperty("StartDate").GetString()));
            JsonElement older = admin.Get("traces.ashx?type=more_traces_by_instance&count=1&instance=" + id + "&start_date=" + start).Body.GetProperty("traces").EnumerateArray().Single();
            Assert.Equal(instance.GetProperty("Trace").GetInt32(), older.GetProperty("Id").GetInt32());

            // From yesterday on, both records of the car are found; from tomorrow on, none are.
            admin.Get("traces.ashx?type=traces_by_car&car=" + instance.GetProperty("Car") + "&start_date=" + Date(DateTime.Now.AddDays(-1)));
            Assert.Equal(2, admin.Body.GetProperty("traces").GetArrayLength());
            Assert.Equal(0, admin.Get("traces.ashx?type=traces_by_car&car=" + instance.GetProperty("Car") + "&start_date=" + Date(DateTime.Now.AddDays(1))).Body.GetProperty("traces").GetArrayLength());

            Assert.Equal(401, new Api().Get("traces.ashx?type=top_previous_traces&count=50").Status);
            // The closed s1 record shows up among the previous records for the logged-in admin.
            Assert.Contains(admin.Get("traces.ashx?type=top_previous_traces&count=50").Body.GetProperty("traces").EnumerateArray(), t => t.GetProperty("Id").GetInt32() == older.GetProperty("Id").GetInt32());
        }

        [Fact]
        public void Step_records_of_a_bedstand_need_a_start_date_at_most_60_days_back()
        {
            Api admin = Api.Admin();
            JsonElement instance = NewInstance(admin, isBedstand: true);
            string bedstand = "traces.ashx?type=traces_by_bedstand&bedstand=" + instance.GetProperty("Bedstand");
            Assert.Equal(1, admin.Get(bedstand + "&start_date=" + Date(DateTime.Now.AddDays(-1))).Body.GetProperty("traces").GetArrayLength());
            // Without start_date the bedstand query is refused.
            Assert.Equal("开始日期不能为空", admin.Get(bedstand).Error());
            // With no end_date given, a start 100 days back still exceeds the 60-day span.
            Assert.Equal("开始日期与结束日期间隔不能超出60天", admin.Get(bedstand + "&start_date=" + Date(DateTime.Now.AddDays(-100))).Error());
            // A start two days after the end is refused.
            Assert.Equal("开始日期不能大于结束日期", admin.Get(bedstand + "&start_date=" + Date(DateTime.Now.AddDays(2)) + "&end_date=" + Date(DateTime.Now)).Error());
        }
    }
}
