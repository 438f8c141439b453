/*
 * Holds the steps as one string; no structure is imposed here.
 */
namespace Model
{
    public class Flowstepsname
    {
        public string Steps { get; set; }
    }
}
