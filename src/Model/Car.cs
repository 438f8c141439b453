/*
 * Car row. The tests see an empty Number or an Owner of 0 rejected and a repeated Number refused.
 * Deletion and retirement show up as IsDeleted and IsRetired on a row that stays in the changeset.
 */
using System;

namespace Model
{
    public class Car
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public int Owner { get; set; }
        public int Testtype { get; set; }
        public int Vehicletype { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool IsRetired { get; set; }
        public bool IsDeleted { get; set; }
    }
}
