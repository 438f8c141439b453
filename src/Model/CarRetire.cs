/*
 * Retire request; the tests get an error reply for a null Car.
 */
using System;

namespace Model
{
    public class CarRetire
    {
        public int? Car { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
