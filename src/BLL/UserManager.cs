/*
 * Handles user login, phone and email uniqueness, user records and passwords. Login checks the
 * credentials and copies the id and power into the passed Login model. Among these methods only
 * AddUser, Updatepwd and Resetpwd write the password; ModifyUserById leaves that column alone.
 */
using System.Linq;
using Model;

namespace BLL
{
    public static class UserManager
    {
        /// <summary>
        /// 以手机号或邮箱登录；成功时填入用户 Id 与角色权限
        /// </summary>
        public static bool Login(ref Login login, ref string errMsg)
        {
            // The login model itself is the parameter object, binding LogName and LogPassword. The
            // <> '' test stops an empty name from matching users with no phone or email. A missing
            // or deleted role still lets the user in, with Power null.
            Login found = DbHelper.Query<Login>(
                "select u.id, r.power from users u left join roles r on r.id = u.role and not r.is_deleted " +
                "where @LogName <> '' and (u.phone = @LogName or u.email = @LogName) and u.password = @LogPassword and not u.is_deleted",
                login).FirstOrDefault();
            if (found == null)
            {
                errMsg = "用户名或密码不正确";
                return false;
            }
            login.Id = found.Id;
            login.Power = found.Power;
            return true;
        }

        public static bool CheckRepeatForPhone(User model)
        {
            // An empty phone skips the check, so any number of users may have none; a null phone
            // would throw on Length.
            return model.Phone.Length > 0 && DbHelper.Exists("users", "phone = @Phone", model);
        }

        public static bool CheckRepeatForEmail(User model)
        {
            return model.Email.Length > 0 && DbHelper.Exists("users", "email = @Email", model);
        }

        public static bool AddUser(ref User model, ref string errMsg)
        {
            model.Id = (int)DbHelper.Scalar(
                "insert into users(name, phone, email, role, signature, password, creater, created_date, modifier, modified_date) " +
                "values(@Name, @Phone, @Email, @Role, @Signature, @Password, @Creater, @CreatedDate, @Modifier, @ModifiedDate) returning id", model);
            // Cleared so that the model handed back after the insert does not carry the password.
            model.Password = null;
            return true;
        }

        public static bool ModifyUserById(ref User model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update users set name = @Name, phone = @Phone, email = @Email, role = @Role, signature = @Signature, " +
                "modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }

        public static bool DeleteUserByIds(string ids, ref string errMsg)
        {
            return DbHelper.Delete("users", ids, ref errMsg);
        }

        public static bool Updatepwd(ref Accountpwd model, ref string errMsg)
        {
            // Zero rows covers a wrong old password, a deleted user and an unknown id alike.
            if (DbHelper.Execute("update users set password = @NewPassword where id = @User and password = @OldPassword and not is_deleted", model) == 0)
            {
                errMsg = "原密码不正确";
                return false;
            }
            return true;
        }

        public static bool Resetpwd(ref Resetpwd model, ref string errMsg)
        {
            // Unlike Updatepwd, no old password is checked here.
            return DbHelper.Modified(DbHelper.Execute("update users set password = @NewPassword where id = @User and not is_deleted", model), ref errMsg);
        }
    }
}
