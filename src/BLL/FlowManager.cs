/*
 * Checks flow names for duplicates among other non-deleted flows and updates a flow's name,
 * description and help text. A missing or deleted flow is reported through errMsg.
 */
using Model;

namespace BLL
{
    public static class FlowManager
    {
        public static bool CheckRepeat(Flow model)
        {
            return DbHelper.Exists("flows", "name = @Name", model);
        }

        public static bool ModifyFlowById(ref Flow model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update flows set name = @Name, description = @Description, help_text = @HelpText, " +
                "modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }
    }
}
