/*
 * Thin business layer over UserService for login, name checks, registration and lookup by name;
 * every method returns the data layer's result unchanged.
 */
using WebChat.Models;
using WebChat.DAL;

namespace WebChat.BLL
{
    public static class UserManager
    {

        /// <summary>
        /// 检验用户账号和密码是否正确
        /// </summary>
        /// <param name="user">要检验的用户对象</param>
        public static bool UserLogin(ref User user)
        {
            // The user is passed by ref, so CheckUser may replace the caller's object.
            return UserService.CheckUser(ref user);
        }

        public static bool CheckUserName(string name)
        {
            return UserService.CheckUserName(name);

        }

        public static bool AddUser(User user)
        {

            return UserService.AddUser(user);
        }

        public static User GetUserByName(string name)
        {
            return UserService.GetUserByName(name);

        }
    }
}
