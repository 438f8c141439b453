/*
 * Moves work orders across three tables. An instance row holds the current step and open trace,
 * each step visit is a trace, and OpenTrace gives each non-deleted console of the receiving
 * organization a chip. Sending closes the open trace and then opens the next one or ends the
 * instance, aborting ends the instance directly, and upgrading ends the old instance and starts a
 * copy on a new flow version. Each DbHelper call uses its own connection.
 */
using System;
using Model;

namespace BLL
{
    /// <summary>
    /// 工作单：新建、发送、结束、升级，以及控制台履历的发送
    /// </summary>
    public static class InstanceManager
    {
        public static bool AddInstance(ref Newinstance model, ref string errMsg)
        {
            // The single Car field fills either car or bedstand: with IsBedstand true and Car 5,
            // car is NULL and bedstand is 5. The creator and created date also fill modifier and
            // modified_date.
            int id = (int)DbHelper.Scalar(
                "insert into instances(flow, flowversion, is_bedstand, car, bedstand, description, creater, created_date, modifier, modified_date) " +
                "values(@Flow, @Flowversion, @IsBedstand, @Car, @Bedstand, @Description, @Creater, @CreatedDate, @Creater, @CreatedDate) returning id",
                new
                {
                    model.Flow, model.Flowversion, model.IsBedstand, model.Description, model.Creater, model.CreatedDate,
                    Car = model.IsBedstand ? null : model.Car,
                    Bedstand = model.IsBedstand ? model.Car : null
                });
            // Null outbox users keep whatever outbox_users the insert left, through the coalesce
            // in OpenTrace.
            OpenTrace(id, model.NextStep, model.NextOrganization, null, model.Creater, model.CreatedDate);
            return true;
        }

        public static bool SendInstance(ref InboxInstance model, ref string errMsg)
        {
            // Closing first makes the send one-shot: a second send of the same trace, or a trace
            // that is not this instance's, matches no open row and fails before anything else
            // changes.
            if (!CloseTrace(model.Instance, model.Trace, model.CurrentInfo, model.CurrentHandler, model.CreatedDate, ref errMsg))
            {
                return false;
            }
            if (model.NextStepType == "end")
            {
                End(model.Instance, model.NextStep, model.OutboxUsers, model.Creater, model.CreatedDate);
            }
            else
            {
                // Instance is not null here, because a null one matches no row in CloseTrace and
                // returns false first, so the cast cannot throw.
                OpenTrace((int)model.Instance, model.NextStep, model.NextOrganization, model.OutboxUsers, model.Creater, model.CreatedDate);
            }
            return true;
        }

        public static bool AbortInstance(ref Abortinstance model, ref string errMsg)
        {
            if (!End(model.Instance, model.AbortStep, model.OutboxUsers, model.Creater, model.CreatedDate))
            {
                errMsg = "工作单不存在或已结束";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 原工作单结束于 UpgradeStep，在新流程版本上另开一个工作单，从 NewStep 开始，并记下 RecoveStep
        /// </summary>
        public static bool UpgradeInstance(ref UpgradeInstance model, ref string errMsg)
        {
            // The closed trace gets no info, and the upgrading user is recorded as its handler.
            if (!CloseTrace(model.Instance, model.Trace, null, model.Creater, model.CreatedDate, ref errMsg))
            {
                return false;
            }
            End(model.Instance, model.UpgradeStep, model.OutboxUsers, model.Creater, model.CreatedDate);
            // is_bedstand and description are copied from the old row, and the rest comes from the
            // model. If the old row did not exist, no id would be returned and the (int) cast of
            // the null result would throw.
            int id = (int)DbHelper.Scalar(
                "insert into instances(flow, flowversion, is_bedstand, car, bedstand, description, recove_step, creater, created_date, modifier, modified_date) " +
                "select @Flow, @NewFlowversion, is_bedstand, @Car, @Bedstand, description, @RecoveStep, @Creater, @CreatedDate, @Creater, @CreatedDate " +
                "from instances where id = @Instance returning id", model);
            OpenTrace(id, model.NewStep, model.NewOrganization, model.NewOutboxUsers, model.Creater, model.CreatedDate);
            return true;
        }

        public static bool SendChip(ref ConsoleChip model, ref string errMsg)
        {
            return DbHelper.Modified(DbHelper.Execute(
                "update chips set is_sent = true, sender = @Creater, sent_date = @CreatedDate where id = @Chip", model), ref errMsg);
        }

        /// <summary>
        /// 关闭工作单当前的流程履历
        /// </summary>
        private static bool CloseTrace(int? instance, int? trace, string info, int? handler, DateTime date, ref string errMsg)
        {
            if (DbHelper.Execute(
                "update traces set end_date = @Date, info = @Info, handler = @Handler where id = @Trace and instance = @Instance and end_date is null",
                new { Instance = instance, Trace = trace, Info = info, Handler = handler, Date = date }) == 0)
            {
                errMsg = "流程履历不存在或已处理";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 为工作单打开一条流程履历，接收组织的每个控制台各得一条控制台履历
        /// </summary>
        private static void OpenTrace(int instance, string step, int? organization, int[] outboxUsers, int user, DateTime date)
        {
            // The three statements run as one batch on one connection, so currval('traces_id_seq')
            // gives the id the first insert just drew and links the new chips and instances.trace
            // to it. A null organization matches no console, so no chips are made.
            DbHelper.Execute(
                "insert into traces(instance, step, organization, start_date) values(@Instance, @Step, @Organization, @Date); " +
                "insert into chips(trace, console, created_date) " +
                "select currval('traces_id_seq'), id, @Date from consoles where organization = @Organization and not is_deleted; " +
                "update instances set step = @Step, trace = currval('traces_id_seq'), outbox_users = coalesce(@OutboxUsers, outbox_users), " +
                "modifier = @User, modified_date = @Date where id = @Instance",
                new { Instance = instance, Step = step, Organization = organization, OutboxUsers = outboxUsers, User = user, Date = date });
        }

        /// <summary>
        /// 关闭未完成的流程履历，工作单结束于 step；工作单不存在或已结束时返回 false
        /// </summary>
        private static bool End(int? instance, string step, int[] outboxUsers, int user, DateTime date)
        {
            // All open traces of the instance are closed, not just one. outbox_users is set
            // without coalesce, so passing null clears it.
            return DbHelper.Execute(
                "update traces set end_date = @Date where instance = @Instance and end_date is null; " +
                "update instances set step = @Step, trace = null, is_ended = true, outbox_users = @OutboxUsers, " +
                "modifier = @User, modified_date = @Date where id = @Instance and not is_ended",
                new { Instance = instance, Step = step, OutboxUsers = outboxUsers, User = user, Date = date }) > 0;
        }
    }
}
