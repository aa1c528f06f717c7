/*
 * Data class holding only an Id, referenced by User.UserState.
 */
namespace WebChat.Models
{
    public class UserState
    {
        public int Id { get; set; }
    }
}
