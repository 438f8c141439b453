/*
 * Holds a user id with old, new and confirmation password strings; nothing here checks them.
 */
namespace Model
{
    public class Accountpwd
    {
        public int User { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
