/*
 * Row holding a trace id and a console id. Sender and SentDate are nullable, while CreatedDate
 * always holds a value.
 */
using System;

namespace Model
{
    public class Chip
    {
        public int Id { get; set; }
        public int Trace { get; set; }
        public int Console { get; set; }
        public bool IsSent { get; set; }
        public int? Sender { get; set; }
        public DateTime? SentDate { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
