/*
 * Reads the chips recorded for one trace in id order, whatever their sent state.
 */
using System.Collections.Generic;
using Model;

namespace BLL
{
    public static class ChipManager
    {
        public static IList<Chip> GetChipsByTrace(int trace, ref string errMsg)
        {
            return DbHelper.Query<Chip>("select * from chips where trace = @Trace order by id", new { Trace = trace });
        }
    }
}
