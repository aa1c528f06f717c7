/*
 * Plain data class holding an Id and a TypeName; UserFriend references it.
 */
namespace WebChat.Models
{
    public class FriendsType
    {
        public int Id { get; set; }
        public string TypeName { get; set; }
    }
}
