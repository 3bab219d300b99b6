// Stand-in for the SQL Server that holds the VNEvent database, for machines without SQL Server.
// It is not SQL Server: it listens on the loopback address, speaks the part of TDS 7.4 (with MARS
// over SMP) that SqlClient uses for the migrator's connection, and runs each SQL batch on a
// SQLite file that holds the VNEvent tables (schema in VNEvent.sql beside this file). The
// three-part prefixes [VNEvent].[dbo]. and VNEvent.dbo. are dropped before SQLite sees a statement.
// Start: SqlServerStandIn.exe <sqlite file> <port> <user> <password>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly string _databaseFile;
        private readonly string _user;
        private readonly string _password;
        private readonly TcpListener _listener;

        public SqlServerStandIn(string databaseFile, int port, string user, string password)
        {
            _databaseFile = databaseFile;
            _user = user;
            _password = password;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port listened on; with port 0 the system picks a free one.</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("SqlServerStandIn.exe <sqlite file> <port> <user> <password>");
                return;
            }
            using (var server = new SqlServerStandIn(args[0], int.Parse(args[1]), args[2], args[3]))
            {
                server.Start();
                Console.WriteLine($"Listening on 127.0.0.1:{server.Port}, Enter stops");
                // Without a console to read (started in the background) it runs until killed.
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Stop();

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => new Connection(this, client).Run()) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// One client connection: TDS packets until login, then, with MARS, SMP frames that each
        /// carry TDS packets of one session.
        /// </summary>
        private sealed class Connection
        {
            private const byte SmpId = 0x53, SmpSyn = 0x01, SmpAck = 0x02, SmpFin = 0x04, SmpData = 0x08;
            private const uint SmpWindow = 0x7FFFFFFF;

            private readonly SqlServerStandIn _server;
            private readonly TcpClient _client;
            private readonly NetworkStream _stream;
            private readonly Dictionary<ushort, Session> _sessions = new Dictionary<ushort, Session>();
            private int _packetSize = 4096;
            private bool _closing;

            private sealed class Session
            {
                public readonly MemoryStream Pending = new MemoryStream();
                public uint SendSequence;
            }

            public Connection(SqlServerStandIn server, TcpClient client)
            {
                _server = server;
                _client = client;
                _stream = client.GetStream();
            }

            public void Run()
            {
                var plain = new Session();
                try
                {
                    while (!_closing)
                    {
                        var first = ReadExact(1);
                        if (first == null)
                            break;
                        if (first[0] != SmpId)
                        {
                            var rest = ReadExact(7);
                            int length = (rest[1] << 8) | rest[2];
                            var packet = first.Concat(rest).Concat(ReadExact(length - 8)).ToArray();
                            Receive(null, plain, packet);
                            continue;
                        }

                        var header = ReadExact(15);
                        byte flags = header[0];
                        ushort sid = BitConverter.ToUInt16(header, 1);
                        int frameLength = BitConverter.ToInt32(header, 3);
                        var data = ReadExact(frameLength - 16);
                        // Only SYN, FIN and DATA frames are acted on: the client's ACK frames are
                        // dropped, so the window it grants is never read and sending never waits
                        // for it, whereas SQL Server's SMP layer holds back data beyond the window
                        // the client has granted.
                        if (flags == SmpSyn)
                        {
                            _sessions[sid] = new Session();
                            WriteSmp(SmpAck, sid, 0, null);
                        }
                        else if (flags == SmpFin)
                            _sessions.Remove(sid);
                        else if (flags == SmpData && _sessions.TryGetValue(sid, out var session))
                            Receive(sid, session, data);
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    _client.Close();
                }
            }

            private byte[] ReadExact(int count)
            {
                var buffer = new byte[count];
                int read = 0;
                while (read < count)
                {
                    int n = _stream.Read(buffer, read, count - read);
                    if (n == 0)
                        return null;
                    read += n;
                }
                return buffer;
            }

            /// <summary>
            /// Collects a session's TDS packets; a message ends with the packet whose status has
            /// the end-of-message bit.
            /// </summary>
            private void Receive(ushort? sid, Session session, byte[] bytes)
            {
                session.Pending.Write(bytes, 0, bytes.Length);
                while (true)
                {
                    var buffer = session.Pending.ToArray();
                    int offset = 0;
                    var message = new MemoryStream();
                    bool complete = false;
                    byte type = buffer.Length > 0 ? buffer[0] : (byte)0;
                    while (offset + 8 <= buffer.Length)
                    {
                        int length = (buffer[offset + 2] << 8) | buffer[offset + 3];
                        if (offset + length > buffer.Length)
                            break;
                        message.Write(buffer, offset + 8, length - 8);
                        bool last = (buffer[offset + 1] & 0x01) != 0;
                        offset += length;
                        if (last)
                        {
                            complete = true;
                            break;
                        }
                    }
                    if (!complete)
                        return;

                    session.Pending.SetLength(0);
                    session.Pending.Write(buffer, offset, buffer.Length - offset);
                    var reply = Handle(type, message.ToArray());
                    if (reply != null)
                        Send(sid, session, reply);
                }
            }

            private byte[] Handle(byte type, byte[] message)
            {
                switch (type)
                {
                    case 0x12:
                        return PreLoginReply();
                    case 0x10:
                        return Login(message);
                    case 0x01:
                        return Batch(message);
                    case 0x06:
                        return Tokens.Done(0x0020, 0);
                    default:
                        return Tokens.Error(40000, 16, "The stand-in answers SQL batches only.").Concat(Tokens.Done(0x0002, 0)).ToArray();
                }
            }

            /// <summary>Encryption not supported, so nothing is encrypted; MARS accepted.</summary>
            private static byte[] PreLoginReply()
            {
                var options = new List<(byte token, byte[] data)>
                {
                    (0x00, new byte[] { 16, 0, 0, 0, 0, 0 }),
                    (0x01, new byte[] { 0x02 }),
                    (0x02, new byte[] { 0x00 }),
                    (0x04, new byte[] { 0x01 })
                };
                var result = new List<byte>();
                int offset = options.Count * 5 + 1;
                foreach (var (token, data) in options)
                {
                    result.Add(token);
                    result.AddRange(new[] { (byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length });
                    offset += data.Length;
                }
                result.Add(0xFF);
                foreach (var option in options)
                    result.AddRange(option.data);
                return result.ToArray();
            }

            private byte[] Login(byte[] login)
            {
                _packetSize = BitConverter.ToInt32(login, 8);
                string user = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 40), BitConverter.ToUInt16(login, 42) * 2);
                var password = new byte[BitConverter.ToUInt16(login, 46) * 2];
                Array.Copy(login, BitConverter.ToUInt16(login, 44), password, 0, password.Length);
                // LOGIN7 sends each password byte XORed with 0xA5 after swapping its nibbles.
                for (int i = 0; i < password.Length; i++)
                {
                    int b = password[i] ^ 0xA5;
                    password[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }

                if (user != _server._user || Encoding.Unicode.GetString(password) != _server._password)
                {
                    _closing = true;
                    return Tokens.Error(18456, 14, $"Login failed for user '{user}'.").Concat(Tokens.Done(0x0002, 0)).ToArray();
                }
                // The database is always reported as master and any database named in LOGIN7 is
                // ignored, every batch running on the one SQLite file; SQL Server instead switches
                // to the database the login asks for, or the login's default, and reports that
                // name.
                return Tokens.EnvChange(1, Tokens.BVarChar("master"), Tokens.BVarChar("master"))
                    .Concat(Tokens.EnvChange(7, Tokens.BVarByte(Tokens.Collation), Tokens.BVarByte(new byte[0])))
                    .Concat(Tokens.LoginAck())
                    .Concat(Tokens.EnvChange(4, Tokens.BVarChar(_packetSize.ToString(CultureInfo.InvariantCulture)), Tokens.BVarChar("4096")))
                    .Concat(Tokens.Done(0, 0)).ToArray();
            }

            /// <summary>
            /// Runs the batch text (after ALL_HEADERS) on the SQLite file, one result set after
            /// another; an error from SQLite becomes an ERROR token.
            /// </summary>
            private byte[] Batch(byte[] message)
            {
                int headersLength = BitConverter.ToInt32(message, 0);
                string sql = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
                sql = Regex.Replace(sql, @"(\[VNEvent\]|VNEvent)\s*\.\s*(\[dbo\]|dbo)\s*\.", string.Empty, RegexOptions.IgnoreCase);

                var reply = new MemoryStream();
                try
                {
                    // A new SQLite connection is opened for every batch, so temporary tables and
                    // open transactions do not last from one batch to the next, unlike a SQL
                    // Server session, which keeps them until the connection closes.
                    using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _server._databaseFile }.ToString()))
                    {
                        connection.Open();
                        using (var command = new SqliteCommand(sql, connection))
                        using (var reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount == 0)
                                    continue;
                                var results = Tokens.ResultSet(reader);
                                reply.Write(results, 0, results.Length);
                            } while (reader.NextResult());
                            var done = Tokens.Done(reader.RecordsAffected >= 0 ? 0x0010 : 0, Math.Max(reader.RecordsAffected, 0));
                            reply.Write(done, 0, done.Length);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    // Any SQLite failure is reported as error 50000, severity 16, and replaces the
                    // whole reply, so result sets of statements that ran earlier in the batch are
                    // not sent; SQL Server gives its own error numbers and still returns the
                    // earlier results.
                    var error = Tokens.Error(50000, 16, e.Message).Concat(Tokens.Done(0x0002, 0)).ToArray();
                    reply.SetLength(0);
                    reply.Write(error, 0, error.Length);
                }
                return reply.ToArray();
            }

            /// <summary>
            /// Splits a reply into TDS packets of the agreed size; under MARS each goes in an SMP
            /// DATA frame of the session, with a window the client never reaches.
            /// </summary>
            private void Send(ushort? sid, Session session, byte[] reply)
            {
                int chunk = _packetSize - 8;
                byte packetId = 1;
                for (int offset = 0; offset == 0 || offset < reply.Length; offset += chunk)
                {
                    int length = Math.Min(chunk, reply.Length - offset);
                    bool last = offset + length >= reply.Length;
                    var packet = new byte[length + 8];
                    // Bytes 4 and 5, the SPID, stay zero here, where SQL Server puts the process
                    // id of the session.
                    packet[0] = 0x04;
                    packet[1] = (byte)(last ? 0x01 : 0x00);
                    packet[2] = (byte)((length + 8) >> 8);
                    packet[3] = (byte)(length + 8);
                    packet[6] = packetId++;
                    Array.Copy(reply, offset, packet, 8, length);
                    if (sid == null)
                        _stream.Write(packet, 0, packet.Length);
                    else
                        WriteSmp(SmpData, sid.Value, ++session.SendSequence, packet);
                    if (last)
                        break;
                }
            }

            private void WriteSmp(byte flags, ushort sid, uint sequence, byte[] data)
            {
                int length = 16 + (data?.Length ?? 0);
                var frame = new byte[length];
                frame[0] = SmpId;
                frame[1] = flags;
                BitConverter.GetBytes(sid).CopyTo(frame, 2);
                BitConverter.GetBytes(length).CopyTo(frame, 4);
                BitConverter.GetBytes(sequence).CopyTo(frame, 8);
                BitConverter.GetBytes(SmpWindow).CopyTo(frame, 12);
                data?.CopyTo(frame, 16);
                _stream.Write(frame, 0, frame.Length);
            }
        }
    }
}
