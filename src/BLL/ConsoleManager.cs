/*
 * Checks console names for duplicates among other non-deleted consoles and updates a console. The
 * update reports "记录不存在" through errMsg when no non-deleted row has the id.
 */
namespace BLL
{
    public static class ConsoleManager
    {
        public static bool CheckRepeat(Model.Console model)
        {
            return DbHelper.Exists("consoles", "name = @Name", model);
        }

        public static bool ModifyConsoleById(ref Model.Console model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update consoles set name = @Name, organization = @Organization, description = @Description, help_text = @HelpText, " +
                "modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }
    }
}
