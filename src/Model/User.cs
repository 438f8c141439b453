/*
 * User row with a nullable role id, a signature and a password, creator and modifier stamps and a
 * soft-delete flag; the tests log users in by phone.
 */
using System;

namespace Model
{
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public int? Role { get; set; }
        public string Signature { get; set; }
        public string Password { get; set; }
        public int Creater { get; set; }
        public DateTime CreatedDate { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
