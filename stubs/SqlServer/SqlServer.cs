// A plain stand-in for SQL Server, for tests and trials only: it loads a T-SQL script into an
// in-memory SQLite database and answers System.Data.SqlClient over TDS on 127.0.0.1, no TLS,
// running what it is sent, with its parameters, on SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace WebChat.Stubs
{
    public class SqlServer
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly HashSet<string> identityTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public int Port { get; }

        public static void Main(string[] args)
        {
            SqlServer server = new SqlServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("Listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public SqlServer(int port, string script)
        {
            db.Open();
            foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length > 0)
                {
                    new SqliteCommand(ToSqlite(batch), db).ExecuteNonQuery();
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    NetworkStream stream = listener.AcceptTcpClient().GetStream();
                    new Thread(() => Serve(stream)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        // T-SQL that SQLite reads otherwise: an identity column, and an INSERT that skips it.
        string ToSqlite(string sql)
        {
            foreach (Match m in Regex.Matches(sql, @"CREATE\s+TABLE\s+(\w+)\s*\(\s*\w+\s+INT\s+IDENTITY", RegexOptions.IgnoreCase))
            {
                identityTables.Add(m.Groups[1].Value);
            }
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"INSERT\s+INTO\s+(\w+)\s+VALUES\s*\(", m => identityTables.Contains(m.Groups[1].Value) ? m.Value + "NULL," : m.Value, RegexOptions.IgnoreCase);
        }

        void Serve(NetworkStream stream)
        {
            try
            {
                while (true)
                {
                    MemoryStream message = new MemoryStream();
                    byte[] header = new byte[8];
                    do
                    {
                        stream.ReadExactly(header);
                        byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                        stream.ReadExactly(body);
                        message.Write(body);
                    } while ((header[1] & 0x01) == 0);
                    Send(stream, Answer(header[0], new BinaryReader(new MemoryStream(message.ToArray()), Encoding.Unicode)));
                }
            }
            catch (IOException)
            {
            }
        }

        static void Send(NetworkStream stream, byte[] data)
        {
            int offset = 0;
            do
            {
                int count = Math.Min(4088, data.Length - offset);
                byte last = (byte)(offset + count == data.Length ? 0x01 : 0x00);
                stream.Write(new byte[] { 0x04, last, (byte)((count + 8) >> 8), (byte)(count + 8), 0, 0, 1, 0 });
                stream.Write(data, offset, count);
                offset += count;
            } while (offset < data.Length);
        }

        byte[] Answer(byte type, BinaryReader r)
        {
            MemoryStream answer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(answer);
            if (type == 0x12)
            {
                // PRELOGIN: VERSION, and ENCRYPTION 0x02 (not supported).
                w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });
            }
            else if (type == 0x10)
            {
                // LOGIN7: ENVCHANGE to the SQL collation, LOGINACK, DONE.
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                w.Write(Collation);
                w.Write((byte)0);
                // The LOGIN7 packet is never read here, so any login name and password is
                // accepted, whereas SQL Server refuses a login it cannot authenticate.
                string name = "stub";
                w.Write((byte)0xAD);
                w.Write((ushort)(10 + name.Length * 2));
                w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)name.Length });
                w.Write(Encoding.Unicode.GetBytes(name));
                w.Write(new byte[] { 1, 0, 0, 0 });
                Done(w, 0, 0);
            }
            else
            {
                r.ReadBytes(r.ReadInt32() - 4);
                string sql;
                string missing = null;
                List<SqliteParameter> args = new List<SqliteParameter>();
                if (type == 0x01)
                {
                    sql = Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)));
                }
                else
                {
                    // RPC: sp_executesql (0xFFFF, 10), option flags, then the statement, the declarations, the values.
                    r.ReadBytes(6);
                    List<object> values = new List<object>();
                    while (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        string name = new string(r.ReadChars(r.ReadByte()));
                        byte status = r.ReadByte();
                        values.Add(ReadValue(r));
                        if (values.Count > 2)
                        {
                            args.Add(new SqliteParameter(name, values[values.Count - 1] ?? DBNull.Value));
                        }
                        if ((status & 0x02) != 0)
                        {
                            missing = missing ?? name;
                        }
                    }
                    sql = (string)values[0];
                }
                Execute(w, sql, args, missing);
            }
            return answer.ToArray();
        }

        /// <summary>
        /// Only NVARCHAR, INTN and DATETIMN parameters are read in this stub; any other type throws
        /// NotSupportedException, whereas SQL Server accepts every parameter type SqlClient sends.
        /// </summary>
        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0xE7)
            {
                r.ReadBytes(7);
                int length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            r.ReadByte();
            int size = r.ReadByte();
            if (size == 0)
            {
                return null;
            }
            if (type == 0x26)
            {
                return size == 4 ? r.ReadInt32() : r.ReadInt64();
            }
            if (type == 0x6F)
            {
                return Epoch.AddDays(r.ReadInt32()).AddTicks(r.ReadUInt32() * 100000L / 3);
            }
            throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
        }

        void Execute(BinaryWriter w, string sql, List<SqliteParameter> args, string missing)
        {
            try
            {
                if (missing != null)
                {
                    throw new InvalidOperationException("The parameterized query expects the parameter '" + missing + "', which was not supplied.");
                }
                // This one lock runs every statement from every connection, one at a time, on a
                // single SQLite database, so unlike SQL Server no two queries ever overlap.
                lock (db)
                {
                    SqliteCommand cmd = new SqliteCommand(ToSqlite(sql), db);
                    cmd.Parameters.AddRange(args);
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                            {
                                WriteResult(w, reader);
                            }
                        } while (reader.NextResult());
                        Done(w, reader.RecordsAffected < 0 ? 0x00 : 0x10, Math.Max(0, reader.RecordsAffected));
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure comes back with the same error number and severity, whatever went
                // wrong, whereas SQL Server gives each kind of error its own number.
                w.Write((byte)0xAA);
                w.Write((ushort)(14 + e.Message.Length * 2));
                w.Write(50000);
                w.Write(new byte[] { 1, 16 });
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                w.Write(new byte[] { 0, 0 });
                w.Write(1);
                Done(w, 0x02, 0);
            }
        }

        // COLMETADATA: INTN 4 for INT columns, DATETIMN 8 for DATETIME, NVARCHAR for the rest; then a ROW each.
        static void WriteResult(BinaryWriter w, SqliteDataReader reader)
        {
            char[] kinds = new char[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                // Result columns are typed only from the type names SQLite declares, so they go
                // out as int, datetime or nvarchar, whereas SQL Server sends each column as its
                // own type, such as bit or decimal.
                string type = reader.GetDataTypeName(i).ToUpperInvariant();
                kinds[i] = type.StartsWith("INT") ? 'i' : type == "DATETIME" ? 'd' : 's';
                w.Write(0);
                w.Write((ushort)0x01);
                w.Write(kinds[i] == 'i' ? new byte[] { 0x26, 4 } : kinds[i] == 'd' ? new byte[] { 0x6F, 8 } : new byte[] { 0xE7, 0x40, 0x1F });
                if (kinds[i] == 's')
                {
                    w.Write(Collation);
                }
                w.Write((byte)reader.GetName(i).Length);
                w.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
            }
            int rows = 0;
            while (reader.Read())
            {
                rows++;
                w.Write((byte)0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    if (reader.IsDBNull(i))
                    {
                        w.Write(kinds[i] == 's' ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    }
                    else if (kinds[i] == 'i')
                    {
                        w.Write((byte)4);
                        w.Write(reader.GetInt32(i));
                    }
                    else if (kinds[i] == 'd')
                    {
                        DateTime time = reader.GetDateTime(i);
                        w.Write((byte)8);
                        w.Write((time.Date - Epoch).Days);
                        w.Write((uint)Math.Round(time.TimeOfDay.Ticks * 3 / 100000.0));
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                }
            }
            Done(w, 0x11, rows);
        }

        static void Done(BinaryWriter w, int status, long count)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)0);
            w.Write(count);
        }
    }
}
