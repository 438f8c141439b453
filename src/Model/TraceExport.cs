/*
 * Flattened trace row that carries vehicle type, bedstand, organization and handler names instead
 * of ids, plus the step's dates and due fields.
 */
using System;

namespace Model
{
    public class TraceExport
    {
        public int Id { get; set; }
        public string Step { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? DueDays { get; set; }
        public DateTime? YellowDue { get; set; }
        public string VehicletypeName { get; set; }
        public string BedstandName { get; set; }
        public string OrganizationName { get; set; }
        public string HandlerName { get; set; }
        public string Info { get; set; }
    }
}
