/*
 * Request that pairs an instance's current step, trace and outbox users with a new flow version,
 * step, organization and outbox users. Instance, Trace, Flow and NewFlowversion are required ints,
 * while Bedstand, Car and NewOrganization may be null.
 */
using System;

namespace Model
{
    public class UpgradeInstance
    {
        public int Instance { get; set; }
        public int? Bedstand { get; set; }
        public int Trace { get; set; }
        public int? Car { get; set; }
        public int Flow { get; set; }
        public int NewFlowversion { get; set; }
        public string UpgradeStep { get; set; }
        public string RecoveStep { get; set; }
        public string NewStep { get; set; }
        public int? NewOrganization { get; set; }
        public int[] OutboxUsers { get; set; }
        public int[] NewOutboxUsers { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
