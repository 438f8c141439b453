/*
 * Adds, updates and soft-deletes test types through DbHelper. CheckRepeat tests a name against the
 * other non-deleted test types, and the update skips deleted rows and reports them as missing.
 */
using Model;

namespace BLL
{
    public static class TesttypeManager
    {
        public static bool CheckRepeat(Testtype model)
        {
            return DbHelper.Exists("testtypes", "name = @Name", model);
        }

        public static bool AddTesttype(ref Testtype model, ref string errMsg)
        {
            model.Id = (int)DbHelper.Scalar(
                "insert into testtypes(name, nickname, organization, description, creater, created_date, modifier, modified_date) " +
                "values(@Name, @Nickname, @Organization, @Description, @Creater, @CreatedDate, @Modifier, @ModifiedDate) returning id", model);
            return true;
        }

        public static bool ModifyTesttypeById(ref Testtype model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update testtypes set name = @Name, nickname = @Nickname, organization = @Organization, description = @Description, " +
                "modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }

        public static bool DeleteTesttypeByIds(string ids, ref string errMsg)
        {
            // ids is a comma list such as "2,5"; entries that are already deleted are skipped, and
            // false comes only when none change.
            return DbHelper.Delete("testtypes", ids, ref errMsg);
        }
    }
}
