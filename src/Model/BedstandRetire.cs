/*
 * Retire request; the tests get an error reply when Bedstand is 0.
 */
using System;

namespace Model
{
    public class BedstandRetire
    {
        public int? Bedstand { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
