/*
 * Reads and writes the vehicletypes table through DbHelper. Each @ parameter in the SQL is bound
 * to the Vehicletype property of the same name. The duplicate check matches rows by name, and the
 * update matches them by id.
 */
using Model;

namespace BLL
{
    public static class VehicletypeManager
    {
        public static bool CheckRepeat(Vehicletype model)
        {
            return DbHelper.Exists("vehicletypes", "name = @Name", model);
        }

        public static bool AddVehicletype(ref Vehicletype model, ref string errMsg)
        {
            // The id from the insert's returning clause is written back onto the caller's model,
            // so the caller sees the new row's Id after the call.
            model.Id = (int)DbHelper.Scalar(
                "insert into vehicletypes(name, description, creater, created_date, modifier, modified_date) " +
                "values(@Name, @Description, @Creater, @CreatedDate, @Modifier, @ModifiedDate) returning id", model);
            return true;
        }

        public static bool ModifyVehicletypeById(ref Vehicletype model, ref string errMsg)
        {
            // The not is_deleted condition leaves a soft-deleted row unmatched, so updating it
            // changes nothing; Execute's result goes to DbHelper.Modified with errMsg.
            return DbHelper.Modified(DbHelper.Execute(
                "update vehicletypes set name = @Name, description = @Description, modifier = @Modifier, modified_date = @ModifiedDate " +
                "where id = @Id and not is_deleted", model), ref errMsg);
        }

        public static bool DeleteVehicletypeByIds(string ids, ref string errMsg)
        {
            return DbHelper.Delete("vehicletypes", ids, ref errMsg);
        }
    }
}
