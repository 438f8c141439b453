/*
 * Request carrying a nullable chip id with a creator stamp.
 */
using System;

namespace Model
{
    public class ConsoleChip
    {
        public int? Chip { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
