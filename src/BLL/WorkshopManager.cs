/*
 * Checks workshop numbers for duplicates and updates a workshop row by id through DbHelper,
 * binding each @ parameter to a Workshop property.
 */
using Model;

namespace BLL
{
    public static class WorkshopManager
    {
        public static bool CheckRepeat(Workshop model)
        {
            return DbHelper.Exists("workshops", "number = @Number", model);
        }

        public static bool ModifyWorkshopById(ref Workshop model, ref string errMsg)
        {
            // A soft-deleted workshop is not matched by the not is_deleted condition, so its
            // update changes nothing.
            return DbHelper.Modified(DbHelper.Execute(
                "update workshops set number = @Number, organization = @Organization, description = @Description, " +
                "modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }
    }
}
