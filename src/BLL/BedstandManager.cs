/*
 * Persists bedstand records through DbHelper, whose SQL takes each @Name from the model property
 * of that name. Add writes the new id back into the model. Modify, retire and restore touch only
 * rows that are not soft-deleted, and they report a missing row through errMsg. SortBedstand
 * rewrites the display order for a set of ids.
 */
using System;
using Model;

namespace BLL
{
    public static class BedstandManager
    {
        public static bool CheckRepeat(Bedstand model)
        {
            // Counts other non-deleted bedstands with the same name; the model's own Id is
            // excluded, so saving a record with its unchanged name passes.
            return DbHelper.Exists("bedstands", "name = @Name", model);
        }

        public static bool AddBedstand(ref Bedstand model, ref string errMsg)
        {
            model.Id = (int)DbHelper.Scalar(
                "insert into bedstands(name, nickname, tag, organization, description, creater, created_date, modifier, modified_date) " +
                "values(@Name, @Nickname, @Tag, @Organization, @Description, @Creater, @CreatedDate, @Modifier, @ModifiedDate) returning id", model);
            return true;
        }

        public static bool ModifyBedstandById(ref Bedstand model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update bedstands set name = @Name, nickname = @Nickname, tag = @Tag, organization = @Organization, description = @Description, " +
                "modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }

        public static bool DeleteBedstandByIds(string ids, ref string errMsg)
        {
            return DbHelper.Delete("bedstands", ids, ref errMsg);
        }

        public static bool RetireBedstand(ref BedstandRetire model, ref string errMsg)
        {
            return DbHelper.SetRetired("bedstands", model.Bedstand, true, model.Creater, model.CreatedDate, ref errMsg);
        }

        public static bool RestoreBedstand(ref BedstandRestore model, ref string errMsg)
        {
            return DbHelper.SetRetired("bedstands", model.Bedstand, false, model.Creater, model.CreatedDate, ref errMsg);
        }

        /// <summary>
        /// 每个台架的 sort 取它在 Bedstands 中的序号
        /// </summary>
        public static bool SortBedstand(BedstandSort model, ref string errMsg)
        {
            // array_position is 1-based, so subtracting 1 makes sort zero-based: for [7, 3, 9],
            // bedstand 7 gets 0, bedstand 3 gets 1 and bedstand 9 gets 2. A null list becomes
            // empty and updates nothing, and true is returned whatever the row count.
            DbHelper.Execute(
                "update bedstands set sort = array_position(@Bedstands, id) - 1, modifier = @User, modified_date = @Date where id = any(@Bedstands)",
                new { Bedstands = model.Bedstands ?? new int[0], User = SessionManager.GetLoginId(), Date = DateTime.Now });
            return true;
        }
    }
}
