/*
 * Passes friend-list queries to UserFriendService unchanged.
 */
using System.Collections.Generic;
using WebChat.Models;
using WebChat.DAL;

namespace WebChat.BLL
{
    public static class UserFriendManager
    {

        /// <summary>
        /// Both ids reach the data layer as given, without validation here.
        /// </summary>
        public static IList<UserFriend> GetAllUserFriendByUserId(int userId, int typeId)
        {

            return UserFriendService.GetAllUserFriendByUserId(userId, typeId);

        }

    }
}
