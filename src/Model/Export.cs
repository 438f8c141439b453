/*
 * Four integers: an id, a length, a total and a last id.
 */
namespace Model
{
    public class Export
    {
        public int Id { get; set; }
        public int Length { get; set; }
        public int Total { get; set; }
        public int LastId { get; set; }
    }
}
