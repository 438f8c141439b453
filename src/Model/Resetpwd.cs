/*
 * Holds a user id and a new password, with no old password to match.
 */
namespace Model
{
    public class Resetpwd
    {
        public int User { get; set; }
        public string NewPassword { get; set; }
    }
}
