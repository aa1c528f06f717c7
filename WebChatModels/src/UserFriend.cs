/*
 * Links one friend User to a FriendsType; the class stores no owning user.
 */
namespace WebChat.Models
{
    public class UserFriend
    {
        public int Id { get; set; }
        public User FriendUser { get; set; }
        public FriendsType FriendsType { get; set; }
    }
}
