// Stand-in for IpHlpApidotnet, the wrapper of Windows' iphlpapi.dll, which no registry serves.
// It holds only what PortViewer calls: GetExtendedTcpTable fills the same IPv4 owner-pid table,
// read from Linux's /proc/net/tcp, with each socket's owning pid found through /proc/<pid>/fd.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IpHlpApidotnet
{
    public enum AF
    {
        INET = 2,
        INET6 = 23
    }

    public enum TCP_TABLE_CLASS
    {
        TCP_TABLE_BASIC_LISTENER,
        TCP_TABLE_BASIC_CONNECTIONS,
        TCP_TABLE_BASIC_ALL,
        TCP_TABLE_OWNER_PID_LISTENER,
        TCP_TABLE_OWNER_PID_CONNECTIONS,
        TCP_TABLE_OWNER_PID_ALL
    }

    public enum WinErrors
    {
        NO_ERROR = 0,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INSUFFICIENT_BUFFER = 122
    }

    public static class IPHlpAPI32Wrapper
    {
        private const int RowSize = 24;

        /// <summary>
        /// Writes the row count, then per row: state, local address, local port (network byte
        /// order), remote address, remote port and owning pid, each four bytes. A buffer that is
        /// too small gets the size needed and ERROR_INSUFFICIENT_BUFFER.
        /// </summary>
        public static int GetExtendedTcpTable(byte[] pTcpTable, out int dwOutBufLen, bool sort, int ipVersion, TCP_TABLE_CLASS tblClass, int reserved)
        {
            if (ipVersion != (int)AF.INET || tblClass != TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL)
            {
                dwOutBufLen = 0;
                return (int)WinErrors.ERROR_INVALID_PARAMETER;
            }

            var rows = ReadRows();
            if (sort)
                rows.Sort((a, b) => a.LocalPort.CompareTo(b.LocalPort));

            dwOutBufLen = 4 + rows.Count * RowSize;
            if (pTcpTable == null || pTcpTable.Length < dwOutBufLen)
                return (int)WinErrors.ERROR_INSUFFICIENT_BUFFER;

            int offset = 0;
            WriteInt(pTcpTable, ref offset, rows.Count);
            foreach (var row in rows)
            {
                WriteInt(pTcpTable, ref offset, row.State);
                WriteInt(pTcpTable, ref offset, (int)row.LocalAddress);
                WritePort(pTcpTable, ref offset, row.LocalPort);
                WriteInt(pTcpTable, ref offset, (int)row.RemoteAddress);
                WritePort(pTcpTable, ref offset, row.RemotePort);
                WriteInt(pTcpTable, ref offset, row.Pid);
            }
            return (int)WinErrors.NO_ERROR;
        }

        private class TcpRow
        {
            public int State;
            public uint LocalAddress;
            public int LocalPort;
            public uint RemoteAddress;
            public int RemotePort;
            public int Pid;
        }

        private static List<TcpRow> ReadRows()
        {
            var owners = SocketOwners();
            var rows = new List<TcpRow>();
            if (!File.Exists("/proc/net/tcp"))
                return rows;

            foreach (var line in File.ReadAllLines("/proc/net/tcp"))
            {
                // sl local_address rem_address st tx:rx tr:when retrnsmt uid timeout inode
                var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 10 || !fields[0].EndsWith(":"))
                    continue;

                var local = fields[1].Split(':');
                var remote = fields[2].Split(':');
                rows.Add(new TcpRow
                {
                    // The kernel writes the address as the hex of its in-memory word, which on a
                    // little-endian machine is the same word Windows' table holds.
                    LocalAddress = uint.Parse(local[0], NumberStyles.HexNumber),
                    LocalPort = int.Parse(local[1], NumberStyles.HexNumber),
                    RemoteAddress = uint.Parse(remote[0], NumberStyles.HexNumber),
                    RemotePort = int.Parse(remote[1], NumberStyles.HexNumber),
                    State = ToMibState(int.Parse(fields[3], NumberStyles.HexNumber)),
                    Pid = owners.TryGetValue(fields[9], out int pid) ? pid : 0
                });
            }
            return rows;
        }

        /// <summary>
        /// Maps each socket inode to the pid whose /proc/&lt;pid&gt;/fd holds a link "socket:[inode]".
        /// </summary>
        private static Dictionary<string, int> SocketOwners()
        {
            var owners = new Dictionary<string, int>();
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(dir), out int pid))
                    continue;
                try
                {
                    foreach (var fd in Directory.GetFiles(Path.Combine(dir, "fd")))
                    {
                        string target = ReadLink(fd);
                        if (target != null && target.StartsWith("socket:["))
                            owners[target.Substring(8, target.Length - 9)] = pid;
                    }
                }
                catch (Exception)
                {
                    // A process that ended or that we may not read owns no row we can name.
                }
            }
            return owners;
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern long readlink(string path, byte[] buf, long bufsiz);

        private static string ReadLink(string path)
        {
            var buffer = new byte[256];
            long length = readlink(path, buffer, buffer.Length);
            return length <= 0 ? null : System.Text.Encoding.ASCII.GetString(buffer, 0, (int)length);
        }

        /// <summary>
        /// Linux's TCP states (1 ESTABLISHED … 11 CLOSING) to MIB_TCP_STATE (1 CLOSED … 12 DELETE_TCB).
        /// </summary>
        private static int ToMibState(int linuxState)
        {
            switch (linuxState)
            {
                case 1: return 5;   // ESTABLISHED
                case 2: return 3;   // SYN_SENT
                case 3: return 4;   // SYN_RCVD
                case 4: return 6;   // FIN_WAIT1
                case 5: return 7;   // FIN_WAIT2
                case 6: return 11;  // TIME_WAIT
                case 7: return 1;   // CLOSED
                case 8: return 8;   // CLOSE_WAIT
                case 9: return 10;  // LAST_ACK
                case 10: return 2;  // LISTEN
                case 11: return 9;  // CLOSING
                default: return 0;
            }
        }

        private static void WriteInt(byte[] buffer, ref int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(buffer, offset);
            offset += 4;
        }

        private static void WritePort(byte[] buffer, ref int offset, int port)
        {
            buffer[offset] = (byte)(port >> 8);
            buffer[offset + 1] = (byte)port;
            buffer[offset + 2] = 0;
            buffer[offset + 3] = 0;
            offset += 4;
        }
    }
}
