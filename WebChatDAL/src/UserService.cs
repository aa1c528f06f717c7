/*
 * Handles accounts in the Users table. CheckUser validates a login and fills in the caller's User,
 * and CheckUserName and GetUserByName look a user up by Name through a data reader. AddUser
 * inserts a new account. The reader-based methods dispose the reader in a using block, which also
 * closes the connection that DBHelper left open for it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WebChat.Models;

namespace WebChat.DAL
{
    public static class UserService
    {
        /// <summary>
        /// user is passed by ref, but the method only sets fields on the existing object. When no
        /// row matches, it returns false and leaves user unchanged.
        /// </summary>
        public static bool CheckUser(ref User user)
        {
            string commandText = "SELECT *FROM Users WHERE LoginId=@name AND LoginPwd=@pwd";
            SqlParameter[] para = {
                                  
                                      new SqlParameter("@name",user.LoginId),
                                      new SqlParameter("@pwd",user.LoginPwd)};
            DataTable dt = DBHelper.ExecuteGetDataTable(commandText, CommandType.Text,para);
            if (dt.Rows.Count>0)
            {
                // Only the first matching row is read. Phone and Mail use "as string", so DBNull
                // becomes null, while Id, Name and Gender are cast directly and would throw on
                // DBNull.
                user.Id = (int)dt.Rows[0]["Id"];
                user.Name = (string)dt.Rows[0]["Name"];
                user.Phone = dt.Rows[0]["Phone"] as string;
                user.Mail = dt.Rows[0]["Mail"] as string;
                user.Gender = (int)dt.Rows[0]["Gender"];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when at least one user has exactly this Name.
        /// </summary>
        public static bool CheckUserName(string name)
        {
            bool flag = false;
            string commandText = "SELECT *FROM Users WHERE Name=@name";
            SqlParameter[] para = {new SqlParameter("@name",name)
                                  };
            using (SqlDataReader sdr= DBHelper.ExecuteGetDataReader(commandText, CommandType.Text,para))
            {
                if (sdr.Read())
                {
                    flag = true;
                }
                // Closing the reader also closes the shared connection because of
                // CommandBehavior.CloseConnection; Dispose from using then runs on an already
                // closed reader.
                sdr.Close();
            }
            return flag;
        }

        public static bool AddUser(User user)
        {
            // This positional INSERT supplies nine values that must follow the Users column order,
            // and UserRole and UserState must be non-null because their Id is read.
            string commandText = "INSERT INTO Users VALUES(@LoginId,@LoginPwd,@Name,@Address,@Phone,@Mail,@UserRoleId,@UserStateId,@Gender)";
            SqlParameter[] para = {new SqlParameter("@LoginId",user.LoginId),
                                  new SqlParameter("@LoginPwd",user.LoginPwd),
                                  new SqlParameter("@Name",user.Name),
                                  new SqlParameter("@Address",(object)user.Address ?? DBNull.Value),
                                  new SqlParameter("@Phone",(object)user.Phone ?? DBNull.Value),
                                  new SqlParameter("@Mail",(object)user.Mail ?? DBNull.Value),
                                  new SqlParameter("@UserRoleId",user.UserRole.Id),
                                  new SqlParameter("@UserStateId",user.UserState.Id),
                                  new SqlParameter("@Gender",user.Gender)
                                  };
            int count = DBHelper.ExecuteNonQuery(commandText, CommandType.Text,para);
            // Returns true when at least one row was inserted.
            if (count>0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Always returns a User object. When no row matches, it is a new User with default Id and
        /// null Name, so callers must check those fields rather than test for null.
        /// </summary>
        public static User GetUserByName(string name)
        {
            User user = new User();
            string commandText = "SELECT *FROM Users WHERE Name=@name";
            SqlParameter[] para = {new SqlParameter("@name",(object)name ?? DBNull.Value)
                                  };
            using (SqlDataReader sdr=DBHelper.ExecuteGetDataReader(commandText,CommandType.Text,para))
            {
                if (sdr.Read())
                {
                    // Only Id and Name are filled; the other fields keep their defaults even when
                    // a row matches.
                    user.Id = (int)sdr["Id"];
                    user.Name = (string)sdr["Name"];
                }
                sdr.Close();
            }
            return user;
        }
    }
}
