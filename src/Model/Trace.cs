/*
 * Row for one step of an instance. It holds an organization, a nullable handler, free-text info, a
 * start date with a nullable end date, a due day count and a yellow due date.
 */
using System;

namespace Model
{
    public class Trace
    {
        public int Id { get; set; }
        public int Instance { get; set; }
        public string Step { get; set; }
        public int Organization { get; set; }
        public int? Handler { get; set; }
        public string Info { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? DueDays { get; set; }
        public DateTime? YellowDue { get; set; }
    }
}
