/*
 * Request with nullable Flow, Flowversion and Car ids, an IsBedstand flag, a next step with its
 * nullable organization, and a creator stamp.
 */
using System;

namespace Model
{
    public class Newinstance
    {
        public int? Flow { get; set; }
        public int? Flowversion { get; set; }
        public bool IsBedstand { get; set; }
        public int? Car { get; set; }
        public string Description { get; set; }
        public string NextStep { get; set; }
        public int? NextOrganization { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
