/*
 * Updates a flow version, including the flow it belongs to; a missing or soft-deleted version
 * gives false with errMsg set.
 */
using Model;

namespace BLL
{
    public static class FlowversionManager
    {
        public static bool ModifyFlowversionById(ref Flowversion model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update flowversions set flow = @Flow, name = @Name, description = @Description, " +
                "modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }
    }
}
