// Part of the SQL Server stand-in (see SqlServerStandIn.cs): the TDS 7.4 tokens it answers with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static class Tokens
    {
        /// <summary>Latin1_General, case-insensitive: the collation of every NVARCHAR column.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private enum Kind { Int, BigInt, Float, Guid, DateTime, NVarChar, VarBinary }

        private static byte[] Build(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.Unicode))
            {
                write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>A token whose body follows a two-byte length.</summary>
        private static byte[] WithLength(byte token, byte[] body) =>
            new[] { token }.Concat(BitConverter.GetBytes((ushort)body.Length)).Concat(body).ToArray();

        public static byte[] BVarChar(string text) => new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();

        public static byte[] BVarByte(byte[] bytes) => new[] { (byte)bytes.Length }.Concat(bytes).ToArray();

        public static byte[] Done(int status, long rowCount) => Build(w =>
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            // Every DONE reports its current command as SELECT (0xC1), whatever statement ran. SQL
            // Server sends the command of the statement that produced the DONE.
            w.Write((ushort)0xC1);
            w.Write(rowCount);
        });

        public static byte[] Error(int number, byte severity, string message) => WithLength(0xAA, Build(w =>
        {
            w.Write(number);
            // State, the line number written after the server name, and the server name are fixed,
            // and the procedure name is empty. SQL Server fills these from the statement that
            // failed.
            w.Write((byte)1);
            w.Write(severity);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            w.Write(BVarChar("SqlServerStandIn"));
            w.Write(BVarChar(string.Empty));
            w.Write(1);
        }));

        public static byte[] EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
            WithLength(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());

        /// <summary>TDS 7.4, the version SqlClient takes as SQL Server 2012 or later.</summary>
        public static byte[] LoginAck() => WithLength(0xAD, Build(w =>
        {
            w.Write((byte)0x01);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(BVarChar("SqlServerStandIn"));
            w.Write(new byte[] { 16, 0, 0, 0 });
        }));

        /// <summary>
        /// COLMETADATA, a ROW per row and DONE for the reader's current result set. A column's
        /// type comes from its declared type where that names a GUID or a date, else from its
        /// values, else from the declared type.
        /// </summary>
        public static byte[] ResultSet(SqliteDataReader reader)
        {
            var declared = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i).ToLowerInvariant()).ToArray();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            var kinds = declared.Select((type, i) => KindOf(type, rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList())).ToArray();

            return Build(w =>
            {
                w.Write((byte)0x81);
                w.Write((ushort)kinds.Length);
                for (int i = 0; i < kinds.Length; i++)
                {
                    // Every column goes out with user type 0 and flags 0x0001 (nullable). SQL
                    // Server sets the flags for each column from its definition, such as
                    // nullability and identity.
                    w.Write(0);
                    w.Write((ushort)0x0001);
                    WriteTypeInfo(w, kinds[i]);
                    w.Write(BVarChar(reader.GetName(i)));
                }
                foreach (var row in rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < kinds.Length; i++)
                        WriteValue(w, kinds[i], row[i]);
                }
                w.Write(Done(0x0011, rows.Count));
            });
        }

        private static Kind KindOf(string declared, List<object> values)
        {
            if (declared.Contains("uniqueidentifier") || declared.Contains("guid"))
                return Kind.Guid;
            if (declared.Contains("date"))
                return Kind.DateTime;
            if (values.Count > 0)
            {
                if (values.All(v => v is long))
                    return values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? Kind.Int : Kind.BigInt;
                if (values.All(v => v is long || v is double))
                    return Kind.Float;
                return values.All(v => v is byte[]) ? Kind.VarBinary : Kind.NVarChar;
            }
            if (declared.Contains("int"))
                return Kind.Int;
            if (declared.Contains("real") || declared.Contains("floa") || declared.Contains("doub"))
                return Kind.Float;
            if (declared.Contains("blob") || declared.Contains("binary"))
                return Kind.VarBinary;
            return Kind.NVarChar;
        }

        private static void WriteTypeInfo(BinaryWriter w, Kind kind)
        {
            switch (kind)
            {
                case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case Kind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                case Kind.Guid: w.Write(new byte[] { 0x24, 16 }); break;
                case Kind.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                // MAX lengths: values go as partially length-prefixed (PLP) chunks.
                case Kind.NVarChar: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
                case Kind.VarBinary: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
            }
        }

        private static void WriteValue(BinaryWriter w, Kind kind, object value)
        {
            bool isNull = value is DBNull;
            switch (kind)
            {
                case Kind.NVarChar:
                case Kind.VarBinary:
                    if (isNull)
                    {
                        w.Write(ulong.MaxValue);
                        return;
                    }
                    var bytes = kind == Kind.VarBinary
                        ? value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture))
                        : Encoding.Unicode.GetBytes(value is byte[] raw ? Encoding.UTF8.GetString(raw) : Convert.ToString(value, CultureInfo.InvariantCulture));
                    w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        w.Write(bytes.Length);
                        w.Write(bytes);
                    }
                    w.Write(0);
                    return;
            }
            if (isNull)
            {
                w.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case Kind.Int: w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
                case Kind.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
                case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
                case Kind.Guid:
                    w.Write((byte)16);
                    w.Write(value is byte[] guid ? guid : Guid.Parse((string)value).ToByteArray());
                    break;
                case Kind.DateTime:
                    // Days since 1900-01-01, then the time of day in 1/300 seconds.
                    var time = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((int)(time.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
            }
        }
    }
}
