/*
 * Adds, updates and soft-deletes roles. Power is stored as given and is read back at login as the
 * comma-separated list that SessionManager.HasPower searches.
 */
using Model;

namespace BLL
{
    public static class RoleManager
    {
        public static bool CheckRepeat(Role model)
        {
            return DbHelper.Exists("roles", "name = @Name", model);
        }

        public static bool AddRole(ref Role model, ref string errMsg)
        {
            model.Id = (int)DbHelper.Scalar(
                "insert into roles(name, power, description, creater, created_date, modifier, modified_date) " +
                "values(@Name, @Power, @Description, @Creater, @CreatedDate, @Modifier, @ModifiedDate) returning id", model);
            return true;
        }

        public static bool ModifyRoleById(ref Role model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update roles set name = @Name, power = @Power, description = @Description, modifier = @Modifier, modified_date = @ModifiedDate " +
                "where id = @Id and not is_deleted", model), ref errMsg);
        }

        public static bool DeleteRoleByIds(string ids, ref string errMsg)
        {
            // ids is a comma list such as "2,5". A user whose role is deleted can still log in but
            // gets no power, because the login query joins only non-deleted roles.
            return DbHelper.Delete("roles", ids, ref errMsg);
        }
    }
}
