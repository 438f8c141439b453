/*
 * Console row with an organization id, help text and a last-modifier stamp, but no creator or
 * delete fields.
 */
using System;

namespace Model
{
    public class Console
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Organization { get; set; }
        public string Description { get; set; }
        public string HelpText { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
