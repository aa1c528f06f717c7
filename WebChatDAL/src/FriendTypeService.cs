/*
 * Loads every row of FriendsTypeInfo through DBHelper.ExecuteGetDataTable and maps each one to a
 * FriendsType.
 */
using System.Collections.Generic;
using System.Data;
using WebChat.Models;

namespace WebChat.DAL
{
    public static class FriendTypeService
    {
        public static IList<FriendsType> GetAllFriendsType()
        {
            IList<FriendsType> listFriendsType = new List<FriendsType>();
            string commandText = "SELECT *FROM FriendsTypeInfo";
            DataTable dt = DBHelper.ExecuteGetDataTable(commandText, CommandType.Text, null);
            foreach (DataRow dr in dt.Rows)
            {
                FriendsType type = new FriendsType();
                // The direct casts need Id to be a non-null int and TypeName a non-null string,
                // because a DBNull value throws InvalidCastException.
                type.Id = (int)dr["Id"];
                type.TypeName = (string)dr["TypeName"];
                listFriendsType.Add(type);
            }
            return listFriendsType;
        }
    }
}
