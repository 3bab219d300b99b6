/*
 * Moves event data into a SQLite database file. SQL Server connections are built from the
 * connection strings that Connector yields. The SQLite side works on a copy: CopyTempDB copies the
 * working database, or a bundled template when it is absent, to a path taken once from
 * TemporaryBaseName. GetConnection and the query helpers then act on that copy, and RestoreTempDB
 * writes it back to three places under vnPath and deletes it. User-facing messages come from
 * resources.xml, loaded once into a dictionary keyed by TextResources.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using ACSEventsMSSQLToSQLiteMigratorBase;

namespace ACSEventsMSSQLToSQLiteMigrator
{
    public class MoveDescription
    {
        public string OperationName { get; set; }
        public int Iteration { get; set; }
        public int Count { get; set; }
    }

    public static class MSSQLReader
    {
        /// <summary>
        /// Select is lazy, so every enumeration of the result creates new, unopened SqlConnection
        /// objects, one per connection string; the caller opens and disposes them.
        /// </summary>
        public static IEnumerable<SqlConnection> GetConnections(MSSQParameters parameters)
        {
            return Connector
                .ConnectionStrings(parameters)
                .Select(connectionDefinition => new SqlConnection(connectionDefinition));
        }
    }

    public class MSSQParameters
    {
        public string Instance { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AlternativePassword { get; set; }
        public int Port { get; set; }
    }

    public static class SQLiteWriter
    {
        private const string DbFolder = "Databases";
        private const string DbBackupFolder = "Backup";

        private const string AcsEventsFolder = "ACSEvents";
        private const string AcsEventsDbFile = "ACSEvents.dbs";
        private const string AcsEventsReadOnlyDbFile = "ACSEventsReadOnly.dbs";
        private const string AcsEventsTemplateDbFile = "ACSEventsTemplate.dbs";

        /// <summary>
        /// These paths are relative and only become real paths once combined with vnPath, e.g.
        /// Databases\ACSEvents\ACSEvents.dbs.
        /// </summary>
        private static string AcsEventsFolderPath { get; } = Path.Combine(DbFolder, AcsEventsFolder);
        private static string AcsEventsBackupFolderPath { get; } = Path.Combine(DbBackupFolder, AcsEventsFolder);
        private static string AcsEventsDbFilePath { get; } = Path.Combine(AcsEventsFolderPath, AcsEventsDbFile);
        private static string AcsEventsBackupDbFilePath { get; } = Path.Combine(AcsEventsBackupFolderPath, AcsEventsDbFile);
        private static string AcsEventsReadOnlyDbFilePath { get; } = Path.Combine(AcsEventsFolderPath, AcsEventsReadOnlyDbFile);

        /// <summary>
        /// Every read returns a new unique path, so callers must read it once and pass the same
        /// string to CopyTempDB, GetConnection and RestoreTempDB.
        /// </summary>
        public static string TemporaryBaseName 
        {
            get { return Path.Combine(Path.GetTempPath(), $"tempdb_{Guid.NewGuid()}.db"); }
        }

        public static bool CopyTempDB(string vnPath, string tempDB)
        {
            FileOperations.EnsurePathExists(vnPath, AcsEventsFolderPath);

            string mainDbFile = Path.Combine(vnPath, AcsEventsDbFilePath);

            // When the main database is absent, the template beside the executable is copied in,
            // so the copy below always has a source file.
            if (!File.Exists(mainDbFile))
            {
                Logger.Log($"Файл '{mainDbFile}' отсуствует. Заменяем на шаблон");
                File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AcsEventsTemplateDbFile), mainDbFile);
            }

            var info = new FileInfo(mainDbFile);

            // Only the read-only bit is cleared and other attributes are kept, so the file can
            // later be replaced by RestoreTempDB.
            info.Attributes &=~FileAttributes.ReadOnly;

            Logger.Log($"Копирование '{mainDbFile}' -> '{tempDB}'");

            // File.Copy without overwrite throws if tempDB already exists, which a fresh
            // TemporaryBaseName path avoids.
            File.Copy(mainDbFile, tempDB);

            // The result is always true; any failure surfaces as an exception instead.
            return true;
        }

        public static bool RestoreTempDB(string vnPath, string tempDB)
        {
            try
            {
                long freeSpaceBytes = FileOperations.GetFreeSpaceBytes(vnPath);
                // The temporary file is written to three destinations, hence three times its size.
                // For a 200 MB file with 450 MB free, 600 MB is needed and the message reports
                // 600, 450 and a 150 MB shortfall.
                long neededSpaceBytes = FileOperations.GetFileSizeBytes(tempDB) * 3;

                if (neededSpaceBytes > freeSpaceBytes)
                {
                    throw new IOException(TextResources.NotEnoughSpace.GetString(neededSpaceBytes, freeSpaceBytes, neededSpaceBytes-freeSpaceBytes));
                }

                FileOperations.EnsurePathExists(vnPath, AcsEventsFolderPath);
                FileOperations.EnsurePathExists(vnPath, AcsEventsBackupFolderPath);

                // && short-circuits, so if the read-only copy fails, neither the backup nor the
                // main file is written; the main database is replaced last.
                return FileOperations.TryCopyFile(tempDB, Path.Combine(vnPath, AcsEventsReadOnlyDbFilePath)) &&
                    FileOperations.TryCopyFile(tempDB, Path.Combine(vnPath, AcsEventsBackupDbFilePath)) &&
                    FileOperations.TryCopyFile(tempDB, Path.Combine(vnPath, AcsEventsDbFilePath));
            }
            finally
            {
                // This runs after success, a failed copy or the space exception alike; a failed
                // delete is only logged, so it does not hide the result or the original exception.
                try
                {
                    Logger.Log($"Удаляем временный файл '{tempDB}'");
                    File.Delete(tempDB);
                }
                catch (Exception e)
                {
                    Logger.Log("Не смогли удалить временный файл БД", e);
                }
            }
        }

        public static SqliteConnection GetConnection(string vnPath, string tempDB)
        {
            // Single quotes are doubled so a path containing an apostrophe stays inside the quoted
            // Data Source value; the connection is returned unopened.
            return new SqliteConnection($"Data Source='{tempDB?.Replace("'", "''")}'");
        }

        /// <summary>
        /// The connection must already be open; the number of affected rows is discarded.
        /// </summary>
        public static void Execute(SqliteConnection connection, string cmdText)
        {
            var cmd = new SqliteCommand(cmdText, connection);

            cmd.ExecuteNonQuery();
        }

        public static int GetMaxKeyValue(SqliteConnection connection, string table, string key)
        {
            // Identifiers are bracket-quoted with any ] doubled. MAX over an empty table yields
            // NULL, so the method then returns 0, the same as when no row is read.
            var cmd = new SqliteCommand($"SELECT MAX([{key?.Replace("]", "]]")}]) FROM [{table?.Replace("]", "]]")}]", connection);

            using (SqliteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    if (!(rdr.GetValue(0) is DBNull))
                        return rdr.GetInt32(0);
                }
            }

            return 0;
        }

        public static int GetEmptyCar(SqliteConnection connection)
        {
            // Returns the Id of the first row whose Number is NULL or empty; 0 means none was
            // found.
            var cmd = new SqliteCommand("SELECT [Id] FROM [Car] WHERE ([Number] IS NULL) OR ([Number] = '')", connection);

            using (SqliteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    if (!(rdr.GetValue(0) is DBNull))
                        return rdr.GetInt32(0);
                }
            }

            return 0;
        }

        public static bool HasMigrationFlag(SqliteConnection connection, Guid flag)
        {
            try
            {
                // The Guid is formatted with its default hyphenated form; any exception, such as a
                // missing MigrationData table, is swallowed and reads as false.
                var cmd = new SqliteCommand($"SELECT [Id] FROM [MigrationData] WHERE ([Id] = '{flag}')", connection);

                using (SqliteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        if (!(rdr.GetValue(0) is DBNull))
                            return true;
                    }
                }
            }
            catch { }

            return false;
        }

        public static void UpdateAutoIncrementKey(SqliteConnection connection, string table, int val)
        {
            // Sets the next AUTOINCREMENT base for the table; if sqlite_sequence has no row for
            // it, nothing changes.
            var cmd = new SqliteCommand("UPDATE [sqlite_sequence] SET [seq] = @val WHERE [name] = @table", connection);
            cmd.Parameters.AddWithValue("@val", val);
            cmd.Parameters.AddWithValue("@table", table);

            cmd.ExecuteNonQuery();
        }
    }

    public enum TextResources
    {
        WindowTitle,
        VNPath,
        InstanceName,
        UserName,
        Password,
        StartButton,
        StopButton,
        JalsaNorRunning,
        JalsaNorConfigNotFound,
        JalsaNorConfigBehaviourNotFound,
        JalsaNorConfigSqlServerNameNotFound,
        JalsaNorConfigSqlPortNotFound,
        ACSDBFileNotFound,
        ACSDBAllreadyMigrated,
        ACSDBFileBusy,
        NotEnoughSpace,
        DbIsTooOld,
        ConnectionProcess,
        KeyProcess,
        EmployeeProcess,
        EmployeeCountProcess,
        EmployeeUpdateProcess,
        EventsProcess,
        CopyProcess,
        SuccessMigrationComplete,
        BreakMigration,
        MigrationTerminating,
        MigrationStoppedByUser
    }

    public static class TextResourcesHelper
    {
        /// <summary>
        /// Filled only by the static constructor; an entry missing from resources.xml stays absent
        /// here.
        /// </summary>
        private static readonly Dictionary<TextResources, string> _Resources = new Dictionary<TextResources, string>();

        /// <summary>
        /// Runs once, on first use of the type. A rethrown exception turns into a
        /// TypeInitializationException, and every later use of the type then fails.
        /// </summary>
        static TextResourcesHelper()
        {
            try
            {
                var xDoc = XElement.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "resources.xml"));

                foreach(TextResources val in Enum.GetValues(typeof(TextResources)))
                {
                    var node = xDoc.Element(val.ToString());
                    if (node != null)
                        _Resources[val] = node.Value;
                    else
                        Logger.Log($"Ресурс {val} не найден в файле resources.xml");
                }
            }
            catch(Exception  e)
            {
                Logger.Log(e);
                throw;
            }
        }

        public static string GetString(this TextResources res, params object[] parameters)
        {
            // A resource missing from the dictionary throws KeyNotFoundException, and placeholders
            // such as {0} that lack a matching parameter throw FormatException.
            return string.Format(_Resources[res], parameters);
        }
    }
}
