/*
 * Holds a nullable instance id, a step name, an array of user ids and creator fields, with no
 * behavior of its own.
 */
using System;

namespace Model
{
    public class Abortinstance
    {
        public int? Instance { get; set; }
        public string AbortStep { get; set; }
        public int[] OutboxUsers { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
