// A stand-in for SQL Server: one client connection, speaking the part of SQL Server's wire
// protocol (TDS) that System.Data.SqlClient uses, with the statements run by SQLite.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one client: pre-login, login, SQL batches, sp_executesql and transactions, each
    /// answered with what SQLite computed. A failure goes back as an error message.
    /// </summary>
    public class TdsSession
    {
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        private static readonly byte[] _collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient _client;
        private readonly SqliteConnection _sqlite;
        private SqliteTransaction _transaction;
        private long _transactionId;
        private MemoryStream _answer;
        private BinaryWriter _out;

        public TdsSession(TcpClient client, string file)
        {
            _client = client;
            _sqlite = new SqliteConnection("Data Source=" + file);
        }

        /// <summary>
        /// Answers the client's messages until it closes the socket; closing the SQLite connection
        /// then rolls back a transaction left open.
        /// </summary>
        public void Serve()
        {
            using (_client)
            using (_sqlite)
            {
                _sqlite.Open();
                NetworkStream stream = _client.GetStream();
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    _answer = new MemoryStream();
                    _out = new BinaryWriter(_answer, Encoding.Unicode);
                    try
                    {
                        BinaryReader request = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                        switch (type)
                        {
                            case 0x12: this.PreLogin(); break;
                            case 0x10: this.Login(); break;
                            // Any message type SQL Server handles beyond these five, such as a
                            // cancel request, fails here with an error instead.
                            case 0x01: this.Batch(request); break;
                            case 0x03: this.Rpc(request); break;
                            case 0x0E: this.TransactionRequest(request); break;
                            default: throw new NotSupportedException("Message type " + type + " is not supported.");
                        }
                    }
                    catch (Exception e)
                    {
                        // Every failure goes back with the same fixed fields around the
                        // exception's message, unlike SQL Server, whose error details depend on
                        // the error.
                        this.Token(0xAA, w =>
                        {
                            w.Write(50000);
                            w.Write((byte)1);
                            w.Write((byte)16);
                            w.Write((ushort)e.Message.Length);
                            w.Write(Encoding.Unicode.GetBytes(e.Message));
                            this.WriteBVarChar(w, "");
                            this.WriteBVarChar(w, "");
                            w.Write(1);
                        });
                        this.Done(0xFD, DoneError, 0);
                    }
                    Send(stream, _answer.ToArray());
                }
            }
        }

        private void PreLogin()
        {
            // Option headers (token, big-endian offset and length), then their data: VERSION,
            // ENCRYPTION = not supported, INSTOPT, THREADID, MARS.
            byte[] lengths = { 6, 1, 1, 0, 1 };
            int offset = lengths.Length * 5 + 1;
            for (byte option = 0; option < lengths.Length; option++)
            {
                _out.Write(new byte[] { option, (byte)(offset >> 8), (byte)offset, 0, lengths[option] });
                offset += lengths[option];
            }
            _out.Write((byte)0xFF);
            _out.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0, 0 });
        }

        private void Login()
        {
            // The login message is never read, so any user name, password and database are
            // accepted, unlike SQL Server, which checks them.
            this.EnvChange(7, _collation, new byte[0]);
            this.Token(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0, 0, 0x04 });
                this.WriteBVarChar(w, "SQL Server stand-in");
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            this.Done(0xFD, 0, 0);
        }

        private void Batch(BinaryReader request)
        {
            SkipAllHeaders(request);
            string sql = Encoding.Unicode.GetString(request.ReadBytes((int)(request.BaseStream.Length - request.BaseStream.Position)));
            this.Execute(_sqlite.CreateCommand(), sql, 0xFD, 0);
        }

        private void Rpc(BinaryReader request)
        {
            SkipAllHeaders(request);
            // Only sp_executesql, which SqlClient calls by its id, 10.
            if (request.ReadUInt16() != 0xFFFF || request.ReadUInt16() != 10)
                throw new NotSupportedException("Only sp_executesql is supported.");
            request.ReadUInt16();
            string name;
            string sql = (string)ReadParameter(request, out name);
            // The parameter declarations are read and ignored. Values keep the type they arrived
            // with, unlike SQL Server, which converts them to the declared types.
            ReadParameter(request, out name);
            SqliteCommand command = _sqlite.CreateCommand();
            while (request.BaseStream.Position < request.BaseStream.Length)
            {
                object value = ReadParameter(request, out name);
                command.Parameters.AddWithValue(name, value);
            }
            this.Execute(command, sql, 0xFF, DoneMore);
            _out.Write((byte)0x79);
            _out.Write(0);
            this.Done(0xFE, 0, 0);
        }

        private void TransactionRequest(BinaryReader request)
        {
            SkipAllHeaders(request);
            byte[] descriptor = BitConverter.GetBytes(_transactionId);
            // Only begin, commit and rollback are handled; SQL Server's other transaction
            // requests, such as save points, fail here.
            switch (request.ReadUInt16())
            {
                case 5:
                    _transaction = _sqlite.BeginTransaction();
                    descriptor = BitConverter.GetBytes(++_transactionId);
                    this.EnvChange(8, descriptor, new byte[0]);
                    break;
                case 7:
                    _transaction.Commit();
                    _transaction = null;
                    this.EnvChange(9, new byte[0], descriptor);
                    break;
                case 8:
                    _transaction.Rollback();
                    _transaction = null;
                    this.EnvChange(10, new byte[0], descriptor);
                    break;
                default:
                    throw new NotSupportedException("Only begin, commit and rollback are supported.");
            }
            this.Done(0xFD, 0, 0);
        }

        /// <summary>
        /// Runs sql in the client's transaction and writes each result set (columns, rows, done),
        /// then a last done token with the count of changed rows.
        /// </summary>
        private void Execute(SqliteCommand command, string sql, byte done, ushort lastStatus)
        {
            command.CommandText = sql;
            command.Transaction = _transaction;
            using (command)
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    // SqlDataReader.GetInt32 refuses a bigint, so an INT or INTEGER column goes
                    // out as int; any other column as nvarchar.
                    bool[] isInt = new bool[reader.FieldCount];
                    _out.Write((byte)0x81);
                    _out.Write((ushort)reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string type = reader.GetDataTypeName(i).ToUpperInvariant();
                        isInt[i] = type == "INT" || type == "INTEGER";
                        _out.Write(0);
                        _out.Write((ushort)0x0001);
                        if (isInt[i])
                        {
                            _out.Write(new byte[] { 0x26, 4 });
                        }
                        else
                        {
                            _out.Write((byte)0xE7);
                            _out.Write((ushort)8000);
                            _out.Write(_collation);
                        }
                        this.WriteBVarChar(_out, reader.GetName(i));
                    }
                    while (reader.Read())
                    {
                        _out.Write((byte)0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (reader.IsDBNull(i))
                            {
                                if (isInt[i]) _out.Write((byte)0);
                                else _out.Write((ushort)0xFFFF);
                            }
                            else if (isInt[i])
                            {
                                _out.Write((byte)4);
                                _out.Write(Convert.ToInt32(reader.GetValue(i)));
                            }
                            else
                            {
                                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                                _out.Write((ushort)text.Length);
                                _out.Write(text);
                            }
                        }
                    }
                    this.Done(done, DoneMore, 0);
                } while (reader.NextResult());
                this.Done(done, (ushort)(lastStatus | (reader.RecordsAffected >= 0 ? DoneCount : 0)), Math.Max(reader.RecordsAffected, 0));
            }
        }

        /// <summary>
        /// Reads one RPC parameter: name, status, then an INTN or NVARCHAR type and its value.
        /// </summary>
        private static object ReadParameter(BinaryReader request, out string name)
        {
            name = new string(request.ReadChars(request.ReadByte()));
            request.ReadByte();
            byte type = request.ReadByte();
            if (type == 0x26)
            {
                request.ReadByte();
                switch (request.ReadByte())
                {
                    case 0: return DBNull.Value;
                    case 1: return (long)request.ReadByte();
                    case 2: return (long)request.ReadInt16();
                    case 4: return (long)request.ReadInt32();
                    default: return request.ReadInt64();
                }
            }
            if (type != 0xE7) throw new NotSupportedException("Parameter type " + type + " is not supported.");
            ushort maxLength = request.ReadUInt16();
            request.ReadBytes(5);
            if (maxLength != 0xFFFF)
            {
                ushort length = request.ReadUInt16();
                return length == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(request.ReadBytes(length));
            }
            // PLP: a total length (all ones for NULL), then chunks until one of length 0.
            if (request.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
            MemoryStream value = new MemoryStream();
            for (int chunk = request.ReadInt32(); chunk > 0; chunk = request.ReadInt32())
                value.Write(request.ReadBytes(chunk));
            return Encoding.Unicode.GetString(value.ToArray());
        }

        private static void SkipAllHeaders(BinaryReader request)
        {
            request.BaseStream.Position = request.ReadInt32();
        }

        private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            this.Token(0xE3, w =>
            {
                w.Write(type);
                w.Write((byte)newValue.Length);
                w.Write(newValue);
                w.Write((byte)oldValue.Length);
                w.Write(oldValue);
            });
        }

        private void Done(byte token, ushort status, long count)
        {
            _out.Write(token);
            _out.Write(status);
            _out.Write((ushort)0);
            _out.Write(count);
        }

        /// <summary>
        /// Writes a token whose USHORT length comes before its body.
        /// </summary>
        private void Token(byte token, Action<BinaryWriter> body)
        {
            MemoryStream bytes = new MemoryStream();
            body(new BinaryWriter(bytes, Encoding.Unicode));
            _out.Write(token);
            _out.Write((ushort)bytes.Length);
            _out.Write(bytes.ToArray());
        }

        private void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// Reads the packets of one message (until the last-packet bit), or null when the client
        /// has closed the socket.
        /// </summary>
        private static byte[] ReadMessage(NetworkStream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                try
                {
                    stream.ReadExactly(header);
                }
                catch (Exception e) when (e is EndOfStreamException || e is IOException)
                {
                    return null;
                }
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        /// <summary>
        /// Sends an answer as packets of type 0x04, the last one marked.
        /// </summary>
        private static void Send(NetworkStream stream, byte[] answer)
        {
            const int size = 4088;
            for (int offset = 0; offset < answer.Length; offset += size)
            {
                int length = Math.Min(size, answer.Length - offset);
                bool last = offset + length >= answer.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
                stream.Write(answer, offset, length);
            }
        }
    }
}
