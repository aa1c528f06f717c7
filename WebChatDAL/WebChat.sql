-- Schema of the WebChat database: create the database WebChat on SQL Server, then run this script in it.
CREATE TABLE Users
(
    Id INT IDENTITY(1,1) PRIMARY KEY,
    LoginId NVARCHAR(50) NOT NULL,
    LoginPwd NVARCHAR(50) NOT NULL,
    Name NVARCHAR(50) NOT NULL,
    Address NVARCHAR(200),
    Phone NVARCHAR(50),
    Mail NVARCHAR(100),
    UserRoleId INT NOT NULL,
    UserStateId INT NOT NULL,
    Gender INT NOT NULL
);
GO
CREATE TABLE FriendsTypeInfo
(
    Id INT IDENTITY(1,1) PRIMARY KEY,
    TypeName NVARCHAR(50) NOT NULL
);
GO
INSERT INTO FriendsTypeInfo (TypeName) VALUES ('My friends'), ('Family'), ('Colleagues'), ('Strangers');
GO
CREATE TABLE Messages
(
    Id INT IDENTITY(1,1) PRIMARY KEY,
    FromUserId INT NOT NULL,
    ToUserId INT NOT NULL,
    Message NVARCHAR(1000) NOT NULL,
    RecordTime DATETIME NOT NULL,
    MessageStateId INT NOT NULL
);
GO
CREATE VIEW vw_Message AS
SELECT m.Id, m.FromUserId, f.Name AS FromUserName, m.ToUserId, t.Name AS ToUserName, m.Message, m.RecordTime, m.MessageStateId
FROM Messages m
JOIN Users f ON f.Id = m.FromUserId
JOIN Users t ON t.Id = m.ToUserId;
GO
CREATE TABLE UserFriends
(
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserId INT NOT NULL,
    FriendUserId INT NOT NULL,
    TypeId INT NOT NULL
);
GO
CREATE VIEW vw_UserFriend AS
SELECT uf.Id, uf.UserId, uf.FriendUserId, u.Name AS FriendUserName, u.Gender AS FriendGender, uf.TypeId, ft.TypeName
FROM UserFriends uf
JOIN Users u ON u.Id = uf.FriendUserId
JOIN FriendsTypeInfo ft ON ft.Id = uf.TypeId;
GO
