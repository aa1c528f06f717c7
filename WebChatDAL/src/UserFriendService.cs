/*
 * Lists one user's friends of one friend type from the vw_UserFriend view. Each row becomes a
 * UserFriend whose FriendUser holds Id, Name and Gender and whose FriendsType holds Id and
 * TypeName.
 */
using System.Collections.Generic;
using System.Data;
using WebChat.Models;

namespace WebChat.DAL
{
    public static class UserFriendService
    {
        public static IList<UserFriend> GetAllUserFriendByUserId(int userId, int typeId)
        {
            IList<UserFriend> listUserFriend = new List<UserFriend>();
            // Both ids are ints placed directly into the SQL. For example, userId 3 and typeId 2
            // give "WHERE UserId=3 AND TypeId=2"; when no rows match, the method returns an empty
            // list.
            string commandText = "SELECT *FROM vw_UserFriend WHERE UserId=" + userId + " AND TypeId=" + typeId;
            DataTable dt = DBHelper.ExecuteGetDataTable(commandText, CommandType.Text, null);
            foreach (DataRow dr in dt.Rows)
            {
                UserFriend userFriend = new UserFriend();
                userFriend.Id = (int)dr["Id"];
                // The friend is a partial User, so fields the view does not supply stay at their
                // defaults.
                User friendUser = new User();
                friendUser.Id = (int)dr["FriendUserId"];
                friendUser.Name = (string)dr["FriendUserName"];
                friendUser.Gender = (int)dr["FriendGender"];
                userFriend.FriendUser = friendUser;
                FriendsType friendType = new FriendsType();
                friendType.Id = (int)dr["TypeId"];
                friendType.TypeName = (string)dr["TypeName"];
                userFriend.FriendsType = friendType;
                listUserFriend.Add(userFriend);
            }
            return listUserFriend;
        }
    }
}
