/*
 * Covers the user, role and organization handlers and the two password handlers. AddUser is shared
 * with other test classes. It posts a user with a fresh phone and email and returns the new id,
 * and that user can then log in by phone or by email with the password hhhhhh. The tests change
 * and soft-delete rows and check the validation messages per field. They also log in as a user
 * whose role lacks admin power, to see the admin-only handlers answer 403.
 */
using Xunit;

namespace Tests
{
    public class UserTests
    {
        /// <summary>
        /// Builds a user payload with role 1 and an empty signature; empty strings passed in
        /// trigger the required-field checks.
        /// </summary>
        private static object NewUser(string phone, string email, string name = "张三") =>
            new { Name = name, Phone = phone, Email = email, Role = 1, Signature = "" };

        /// <summary>Adds a user with a fresh phone and email; returns its id.</summary>
        internal static int AddUser(Api admin, out string phone, out string email, int role = 1)
        {
            phone = Api.Unique("1");
            email = Api.Unique("m");
            // The role argument lets a caller give the user a custom role, as the role test does
            // to get a non-admin session.
            admin.Write("User.ashx", "post", "user", new { Name = "李四", Phone = phone, Email = email, Role = role, Signature = "" });
            Assert.Equal(200, admin.Status);
            return admin.Id("user");
        }

        [Fact]
        public void A_user_is_added_changed_and_deleted()
        {
            Api admin = Api.Admin();
            int id = AddUser(admin, out string phone, out string email);
            // A new user can log in with either phone or email and the password hhhhhh.
            Assert.Equal(200, new Api().Login(phone, "hhhhhh").Status);
            Assert.Equal(200, new Api().Login(email, "hhhhhh").Status);

            admin.Write("User.ashx", "put", "user", NewUser(phone, email, "王五"), id);
            Assert.Equal("王五", admin.Row("Users", id).Value.GetProperty("Name").GetString());

            admin.Write("User.ashx", "delete", "user", "", id);
            Assert.Equal(200, admin.Status);
            Assert.True(admin.Row("Users", id).Value.GetProperty("IsDeleted").GetBoolean());
            // Once deleted, the user drops out of the startup list, and the next line shows it can
            // no longer log in.
            Assert.Null(admin.Get("Startups.ashx").Row("Users", id, "startup"));
            Assert.Equal(422, new Api().Login(phone, "hhhhhh").Status);
        }

        [Fact]
        public void A_user_needs_a_name_a_phone_or_email_that_no_other_has_and_a_token()
        {
            Api admin = Api.Admin();
            Assert.Equal("不能为空", admin.Write("User.ashx", "post", "user", NewUser(Api.Unique("1"), "", "")).Error("Name"));
            // With both phone and email empty, the same message is reported on both fields.
            admin.Write("User.ashx", "post", "user", NewUser("", ""));
            Assert.Equal("手机号及邮箱至少有一个不能为空", admin.Error("Phone"));
            Assert.Equal("手机号及邮箱至少有一个不能为空", admin.Error("Email"));
            // Email admin is already held by the seeded admin account.
            Assert.Equal("不能重复", admin.Write("User.ashx", "post", "user", NewUser("", "admin")).Error("Email"));
            // This post puts action in the query by hand with no sync_token, unlike Write, and is
            // refused for lacking it.
            admin.Post("User.ashx?action=post", "user", NewUser(Api.Unique("1"), ""));
            Assert.Equal("sync_token不能为空", admin.Error());
        }

        [Fact]
        public void A_user_changes_the_password_with_the_old_one()
        {
            Api admin = Api.Admin();
            int id = AddUser(admin, out string phone, out _);
            Api user = Api.LoggedIn(phone, "hhhhhh");

            user.Write("Accountpwds.ashx", "put", "accountpwd", new { User = id, OldPassword = "wrong", NewPassword = "n1", ConfirmPassword = "n1" });
            Assert.Equal("原密码不正确", user.Error());
            // The old password is right here, but the confirmation does not match.
            user.Write("Accountpwds.ashx", "put", "accountpwd", new { User = id, OldPassword = "hhhhhh", NewPassword = "n1", ConfirmPassword = "n2" });
            Assert.Equal("两次输入的密码必须相同", user.Error());
            // After both refused changes the old password still works.
            Assert.Equal(200, new Api().Login(phone, "hhhhhh").Status);

            user.Write("Accountpwds.ashx", "put", "accountpwd", new { User = id, OldPassword = "hhhhhh", NewPassword = "n1", ConfirmPassword = "n1" });
            Assert.Equal(200, user.Status);
            Assert.Equal(200, new Api().Login(phone, "n1").Status);
            // After the change the new password works and the old one is refused with 422.
            Assert.Equal(422, new Api().Login(phone, "hhhhhh").Status);
        }

        [Fact]
        public void An_admin_resets_a_password()
        {
            Api admin = Api.Admin();
            int id = AddUser(admin, out string phone, out _);
            // A password of only a space counts as empty.
            Assert.Equal("密码不能为空", admin.Write("resetpwds.ashx", "put", "resetpwd", new { User = id, NewPassword = " " }).Error());
            admin.Write("resetpwds.ashx", "put", "resetpwd", new { User = id, NewPassword = "r1" });
            Assert.Equal(200, admin.Status);
            Assert.Equal(200, new Api().Login(phone, "r1").Status);
        }

        [Fact]
        public void Roles_users_and_password_resets_are_kept_by_admins_only()
        {
            Api admin = Api.Admin();
            string name = Api.Unique("角色");
            int id = admin.Write("Roles.ashx", "post", "role", new { Name = name, Power = "", Description = "" }).Id("role");
            Assert.Equal("不能重复", admin.Write("Roles.ashx", "post", "role", new { Name = name, Power = "", Description = "" }).Error("Name"));
            Assert.Equal("长度不能超过20字符", admin.Write("Roles.ashx", "put", "role", new { Name = new string('r', 21), Power = "", Description = "" }, id).Error("Name"));
            // Power car_owner does not grant admin rights, as the 403 checks below show.
            admin.Write("Roles.ashx", "put", "role", new { Name = name, Power = "car_owner", Description = "" }, id);
            Assert.Equal("car_owner", admin.Row("Roles", id).Value.GetProperty("Power").GetString());

            int userId = AddUser(admin, out string phone, out _, id);
            Api user = Api.LoggedIn(phone, "hhhhhh");
            // A car_owner user gets 403 from the role, user and password-reset handlers, even when
            // editing its own user row.
            Assert.Equal(403, user.Write("Roles.ashx", "delete", "role", "", id).Status);
            Assert.Equal(403, user.Write("User.ashx", "put", "user", NewUser(phone, "", "李四"), userId).Status);
            Assert.Equal(403, user.Write("resetpwds.ashx", "put", "resetpwd", new { User = 1, NewPassword = "r1" }).Status);

            admin.Write("Roles.ashx", "delete", "role", "", id);
            Assert.True(admin.Row("Roles", id).Value.GetProperty("IsDeleted").GetBoolean());
        }

        [Fact]
        public void Organizations_need_a_unique_name()
        {
            Api admin = Api.Admin();
            string name = Api.Unique("组织");
            int id = admin.Write("organizations.ashx", "post", "organization", new { Name = name, Description = "" }).Id("organization");
            Assert.Equal("不能重复", admin.Write("organizations.ashx", "post", "organization", new { Name = name, Description = "" }).Error("Name"));
            // An empty name is refused on update as well as on create.
            Assert.Equal("不能为空", admin.Write("organizations.ashx", "put", "organization", new { Name = "", Description = "" }, id).Error("Name"));
            admin.Write("organizations.ashx", "put", "organization", new { Name = name, Description = "d" }, id);
            Assert.Equal("d", admin.Row("Organizations", id).Value.GetProperty("Description").GetString());
            admin.Write("organizations.ashx", "delete", "organization", "", id);
            Assert.True(admin.Row("Organizations", id).Value.GetProperty("IsDeleted").GetBoolean());
        }
    }
}
