/*
 * Exercises login, session state and the two data-sync handlers over HTTP. It covers logging in as
 * the seeded admin, refused logins, logout, and the 401 answer from handlers that need a session.
 * The changeset test shows the sync token round trip: a token from one reply, sent back as a JSON
 * string, limits the next reply to changes made after it.
 */
using System.Text.Json;
using Xunit;

namespace Tests
{
    public class SessionTests
    {
        [Fact]
        public void Admin_logs_in_and_the_session_knows_it()
        {
            Api api = new Api().Login("admin", "hhhhhh");
            Assert.Equal(200, api.Status);
            Assert.Equal(1, api.Id("login"));
            // The login reply carries the password field emptied.
            Assert.Equal("", api.Body.GetProperty("login").GetProperty("LogPassword").GetString());

            api.Get("Login.ashx");
            Assert.True(api.Body.GetProperty("isLogined").GetBoolean());
            Assert.Equal(1, api.Body.GetProperty("userId").GetInt32());
        }

        [Fact]
        public void Login_refuses_a_wrong_password_and_a_long_name()
        {
            Api api = new Api();
            Assert.Equal("用户名或密码不正确", api.Login("admin", "wrong").Error());
            // A 21-character name gets the same message as a wrong password.
            Assert.Equal("用户名或密码不正确", api.Login(new string('a', 21), "hhhhhh").Error());
            // After only failed logins the session is empty, and Login.ashx answers {}.
            Assert.Equal("{}", api.Get("Login.ashx").Body.GetRawText());
        }

        [Fact]
        public void Logout_ends_the_session()
        {
            Api api = Api.Admin();
            Assert.True(api.Get("logout.ashx").Body.GetProperty("isSuccess").GetBoolean());
            Assert.Equal("{}", api.Get("Login.ashx").Body.GetRawText());
        }

        [Fact]
        public void Changeset_hands_out_a_new_token_and_refuses_one_that_is_no_date()
        {
            Api api = new Api().Get("Changesets.ashx?sync_token=" + System.Uri.EscapeDataString(Api.Token));
            Assert.Equal(200, api.Status);
            string token = api.Body.GetProperty("changeset").GetProperty("SyncToken").GetString();
            Assert.StartsWith("/Date(", token);
            Assert.Contains(api.Rows("Users"), u => u.GetProperty("Email").GetString() == "admin");

            // The new token is sent back as a JSON string literal; the seeded admin user changed
            // before it, so it is absent from this reply.
            api.Get("Changesets.ashx?sync_token=" + System.Uri.EscapeDataString(JsonSerializer.Serialize(token)));
            Assert.Equal(200, api.Status);
            Assert.DoesNotContain(api.Rows("Users"), u => u.GetProperty("Email").GetString() == "admin");

            // A token that is not a date is refused with 422, and no changeset comes back.
            Assert.Equal(422, api.Get("Changesets.ashx?sync_token=yesterday").Status);
            Assert.False(api.Body.TryGetProperty("changeset", out _));
        }

        [Fact]
        public void Startup_gives_the_lists_and_a_token()
        {
            Api api = new Api().Get("Startups.ashx");
            Assert.Equal(200, api.Status);
            Assert.StartsWith("/Date(", api.Body.GetProperty("startup").GetProperty("SyncToken").GetString());
            Assert.Contains(api.Rows("Flows", "startup"), f => f.GetProperty("Id").GetInt32() == 1);
            // A user may appear in the startup list only with no Password or a null one.
            Assert.DoesNotContain(api.Rows("Users", "startup"), u => u.TryGetProperty("Password", out JsonElement p) && p.ValueKind != JsonValueKind.Null);
        }

        [Fact]
        public void A_handler_that_checks_the_session_answers_401_without_a_login()
        {
            Api api = new Api().Write("User.ashx", "post", "user", new { Name = "x" });
            Assert.Equal(401, api.Status);
            Assert.Equal("请先登录", api.Body.GetProperty("errors").GetProperty("ServerSideError").GetString());
        }
    }
}
