using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ACSEventsMSSQLToSQLiteMigratorBase;
using Daldenor.Jalsanor.RegistryUtility;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using Xunit;

namespace ACSEventsMSSQLToSQLiteMigrator.Tests
{
    /// <summary>
    /// Each test gets an install folder with JalsaNorConfig.xml and a VNEvent file served by the
    /// SQL Server stand-in on a free loopback port, and drives Migrator as the console does.
    /// </summary>
    public class MigratorTests : IDisposable
    {
        private const string Password = "Str0ng!";
        private const string Granted = "E707B000-9014-4C32-8C1D-51757C2B632E";
        private const string KeyId = "6A1C7C8E-1D5B-4C44-9E0B-8E0E3D1A2B01";
        private const string EmployeeId = "3B2F0E6C-8E8A-4C7B-9A53-2F41C8A6D702";
        private const string EmployeeHashId = "4C3A1F7D-9F9B-4D8C-AB64-3A52D9B7E813";
        private const string OldEmployeeId = "9C1D2E3F-4A5B-4C6D-8E7F-0A1B2C3D4E03";
        private const string TextId = "5D4C3B2A-1F0E-4D9C-8B7A-6F5E4D3C2B04";
        private const string DivisionId = "7E6D5C4B-3A29-4817-9605-F4E3D2C1B005";
        private const string PositionId = "8F7E6D5C-4B3A-4928-8716-05F4E3D2C106";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, source
        /// file and server.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "jalsanor_migrator_" + Guid.NewGuid().ToString("N"));
        private readonly string _vnEventFile;
        private readonly SqlServerStandIn.SqlServerStandIn _server;
        private readonly List<string> _errors = new List<string>();
        private readonly List<string> _progress = new List<string>();

        private string MainFile => Path.Combine(_dir, "Databases", "ACSEvents", "ACSEvents.dbs");

        public MigratorTests()
        {
            Directory.CreateDirectory(_dir);
            _vnEventFile = Path.Combine(_dir, "VNEvent.db");
            // Opening a SQLite connection creates the missing file, so this step both creates the
            // source database and builds its schema.
            Exec(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VNEvent.sql")));
            // Port 0 is passed here. WriteConfig later reads the port actually in use from
            // _server.Port.
            _server = new SqlServerStandIn.SqlServerStandIn(_vnEventFile, 0, "sa", Password);
            _server.Start();
            WriteConfig(Password, null);
        }

        public void Dispose()
        {
            _server.Dispose();
            // Pooled connections can keep the database files open, so both pools are cleared
            // before the folder is deleted.
            SqlConnection.ClearAllPools();
            SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private void Exec(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + _vnEventFile))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        private void WriteConfig(string password, string passCode)
        {
            // A null value leaves the whole Param element out, so WriteConfig(x, null) writes no
            // SqlPassCode at all.
            string Param(string name, object value) => value == null ? "" : $"<Param Name='{name}' Value='{value}'/>";
            File.WriteAllText(Path.Combine(_dir, "JalsaNorConfig.xml"),
                "<JalsaNorConfig><Behaviour>" + Param("SqlServerName", "127.0.0.1") + Param("SqlPort", _server.Port) +
                Param("SuperAdminSqlPassword", password) + Param("SqlPassCode", passCode) + "</Behaviour></JalsaNorConfig>");
        }

        private void AddEvent(string messageType, string subSubject, string subSubjectName, string key, string division = null, string position = null, string text = null) =>
            Exec("INSERT INTO Event (DateTime, SubjectID, SubjectTypeID, SubjectName, MessageTypeID, MessageCategoryID, MessageTextID, " +
                 "SubSubjectID, SubSubjectName, UserID, UserName, DivisionID, KeyID, PositionID) " +
                 "VALUES ('2024-05-06 07:08:09.000', @p0, @p0, 'Турникет', @p1, @p0, @p2, @p3, @p4, @p0, 'admin', @p5, @p6, @p7)",
                 Guid.Empty.ToString().ToUpper(), messageType, text ?? Guid.Empty.ToString().ToUpper(), subSubject, subSubjectName, division, key, position);

        /// <summary>
        /// Seeds five events: a known employee with key, division, position and text; an unknown
        /// subject with a fresh key; no subject and no key; a random message type; and the known
        /// employee with text only. The full-migration test expects four events, so the random-type
        /// event is not meant to be migrated.
        /// </summary>
        private void FillVNEvent(int version = 400)
        {
            Exec("INSERT INTO DBVersion VALUES (@p0)", version);
            Exec("INSERT INTO AccessKeys VALUES (@p0, @p1, '0001')", KeyId, EmployeeHashId);
            Exec("INSERT INTO Employers VALUES (@p0, @p1, 'Иван', 'Петров', NULL, NULL, '101', '+7900', 'Охрана', x'0102')", EmployeeHashId, EmployeeId);
            Exec("INSERT INTO MessageText VALUES (@p0, 'Access granted (0.25)', 'en'), (@p0, 'Доступ разрешён (0.25)', 'ru')", TextId);
            AddEvent(Granted, EmployeeHashId, "Петров", KeyId, DivisionId, PositionId, TextId);
            AddEvent(Granted, OldEmployeeId, "Сидоров", Guid.NewGuid().ToString().ToUpper());
            AddEvent(Granted, null, "", null);
            AddEvent(Guid.NewGuid().ToString().ToUpper(), EmployeeHashId, "Петров", KeyId);
            AddEvent(Granted, EmployeeHashId, "Петров", KeyId, text: TextId);
        }

        /// <summary>Starts the migration as the console does and waits for MoveComplete.</summary>
        private bool Run(Action<Migrator, MoveDescription> onProgress = null)
        {
            // The event lets this thread wait for MoveComplete whichever thread raises it. The
            // wait is capped at 60 seconds.
            var done = new ManualResetEvent(false);
            bool complete = false;
            var migrator = new Migrator(Connector.GetDefaultParameters(_dir), _dir);
            // The callback receives the migrator so it can call Break in the middle of a run.
            migrator.MoveProcess += (s, d) => { _progress.Add(d.OperationName); onProgress?.Invoke(migrator, d); };
            migrator.Error += (s, e) => _errors.Add(e.Message);
            migrator.MoveComplete += (s, c) => { complete = c; done.Set(); };
            migrator.StartMove();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "MoveComplete was not raised");
            migrator.Dispose();
            return complete;
        }

        private List<object[]> Query(string file, string sql)
        {
            var rows = new List<object[]>();
            // Mode=ReadOnly keeps checks from changing the migrated file, and opening fails
            // instead of creating a file that is not there.
            using (var connection = new SqliteConnection($"Data Source={file};Mode=ReadOnly"))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        [Fact]
        public void FullMigrationFromTheInstallPathInTheRegistry()
        {
            FillVNEvent();
            // Only the event without a subject gets NULL names, so the migration is also exercised
            // with null text columns.
            Exec("UPDATE Event SET SubjectName = NULL, UserName = NULL WHERE SubSubjectID IS NULL");
            // The snapshot is compared after the run, which asserts that the migration leaves no
            // tempdb_*.db files behind in the temp folder.
            var tempFiles = Directory.GetFiles(Path.GetTempPath(), "tempdb_*.db");
            RegistryTool.SetValue("JalsaNorExecutionPath", _dir);
            try
            {
                Assert.Equal(_dir, Connector.GetDefaultJalsanorPath());
            }
            finally
            {
                // The registry value is removed in finally, so a failed assertion does not leave
                // the install path set for later runs.
                using (var key = Registry.LocalMachine.OpenSubKey(VNRegistry.JalsaNorPath, true))
                    key.DeleteValue("JalsaNorExecutionPath", false);
            }

            Assert.False(File.Exists(MainFile));
            Assert.True(Run(), string.Join("; ", _errors));

            Assert.Empty(_errors);
            Assert.Contains(TextResources.EventsProcess.GetString(), _progress);
            Assert.Equal(tempFiles, Directory.GetFiles(Path.GetTempPath(), "tempdb_*.db"));
            var main = File.ReadAllBytes(MainFile);
            // The read-only copy and the backup must be byte-identical to the main file.
            Assert.Equal(main, File.ReadAllBytes(Path.Combine(_dir, "Databases", "ACSEvents", "ACSEventsReadOnly.dbs")));
            Assert.Equal(main, File.ReadAllBytes(Path.Combine(_dir, "Backup", "ACSEvents", "ACSEvents.dbs")));

            var keys = Query(MainFile, "SELECT Id, KeyId, Data FROM [Key] ORDER BY Id");
            Assert.Equal(2, keys.Count);
            // Keys are numbered from 1, and Data comes from the AccessKeys row ("0001").
            Assert.Equal(new object[] { 1L, KeyId, "0001" }, keys[0]);
            var people = Query(MainFile, "SELECT Id, PersonId, Surname, [Group], GroupId, PositionId, Photo, Patronymic FROM Person ORDER BY Id");
            Assert.Equal(3, people.Count);
            // PersonId takes the employee id, not the hash id that events reference. GroupId and
            // PositionId come from the event, the photo comes from the blob x'0102', and the NULL
            // patronymic becomes "".
            Assert.Equal(new object[] { 1L, EmployeeId, "Петров", "Охрана", DivisionId, PositionId, new byte[] { 1, 2 }, "" }, people[0]);
            Assert.Equal(new object[] { OldEmployeeId, "Сидоров" }, people[1].Skip(1).Take(2));
            Assert.Equal(Guid.Empty.ToString().ToUpper(), people[2][4]);
            var car = Query(MainFile, "SELECT Id FROM Car").Single()[0];

            var events = Query(MainFile, "SELECT PersonId, KeyId, CarId, BreathalyzerFactor, EventTimeInt64, MessageTextId FROM Event ORDER BY Id");
            // The stored event text is read as local time and expected back as UTC ticks.
            long time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local).ToUniversalTime().Ticks;
            Assert.Equal(new[]
            {
                new object[] { 1L, 1L, car, 0.25, time, TextId },
                new object[] { 2L, 2L, car, DBNull.Value, time, Guid.Empty.ToString().ToUpper() },
                new object[] { 3L, 2L, car, DBNull.Value, time, Guid.Empty.ToString().ToUpper() },
                new object[] { 1L, 1L, car, 0.25, time, TextId }
            }, events);
            Assert.Equal(new[] { new object[] { "en", "Access granted (0.25)" }, new object[] { "ru", "Доступ разрешён (0.25)" } },
                Query(MainFile, $"SELECT Culture, Text FROM MessageText WHERE Id = '{TextId}' ORDER BY Culture"));
            Assert.Single(Query(MainFile, "SELECT Id FROM MigrationData WHERE Id = '0f14527f-b567-4582-9b75-7501a4ebc2f3'"));
        }

        [Fact]
        public void SecondRunIsRefusedAsAlreadyMigrated()
        {
            FillVNEvent();
            Assert.True(Run());
            var migrated = File.ReadAllBytes(MainFile);

            // The second run must fail with only the already-migrated error and leave the main
            // file byte-for-byte unchanged.
            Assert.False(Run());

            Assert.Equal(new[] { TextResources.ACSDBAllreadyMigrated.GetString() }, _errors);
            Assert.Equal(migrated, File.ReadAllBytes(MainFile));
        }

        [Fact]
        public void VersionBelow392IsRefused()
        {
            // 391 sits just below the version the test name gives as the minimum. The default of
            // 400 is accepted.
            FillVNEvent(391);

            Assert.False(Run());

            Assert.Equal(new[] { TextResources.DbIsTooOld.GetString("SP7 9.1.5.27043") }, _errors);
            Assert.False(File.Exists(MainFile));
        }

        [Fact]
        public void WrongPasswordThenAlternativeIsAccepted()
        {
            FillVNEvent();
            // The main password is wrong, but SqlPassCode holds the right one, so the migration
            // has to fall back to it and succeed.
            WriteConfig("wrong", Password);

            Assert.True(Run(), string.Join("; ", _errors));

            WriteConfig("wrong", "also wrong");
            // When both passwords are wrong, the only error expected is BreakMigration.
            Assert.False(Run());
            Assert.Equal(new[] { TextResources.BreakMigration.GetString() }, _errors);
        }

        [Fact]
        public void RefusedWhileJalsaNorRuns()
        {
            FillVNEvent();
            var program = Path.Combine(_dir, "JalsaNor");
            // Copies /bin/sleep into the install folder under the main program's name, so a
            // process from that path runs for 60 seconds. This needs a Unix-like system.
            File.Copy("/bin/sleep", program);
            using (var process = Process.Start(program, "60"))
            {
                try
                {
                    Assert.False(Run());
                }
                finally
                {
                    // Killing the process in finally stops it outliving the test even when the
                    // assertion fails.
                    process.Kill();
                    process.WaitForExit();
                }
            }

            Assert.Equal(new[] { TextResources.JalsaNorRunning.GetString() }, _errors);
            Assert.False(File.Exists(MainFile));
        }

        [Fact]
        public void BreakStopsTheRunAndLeavesTheMainFile()
        {
            FillVNEvent();
            Directory.CreateDirectory(Path.GetDirectoryName(MainFile));
            // The template is put in place as an existing main file, so the interrupted run must
            // leave these exact bytes.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ACSEventsTemplate.dbs"), MainFile);
            var before = File.ReadAllBytes(MainFile);

            bool complete = Run((migrator, progress) =>
            {
                // Breaking at the key stage means the events stage must never be reported.
                if (progress.OperationName == TextResources.KeyProcess.GetString())
                    migrator.Break();
            });

            Assert.False(complete);
            Assert.Equal(new[] { TextResources.MigrationStoppedByUser.GetString() }, _errors);
            Assert.DoesNotContain(TextResources.EventsProcess.GetString(), _progress);
            Assert.Equal(before, File.ReadAllBytes(MainFile));
        }

        [Fact]
        public void ConfigRulesAndConnectionStrings()
        {
            string config = Path.Combine(_dir, "JalsaNorConfig.xml");
            File.WriteAllText(config, "<JalsaNorConfig><Behaviour><Param Name='SqlServerName' Value='db'/></Behaviour></JalsaNorConfig>");
            // Each write replaces the config. A missing SqlPort, then a missing Behaviour, then a
            // missing file each throw a plain Exception whose message includes the config path.
            Assert.Equal(TextResources.JalsaNorConfigSqlPortNotFound.GetString(config),
                Assert.Throws<Exception>(() => Connector.GetDefaultParameters(_dir)).Message);
            File.WriteAllText(config, "<JalsaNorConfig/>");
            Assert.Equal(TextResources.JalsaNorConfigBehaviourNotFound.GetString(config),
                Assert.Throws<Exception>(() => Connector.GetDefaultParameters(_dir)).Message);
            File.Delete(config);
            Assert.Equal(TextResources.JalsaNorConfigNotFound.GetString(config),
                Assert.Throws<Exception>(() => Connector.GetDefaultParameters(_dir)).Message);

            File.WriteAllText(config, "<JalsaNorConfig><Behaviour><Param Name='SqlServerName' Value='db'/><Param Name='SqlPort' Value='1433'/>" +
                "<Param Name='SqlPassCode' Value=''/></Behaviour></JalsaNorConfig>");
            var parameters = Connector.GetDefaultParameters(_dir);
            // The user name defaults to "sa". A missing SuperAdminSqlPassword gives "", and an
            // empty SqlPassCode gives "" as the alternative.
            Assert.Equal(("sa", "", ""), (parameters.UserName, parameters.Password, parameters.AlternativePassword));
            // An empty alternative yields a single connection string, with DataSource built as
            // "server,port" and MARS turned on.
            var single = Connector.ConnectionStrings(parameters).Select(s => new SqlConnectionStringBuilder(s)).Single();
            Assert.Equal(("db,1433", true), (single.DataSource, single.MultipleActiveResultSets));

            parameters.AlternativePassword = "second";
            // With an alternative set there are two strings: the main password first, then the
            // alternative.
            Assert.Equal(new[] { "", "second" }, Connector.ConnectionStrings(parameters).Select(s => new SqlConnectionStringBuilder(s).Password));
        }
    }
}
