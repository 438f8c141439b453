/*
 * Version row that names its Flow by id and keeps a last-modifier stamp.
 */
using System;

namespace Model
{
    public class Flowversion
    {
        public int Id { get; set; }
        public int Flow { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
