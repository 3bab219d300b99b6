using System;
using System.Linq;
using System.Net;
using IpHlpApidotnet;
using NLog;

namespace Daldenor.Jalsanor.Tools.Network
{
    public static class PortViewer
    {
        public static bool TryGetPortOwner(int port, out int pid)
        {
            int bufferSize = 3000;
            var tcpTable = new byte[bufferSize];

            // On failure the buffer is reallocated to the reported size and the read is retried
            // once, and a second failure throws.
            if (IPHlpAPI32Wrapper.GetExtendedTcpTable(tcpTable, out bufferSize, true, (int)AF.INET,
                TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0) != (int)WinErrors.NO_ERROR)
            {
                //resize and try again
                tcpTable = new byte[bufferSize];
                if (IPHlpAPI32Wrapper.GetExtendedTcpTable(tcpTable, out bufferSize, true, (int)AF.INET,
                    TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0) != (int)WinErrors.NO_ERROR)
                    throw new Exception("Ошибка при чтении таблицы TCP подключений");
            }

            int processId;

            int offset = 0;
            int tableEntryCount = BitConverter.ToInt32(tcpTable, offset);

            // Each row is 24 bytes holding state, local address, local port, remote address,
            // remote port and owning process ID, and the state is skipped.
            offset += 4; //DWORD is four bytes

            var searchedEnd = new IPEndPoint(IPAddress.Any, port);
            for (int i = 0; i < tableEntryCount; i++)
            {
                offset += 4;
                long localAddress = (long)(((UInt64)tcpTable[(offset + 3)] << 24 | (UInt64)tcpTable[(offset + 2)] << 16 | (UInt64)tcpTable[(offset + 1)] << 8 | (UInt64)tcpTable[(offset)]) & 0x00000000FFFFFFFF);
                offset += 4;

                // The port is stored in network byte order, so bytes 0x1F, 0x90 give 8080.
                int localPort = ((tcpTable[offset + 0] << 8) + (tcpTable[offset + 1]) + (tcpTable[offset + 2] << 24) + (tcpTable[offset + 3] << 16));
                offset += 4;
                var usedEnd = new IPEndPoint(localAddress, localPort);
                // Skips the remote address and remote port.
                offset += 8;

                processId = (tcpTable[offset + 0] + (tcpTable[offset + 1] << 8) + (tcpTable[offset + 2] << 16) + (tcpTable[offset + 3] << 24));
                offset += 4;

                if (Equals(usedEnd, searchedEnd))
                {
                    pid = processId;
                    return true;
                }
            }
            pid = -1;
            return false;
        }
    }
}
