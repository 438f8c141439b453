/*
 * Restore request; the tests get an error reply when Bedstand is null.
 */
using System;

namespace Model
{
    public class BedstandRestore
    {
        public int? Bedstand { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
