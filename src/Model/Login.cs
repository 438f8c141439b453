/*
 * Login fields plus a Power string; the tests post LogName and LogPassword as JSON.
 */
namespace Model
{
    public class Login
    {
        public int Id { get; set; }
        public string LogName { get; set; }
        public string LogPassword { get; set; }
        public string Power { get; set; }
    }
}
