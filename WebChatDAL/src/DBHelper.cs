/*
 * Wraps SQL Server access for the data layer: the Connection property lazily creates and reopens
 * one connection per thread, and each Execute method builds a SqlCommand on it, attaches optional
 * parameters, runs it and closes the connection again. The table, scalar and non-query methods
 * close in a finally block, so the connection is closed even when the command throws. The reader
 * method instead leaves the connection open and hands closing to the returned reader through
 * CommandBehavior.CloseConnection. All calls on a thread share one connection object, so a reader
 * should be disposed before another call on that thread, whose finally block would close the
 * connection under it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace WebChat.DAL
{
    public static class DBHelper
    {
        /// <summary>
        /// [ThreadStatic] gives each thread its own copy of this field, starting as null, so the
        /// getter creates a connection on each thread's first use.
        /// </summary>
        [ThreadStatic]
        public static SqlConnection connection;
        /// <summary>
        /// Returns the thread's connection already open. It creates and opens one when null, opens
        /// it when Closed, and closes then reopens it when Broken; any other state, such as Open,
        /// is returned unchanged.
        /// </summary>
        public static SqlConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    // The connection string comes from the WEBCHAT_CONNECTION environment
                    // variable, with a built-in default used when that variable is unset.
                    connection = new SqlConnection(Environment.GetEnvironmentVariable("WEBCHAT_CONNECTION") ?? "Data Source=.\\sqlExpress;Initial Catalog=WebChat;Integrated Security=True");
                    connection.Open();
                }
                else
                {
                    if (connection.State==ConnectionState.Closed)
                    {
                        connection.Open();
                    }
                    else if (connection.State==ConnectionState.Broken)
                    {
                        connection.Close();
                        connection.Open();
                    }
                }
                return connection;
            }
        }

        /// <summary>
        /// Yields the affected-row count reported by SqlCommand.ExecuteNonQuery; para may be null
        /// when the command has no parameters.
        /// </summary>
        public static int ExecuteNonQuery(string commandText,CommandType commandType,SqlParameter[] para)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = Connection;
            cmd.CommandText = commandText;
            cmd.CommandType = commandType;
            try
            {
                if (para!=null)
                {
                    cmd.Parameters.AddRange(para);
                }
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                // Runs whether the command succeeded or threw; the next call reopens the
                // connection through Connection.
                connection.Close();
            }
        }

        public static DataTable ExecuteGetDataTable(string commandText, CommandType commandType, SqlParameter[] para)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = Connection;
            cmd.CommandText = commandText;
            cmd.CommandType = commandType;
            try
            {
                if (para!=null)
                {
                    cmd.Parameters.AddRange(para);
                }
                DataTable dt = new DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                // Fill copies every result row into the DataTable, so the rows stay usable after
                // the connection is closed in finally.
                sda.Fill(dt);
                return dt;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the result set is empty.
        /// </summary>
        public static Object ExecuteScalar(string commandText, CommandType commandType, SqlParameter[] para)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = Connection;
            cmd.CommandText = commandText;
            cmd.CommandType = commandType;
            try
            {
                if (para != null)
                {
                    cmd.Parameters.AddRange(para);
                }
                return cmd.ExecuteScalar();
            }
            finally
            {
                connection.Close();
            }
        }

        public static SqlDataReader ExecuteGetDataReader(string commandText, CommandType commandType, SqlParameter[] para)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = Connection;
            cmd.CommandText = commandText;
            cmd.CommandType = commandType;
            if (para != null)
            {
                cmd.Parameters.AddRange(para);
            }
            // With no finally here, the connection stays open for the reader and is closed only
            // when the caller closes or disposes it.
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }

    }
}
