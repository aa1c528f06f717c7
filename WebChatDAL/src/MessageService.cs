/*
 * Reads and writes chat messages. GetAllMessageByState selects from the vw_Message view, filtered
 * by state and ordered by RecordTime, and rebuilds each row as a Message with sender and receiver
 * users. AddMessage inserts one Messages row with the given state. Both go through DBHelper, which
 * opens and closes the connection for each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WebChat.Models;

namespace WebChat.DAL
{
    public static class MessageService
    {
        public static IList<Message> GetAllMessageByState(int state)
        {
            IList<Message> listMessage = new List<Message>();
            // state is an int and is formatted straight into the SQL. For example, state 1 gives
            // "... WHERE MessageStateId=1 ORDER BY RecordTime", which returns the oldest message
            // first.
            string commandText = "SELECT *FROM vw_Message WHERE MessageStateId=" + state + " ORDER BY RecordTime";
            DataTable dt = DBHelper.ExecuteGetDataTable(commandText, CommandType.Text, null);
            foreach (DataRow dr in dt.Rows)
            {
                Message message = new Message();
                message.Id = (int)dr["Id"];
                // The sender and receiver are partial User objects holding only Id and Name from
                // the view; their other fields keep default values.
                User fromUser = new User();
                fromUser.Id = (int)dr["FromUserId"];
                fromUser.Name = (string)dr["FromUserName"];
                message.FromUser = fromUser;
                User toUser = new User();
                toUser.Id = (int)dr["ToUserId"];
                toUser.Name = (string)dr["ToUserName"];
                message.ToUser = toUser;
                message.MessageContent = (string)dr["Message"];
                message.RecordTime = (DateTime)dr["RecordTime"];
                listMessage.Add(message);
            }
            return listMessage;
        }
        public static bool AddMessage(Message message, int state)
        {
            // The INSERT names no columns, so the five values fill the Messages columns in the
            // table's own order.
            string commandText = "INSERT INTO Messages VALUES(@FromUserId,@ToUserId,@Message,@RecordTime,@MessageStateId)";
            SqlParameter[] para = {new SqlParameter("@FromUserId",message.FromUser.Id),
                                  new SqlParameter("@ToUserId",message.ToUser.Id),
                                  new SqlParameter("@Message",message.MessageContent),
                                  new SqlParameter("@RecordTime",message.RecordTime),
                                  new SqlParameter("@MessageStateId",state)
                                  };
            int count = DBHelper.ExecuteNonQuery(commandText, CommandType.Text, para);
            // Returns true when at least one row was inserted.
            return count > 0;
        }
    }
}
