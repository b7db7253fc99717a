// Stand-in for SQL Server, which can't be had here. It speaks just enough TDS 7.4 on 127.0.0.1:1433
// for System.Data.SqlClient (PRELOGIN, LOGIN7, RPC by procedure name or as sp_executesql) and hands
// the SQL to an in-memory SQLite database. Usage: SqlServer file.sql ... (batches split at GO lines).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// Loads each SQL file given on the command line into an in-memory SQLite database, keeping CREATE
// PROCEDURE bodies as text by name and running other batches at once. It then serves each TCP
// client on its own thread, answers prelogin and login with fixed replies, and runs RPC requests
// against SQLite under a shared lock, returning rows and errors as TDS tokens.
var db = new SqliteConnection("Data Source=:memory:");
db.Open();
db.CreateFunction("YEAR", (string d) => DateTime.Parse(d).Year);
db.CreateFunction("MONTH", (string d) => DateTime.Parse(d).Month);
db.CreateFunction("DAY", (string d) => DateTime.Parse(d).Day);
var procs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
byte[] collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline;

foreach (var file in args)
    foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | Opts))
    {
        var proc = Regex.Match(batch, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+).*?\bAS\b(.*)$", Opts);
        if (proc.Success) procs[proc.Groups[1].Value] = proc.Groups[2].Value;
        else if (batch.Trim() != "") Run(batch, [], []);
    }

var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:1433");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)).Start();
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    var header = new byte[8];
    try
    {
        while (true)
        {
            var message = new List<byte>();
            do
            {
                stream.ReadExactly(header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.AddRange(body);
            } while ((header[1] & 1) == 0);
            var reply = new List<byte>();
            if (header[0] == 0x12)
                reply.AddRange([0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2]);
            else if (header[0] == 0x10)
            {
                // Login is answered with success whatever the LOGIN7 packet holds, while SQL
                // Server checks the credentials.
                Token(reply, 0xE3, [7, 5, .. collation, 0]);
                var name = Encoding.Unicode.GetBytes("SqlServer stand-in");
                Token(reply, 0xAD, [1, 0x74, 0, 0, 4, (byte)(name.Length / 2), .. name, 16, 0, 0, 0]);
                Done(reply, 0, 0);
            }
            else
                Rpc(message.ToArray(), reply);
            Send(stream, reply);
        }
    }
    catch (Exception) { }
}

void Rpc(byte[] message, List<byte> reply)
{
    int position = BitConverter.ToInt32(message, 0);
    string Text(int bytes) { var t = Encoding.Unicode.GetString(message, position, bytes); position += bytes; return t; }
    int nameLength = BitConverter.ToUInt16(message, position);
    position += 2;
    string name = nameLength == 0xFFFF ? "#" + BitConverter.ToUInt16(message, position) : Text(nameLength * 2);
    position += nameLength == 0xFFFF ? 4 : 2;
    var names = new List<string>();
    var values = new List<object>();
    try
    {
        while (position < message.Length && message[position] != 0xFF && message[position] != 0x80)
        {
            names.Add(Text(message[position++] * 2));
            position++;
            var type = message[position++];
            if (type == 0x26)
            {
                int length = message[++position];
                values.Add(length == 0 ? null : length == 4 ? BitConverter.ToInt32(message, position + 1) : BitConverter.ToInt64(message, position + 1));
                position += 1 + length;
            }
            else if (type == 0xE7)
            {
                position += 7;
                int length = BitConverter.ToUInt16(message, position);
                position += 2;
                values.Add(length == 0xFFFF ? null : Text(length));
            }
            else throw new NotSupportedException($"parameter type 0x{type:X2} is not supported");
        }
        var results = new List<byte>();
        if (name == "#10")
            Run((string)values[0], names[2..], values[2..], results);
        else if (procs.TryGetValue(name, out var body))
            Run(body, names, values, results);
        else throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
        reply.AddRange(results);
        Done(reply, 0, 0);
    }
    catch (Exception e)
    {
        var text = Encoding.Unicode.GetBytes(e.Message);
        // Every RPC failure is reported with the same fixed error number, unlike SQL Server, which
        // uses a different number for each kind of error.
        Token(reply, 0xAA, [.. BitConverter.GetBytes(50000), 1, 16, .. BitConverter.GetBytes((ushort)(text.Length / 2)), .. text, 0, 0, 1, 0, 0, 0]);
        Done(reply, 2, 0);
    }
}

void Run(string sql, List<string> names, List<object> values, List<byte> reply = null)
{
    sql = Regex.Replace(sql.Trim().TrimEnd(';'), @"\bSELECT\s+TOP\s+(\d+)\b(.*)$", "SELECT$2 LIMIT $1", Opts);
    lock (db)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < names.Count; i++) cmd.Parameters.AddWithValue(names[i], values[i] ?? DBNull.Value);
        using var reader = cmd.ExecuteReader();
        do
        {
            if (reply == null || reader.FieldCount == 0) continue;
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            var isInt = Enumerable.Range(0, reader.FieldCount).Select(i => rows.All(row => row[i] is long or DBNull)).ToArray();
            reply.Add(0x81);
            reply.AddRange(BitConverter.GetBytes((ushort)reader.FieldCount));
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var column = Encoding.Unicode.GetBytes(reader.GetName(i));
                // Column types come from the values: a column holding only integers or nulls is
                // sent as a 4-byte int and every other column as nvarchar, whereas SQL Server
                // sends each column's declared type.
                reply.AddRange(isInt[i] ? [0, 0, 0, 0, 1, 0, 0x26, 4] : [0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, .. collation]);
                reply.AddRange([(byte)(column.Length / 2), .. column]);
            }
            foreach (var row in rows)
            {
                reply.Add(0xD1);
                for (int i = 0; i < row.Length; i++)
                    if (isInt[i]) reply.AddRange(row[i] is long v ? [4, .. BitConverter.GetBytes((int)v)] : [0]);
                    else if (row[i] is DBNull) reply.AddRange([0xFF, 0xFF]);
                    else
                    {
                        var text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture));
                        reply.AddRange([.. BitConverter.GetBytes((ushort)text.Length), .. text]);
                    }
            }
            Done(reply, 0x11, rows.Count);
        } while (reader.NextResult());
    }
}

static void Token(List<byte> reply, byte type, byte[] body)
{
    reply.Add(type);
    reply.AddRange(BitConverter.GetBytes((ushort)body.Length));
    reply.AddRange(body);
}

static void Done(List<byte> reply, ushort status, long count)
{
    reply.Add(0xFD);
    reply.AddRange(BitConverter.GetBytes(status));
    reply.AddRange([0, 0, .. BitConverter.GetBytes(count)]);
}

static void Send(Stream stream, List<byte> reply)
{
    for (int i = 0, id = 1; i == 0 || i < reply.Count; i += 4088, id++)
    {
        int size = Math.Min(4088, reply.Count - i);
        stream.Write([4, (byte)(i + size >= reply.Count ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, (byte)id, 0]);
        stream.Write(reply.GetRange(i, size).ToArray());
    }
}
