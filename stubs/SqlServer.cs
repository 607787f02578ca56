// Stand-in for Microsoft SQL Server, for trying and testing the site on this machine. It speaks the part of TDS 7.4
// that System.Data.SqlClient uses on 127.0.0.1 (no encryption): LOGIN7, SQL batches and RPC calls of the stored
// procedures that its .sql files create. The data lives in an in-memory SQLite database; T-SQL that SQLite lacks is
// rewritten where the site's statements and schema use it.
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

static class SqlServer
{
    const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
    static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public static void Run(int port, string[] sqlFiles)
    {
        Db.Open();
        foreach (string file in sqlFiles)
        {
            foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match proc = Regex.Match(batch, @"^\s*(--[^\n]*\n\s*)*CREATE\s+PROC(EDURE)?\s+(\w+).*?\bAS\s+BEGIN\b(.*)\bEND\s*$", Options);
                if (proc.Success)
                {
                    Procedures[proc.Groups[3].Value] = proc.Groups[4].Value;
                    continue;
                }
                using SqliteCommand cmd = Db.CreateCommand();
                cmd.CommandText = Translate(batch);
                cmd.ExecuteNonQuery();
            }
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1," + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using NetworkStream stream = client.GetStream();
        try
        {
            while (true)
            {
                byte[] data = ReadMessage(stream, out byte type);
                Reply reply = new Reply();
                if (type == 0x12)
                {
                    reply.PreLogin();
                }
                else if (type == 0x10)
                {
                    // Any LOGIN7 is accepted without checking the user, password or database,
                    // whereas SQL Server refuses a wrong login.
                    reply.LoginAck();
                }
                else
                {
                    lock (Db)
                    {
                        try
                        {
                            if (type == 0x01)
                            {
                                int headers = BitConverter.ToInt32(data, 0);
                                using SqliteCommand cmd = Db.CreateCommand();
                                cmd.CommandText = Translate(Encoding.Unicode.GetString(data, headers, data.Length - headers));
                                Execute(reply, cmd, 0xFD, true);
                            }
                            else if (type == 0x03)
                            {
                                Call(reply, data);
                            }
                            else
                            {
                                // Any other message type is answered with a bare DONE and
                                // otherwise ignored, whereas SQL Server acts on it, for example by
                                // beginning or committing a transaction on a transaction manager
                                // request.
                                reply.Done(0xFD, 0, 0, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            reply.Error(e.Message);
                        }
                    }
                }
                reply.Send(stream);
            }
        }
        catch (Exception e) when (e is IOException || e is EndOfStreamException)
        {
        }
        client.Dispose();
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        MemoryStream data = new MemoryStream();
        byte[] header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            data.Write(body);
        } while ((header[1] & 1) == 0);
        type = header[0];
        return data.ToArray();
    }

    // Runs every statement of cmd: each result set ends with a DONE of its own, and the last DONE counts the rows
    // changed.
    static void Execute(Reply reply, SqliteCommand cmd, byte done, bool last)
    {
        using SqliteDataReader reader = cmd.ExecuteReader();
        do
        {
            if (reader.FieldCount > 0)
            {
                reply.Results(reader, done);
            }
        } while (reader.NextResult());
        int changed = reader.RecordsAffected;
        reply.Done(done, (ushort)((last ? 0 : 1) | (changed >= 0 ? 0x10 : 0)), 0, Math.Max(changed, 0));
    }

    class Parameter
    {
        public string Name;
        public bool Output;
        public byte[] TypeInfo;
        public object Value;
    }

    // An RPC request: the procedure's name, then its parameters; the body runs statement by statement, where
    // SET @p = expression assigns to a parameter, and the output parameters come back after it.
    static void Call(Reply reply, byte[] d)
    {
        int p = BitConverter.ToInt32(d, 0);
        int nameLength = BitConverter.ToUInt16(d, p);
        string name = Encoding.Unicode.GetString(d, p + 2, nameLength == 0xFFFF ? 0 : nameLength * 2);
        p += 4 + (nameLength == 0xFFFF ? 2 : nameLength * 2);
        if (!Procedures.TryGetValue(name, out string body))
        {
            throw new Exception("Could not find stored procedure '" + name + "'.");
        }
        List<Parameter> parameters = new List<Parameter>();
        while (p < d.Length)
        {
            Parameter prm = new Parameter();
            prm.Name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
            p += 1 + d[p] * 2;
            prm.Output = (d[p++] & 1) != 0;
            int start = p;
            byte type = d[p];
            if (type == 0xE7 || type == 0xEF)
            {
                p += 8;
                int length = BitConverter.ToUInt16(d, p);
                prm.TypeInfo = d[start..p];
                prm.Value = length == 0xFFFF ? null : Encoding.Unicode.GetString(d, p + 2, length);
                p += 2 + (length == 0xFFFF ? 0 : length);
            }
            else if (type == 0x26)
            {
                prm.TypeInfo = d[start..(p + 2)];
                int length = d[p + 2];
                p += 3;
                prm.Value = length switch { 0 => null, 1 => d[p], 2 => BitConverter.ToInt16(d, p), 4 => BitConverter.ToInt32(d, p), _ => BitConverter.ToInt64(d, p) };
                p += length;
            }
            else
            {
                // Parameters of any type but these three raise NotSupportedException, while SQL
                // Server accepts all of its types.
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
            parameters.Add(prm);
        }
        // The body is split at every ';', so statements must end in semicolons and a ';' inside a
        // string literal splits that statement; SQL Server parses the body as T-SQL.
        foreach (string part in body.Split(';'))
        {
            string statement = part.Trim();
            if (statement.Length == 0 || Regex.IsMatch(statement, @"^SET\s+NOCOUNT\b", Options))
            {
                continue;
            }
            // Only SET @p = expression assigns to a parameter; SELECT @p = expression runs here as
            // a query that compares, unlike SQL Server, where it assigns.
            Match set = Regex.Match(statement, @"^SET\s+(@\w+)\s*=(.*)$", Options);
            using SqliteCommand cmd = Db.CreateCommand();
            cmd.CommandText = Translate(set.Success ? "SELECT " + set.Groups[2].Value : statement);
            foreach (Parameter prm in parameters)
            {
                cmd.Parameters.AddWithValue(prm.Name, prm.Value ?? DBNull.Value);
            }
            if (set.Success)
            {
                object value = cmd.ExecuteScalar();
                parameters.Find(x => string.Equals(x.Name, set.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).Value = value is DBNull ? null : value;
            }
            else
            {
                Execute(reply, cmd, 0xFF, false);
            }
        }
        // The return status is fixed at 0, whereas SQL Server sends the value of the procedure's
        // RETURN.
        reply.ReturnValues(parameters);
        reply.Done(0xFE, 0, 0, 0);
    }

    static string Translate(string sql)
    {
        // GETDATE() becomes SQLite's local-time text, which drops the fraction of a second that
        // SQL Server's GETDATE() keeps.
        sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "(datetime('now','localtime'))", Options);
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Options);
        sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", Options);
        sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", Options);
        sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
        sql = Regex.Replace(sql, @"\bSET\s+NOCOUNT\s+\w+\s*;?", "", Options);
        // SELECT TOP n ... becomes SELECT ... LIMIT n, at the end of that SELECT
        for (Match m; (m = Regex.Match(sql, @"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", Options)).Success;)
        {
            int end = m.Index + m.Length;
            for (int depth = 0; end < sql.Length; end++)
            {
                if (sql[end] == '(')
                {
                    depth++;
                }
                else if ((sql[end] == ')' && depth-- == 0) || (sql[end] == ';' && depth == 0))
                {
                    break;
                }
            }
            sql = sql.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + " " + sql[(m.Index + m.Length)..end] + " LIMIT " + m.Groups[2].Value + sql.Substring(end);
        }
        return sql;
    }

    // The tokens of one answer, sent in packets of at most 4096 bytes.
    class Reply
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x00 };
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter w;

        public Reply()
        {
            w = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT and MARS; then their values
            w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 14, 0, 0, 0, 0, 0, 2, 0, 0 });
        }

        public void LoginAck()
        {
            // The login reply holds only LOGINACK and DONE, while SQL Server also sends ENVCHANGE
            // tokens such as the database and packet size.
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            const string name = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + name.Length * 2));
            w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            Name(name);
            w.Write(new byte[] { 14, 0, 0, 0 });
            Done(0xFD, 0, 0, 0);
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        public void Error(string message)
        {
            // Every failure is sent as error 50000, state 1, severity 16, and the results already
            // built for this request are discarded, whereas SQL Server reports each error with its
            // own number.
            buffer.SetLength(0);
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + message.Length * 2));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(1);
            Done(0xFD, 2, 0, 0);
        }

        void Name(string name)
        {
            w.Write((byte)name.Length);
            w.Write(Encoding.Unicode.GetBytes(name));
        }

        // The column kinds sent: i int, b bit, d datetime, s nvarchar(max). A column takes its declared type, else the
        // type of its first value that is not NULL.
        static char Kind(string declared, List<object[]> rows, int column)
        {
            declared = (declared ?? "").ToUpperInvariant();
            foreach (var (word, kind) in new[] { ("BIT", 'b'), ("DATE", 'd'), ("TIME", 'd'), ("INT", 'i'), ("CHAR", 's'), ("TEXT", 's') })
            {
                if (declared.Contains(word))
                {
                    return kind;
                }
            }
            foreach (object[] row in rows)
            {
                if (row[column] is long)
                {
                    return 'i';
                }
                if (row[column] is string)
                {
                    return 's';
                }
            }
            // A float or decimal value that has no matching declared type is sent as nvarchar
            // text, whereas SQL Server sends its numeric type.
            return 's';
        }

        public void Results(SqliteDataReader reader, byte done)
        {
            int n = reader.FieldCount;
            string[] declared = new string[n];
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[n];
                reader.GetValues(row);
                rows.Add(row);
                for (int i = 0; i < n && rows.Count == 1; i++)
                {
                    declared[i] = reader.GetDataTypeName(i);
                }
            }
            char[] kinds = new char[n];
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                if (rows.Count == 0)
                {
                    try
                    {
                        declared[i] = reader.GetDataTypeName(i);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                kinds[i] = Kind(declared[i], rows, i);
                w.Write(0);
                w.Write((ushort)1);
                TypeInfo(kinds[i]);
                Name(reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++)
                {
                    Value(kinds[i], row[i] is DBNull ? null : row[i]);
                }
            }
            Done(done, 0x11, 0xC1, rows.Count);
        }

        void TypeInfo(char kind)
        {
            switch (kind)
            {
                case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                case 'b': w.Write(new byte[] { 0x68, 1 }); break;
                case 'd': w.Write(new byte[] { 0x6F, 8 }); break;
                default: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
            }
        }

        void Value(char kind, object value)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (kind == 's')
            {
                // PLP: the whole length, then one chunk and the terminating chunk of length 0
                byte[] text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, inv));
                w.Write(text == null ? ulong.MaxValue : (ulong)text.Length);
                if (text != null && text.Length > 0)
                {
                    w.Write(text.Length);
                    w.Write(text);
                }
                if (text != null)
                {
                    w.Write(0);
                }
                return;
            }
            if (value == null)
            {
                w.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(value, inv)); break;
                case 'b': w.Write((byte)1); w.Write((byte)(Convert.ToInt64(value, inv) != 0 ? 1 : 0)); break;
                default:
                    DateTime t = Convert.ToDateTime(value, inv);
                    w.Write((byte)8);
                    w.Write((t.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)(t.TimeOfDay.Ticks * 3 / 100000));
                    break;
            }
        }

        // RETURNSTATUS 0, then a RETURNVALUE for each output parameter in the type that it was sent with
        public void ReturnValues(List<Parameter> parameters)
        {
            w.Write((byte)0x79);
            w.Write(0);
            for (int i = 0; i < parameters.Count; i++)
            {
                if (!parameters[i].Output)
                {
                    continue;
                }
                byte[] typeInfo = parameters[i].TypeInfo;
                object value = parameters[i].Value;
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                Name(parameters[i].Name);
                w.Write((byte)1);
                w.Write(0);
                w.Write((ushort)0);
                w.Write(typeInfo);
                if (typeInfo[0] == 0xE7 || typeInfo[0] == 0xEF)
                {
                    byte[] text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    w.Write(text == null ? (ushort)0xFFFF : (ushort)text.Length);
                    w.Write(text ?? new byte[0]);
                }
                else if (value == null)
                {
                    w.Write((byte)0);
                }
                else
                {
                    w.Write(typeInfo[1]);
                    w.Write(BitConverter.GetBytes(Convert.ToInt64(value))[..typeInfo[1]]);
                }
            }
        }

        public void Send(Stream stream)
        {
            byte[] all = buffer.ToArray();
            int offset = 0;
            do
            {
                int n = Math.Min(4088, all.Length - offset);
                bool last = offset + n == all.Length;
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
                stream.Write(all, offset, n);
                offset += n;
            } while (offset < all.Length);
        }
    }
}
