/*
 * Persists car records through DbHelper, with retired cars listed separately in pages. CheckRepeat
 * keys on the car number. Retire and restore flip is_retired through SetRetired and stamp the
 * modifier and modified date from the model's Creater and CreatedDate.
 */
using System;
using System.Collections.Generic;
using Model;

namespace BLL
{
    public static class CarManager
    {
        public static bool CheckRepeat(Car model)
        {
            return DbHelper.Exists("cars", "number = @Number", model);
        }

        public static bool AddCar(ref Car model, ref string errMsg)
        {
            model.Id = (int)DbHelper.Scalar(
                "insert into cars(number, owner, testtype, vehicletype, status, description, creater, created_date, modifier, modified_date) " +
                "values(@Number, @Owner, @Testtype, @Vehicletype, @Status, @Description, @Creater, @CreatedDate, @Modifier, @ModifiedDate) returning id", model);
            return true;
        }

        public static bool ModifyCarById(ref Car model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update cars set number = @Number, owner = @Owner, testtype = @Testtype, vehicletype = @Vehicletype, status = @Status, " +
                "description = @Description, modifier = @Modifier, modified_date = @ModifiedDate where id = @Id and not is_deleted", model), ref errMsg);
        }

        public static bool DeleteCarByIds(string ids, ref string errMsg)
        {
            return DbHelper.Delete("cars", ids, ref errMsg);
        }

        /// <summary>
        /// 最近修改的 count 辆报废车辆（按车号筛选），modifiedDate 给出时取比它更早的
        /// </summary>
        public static IList<Car> GetRetiredCars(int count, string searchKey, DateTime? modifiedDate, ref string errMsg)
        {
            // Pages backwards by modified date: pass the oldest modified_date of the previous page
            // to get the next one, or null for the newest. strpos > 0 is a substring match on the
            // number, and the ::timestamp cast lets a null date switch that bound off.
            return DbHelper.Query<Car>(
                "select * from cars where is_retired and not is_deleted and strpos(number, @Key) > 0 " +
                "and (@Date::timestamp is null or modified_date < @Date) order by modified_date desc limit @Count",
                new { Key = searchKey, Date = modifiedDate, Count = count });
        }

        public static IList<Car> GetCarsByIds(string ids, ref string errMsg)
        {
            // There is no is_deleted or is_retired filter, so every listed id that exists comes
            // back; Ids throws on a non-numeric entry.
            return DbHelper.Query<Car>("select * from cars where id = any(@Ids) order by id", new { Ids = DbHelper.Ids(ids) });
        }

        public static bool RetireCar(ref CarRetire model, ref string errMsg)
        {
            return DbHelper.SetRetired("cars", model.Car, true, model.Creater, model.CreatedDate, ref errMsg);
        }

        public static bool RestoreCar(ref CarRestore model, ref string errMsg)
        {
            return DbHelper.SetRetired("cars", model.Car, false, model.Creater, model.CreatedDate, ref errMsg);
        }
    }
}
