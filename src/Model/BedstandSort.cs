/*
 * Bedstand ids whose array order sets each bedstand's Sort, starting at 0.
 */
namespace Model
{
    public class BedstandSort
    {
        public int[] Bedstands { get; set; }
    }
}
