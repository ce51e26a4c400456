// Заглушка SQL Server: одно соединение клиента по протоколу TDS 7.4 (PRELOGIN, LOGIN7, SQL Batch, RPC).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Allabex.Stubs.SqlServer
{
    internal class TdsSession
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const ushort CmdSelect = 0xC1;
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        // Cyrillic_General_CI_AS: кодовая страница 1251 для varchar.
        private static readonly byte[] Collation = { 0x19, 0x04, 0xD0, 0x00, 0x00 };
        private static readonly Encoding Ansi = Encoding.GetEncoding(1251);

        private readonly TcpClient m_client;
        private readonly NetworkStream m_stream;
        private readonly Engine m_engine;
        private readonly string m_login;
        private readonly string m_password;
        private int m_packetSize = 4096;

        public TdsSession(TcpClient client, Engine engine, string login, string password)
        {
            m_client = client;
            m_stream = client.GetStream();
            m_engine = engine;
            m_login = login;
            m_password = password;
        }

        public void Run()
        {
            using (m_client)
            {
                try
                {
                    byte type;
                    byte[] data;
                    while (ReadMessage(out type, out data))
                    {
                        if (!Handle(type, data))
                            return;
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private bool Handle(byte type, byte[] data)
        {
            BinaryWriter reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            switch (type)
            {
                case PreLogin:
                    // VERSION, ENCRYPTION (шифрование не поддерживается), INSTOPT, MARS.
                    reply.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                        11, 0, 0, 0, 0, 0, 2, 0, 0 });
                    break;
                case Login7:
                    if (!Login(data, reply))
                    {
                        Send(reply);
                        return false;
                    }
                    break;
                case SqlBatch:
                    string sql = Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0));
                    Respond(reply, () => m_engine.ExecuteBatch(sql), 0xFD);
                    break;
                case Rpc:
                    Respond(reply, () => ExecuteRpc(data), 0xFE);
                    break;
                // Attention only gets an acknowledging DONE; each request runs to completion
                // before the next message is read, so nothing is cancelled, unlike SQL Server,
                // which stops the running request.
                case Attention:
                    WriteDone(reply, 0xFD, DoneAttention, 0, 0);
                    break;
                default:
                    WriteError(reply, 40000, 16, "Тип пакета TDS " + type + " не поддерживается.");
                    WriteDone(reply, 0xFD, DoneError, 0, 0);
                    break;
            }
            Send(reply);
            return true;
        }

        private bool Login(byte[] data, BinaryWriter reply)
        {
            m_packetSize = BitConverter.ToInt32(data, 8);
            string user = ReadLoginString(data, 40, false);
            string password = ReadLoginString(data, 44, true);
            // Only the one login and password given at startup are accepted, and the database
            // named in LOGIN7 is never read, so the session always reports the same database,
            // unlike SQL Server.
            if (user != m_login || password != m_password)
            {
                WriteError(reply, 18456, 14, string.Format("Login failed for user '{0}'.", user));
                WriteDone(reply, 0xFD, DoneError, 0, 0);
                return false;
            }

            WriteEnvChange(reply, 1, Encoding.Unicode.GetBytes("Allabex"), Encoding.Unicode.GetBytes("master"), true);
            WriteEnvChange(reply, 7, Collation, new byte[0], false);
            string size = m_packetSize.ToString(CultureInfo.InvariantCulture);
            WriteEnvChange(reply, 4, Encoding.Unicode.GetBytes(size), Encoding.Unicode.GetBytes(size), true);

            byte[] program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            reply.Write((byte)0xAD);
            reply.Write((ushort)(10 + program.Length));
            reply.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(program.Length / 2) });
            reply.Write(program);
            reply.Write(new byte[] { 11, 0, 0, 0 });
            WriteDone(reply, 0xFD, 0, 0, 0);
            return true;
        }

        private static string ReadLoginString(byte[] data, int position, bool password)
        {
            int offset = BitConverter.ToUInt16(data, position);
            byte[] bytes = new byte[BitConverter.ToUInt16(data, position + 2) * 2];
            Array.Copy(data, offset, bytes, 0, bytes.Length);
            if (password)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            }
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Вызов процедуры: sp_executesql (ProcID 10 или по имени) или процедура, созданная CREATE PROCEDURE.
        /// </summary>
        private Outcome ExecuteRpc(byte[] data)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
            reader.BaseStream.Position = reader.ReadInt32();
            ushort nameLength = reader.ReadUInt16();
            // Only ProcID 10 is recognised; any other ProcID becomes "?" and fails as an unknown
            // procedure, while SQL Server also accepts its other special procedures by ID.
            string name = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(reader.ReadChars(nameLength));
            reader.ReadUInt16();

            List<object> positional = new List<object>();
            Dictionary<string, object> named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (reader.BaseStream.Position < data.Length)
            {
                string paramName = new string(reader.ReadChars(reader.ReadByte()));
                // Parameter status flags are skipped, so output parameters never get values back,
                // unlike SQL Server, which returns them to the caller.
                reader.ReadByte();
                object value = ReadValue(reader);
                if (paramName.Length > 0)
                    named[paramName] = value;
                positional.Add(value);
            }

            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Dictionary<string, object> parameters = named.Where(p => !p.Key.Equals("@stmt", StringComparison.OrdinalIgnoreCase)
                    && !p.Key.Equals("@params", StringComparison.OrdinalIgnoreCase)).ToDictionary(p => p.Key, p => p.Value);
                return m_engine.ExecuteBatch((string)positional[0], parameters);
            }
            return m_engine.ExecuteProcedure(name, positional, named);
        }

        /// <summary>
        /// Значение параметра RPC по его TYPE_INFO.
        /// </summary>
        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                    reader.ReadByte();
                    byte length = reader.ReadByte();
                    if (length == 0)
                        return null;
                    byte[] bytes = reader.ReadBytes(length);
                    if (type == 0x6D)
                        return length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
                    if (type == 0x6F)
                        return FormatDate(length == 4
                            ? SqlEpoch.AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                            : SqlEpoch.AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0)));
                    long number = 0;
                    for (int i = length - 1; i >= 0; i--)
                        number = (number << 8) | bytes[i];
                    return length == 1 || length == 8 ? number : (length == 2 ? (short)number : (long)(int)number);
                case 0xA7: // BIGVARCHAR
                case 0xAF: // BIGCHAR
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                    ushort maxLength = reader.ReadUInt16();
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text)
                        reader.ReadBytes(5);
                    byte[] value = maxLength == 0xFFFF ? ReadPlp(reader) : ReadShortValue(reader);
                    return Decode(type, value, text);
                case 0x63: // NTEXT
                case 0x23: // TEXT
                case 0x22: // IMAGE
                    reader.ReadInt32();
                    if (type != 0x22)
                        reader.ReadBytes(5);
                    int size = reader.ReadInt32();
                    return Decode(type, size < 0 ? null : reader.ReadBytes(size), type != 0x22);
                // Types not listed, such as decimal, uniqueidentifier or the newer date and time
                // types, are rejected here, though SQL Server accepts them.
                default:
                    throw new NotSupportedException(string.Format("Тип параметра 0x{0:X2} не поддерживается.", type));
            }
        }

        private static byte[] ReadShortValue(BinaryReader reader)
        {
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream value = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
                value.Write(reader.ReadBytes(chunk), 0, chunk);
            return value.ToArray();
        }

        private static object Decode(byte type, byte[] value, bool text)
        {
            if (value == null || !text)
                return value;
            return (type == 0xE7 || type == 0xEF || type == 0x63 ? Encoding.Unicode : Ansi).GetString(value);
        }

        private static string FormatDate(DateTime value)
        {
            return value.ToString(value.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Наборы строк, число изменённых строк и завершение (DONE или DONEPROC); ошибка - маркер ERROR.
        /// </summary>
        private void Respond(BinaryWriter reply, Func<Outcome> execute, byte doneToken)
        {
            // No RETURNSTATUS token is sent after an RPC, unlike SQL Server, so the caller sees no
            // procedure return value.
            Outcome outcome;
            try
            {
                outcome = execute();
            }
            catch (Exception e)
            {
                // Every failure, SQLite errors included, is reported with number 50000 and
                // severity 16, not the number SQL Server would give for the same fault.
                WriteError(reply, 50000, 16, e.Message.Replace("\n", ": ").Replace("\r", ""));
                WriteDone(reply, doneToken, DoneError, 0, 0);
                return;
            }

            byte inner = doneToken == 0xFD ? (byte)0xFD : (byte)0xFF;
            foreach (ResultSet set in outcome.Sets)
            {
                WriteResultSet(reply, set);
                WriteDone(reply, inner, DoneMore | DoneCount, CmdSelect, set.Rows.Count);
            }
            if (doneToken == 0xFE)
            {
                if (outcome.Affected >= 0)
                    WriteDone(reply, 0xFF, DoneMore | DoneCount, 0, outcome.Affected);
                WriteDone(reply, 0xFE, 0, 0, 0);
            }
            else
                WriteDone(reply, 0xFD, outcome.Affected >= 0 ? DoneCount : (ushort)0, 0, Math.Max(outcome.Affected, 0));
        }

        /// <summary>
        /// COLMETADATA и строки: целые - bigint, дробные - float, логические - bit, даты - datetime,
        /// двоичные - varbinary(max), прочее - nvarchar(max).
        /// </summary>
        private static void WriteResultSet(BinaryWriter reply, ResultSet set)
        {
            // Unlike SQL Server, types come from the values rather than column declarations: a
            // column with no non-null value is nvarchar(max), integers mixed with floats become
            // float, other mixes become nvarchar(max), and decimals are sent as float.
            byte[] kinds = new byte[set.Names.Length];
            for (int c = 0; c < kinds.Length; c++)
            {
                foreach (object value in set.Rows.Select(r => r[c]).Where(v => v != null && v != DBNull.Value))
                {
                    byte kind = KindOf(value);
                    kinds[c] = kinds[c] == 0 || kinds[c] == kind ? kind : (kinds[c] == 0x26 && kind == 0x6D || kinds[c] == 0x6D && kind == 0x26 ? (byte)0x6D : (byte)0xE7);
                }
                if (kinds[c] == 0)
                    kinds[c] = 0xE7;
            }

            reply.Write((byte)0x81);
            reply.Write((ushort)kinds.Length);
            for (int c = 0; c < kinds.Length; c++)
            {
                reply.Write(0);
                // Every column is flagged nullable only, with no key, identity or updatability
                // information, whereas SQL Server sets these per column.
                reply.Write((ushort)1);
                reply.Write(kinds[c]);
                if (kinds[c] == 0xE7 || kinds[c] == 0xA5)
                    reply.Write((ushort)0xFFFF);
                else
                    reply.Write((byte)(kinds[c] == 0x68 ? 1 : 8));
                if (kinds[c] == 0xE7)
                    reply.Write(Collation);
                reply.Write((byte)set.Names[c].Length);
                reply.Write(set.Names[c].ToCharArray());
            }

            foreach (object[] row in set.Rows)
            {
                reply.Write((byte)0xD1);
                for (int c = 0; c < kinds.Length; c++)
                    WriteValue(reply, kinds[c], row[c] == DBNull.Value ? null : row[c]);
            }
        }

        private static byte KindOf(object value)
        {
            if (value is bool)
                return 0x68;
            if (value is DateTime)
                return 0x6F;
            if (value is byte[])
                return 0xA5;
            if (value is double || value is float || value is decimal)
                return 0x6D;
            return value is long || value is int || value is short || value is byte ? (byte)0x26 : (byte)0xE7;
        }

        private static void WriteValue(BinaryWriter reply, byte kind, object value)
        {
            if (kind == 0xE7 || kind == 0xA5)
            {
                if (value == null)
                {
                    reply.Write(ulong.MaxValue);
                    return;
                }
                byte[] bytes = kind == 0xA5 ? (byte[])value : Encoding.Unicode.GetBytes(value is DateTime
                    ? FormatDate((DateTime)value) : Convert.ToString(value, CultureInfo.InvariantCulture));
                reply.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    reply.Write(bytes.Length);
                    reply.Write(bytes);
                }
                reply.Write(0);
                return;
            }
            if (value == null)
            {
                reply.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case 0x68:
                    reply.Write((byte)1);
                    reply.Write((bool)value ? (byte)1 : (byte)0);
                    break;
                case 0x6F:
                    TimeSpan since = (DateTime)value - SqlEpoch;
                    reply.Write((byte)8);
                    reply.Write(since.Days);
                    reply.Write((uint)Math.Round((since - TimeSpan.FromDays(since.Days)).TotalMilliseconds * 0.3));
                    break;
                case 0x6D:
                    reply.Write((byte)8);
                    reply.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    reply.Write((byte)8);
                    reply.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        private static void WriteError(BinaryWriter reply, int number, byte severity, string message)
        {
            byte[] server = Encoding.Unicode.GetBytes("ALLABEX");
            reply.Write((byte)0xAA);
            // The server name is fixed, the procedure name empty and the line number always 1,
            // whatever statement failed.
            reply.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length + 1 + 4));
            reply.Write(number);
            reply.Write((byte)1);
            reply.Write(severity);
            reply.Write((ushort)message.Length);
            reply.Write(message.ToCharArray());
            reply.Write((byte)(server.Length / 2));
            reply.Write(server);
            reply.Write((byte)0);
            reply.Write(1);
        }

        private static void WriteEnvChange(BinaryWriter reply, byte type, byte[] newValue, byte[] oldValue, bool unicode)
        {
            int divisor = unicode ? 2 : 1;
            reply.Write((byte)0xE3);
            reply.Write((ushort)(3 + newValue.Length + oldValue.Length));
            reply.Write(type);
            reply.Write((byte)(newValue.Length / divisor));
            reply.Write(newValue);
            reply.Write((byte)(oldValue.Length / divisor));
            reply.Write(oldValue);
        }

        private static void WriteDone(BinaryWriter reply, byte token, ushort status, ushort command, long rows)
        {
            reply.Write(token);
            reply.Write(status);
            reply.Write(command);
            reply.Write(rows);
        }

        private bool ReadMessage(out byte type, out byte[] data)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(header))
                {
                    data = null;
                    return false;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body))
                {
                    data = null;
                    return false;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            data = message.ToArray();
            return true;
        }

        private bool ReadExactly(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = m_stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
            }
            return true;
        }

        private void Send(BinaryWriter reply)
        {
            byte[] payload = ((MemoryStream)reply.BaseStream).ToArray();
            int chunk = m_packetSize - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < payload.Length; offset += chunk)
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                m_stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 }, 0, 8);
                m_stream.Write(payload, offset, length);
            }
        }
    }
}
