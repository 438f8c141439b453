/*
 * Pairs a step's string id with its name.
 */
namespace Model
{
    public class StepName
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
