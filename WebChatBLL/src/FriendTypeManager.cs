/*
 * Passes friend-type lookups straight to FriendTypeService, adding no filtering, caching or
 * checks.
 */
using System.Collections.Generic;
using WebChat.Models;
using WebChat.DAL;

namespace WebChat.BLL
{
    public static class FriendTypeManager
    {

        public static IList<FriendsType> GetAllFriendsType()
        {

            return FriendTypeService.GetAllFriendsType();

        }
    }
}
