/*
 * Instance row tied to a flow and a flow version, with an IsBedstand flag beside nullable Car and
 * Bedstand ids. Step and the nullable Trace hold its current position, and OutboxUsers is an array
 * of user ids. Changeset lists these rows under Instances.
 */
using System;

namespace Model
{
    public class Instance
    {
        public int Id { get; set; }
        public int Flow { get; set; }
        public int Flowversion { get; set; }
        public bool IsBedstand { get; set; }
        public int? Car { get; set; }
        public int? Bedstand { get; set; }
        public string Description { get; set; }
        public string Step { get; set; }
        public int? Trace { get; set; }
        public string RecoveStep { get; set; }
        public int[] OutboxUsers { get; set; }
        public bool IsEnded { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
