using System;

namespace Model
{
    /// <summary>
    /// Workshop row whose Number WorkshopManager checks for duplicates; Organization may be null.
    /// </summary>
    public class Workshop
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public int? Organization { get; set; }
        public string Description { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
