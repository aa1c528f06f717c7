/*
 * Data class holding only an Id, referenced by User.UserRole.
 */
namespace WebChat.Models
{
    public class UserRole
    {
        public int Id { get; set; }
    }
}
