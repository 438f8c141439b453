/*
 * Drives the car and bedstand handlers over HTTP as admin and checks per-field validation errors,
 * rights, soft deletion, retire and restore, paging of retired cars and bedstand sorting. Each
 * write sends a sync token, so its reply holds a changeset with the affected row, which Row reads
 * from that same reply.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    public class CarTests
    {
        /// <summary>
        /// Anonymous model whose property names become the JSON keys; owner, test type and vehicle
        /// type are all id 1.
        /// </summary>
        internal static object NewCar(string number) =>
            new { Number = number, Owner = 1, Testtype = 1, Vehicletype = 1, Status = "", Description = "" };

        internal static int AddCar(Api admin)
        {
            return admin.Write("Cars.ashx", "post", "car", NewCar(Api.Unique("C"))).Id("car");
        }

        /// <summary>
        /// A null name gets a unique one; only a test of duplicate names passes its own.
        /// </summary>
        internal static int AddBedstand(Api admin, string name = null)
        {
            return admin.Write("Bedstand.ashx", "post", "bedstand", new { Name = name ?? Api.Unique("B"), Nickname = "", Tag = "", Organization = 1, Description = "" }).Id("bedstand");
        }

        [Fact]
        public void Car_owners_add_change_and_delete_cars()
        {
            Api admin = Api.Admin();
            // A role with an empty Power string; the user created with it is refused with 403 when
            // adding a car.
            int role = admin.Write("Roles.ashx", "post", "role", new { Name = Api.Unique("R"), Power = "", Description = "" }).Id("role");
            UserTests.AddUser(admin, out string phone, out _, role);
            // The new user logs in with the phone AddUser returns and the password hhhhhh.
            Assert.Equal(403, Api.LoggedIn(phone, "hhhhhh").Write("Cars.ashx", "post", "car", NewCar(Api.Unique("C"))).Status);

            string number = Api.Unique("C");
            int id = admin.Write("Cars.ashx", "post", "car", NewCar(number)).Id("car");
            Assert.NotNull(admin.Row("Cars", id));
            // A second post with the same number is refused, with the error under the Number key.
            Assert.Equal("不能重复", admin.Write("Cars.ashx", "post", "car", NewCar(number)).Error("Number"));
            // One reply reports both the empty Number and the Owner of 0, each under its own key,
            // so Error reads admin's last reply twice.
            admin.Write("Cars.ashx", "post", "car", new { Number = "", Owner = 0, Testtype = 1, Vehicletype = 1, Status = "", Description = "" });
            Assert.Equal("不能为空", admin.Error("Number"));
            Assert.Equal("不能为空", admin.Error("Owner"));

            admin.Write("Cars.ashx", "put", "car", new { Number = number, Owner = 1, Testtype = 1, Vehicletype = 1, Status = "在试", Description = "" }, id);
            Assert.Equal("在试", admin.Row("Cars", id).Value.GetProperty("Status").GetString());
            // An empty string is posted as the field as it is; the row stays in the changeset with
            // IsDeleted true instead of vanishing.
            admin.Write("Cars.ashx", "delete", "car", "", id);
            Assert.True(admin.Row("Cars", id).Value.GetProperty("IsDeleted").GetBoolean());
        }

        [Fact]
        public void A_retired_car_leaves_the_live_lists_until_it_is_restored()
        {
            Api admin = Api.Admin();
            int id = AddCar(admin);
            // A null Car gives an error under the default ServerSideError key.
            Assert.Equal("车辆编号不能为空", admin.Write("CarRetires.ashx", "post", "carRetire", new { Car = (int?)null }).Error());

            admin.Write("CarRetires.ashx", "post", "carRetire", new { Car = id });
            Assert.True(admin.Row("Cars", id).Value.GetProperty("IsRetired").GetBoolean());
            // Startup leaves the retired car out even though the changeset still holds it flagged.
            Assert.Null(admin.Get("Startups.ashx").Row("Cars", id, "startup"));
            // With count 1, top_retired returns the most recently retired car.
            Assert.Equal(id, admin.Get("Cars.ashx?action=get&type=top_retired&count=1").Body.GetProperty("cars")[0].GetProperty("Id").GetInt32());

            admin.Write("carrestores.ashx", "post", "carRestore", new { Car = id });
            Assert.NotNull(admin.Get("Startups.ashx").Row("Cars", id, "startup"));
            // After a restore the car is back in Startup, and a Car of 0 fails with the same text
            // as null did.
            Assert.Equal("车辆编号不能为空", admin.Write("carrestores.ashx", "post", "carRestore", new { Car = 0 }).Error());
        }

        [Fact]
        public void Retired_cars_are_paged_newest_first_and_searched_by_number()
        {
            Api admin = Api.Admin();
            int older = AddCar(admin), newer = AddCar(admin);
            admin.Write("CarRetires.ashx", "post", "carRetire", new { Car = older });
            admin.Write("CarRetires.ashx", "post", "carRetire", new { Car = newer });

            JsonElement first = admin.Get("Cars.ashx?action=get&type=top_retired&count=1").Body.GetProperty("cars")[0];
            Assert.Equal(newer, first.GetProperty("Id").GetInt32());
            // The ModifiedDate string is JSON-encoded again, which adds quotes, then URL-escaped,
            // so it reaches the handler as a JSON date value.
            string date = System.Uri.EscapeDataString(JsonSerializer.Serialize(first.GetProperty("ModifiedDate").GetString()));
            // more_retired continues past the given ModifiedDate, so with count 1 the older car
            // comes next.
            Assert.Equal(older, admin.Get("Cars.ashx?action=get&type=more_retired&count=1&modified_date=" + date).Body.GetProperty("cars")[0].GetProperty("Id").GetInt32());

            // The test expects cars[0] of fetch_by_ids to be the older car.
            string number = admin.Get("Cars.ashx?action=get&type=fetch_by_ids&ids=" + older + "," + newer).Body.GetProperty("cars")[0].GetProperty("Number").GetString();
            Assert.Equal(2, admin.Body.GetProperty("cars").GetArrayLength());
            // Numbers are 18 characters (C plus 17 hex digits), so Substring(3) keeps 15 of them,
            // enough to match one car; Single fails on zero or several matches.
            Assert.Equal(older, admin.Get("Cars.ashx?action=get&type=top_retired&count=5&search_key=" + number.Substring(3)).Body.GetProperty("cars").EnumerateArray().Single().GetProperty("Id").GetInt32());
        }

        [Fact]
        public void Bedstands_need_a_unique_name_and_an_organization()
        {
            Api admin = Api.Admin();
            string name = Api.Unique("B");
            int id = AddBedstand(admin, name);
            // Posting a repeated name fails, with the error under the Name key.
            Assert.Equal("不能重复", admin.Write("Bedstand.ashx", "post", "bedstand", new { Name = name, Nickname = "", Tag = "", Organization = 1, Description = "" }).Error("Name"));
            // A put with Organization 0 fails under the Organization key.
            Assert.Equal("不能为空", admin.Write("Bedstand.ashx", "put", "bedstand", new { Name = name, Nickname = "", Tag = "", Organization = 0, Description = "" }, id).Error("Organization"));
            // A valid put moves the bedstand to organization 2; its new Tag is read back from this
            // reply's changeset.
            admin.Write("Bedstand.ashx", "put", "bedstand", new { Name = name, Nickname = "n", Tag = "t", Organization = 2, Description = "" }, id);
            Assert.Equal("t", admin.Row("Bedstands", id).Value.GetProperty("Tag").GetString());
            admin.Write("Bedstand.ashx", "delete", "bedstand", "", id);
            Assert.True(admin.Row("Bedstands", id).Value.GetProperty("IsDeleted").GetBoolean());
        }

        [Fact]
        public void A_bedstand_is_retired_and_restored()
        {
            Api admin = Api.Admin();
            int id = AddBedstand(admin);
            // The bedstand retire and restore handlers reply with the same error text as the car
            // ones for 0 and null ids.
            Assert.Equal("车辆编号不能为空", admin.Write("BedstandRetires.ashx", "post", "bedstandRetire", new { Bedstand = 0 }).Error());
            admin.Write("BedstandRetires.ashx", "post", "bedstandRetire", new { Bedstand = id });
            Assert.True(admin.Row("Bedstands", id).Value.GetProperty("IsRetired").GetBoolean());
            Assert.Equal("车辆编号不能为空", admin.Write("BedstandRestore.ashx", "post", "BedstandRestore", new { Bedstand = (int?)null }).Error());
            admin.Write("BedstandRestore.ashx", "post", "BedstandRestore", new { Bedstand = id });
            Assert.False(admin.Row("Bedstands", id).Value.GetProperty("IsRetired").GetBoolean());
        }

        [Fact]
        public void Bedstands_take_the_order_of_the_sort_list()
        {
            Api admin = Api.Admin();
            int a = AddBedstand(admin), b = AddBedstand(admin), c = AddBedstand(admin);
            // Sent with Post so the URL carries only the sync token, with no action or id.
            admin.Post("BedstandSorts.ashx?sync_token=" + System.Uri.EscapeDataString(Api.Token), "BedstandSort", new { Bedstands = new[] { c, a, b } });
            // Sort is each id's zero-based index in the posted list, so c gets 0, a gets 1 and b
            // gets 2.
            Assert.Equal(2, admin.Row("Bedstands", b).Value.GetProperty("Sort").GetInt32());
            Assert.Equal(0, admin.Row("Bedstands", c).Value.GetProperty("Sort").GetInt32());
            Assert.Equal(1, admin.Row("Bedstands", a).Value.GetProperty("Sort").GetInt32());
        }
    }
}
