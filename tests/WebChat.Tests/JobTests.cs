using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WebChat.BLL;
using WebChat.DAL;
using WebChat.Models;
using WebChat.Stubs;
using Xunit;

namespace WebChat.Tests
{
    // Starts the SQL Server stand-in with the shipped schema before the first DBHelper call.
    public class Database
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which SqlServer reads back into Port;
        /// the "host,port" form of Data Source is how SqlClient is given a TCP port.
        /// </summary>
        public Database()
        {
            SqlServer server = new SqlServer(0, Path.Combine(AppContext.BaseDirectory, "WebChat.sql"));
            Environment.SetEnvironmentVariable("WEBCHAT_CONNECTION", "Data Source=127.0.0.1," + server.Port);
        }
    }

    // One class, so one stand-in serves every test.
    public class JobTests : IClassFixture<Database>
    {
        static User Register(string name)
        {
            // AddUser only reports success, so the user is read back by name to get the Id the
            // database assigned; the fixed phone, mail and gender 1 are the values the other tests
            // compare against.
            User user = new User { LoginId = name, LoginPwd = "pwd", Name = name, Address = "1 Main St", Phone = "555", Mail = name + "@chat", Gender = 1, UserRole = new UserRole { Id = 1 }, UserState = new UserState { Id = 1 } };
            Assert.True(UserManager.AddUser(user));
            return UserManager.GetUserByName(name);
        }

        static void Insert(string commandText, params object[] values)
        {
            // Parameters are named @p0, @p1 and so on in argument order, to match the placeholders
            // in commandText, and exactly one affected row is required, as for a single-row
            // INSERT.
            SqlParameter[] para = values.Select((value, i) => new SqlParameter("@p" + i, value)).ToArray();
            Assert.Equal(1, DBHelper.ExecuteNonQuery(commandText, CommandType.Text, para));
        }

        [Fact]
        public void UserLoginFillsTheUserOnlyWithTheRightPassword()
        {
            int id = Register("ann").Id;
            User user = new User { LoginId = "ann", LoginPwd = "pwd" };
            Assert.True(UserManager.UserLogin(ref user));
            Assert.Equal((id, "ann", "555", "ann@chat", 1), (user.Id, user.Name, user.Phone, user.Mail, user.Gender));
            User wrong = new User { LoginId = "ann", LoginPwd = "bad" };
            Assert.False(UserManager.UserLogin(ref wrong));
            // ivy has no phone, address or mail set, so this checks that an unset column comes
            // back after login as null rather than as an empty string.
            User bare = new User { LoginId = "ivy", LoginPwd = "pwd", Name = "ivy", UserRole = new UserRole { Id = 1 }, UserState = new UserState { Id = 1 } };
            Assert.True(UserManager.AddUser(bare));
            Assert.True(UserManager.UserLogin(ref bare));
            Assert.Null(bare.Phone);
        }

        [Fact]
        public void CheckUserNameTellsATakenNameFromAFreeOne()
        {
            Register("bob");
            Assert.True(UserManager.CheckUserName("bob"));
            Assert.False(UserManager.CheckUserName("nobody"));
        }

        [Fact]
        public void AddedUserIsFoundByName()
        {
            User user = Register("cat");
            Assert.True(user.Id > 0);
            Assert.Equal("cat", user.Name);
        }

        [Fact]
        public void UnknownOrNullNameGivesAnEmptyUser()
        {
            // An unknown name gives a user with the default Id 0 rather than null, and a null name
            // gives an empty user instead of an exception.
            Assert.Equal(0, UserManager.GetUserByName("nobody").Id);
            Assert.Null(UserManager.GetUserByName(null).Name);
        }

        [Fact]
        public void FriendGroupsAreListed()
        {
            string[] names = FriendTypeManager.GetAllFriendsType().Select(t => t.Id + " " + t.TypeName).ToArray();
            // No test adds friend groups, so these four must come from the data loaded from
            // WebChat.sql, in Id order.
            Assert.Equal(new[] { "1 My friends", "2 Family", "3 Colleagues", "4 Strangers" }, names);
            // A hundred calls run in parallel, and each one must still see all four groups.
            Parallel.For(0, 100, i => Assert.Equal(4, FriendTypeManager.GetAllFriendsType().Count));
        }

        [Fact]
        public void AddedMessagesOfOneStateComeBackOldestFirst()
        {
            User dan = Register("dan"), eve = Register("eve");
            Assert.True(MessageService.AddMessage(new Message { FromUser = dan, ToUser = eve, MessageContent = "later", RecordTime = new DateTime(2026, 5, 2, 9, 30, 0) }, 1));
            Assert.True(MessageService.AddMessage(new Message { FromUser = eve, ToUser = dan, MessageContent = "sooner", RecordTime = new DateTime(2026, 5, 1, 9, 30, 0) }, 1));
            // The state-2 message must not appear when state 1 is listed; the state-1 messages are
            // added newest first, so the expected order can only come from RecordTime, not from
            // insertion order.
            Assert.True(MessageService.AddMessage(new Message { FromUser = dan, ToUser = eve, MessageContent = "other state", RecordTime = new DateTime(2026, 4, 1) }, 2));
            Message[] messages = MessageManager.GetAllMessageByState(1).ToArray();
            Assert.Equal(new[] { "sooner eve>dan", "later dan>eve" }, messages.Select(m => m.MessageContent + " " + m.FromUser.Name + ">" + m.ToUser.Name));
            // The exact time, seconds included, must come back unchanged after the round trip
            // through the database.
            Assert.Equal(new DateTime(2026, 5, 1, 9, 30, 0), messages[0].RecordTime);
        }

        [Fact]
        public void FriendsOfOneGroupOnlyAreListed()
        {
            User fay = Register("fay"), gus = Register("gus"), hal = Register("hal");
            // Each row gives the user, the friend and the group Id, in that order, as the
            // assertion below reads them back.
            string commandText = "INSERT INTO UserFriends VALUES(@p0,@p1,@p2)";
            Insert(commandText, fay.Id, gus.Id, 2);
            Insert(commandText, fay.Id, hal.Id, 3);
            Insert(commandText, gus.Id, hal.Id, 2);
            // Of the three rows, only fay-to-gus is both fay's and in group 2: fay-to-hal is in
            // group 3, and gus-to-hal belongs to gus.
            UserFriend friend = Assert.Single(UserFriendManager.GetAllUserFriendByUserId(fay.Id, 2));
            Assert.Equal((gus.Id, "gus", 1, 2, "Family"), (friend.FriendUser.Id, friend.FriendUser.Name, friend.FriendUser.Gender, friend.FriendsType.Id, friend.FriendsType.TypeName));
        }
    }
}
