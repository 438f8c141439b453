/*
 * Request carrying the current instance and trace, the handler state at the current step, and the
 * next step with its type and organization. Instance, Trace, CurrentHandler and NextOrganization
 * are nullable, so each can be absent, while CurrentUser and Creater are plain ints.
 */
using System;

namespace Model
{
    public class InboxInstance
    {
        public int? Instance { get; set; }
        public int? Trace { get; set; }
        public string Description { get; set; }
        public int[] OutboxUsers { get; set; }
        public string CurrentInfo { get; set; }
        public int? CurrentHandler { get; set; }
        public bool CurrentIsHandlerLocked { get; set; }
        public int CurrentUser { get; set; }
        public string NextStep { get; set; }
        public string NextStepType { get; set; }
        public int? NextOrganization { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
