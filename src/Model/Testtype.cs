using System;

namespace Model
{
    /// <summary>
    /// Test type row with a nickname, an organization id, creator and modifier stamps and a
    /// soft-delete flag.
    /// </summary>
    public class Testtype
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public int Organization { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
