/*
 * Plain data class for a user account, holding login credentials, contact details, and role and
 * state as separate referenced objects.
 */
namespace WebChat.Models
{
    public class User
    {
        public int Id { get; set; }
        public string LoginId { get; set; }
        public string LoginPwd { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Mail { get; set; }
        public int Gender { get; set; }
        public UserRole UserRole { get; set; }
        public UserState UserState { get; set; }
    }
}
