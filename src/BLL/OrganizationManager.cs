/*
 * Adds, updates and soft-deletes organizations through DbHelper. CheckRepeat tests a name against
 * the other non-deleted organizations, and AddOrganization writes the new id back into the model.
 */
using Model;

namespace BLL
{
    public static class OrganizationManager
    {
        public static bool CheckRepeat(Organization model)
        {
            return DbHelper.Exists("organizations", "name = @Name", model);
        }

        public static bool AddOrganization(ref Organization model, ref string errMsg)
        {
            model.Id = (int)DbHelper.Scalar(
                "insert into organizations(name, description, creater, created_date, modifier, modified_date) " +
                "values(@Name, @Description, @Creater, @CreatedDate, @Modifier, @ModifiedDate) returning id", model);
            return true;
        }

        public static bool ModifyOrganizationById(ref Organization model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update organizations set name = @Name, description = @Description, modifier = @Modifier, modified_date = @ModifiedDate " +
                "where id = @Id and not is_deleted", model), ref errMsg);
        }

        public static bool DeleteOrganizationById(int id, ref string errMsg)
        {
            // The single id is turned into the comma-list form that Delete parses, so 4 becomes
            // "4".
            return DbHelper.Delete("organizations", id.ToString(), ref errMsg);
        }
    }
}
