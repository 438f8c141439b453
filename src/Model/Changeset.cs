/*
 * Gathers one list per kind of row, plus the user and the sync token that changes are measured
 * from; Startup inherits every list. Test replies carry it under a changeset key, where deleted
 * and retired rows still appear with their flags set.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 自 sync_token 以来改动（含删除）的数据
    /// </summary>
    public class Changeset
    {
        public int User { get; set; }
        public DateTime SyncToken { get; set; }
        public List<User> Users { get; set; }
        public List<Role> Roles { get; set; }
        public List<Organization> Organizations { get; set; }
        public List<Vehicletype> Vehicletypes { get; set; }
        public List<Testtype> Testtypes { get; set; }
        public List<Console> Consoles { get; set; }
        public List<Workshop> Workshops { get; set; }
        public List<Flow> Flows { get; set; }
        public List<Flowversion> Flowversions { get; set; }
        public List<Car> Cars { get; set; }
        public List<Bedstand> Bedstands { get; set; }
        public List<Instance> Instances { get; set; }
    }
}
