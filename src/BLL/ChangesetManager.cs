/*
 * Builds the incremental sync payload. tryFetch reads the client's token as a date, collects the
 * rows of the synced tables modified after it, and appends the result under "changeset" together
 * with a new token. Fill holds the per-table queries and is also called by StartupManager, which
 * passes not-deleted conditions instead of a date, so the full load and the deltas share one
 * column list.
 */
using System;
using System.Collections.Generic;
using Model;
using Utility;

namespace BLL
{
    public static class ChangesetManager
    {
        /// <summary>
        /// 把 syncToken（JSON 日期）以来的改动作为 "changeset" 加入 list；token 不是日期时抛出异常
        /// </summary>
        public static void tryFetch(string syncToken, ref IList<string[]> list)
        {
            string errMsg = "";
            DateTime since = JSONHelper.Deserialize<DateTime>(syncToken);
            Changeset changeset = new Changeset();
            changeset.User = SessionManager.GetLoginId();
            // Taken before the queries run, so a row whose modified_date is stamped later by the
            // same clock is sent again on the next fetch rather than missed.
            changeset.SyncToken = DateTime.Now;
            if (!GetChangeset(since, ref changeset, ref errMsg))
            {
                throw new Exception(errMsg);
            }
            list.Add(new string[] { "changeset", JSONHelper.Serialize<Changeset>(changeset), "1", "1" });
        }

        /// <summary>
        /// since 之后修改过的记录，已删除的也在内
        /// </summary>
        public static bool GetChangeset(DateTime since, ref Changeset changeset, ref string errMsg)
        {
            // Both conditions are the same here, so rows retired or soft-deleted since the token
            // are included as well.
            Fill(changeset, "modified_date > @Since", "modified_date > @Since", new { Since = since });
            return true;
        }

        /// <summary>
        /// 所有有效记录（报废车辆除外）与 Changeset 的列表一一对应，新旧数据从一处取出
        /// </summary>
        internal static void Fill(Changeset changeset, string condition, string carCondition, object args)
        {
            // The columns are listed by name so the password column is not read into the
            // changeset.
            changeset.Users = DbHelper.Query<User>(
                "select id, name, phone, email, role, signature, creater, created_date, modifier, modified_date, is_deleted from users where " + condition, args);
            changeset.Roles = DbHelper.Query<Role>("select * from roles where " + condition, args);
            changeset.Organizations = DbHelper.Query<Organization>("select * from organizations where " + condition, args);
            changeset.Vehicletypes = DbHelper.Query<Vehicletype>("select * from vehicletypes where " + condition, args);
            changeset.Testtypes = DbHelper.Query<Testtype>("select * from testtypes where " + condition, args);
            changeset.Consoles = DbHelper.Query<Model.Console>("select * from consoles where " + condition, args);
            changeset.Workshops = DbHelper.Query<Workshop>("select * from workshops where " + condition, args);
            changeset.Flows = DbHelper.Query<Flow>("select * from flows where " + condition, args);
            changeset.Flowversions = DbHelper.Query<Flowversion>("select * from flowversions where " + condition, args);
            changeset.Cars = DbHelper.Query<Car>("select * from cars where " + carCondition, args);
            // Ordered by sort, the zero-based position set by SortBedstand, with id breaking ties.
            changeset.Bedstands = DbHelper.Query<Bedstand>("select * from bedstands where " + condition + " order by sort, id", args);
            changeset.Instances = DbHelper.Query<Instance>("select * from instances where " + condition, args);
        }
    }
}
