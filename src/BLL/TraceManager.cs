/*
 * Reads traces joined to their instances: pages of one instance's traces, all traces of a car or
 * bedstand, the current user's recently handled traces, and a count plus id-keyed batches for
 * export. The date window filters on when the instance was created, not on the trace dates, and a
 * null bound leaves that side open.
 */
using System;
using System.Collections.Generic;
using Model;

namespace BLL
{
    /// <summary>
    /// 流程履历的查询与导出
    /// </summary>
    public static class TraceManager
    {
        /// <summary>
        /// 车辆（或台架）在日期内开出的工作单
        /// </summary>
        private const string InstancesWithin = " = @Id and (@Start::timestamp is null or i.created_date >= @Start) and (@End::timestamp is null or i.created_date <= @End)";

        public static IList<Trace> GetTraceByInstance(int instance, int count, DateTime? startDate, ref string errMsg)
        {
            // Pages backwards: pass the start_date of the last trace of the previous page, or null
            // for the newest count traces.
            return DbHelper.Query<Trace>(
                "select * from traces where instance = @Instance and (@Start::timestamp is null or start_date < @Start) " +
                "order by start_date desc, id desc limit @Count", new { Instance = instance, Count = count, Start = startDate });
        }

        public static IList<Trace> GetTraceByCar(int car, DateTime? startDate, DateTime? endDate, ref string errMsg)
        {
            // InstancesWithin follows "i.car" directly, turning it into "i.car = @Id and ...", so
            // the anonymous object must supply Id, Start and End.
            return DbHelper.Query<Trace>("select t.* from traces t join instances i on i.id = t.instance where i.car" + InstancesWithin + " order by t.id",
                new { Id = car, Start = startDate, End = endDate });
        }

        public static IList<Trace> GetTraceByBedstand(int bedstand, DateTime? startDate, DateTime? endDate, ref string errMsg)
        {
            return DbHelper.Query<Trace>("select t.* from traces t join instances i on i.id = t.instance where i.bedstand" + InstancesWithin + " order by t.id",
                new { Id = bedstand, Start = startDate, End = endDate });
        }

        /// <summary>
        /// 登录用户最近处理的流程履历
        /// </summary>
        public static IList<Trace> GetTopPreviousTrace(int count, ref string errMsg)
        {
            // Traces are attributed by handler, which CloseTrace sets; open traces are skipped.
            return DbHelper.Query<Trace>("select * from traces where handler = @User and end_date is not null order by end_date desc, id desc limit @Count",
                new { User = SessionManager.GetLoginId(), Count = count });
        }

        public static int GetTracesCountForExport(int carBedstand, bool isBedstand, DateTime? startDate, DateTime? endDate, ref string errMsg)
        {
            // Uses the same join and filter as GetTracesForExport, so the count equals the number
            // of rows that its batches return together.
            return Convert.ToInt32(DbHelper.Scalar(
                "select count(*) from traces t join instances i on i.id = t.instance where " + (isBedstand ? "i.bedstand" : "i.car") + InstancesWithin,
                new { Id = carBedstand, Start = startDate, End = endDate }));
        }

        /// <summary>
        /// 导出一批：id 大于 lastId 的 count 条流程履历
        /// </summary>
        public static IList<TraceExport> GetTracesForExport(int count, int carBedstand, bool isBedstand, int lastId, DateTime? startDate, DateTime? endDate, ref string errMsg)
        {
            // Keyset paging: start with a lastId below every trace id, then pass the last t.id of
            // each batch. Left joins keep traces whose car, vehicle type, bedstand, organization
            // or handler is missing, and aliases such as vehicletype_name map to VehicletypeName
            // by DbHelper's underscore rule.
            return DbHelper.Query<TraceExport>(
                "select t.id, t.step, t.start_date, t.end_date, t.due_days, t.yellow_due, v.name as vehicletype_name, b.name as bedstand_name, " +
                "o.name as organization_name, u.name as handler_name, t.info from traces t join instances i on i.id = t.instance " +
                "left join cars c on c.id = i.car left join vehicletypes v on v.id = c.vehicletype left join bedstands b on b.id = i.bedstand " +
                "left join organizations o on o.id = t.organization left join users u on u.id = t.handler " +
                "where t.id > @LastId and " + (isBedstand ? "i.bedstand" : "i.car") + InstancesWithin + " order by t.id limit @Count",
                new { Id = carBedstand, Start = startDate, End = endDate, LastId = lastId, Count = count });
        }
    }
}
