/*
 * Restore request; the tests get an error reply for a Car of 0.
 */
using System;

namespace Model
{
    public class CarRestore
    {
        public int? Car { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
