/*
 * Copies access-control data from an MSSQL database named VNEvent into a SQLite file: keys,
 * employees, one placeholder car, selected events with their message texts, and then employee
 * group and position ids. It finishes by writing a marker row. StartMove creates the cancellation
 * sources, checks the external process, starts a watcher and runs ProcessMigration on a task. All
 * writes go to a temporary copy of the SQLite file, which is copied back only when the run was not
 * cancelled. The steps share caches that map MSSQL GUIDs to new SQLite integer ids, so Move must
 * call them in its fixed order. Progress, errors and completion are reported through MoveProcess,
 * Error and MoveComplete.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using ACSEventsMSSQLToSQLiteMigratorBase;

namespace ACSEventsMSSQLToSQLiteMigrator
{
    /// <summary>
    /// Owns the MSSQL connections and three cancellation sources, all released in Dispose; one
    /// instance drives one migration at a time, because StartMove replaces the sources on each
    /// call.
    /// </summary>
    public class Migrator: IDisposable
    {
        #region Статические поля
        /// <summary>
        /// Id that SetMigrationLabel writes into [MigrationData] at the end of a run;
        /// ProcessMigration checks for it before copying anything, so a file already marked is
        /// refused.
        /// </summary>
        private static Guid MigrationCompleteFlag = new Guid("0F14527F-B567-4582-9B75-7501A4EBC2F3");

        /// <summary>
        /// Upper-case text of Guid.Empty, used as the placeholder GroupId and PositionId of persons
        /// and as the CarId and Hash of the placeholder car.
        /// </summary>
        private static readonly string EmptyGuid = GuidHelper.ToUpper(Guid.Empty);
        #endregion

        #region Ссылки для отмены операции

        /// <summary>
        /// Cancelled by the watcher from SetVnProcessesWatcher once Connector.IsJalsanorRuning
        /// reports true during a run.
        /// </summary>
        private CancellationTokenSource _cancellationOnVnSpotted;

        /// <summary>
        /// Cancelled by Break; also the token of the watcher task.
        /// </summary>
        private CancellationTokenSource _cancellationByUser;

        /// <summary>
        /// Linked to both sources above, so it trips when either does; migration steps check only
        /// this token, and HandleCancellation inspects the two originals to find the cause.
        /// </summary>
        private CancellationTokenSource _aggregatedCancellation;

        #endregion

        #region Кэши
        /// <summary>
        /// Кэш сообщений для работы с коллизиями миграции
        /// </summary>
        private HashSet<Guid> _messagesCache = new HashSet<Guid>();

        /// <summary>
        /// Breathalyzer value parsed from a message text, for the later events that share its id.
        /// </summary>
        private Dictionary<Guid, double> _promilleCache = new Dictionary<Guid, double>();

        /// <summary>
        /// Maps an MSSQL AccessKeys [ID] to the [Key].[Id] that MoveKeys gave it; MoveEvents
        /// resolves each event's [KeyID] here and falls back to _unknownKey on a miss.
        /// </summary>
        private Dictionary<Guid, int> _keysCache = new Dictionary<Guid, int>();

        /// <summary>
        /// Maps Employee.Hash to the [Person].[Id] assigned by AddEmployee; MoveEvents resolves
        /// [SubSubjectID] through it and UpdateEmployers uses it to find rows to update.
        /// </summary>
        private Dictionary<Guid, int> _employeeCache = new Dictionary<Guid, int>();

        /// <summary>
        /// Event [SubSubjectID] to the (DivisionID, PositionID) pair of an event where at least one
        /// of them is non-empty; later events overwrite earlier ones, so the last such event read
        /// wins.
        /// </summary>
        private Dictionary<Guid, (Guid division, Guid position)> _employeeUpdateCache = new Dictionary<Guid, (Guid division, Guid position)>();
        #endregion

        /// <summary>
        /// Candidate connections from MSSQLReader.GetConnections; TryOpenConnection keeps the first
        /// one that opens.
        /// </summary>
        private IEnumerable<SqlConnection> _mssqlConnections;
        /// <summary>
        /// Written as [AcsDbInfoId] on every inserted event; it stays 1 and is not read back from
        /// the row CreateAcsDbInfo inserts.
        /// </summary>
        private long _acsDBInfoId = 1;
        /// <summary>
        /// This field and the two below are the fixed values CreateAcsDbInfo writes into
        /// [AcsDbInfo].
        /// </summary>
        private readonly Guid _acsDbId = new Guid("AC202422-3DA5-4675-87EC-15509B51FFA2");

        private readonly string _acsDbName = "MigratedDb";

        private readonly string _acsDBHash = "3C8BC123FCCA582BAA5575636117BAD4";

        /// <summary>
        /// Passed to SQLiteWriter when the temporary copy is made, opened and copied back.
        /// </summary>
        private string _vnPath;

        #region Конструктор
        /// <summary>
        /// Only builds the connection list; nothing is opened until StartMove runs the migration.
        /// </summary>
        public Migrator(MSSQParameters sqlParameters, string vnPath)
        {
            _mssqlConnections = MSSQLReader.GetConnections(sqlParameters);
            _vnPath = vnPath;
        }
        #endregion

        #region События
        /// <summary>
        /// Вызывается в процессе выполнения миграции
        /// </summary>
        public EventHandler<MoveDescription> MoveProcess;
        /// <summary>
        /// Вызывается когда миграция закончилась, с признаком успеха
        /// </summary>
        public EventHandler<bool> MoveComplete;
        /// <summary>
        /// Вызывается при ошибке миграции
        /// </summary>
        public EventHandler<Exception> Error;
        #endregion

        /// <summary>
        /// Disposes every candidate connection and ignores ObjectDisposedException, since
        /// TryOpenConnection and ProcessMigration may already have disposed some of them. The null
        /// checks cover an instance on which StartMove was never called.
        /// </summary>
        public void Dispose()
        {

            foreach (SqlConnection sql in _mssqlConnections)
            {
                try
                {
                    sql.Dispose();
                }
                catch (ObjectDisposedException)
                {

                }
            }

            _cancellationByUser?.Dispose();
            _aggregatedCancellation?.Dispose();
            _cancellationOnVnSpotted?.Dispose();
        }

        #region Действия пользователя

        /// <summary>
        /// Requires StartMove to have run first; before that _cancellationByUser is null.
        /// </summary>
        public void Break()
        {
            _cancellationByUser.Cancel();
        }

        /// <summary>
        /// Each call creates fresh cancellation sources and reports the connection step. If the
        /// external process is already running, it reports an error and returns without starting
        /// the watcher or the task. Otherwise the watcher starts first and then the migration task.
        /// The work runs in the background, and the result arrives only through the events.
        /// </summary>
        public void StartMove()
        {
            _cancellationOnVnSpotted = new CancellationTokenSource();
            _cancellationByUser = new CancellationTokenSource();
            _aggregatedCancellation = CancellationTokenSource.CreateLinkedTokenSource(_cancellationByUser.Token, _cancellationOnVnSpotted.Token);

            MoveProcess?.Invoke(this, 
                new MoveDescription { OperationName = TextResourcesHelper.GetString(TextResources.ConnectionProcess) });

            // Checked before the watcher starts, because the watcher would otherwise cancel the
            // run as soon as it begins.
            if (Connector.IsJalsanorRuning())
            {
                OnError(TextResources.JalsaNorRunning);
                return;
            }

            SetVnProcessesWatcher();

            // The token only keeps the task from starting if cancellation happens before the task
            // runs; after that, ProcessMigration and Move check the token themselves.
            Task task = new Task(ProcessMigration, _aggregatedCancellation.Token);
            task.Start();
        }

        /// <summary>
        /// Runs on the background task. It opens an MSSQL connection, checks the VNEvent version,
        /// copies the SQLite file to a temporary name and refuses an already-marked copy. It then
        /// runs Move, copies the temporary file back, and reports success or the cause of
        /// cancellation. Every exit raises MoveComplete, directly or through OnError, except when
        /// HandleCancellation throws.
        /// </summary>
        private void ProcessMigration()
        {

            if (!TryOpenConnection(out SqlConnection mssql))
            {
                Logger.Log("Подключение к БД не удалось. См. предыдущие ошибки");
                OnError(TextResources.BreakMigration);
                return;
            }

            try
            {
                // Checked before any file is touched, so a database that is too old leaves the
                // SQLite file as it was.
                if (!SatisfiesVersionRequirements(mssql))
                {
                    OnError(TextResources.DbIsTooOld, MinJalsaNorVersion);
                    return;
                }

                string tempBaseName = SQLiteWriter.TemporaryBaseName;

                Logger.Log("Создаётся временная БД " + tempBaseName);

                // A false result is reported as a missing ACS database file, and the run stops
                // before any connection to SQLite is made.
                if (!SQLiteWriter.CopyTempDB(_vnPath, tempBaseName))
                {
                    OnError(TextResources.ACSDBFileNotFound);
                    return;
                }

                using (SqliteConnection sqlite = SQLiteWriter.GetConnection(_vnPath, tempBaseName))
                {
                    sqlite.Open();

                    // Guards against migrating the same file twice; the marker is read from the
                    // temporary copy, which mirrors the file at _vnPath.
                    if (SQLiteWriter.HasMigrationFlag(sqlite, MigrationCompleteFlag))
                    {
                        OnError(TextResources.ACSDBAllreadyMigrated);
                        return;
                    }

                    Move(mssql, sqlite, _aggregatedCancellation.Token);

                    sqlite.Close();
                }

                // Runs after the SQLite connection is closed so the temporary file can be copied;
                // RestoreTempDB does nothing when cancellation was requested, so a partial copy
                // never replaces the file.
                RestoreTempDB(tempBaseName, _aggregatedCancellation.Token);


                if (_aggregatedCancellation.IsCancellationRequested)
                {
                    HandleCancellation();
                }
                else
                {
                    MoveComplete?.Invoke(this, true);
                }

                return;
            }
            catch (Exception e) when (e is TaskCanceledException || (e.InnerException is TaskCanceledException))
            {
                HandleCancellation();
                Logger.Log(e);
                return;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                OnError(TextResources.BreakMigration);
                return;
            }
            finally
            {
                // Reached on every path once a connection has opened, including the early returns
                // above.
                mssql.Close();
                mssql.Dispose();
            }
        }

        /// <summary>
        /// Tries the candidates in order and returns the first that opens. Login failure 18456
        /// disposes that candidate and moves on. Any other exception is logged and the loop also
        /// moves on, without disposing that candidate. It returns false with a null out value when
        /// none opens.
        /// </summary>
        private bool TryOpenConnection(out SqlConnection openConnection)
        {
            openConnection = null;

            foreach (SqlConnection connection in _mssqlConnections)
            {
                try
                {
                    connection.Open();
                    openConnection = connection;

                    return true;
                }
                catch (SqlException mssqlException)
                when (mssqlException.Number == 18456) //неудачная попыта аврторизации
                {
                    Logger.Log("Не удалось подключиться к бд. Судя по всему не угадали с шифрованием пароля. Попробуем решить проблему");
                    connection.Dispose();
                    continue;
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }

            return false;
        }

        /// <summary>
        /// The running-process cause is checked first, so if both sources were cancelled the user
        /// sees that message. If neither was cancelled, the NotSupportedException leaves
        /// ProcessMigration without MoveComplete being raised.
        /// </summary>
        private void HandleCancellation()
        {
            if (_cancellationOnVnSpotted.Token.IsCancellationRequested)
            {
                OnError(TextResources.JalsaNorRunning);
            }
            else if (_cancellationByUser.Token.IsCancellationRequested)
            {
                OnError(TextResources.MigrationStoppedByUser);
            }
            else
            {
                throw new NotSupportedException("Вызван CancellationToken неизвестного происхождения, стоит добавить обработчик");
            }
        }

        /// <summary>
        /// Устанавливает задачу следить за запуском ВидеоНЕТа во время миграции
        /// </summary>
        private void SetVnProcessesWatcher()
        {
            // Polls every 5 seconds until the process appears, then cancels
            // _cancellationOnVnSpotted. The loop does not check the user token, so it keeps
            // polling after Break or after a finished migration until the process is seen.
            Task.Run(() =>
            {
                while (Connector.IsJalsanorRuning() == false)
                {
                    Task.Delay(5000).Wait();
                }

                _cancellationOnVnSpotted.Cancel();
            }, _cancellationByUser.Token);
        }

        /// <summary>
        /// Each failure is reported by raising Error first and then MoveComplete with false, in
        /// that order.
        /// </summary>
        private void OnError(TextResources msg, params object[] formattingArgs)
        {
            Exception error = new Exception(TextResourcesHelper.GetString(msg, formattingArgs));
            Error?.Invoke(this, error);
            MoveComplete?.Invoke(this, false);
        }
        #endregion

        /// <summary>
        /// Copies the temporary file over the file at _vnPath unless the run was cancelled. An
        /// IOException, such as a file held open elsewhere, is rethrown with the ACSDBFileBusy text
        /// and the original as inner exception.
        /// </summary>
        private void RestoreTempDB(string tmpFile, CancellationToken cancellationToken)
        {
            try
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                Logger.Log("Копирование временной БД в постоянную");

                MoveProcess?.Invoke(this, new MoveDescription { OperationName = TextResourcesHelper.GetString(TextResources.CopyProcess) });
                SQLiteWriter.RestoreTempDB(_vnPath, tmpFile);
            }
            catch (Exception e) when (e is IOException)
            {
                throw new Exception(TextResourcesHelper.GetString(TextResources.ACSDBFileBusy), e);
            }
        }

        /// <summary>
        /// The order matters. MoveKeys and MoveEmployers fill _keysCache, _employeeCache and the
        /// placeholder ids that MoveEvents needs. GetOrCreateUnknownCar sets the car id that every
        /// event uses. MoveEvents fills _employeeUpdateCache for UpdateEmployers. The marker is
        /// written last, only if nothing was cancelled by then. The token is checked again before
        /// each step, so a cancellation stops the remaining steps.
        /// </summary>
        private void Move(SqlConnection mssql, SqliteConnection sqlite, CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested)
                CreateAcsDbInfo(sqlite);

            if (!cancellationToken.IsCancellationRequested)
                MoveKeys(mssql, sqlite, cancellationToken);

            if (!cancellationToken.IsCancellationRequested)
                MoveEmployers(mssql, sqlite, cancellationToken);

            if (!cancellationToken.IsCancellationRequested)
                GetOrCreateUnknownCar(sqlite, cancellationToken);

            if (!cancellationToken.IsCancellationRequested)
                MoveEvents(mssql, sqlite, cancellationToken);

            if (!cancellationToken.IsCancellationRequested)
                UpdateEmployers(sqlite, cancellationToken);

            if (!cancellationToken.IsCancellationRequested)
                SetMigrationLabel(sqlite);
        }

        #region Перенос ключей
        private int _unknownKey = 0;

        /// <summary>
        /// New [Key] ids continue from the current maximum. For example, with a maximum of 7 and
        /// three source keys, the keys get ids 8, 9 and 10. The placeholder key gets 11, and the
        /// autoincrement value is set to 12.
        /// </summary>
        private void MoveKeys(SqlConnection mssql, SqliteConnection sqlite, CancellationToken cancellationToken)
        {
            Logger.Log("Копирование ключей");

            int indKey = SQLiteWriter.GetMaxKeyValue(sqlite, "Key", "Id");
            int keysCount = KeysCount(mssql);

            MoveDescription md = new MoveDescription
            {
                Count = keysCount,
                Iteration = 0,
                OperationName = TextResourcesHelper.GetString(TextResources.KeyProcess)
            };

            // One timestamp serves for every key row written in this run, including the
            // placeholder.
            long currentTime = DateTime.UtcNow.Ticks;

            Logger.Log($"Всего ключей {keysCount}");

            // With no source keys the reader is never opened, but the placeholder key below is
            // still created.
            if (keysCount > 0)
            {
                MoveProcess?.Invoke(this, md);

                using (SqlDataReader reader = GetAccessKeys(mssql))
                {
                    while (reader.Read())
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // The id is incremented before the insert, so it starts one above the
                        // existing maximum.
                        indKey++;

                        Guid keyId = reader.SafeGetGuid(0);
                        string keyData = reader.SafeGetString(2);
                        // The cache entry is written before the insert. A repeated source [ID]
                        // maps to the later row, while both rows are still inserted.
                        _keysCache[keyId] = indKey;

                        SqliteCommand command = new SqliteCommand(
                            @"INSERT INTO [Key]([Id], [KeyId], [LastUsageInt64], [Hash], [Data], [IsGuest]) 
                      VALUES (@Id, @KeyId, @LastUsageInt64, @Hash, @Data, @IsGuest)",
                            sqlite);

                        command.Parameters.AddWithValue("@Id", indKey);
                        // KeyId and Hash both hold the upper-case source key id; column 1 of the
                        // reader is not read.
                        command.Parameters.AddWithValue("@KeyId", keyId.ToUpper());
                        command.Parameters.AddWithValue("@LastUsageInt64", currentTime);
                        command.Parameters.AddWithValue("@Hash", keyId.ToUpper());
                        command.Parameters.AddWithValue("@Data", keyData);
                        command.Parameters.AddWithValue("@IsGuest", 0); //false

                        command.ExecuteNonQuery();

                        // Progress is reported on every tenth key copied in this run.
                        if (++md.Iteration % 10 == 0)
                        {
                            MoveProcess?.Invoke(this, md);
                        }
                    }
                }
            }

            // The placeholder key is created even when no keys were copied or the loop stopped on
            // cancellation; events whose [KeyID] is not in _keysCache point to it.
            Logger.Log("Создание ключа для битых событий");
            indKey++;
            _unknownKey = indKey;
            Guid keyGuid = Guid.NewGuid();

            string insertQuery = $@"INSERT INTO [Key]([Id], [KeyId], [LastUsageInt64], [Hash], [Data], [IsGuest]) " +
                                 $"VALUES ({indKey}, '{keyGuid.ToUpper()}', {currentTime}, '{keyGuid.ToUpper()}', '', 0)";

            SQLiteWriter.Execute(sqlite, insertQuery);
            // Sets the table's autoincrement counter one past the placeholder, so later inserts
            // that rely on the counter start after the migrated ids.
            SQLiteWriter.UpdateAutoIncrementKey(sqlite, "Key", indKey + 1);
        }
        #endregion

        #region Перенос сотрудников
        private int _unknownEmployee = 0;
        /// <summary>
        /// Inserts the people from [Employers], then the people named only in events, then one
        /// placeholder person. GetOldEmployees runs first and can throw TaskCanceledException. Ids
        /// continue from the maximum: with a maximum of 20, 5 employers and 2 event-only people,
        /// they get 21–25 and 26–27. The placeholder gets 28, and the autoincrement value is set to
        /// 29.
        /// </summary>
        private void MoveEmployers(SqlConnection mssql, SqliteConnection sqlite, CancellationToken cancellationToken)
        {
            var employeesWithoutInfo = GetOldEmployees(mssql, cancellationToken);

            int indKey = SQLiteWriter.GetMaxKeyValue(sqlite, "Person", "Id");
            int employeesCount = EmployersCount(mssql);
            int missingEmployeesCount = employeesWithoutInfo.Count();
            MoveDescription mdEmployee = new MoveDescription
            {
                Count = employeesCount + missingEmployeesCount,
                Iteration = 0,
                OperationName = TextResourcesHelper.GetString(TextResources.EmployeeProcess),
            };

            long currentTime = DateTime.UtcNow.Ticks;

            Logger.Log($"Копирование сотрудников {employeesCount + missingEmployeesCount}");
            MoveProcess?.Invoke(this, mdEmployee);

            using (SqlDataReader dataReader = GetEmployers(mssql))
            {
                // AddEmployee returns true only on cancellation, which ends this loop; the count
                // check skips reading when [Employers] reported no rows.
                while ((employeesCount > 0) && dataReader.Read())
                {
                    if (AddEmployee(sqlite, cancellationToken, Employee.Create(dataReader), currentTime, mdEmployee, ref indKey))
                        break;
                }
            }

            // The return value is ignored here; after cancellation each call returns at once
            // without writing.
            foreach ((Guid id, string surname) in employeesWithoutInfo)
            {
                AddEmployee(sqlite, cancellationToken, Employee.Create(id, surname), currentTime, mdEmployee, ref indKey);
            }

            // Placeholder person for events whose [SubSubjectID] has no row in _employeeCache; all
            // text fields are empty and the group and position ids are EmptyGuid.
            Logger.Log("Создание сотрудника для битых событий");
            indKey++;
            _unknownEmployee = indKey;
            string emptyEmployeeHash = GuidHelper.ToUpper(Guid.NewGuid());

            string insertQuery =
                $"INSERT INTO [Person] ([Id], [LastUsageInt64], [PersonId], [Hash], [Name], [Surname], [Patronymic], [Number], [WorkPhone], [PersonalPhone], [EMail], [Comment], [Group], [GroupId], [Position], [PositionId]) VALUES " +
                $"({indKey}, {currentTime}, '{emptyEmployeeHash}', '{emptyEmployeeHash}', '', " +
                $"'', '', '', '', " +
                $"'', '', '', '', '{EmptyGuid}', '', '{EmptyGuid}')";

            SQLiteWriter.Execute(sqlite, insertQuery);
            SQLiteWriter.UpdateAutoIncrementKey(sqlite, "Person", indKey + 1);
        }

        /// <summary>
        /// Returns true, before writing anything, only when cancellation is requested. Otherwise it
        /// takes the next id through the ref counter shared with MoveEmployers, caches it and
        /// inserts the row. Every tenth person inserted raises a progress report.
        /// </summary>
        private bool AddEmployee(SqliteConnection sqlite, CancellationToken cancellationToken,
            Employee employee,
            long currentTime, MoveDescription mdEmployee, ref int indKey)
        {
            if (cancellationToken.IsCancellationRequested) return true;

            indKey++;

            // Keyed by employee.Hash. For employees read from [Employers], this is the [ID] column,
            // which events name in [SubSubjectID].
            _employeeCache[employee.Hash] = indKey;
            
            SqliteCommand commandEmployee = new SqliteCommand(
                @"INSERT INTO [Person] ([Id], [LastUsageInt64], [PersonId], [Hash], [Name], [Surname], [Patronymic], [Number], [WorkPhone], [PersonalPhone], [EMail], [Comment], [Group], [GroupId], [Position], [PositionId], [Photo]) VALUES (@Id, @LastUsageInt64, @PersonId, @Hash, @Name, @Surname, @Patronymic, @Number, @WorkPhone, @PersonalPhone, @EMail, @Comment, @Group, @GroupId, @Position, @PositionId, @Photo)",
                sqlite);

            commandEmployee.Parameters.AddWithValue("@Id", indKey);
            commandEmployee.Parameters.AddWithValue("@LastUsageInt64", currentTime);
            commandEmployee.Parameters.AddWithValue("@PersonId", employee.Id.ToUpper());
            commandEmployee.Parameters.AddWithValue("@Hash", employee.Hash.ToUpper());
            commandEmployee.Parameters.AddWithValue("@Name", employee.Name);
            commandEmployee.Parameters.AddWithValue("@Surname", employee.Surname);
            commandEmployee.Parameters.AddWithValue("@Patronymic", employee.Patronymic);
            // Number, EMail and Comment have no source and are left empty.
            commandEmployee.Parameters.AddWithValue("@Number", string.Empty);
            commandEmployee.Parameters.AddWithValue("@WorkPhone", employee.WorkPhoneNumber);
            commandEmployee.Parameters.AddWithValue("@PersonalPhone", employee.PersonalPhoneNumber);
            commandEmployee.Parameters.AddWithValue("@EMail", string.Empty);
            commandEmployee.Parameters.AddWithValue("@Comment", string.Empty);
            commandEmployee.Parameters.AddWithValue("@Group", employee.Division);
            // The group and position ids start as EmptyGuid; UpdateEmployers later sets them from
            // the ids seen in events.
            commandEmployee.Parameters.AddWithValue("@GroupId", EmptyGuid);
            commandEmployee.Parameters.AddWithValue("@Position", employee.Position);
            commandEmployee.Parameters.AddWithValue("@PositionId", EmptyGuid);
            commandEmployee.Parameters.AddWithValue("@Photo", employee.Photo);

            commandEmployee.ExecuteNonQuery();


            if (++mdEmployee.Iteration % 10 == 0)
            {
                MoveProcess?.Invoke(this, mdEmployee);
            }

            return false;
        }

        /// <summary>
        /// One person row to insert. Hash is the value that events use in [SubSubjectID] and the
        /// key of _employeeCache; Id goes to [PersonId].
        /// </summary>
        private struct Employee
        {
            /// <summary>
            /// Shared empty photo for people without one, so the [Photo] parameter is never null.
            /// </summary>
            private static readonly byte[] _emptyArray = new byte[0];

            public Guid Hash { get; set; }
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Surname { get; set; }
            public string Patronymic { get; set; }
            public string Position { get; set; }
            public string PersonalPhoneNumber { get; set; }
            public string WorkPhoneNumber { get; set; }
            public string Division { get; set; }
            public byte[] Photo { get; set; }
            /// <summary>
            /// For a person known only from events, both Hash and Id are the event's [SubSubjectID]
            /// and Surname is its name; the other text fields are empty.
            /// </summary>
            public static Employee Create(Guid id, string surname)
            {
                return new Employee
                {
                    Id = id,
                    Hash = id,
                    Surname = surname,
                    Name = string.Empty,
                    Position = string.Empty,
                    Division = string.Empty,
                    Patronymic = string.Empty,
                    WorkPhoneNumber = string.Empty,
                    PersonalPhoneNumber = string.Empty,
                    Photo = _emptyArray,
                };
            }

            /// <summary>
            /// The column order must match the SELECT in GetEmployers: [ID] becomes Hash and
            /// [EmployeeID] becomes Id. A NULL or non-binary [Photo] becomes the empty array.
            /// </summary>
            public static Employee Create(SqlDataReader reader)
            {
                return new Employee
                {
                    Hash = reader.SafeGetGuid(0),
                    Id = reader.SafeGetGuid(1),
                    Name = reader.SafeGetString(2),
                    Surname = reader.SafeGetString(3),
                    Patronymic = reader.SafeGetString(4),
                    Position = reader.SafeGetString(5),
                    WorkPhoneNumber = reader.SafeGetString(6),
                    PersonalPhoneNumber = reader.SafeGetString(7),
                    Division = reader.SafeGetString(8),
                    Photo = (reader[9] as byte[]) ?? _emptyArray,
                };
            }
        }
        #endregion

        #region Перенос машин
        private int _unknownCar = 0;
        /// <summary>
        /// Reuses an existing placeholder car when SQLiteWriter.GetEmptyCar finds one; a result of
        /// 0 is taken as none. Otherwise it inserts a car with empty fields and takes the largest
        /// [Car].[Id] as its id. Every migrated event gets this car id.
        /// </summary>
        private void GetOrCreateUnknownCar(SqliteConnection sqlite, CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested)
            {


                Logger.Log("Поиск машины по-умолчанию");
                _unknownCar = SQLiteWriter.GetEmptyCar(sqlite);

                if (_unknownCar == 0)
                {
                    Logger.Log("Машина не найдена, создаём");

                    long currentTime = DateTime.UtcNow.Ticks;

                    string insertQuery = "INSERT INTO [Car] ([CarId], [LastUsageInt64], [Hash], [Number], [Model], [Color], [Comments]) " +
                                         $"VALUES ('{EmptyGuid}', {currentTime}, '{EmptyGuid}', '', '', '', '')";

                    SQLiteWriter.Execute(sqlite, insertQuery);
                    _unknownCar = SQLiteWriter.GetMaxKeyValue(sqlite, "Car", "Id");
                }
            }
        }
        #endregion

        #region Перенос событий

        /// <summary>
        /// Inserts one localized text with the command passed in, which carries the caller's
        /// connection and transaction. A failed insert is rethrown with the parameter values in the
        /// message to help trace the row.
        /// </summary>
        private void ExecAddToMessageText(SqliteCommand command, Guid id, string locale, string text, long timestamp)
        {
            command.CommandText =
                @"INSERT INTO [MessageText] ([Id], [Culture], [Text], [LastUsageInt64])
                  VALUES (@textId, @culture, @text, @time)";
            try
            {
                command.Parameters.AddWithValue("@textId", id.ToUpper());
                command.Parameters.AddWithValue("@culture", locale);
                command.Parameters.AddWithValue("@text", text);
                command.Parameters.AddWithValue("@time", timestamp);
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Parameters were:       \n" +
                    $"   @testId:  '{id}'    \n" +
                    $"   @culture: '{locale}'\n" +
                    $"   @text:    '{text}'  \n" +
                    $"   @time:    '{timestamp}'",
                    e);
            }
        }

        /// <summary>
        /// Message type ids of the events to migrate. GetEventsList turns them into the IN list of
        /// the event queries, and the entries at GrantedPassageAccessIndex and
        /// DeniedPassageAccessIndex mark breathalyzer events.
        /// </summary>
        private static readonly Guid[] _acsEvents = new[]
        {
            new Guid("84412FA4-8FCD-4314-B0DB-54EB92CD38B6"),
            new Guid("2F0B409B-82BC-47E1-8F13-B3AD636930FD"),
            new Guid("408F9D10-9D45-4031-809E-BFBC471E0437"),
            new Guid("DBB8860B-0DF8-4DD1-8CBE-0AD949CFDB57"),
            new Guid("58DDD2F2-A5C1-4C03-ACCA-3D343A6987EE"),
            new Guid("7ADC2C35-A95B-46CE-B0DC-2119F7738956"),
            new Guid("F54A8107-91B9-4B10-BE74-57E4778F04A3"),
            new Guid("E5D0F767-02D4-455C-A5B9-4BAD112C861A"),
            new Guid("BC203822-3DA5-4675-87BC-02509B51FFC6"),
            new Guid("AE9679BF-E383-42E8-BFC7-040BC28893F7"),
            new Guid("93E3F4AA-11BE-49CB-84F2-288C4FFEB146"),
            new Guid("DCAA71E6-52D1-4B12-8C9D-4F7A7AD9219C"),
            new Guid("E707B000-9014-4C32-8C1D-51757C2B632E"),
            new Guid("AA6FBDBC-5842-44F9-8FE4-8AF72006E24B"),
            new Guid("6E456ED3-BDEE-43F6-92A0-B35B6A4D916D"),
            new Guid("EB73CE88-98BF-47FB-8243-E4B0EAE96152"),
            new Guid("8E2763DA-78CE-4927-9881-C27DAAB2101F"),
            new Guid("B441720A-3F69-4903-87DC-C70174A27633"),
            new Guid("3F3000CD-5F9B-44BF-B085-CA678CD2DE9B"),
            new Guid("15736B77-1DB6-4BA2-A26C-D6908596D243"),
        };

        /// <summary>
        /// Lowest VNEvent DBVersion accepted by SatisfiesVersionRequirements.
        /// </summary>
        private const int MinVNEventVersion = 392;
        /// <summary>
        /// Only shown to the user in the DbIsTooOld message.
        /// </summary>
        private const string MinJalsaNorVersion = "SP7 9.1.5.27043";
        private const int GrantedPassageAccessIndex = 12;
        private const int DeniedPassageAccessIndex = 13;

        /// <summary>
        /// Streams every event whose type is in _acsEvents into [Event]. The message texts of the
        /// event are copied first, breathalyzer values are parsed, and the key and person GUIDs are
        /// resolved to SQLite ids. Inserts are committed in batches of 2000. For 4500 events,
        /// commits happen after events 2000 and 4000, and the last 500 are committed after the
        /// loop. Progress is reported only at those batch commits.
        /// </summary>
        private void MoveEvents(SqlConnection mssql, SqliteConnection sqlite, CancellationToken cancellationToken)
        {
            Logger.Log("Копирование событий");
            long currentTime = DateTime.UtcNow.Ticks;

            int eventsCount = EventsCount(mssql);

            MoveDescription md = new MoveDescription
            {
                Count = eventsCount,
                Iteration = 0,
                OperationName = TextResourcesHelper.GetString(TextResources.EventsProcess)
            };

            MoveProcess?.Invoke(this, md);
            Logger.Log($"Всего событий {eventsCount}");
            using (SqlDataReader dataReader = GetEvents(mssql))
            {
                MoveProcess?.Invoke(this, md);

                // The text and event inserts share this transaction, so each batch commits texts
                // and events together.
                SqliteTransaction fragmentTransaction = sqlite.BeginTransaction();

                int eventNumber = 1;
                Guid grantedAccessId = _acsEvents[GrantedPassageAccessIndex];
                Guid deniedAccessId = _acsEvents[DeniedPassageAccessIndex];
                // Every event gets Guid.Empty, in upper case, as its message subtype.
                string emptyGuid = Guid.Empty.ToString();
                while (dataReader.Read())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // The stored time is taken as local time and converted to UTC ticks when
                    // inserted.
                    DateTime ts = DateTime.SpecifyKind(dataReader.GetDateTime(0), DateTimeKind.Local);
                    Guid subjectId = dataReader.SafeGetGuid(1);
                    Guid subjectType = dataReader.SafeGetGuid(2);
                    string subjName = dataReader.SafeGetString(3);
                    Guid messageId = dataReader.SafeGetGuid(4);
                    Guid messageCategoryGuid = dataReader.SafeGetGuid(5);
                    Guid messageText = dataReader.SafeGetGuid(6);
                    Guid employeeGuid = dataReader.SafeGetGuid(7);
                    // Columns 8 and 10 are read but not used.
                    dataReader.SafeGetGuid(8);
                    Guid userGuid = dataReader.SafeGetGuid(9);
                    dataReader.SafeGetString(10);
                    Guid userDivision = dataReader.SafeGetGuid(11);
                    Guid keyGuid = dataReader.SafeGetGuid(12);
                    Guid employeePosition = dataReader.SafeGetGuid(13);
                    // Only events that carry a division or position feed UpdateEmployers; the pair
                    // is kept even when one of the two is empty.
                    if ((userDivision != Guid.Empty) || (employeePosition != Guid.Empty))
                    {
                        _employeeUpdateCache[employeeGuid] = (userDivision, employeePosition);
                    }

                    // Only the granted and denied breathalyzer passage types carry a value to
                    // parse.
                    bool isAlcotest = (messageId == grantedAccessId) || (messageId == deniedAccessId);
                    bool promilleParsed = false;
                    double promille = double.NaN;

                    // Each message text id is copied into [MessageText] once per run, on the first
                    // event that uses it. The breathalyzer value is parsed on that first event and
                    // kept for later events sharing the text id.
                    if (!_messagesCache.Contains(messageText))
                    {
                        _messagesCache.Add(messageText);

                        var messages = GetMessages(mssql, messageText);

                        foreach ((string locale, string text) in messages)
                        {
                            // Only the "en" text is parsed, so an event whose text has no "en"
                            // locale gets no breathalyzer value.
                            if (isAlcotest && (locale == "en"))
                            {
                                promilleParsed = TryParseAlcotestersValue(text, out promille);
                            }

                            SqliteCommand insertTextCommand = new SqliteCommand
                            {
                                Connection = sqlite,
                                Transaction = fragmentTransaction
                            };

                            ExecAddToMessageText(insertTextCommand, messageText, locale, text, currentTime);
                        }
                    }

                    // A value parsed on the first event is cached for later events with the same
                    // text id. If parsing failed on the first event, later lookups miss and those
                    // events get no value either.
                    if (promilleParsed)
                        _promilleCache[messageText] = promille;
                    else if (isAlcotest)
                        promilleParsed = _promilleCache.TryGetValue(messageText, out promille);

                    // Unknown or missing keys fall back to the placeholder key created in
                    // MoveKeys.
                    int keyTableId = _unknownKey;
                    if (_keysCache.ContainsKey(keyGuid))
                    {
                        keyTableId = _keysCache[keyGuid];
                    }

                    // Unknown people fall back to the placeholder person created in MoveEmployers.
                    int employeeTableId = _unknownEmployee;
                    if (_employeeCache.ContainsKey(employeeGuid))
                    {
                        employeeTableId = _employeeCache[employeeGuid];
                    }

                    // The [BreathalyzerFactor] column and parameter are added to the insert only
                    // when a value was parsed; otherwise the column gets whatever value the table
                    // gives a column left out of an insert.
                    string promilleColumn = string.Empty;
                    string promilleParameter = string.Empty;
                    string promilleParameterName = string.Empty;
                    if (promilleParsed)
                    {
                        promilleColumn = ", [BreathalyzerFactor]";
                        promilleParameter = ", @BreathalyzerFactor";
                        promilleParameterName = "@BreathalyzerFactor";
                    }

                    SqliteCommand insertCommand = new SqliteCommand(
                        @"INSERT INTO [Event] (
                                        [EventTimeInt64], [SubjectId], [SubjectTypeId], [SubjectName], 
                                        [MessageTypeId], [MessageSubtypeId], [MessageCategoryId], [MessageTextId],
                                        [PersonId], [KeyId], [CarId], [UserId], 
                                        [AcsDbInfoId]" + promilleColumn +
                                        @") 
                                            VALUES ( 
                                        @EventTimeInt64, @SubjectId, @SubjectTypeId, @SubjectName, 
                                        @MessageTypeId, @MessageSubtypeId, @MessageCategoryId, @MessageTextId,
                                        @PersonId, @KeyId, @CarId, @UserId,
                                        @AcsDbInfoId" + promilleParameter + ")",
                        sqlite);

                    insertCommand.Parameters.AddWithValue("@EventTimeInt64", ts.ToUniversalTime().Ticks);
                    insertCommand.Parameters.AddWithValue("@SubjectId", subjectId.ToUpper());
                    insertCommand.Parameters.AddWithValue("@SubjectTypeId", subjectType.ToUpper());
                    insertCommand.Parameters.AddWithValue("@SubjectName", subjName);
                    insertCommand.Parameters.AddWithValue("@MessageTypeId", messageId.ToUpper());
                    insertCommand.Parameters.AddWithValue("@MessageSubtypeId", emptyGuid.ToUpper());
                    insertCommand.Parameters.AddWithValue("@MessageCategoryId", messageCategoryGuid.ToUpper());
                    insertCommand.Parameters.AddWithValue("@MessageTextId", messageText.ToUpper());
                    insertCommand.Parameters.AddWithValue("@PersonId", employeeTableId);
                    insertCommand.Parameters.AddWithValue("@KeyId", keyTableId);
                    insertCommand.Parameters.AddWithValue("@CarId", _unknownCar);
                    insertCommand.Parameters.AddWithValue("@UserId", userGuid.ToUpper());
                    insertCommand.Parameters.AddWithValue("@AcsDbInfoId", _acsDBInfoId);
                    if (promilleParsed)
                    {
                        insertCommand.Parameters.AddWithValue(promilleParameterName, promille);
                    }
                    insertCommand.Transaction = fragmentTransaction;
                    insertCommand.ExecuteNonQuery();

                    // eventNumber counts events from 1, so the check is true on events 2000, 4000
                    // and so on.
                    if (eventNumber % 2000 == 0)
                    {
                        md.Iteration = eventNumber;
                        MoveProcess?.Invoke(this, md);
                        fragmentTransaction.Commit();
                        fragmentTransaction.Dispose();
                        fragmentTransaction = sqlite.BeginTransaction();
                    }
                    eventNumber++;
                }
                // Commits the remainder, including the partial batch left when the loop stops on
                // cancellation.
                fragmentTransaction?.Commit();
                fragmentTransaction?.Dispose();
            }
        }

        /// <summary>
        /// Reads the number between the first '(' and the first ')' in invariant culture. For
        /// "Alcohol (0.35)", '(' is at index 8 and ')' at 13, so the length is 4 and "0.35" parses
        /// to 0.35. It returns false for blank text, a missing bracket, an empty gap, or a ')'
        /// before the '('.
        /// </summary>
        private bool TryParseAlcotestersValue(string msg, out double promille)
        {
            promille = double.NaN;
            if (string.IsNullOrWhiteSpace(msg)) return false;

            int openingBracketIndex = msg.IndexOf('(');
            int closingBracketIndex = msg.IndexOf(')');

            int numberLength = closingBracketIndex - openingBracketIndex - 1;
            if ((openingBracketIndex == -1)
                || (closingBracketIndex == -1)
                || (numberLength < 1))
            {
                return false;
            }

            return double.TryParse(msg.Substring(openingBracketIndex + 1, numberLength), NumberStyles.Any, CultureInfo.InvariantCulture, out promille);
        }

        /// <summary>
        /// Inserts the single [AcsDbInfo] row. The exception for zero affected rows is handled by
        /// ProcessMigration's general catch.
        /// </summary>
        private void CreateAcsDbInfo(SqliteConnection sqlite)
        {
            Logger.Log("Создание записи в таблицу с информацией о БД");

            SqliteCommand createAcsDbInfo = new SqliteCommand
                (@"INSERT INTO [AcsDbInfo]
                    ([AcsDbId], [AcsDbName], [LastUsageInt64], [Hash]) VALUES
                    (@AcsDbId,  @AcsDbName,  @LastUsageInt64, @Hash)", sqlite);

            createAcsDbInfo.Parameters.AddWithValue("@AcsDbId", _acsDbId);
            createAcsDbInfo.Parameters.AddWithValue("@AcsDbName", _acsDbName);
            createAcsDbInfo.Parameters.AddWithValue("@LastUsageInt64", DateTime.UtcNow.Ticks);
            createAcsDbInfo.Parameters.AddWithValue("@Hash", _acsDBHash.ToUpper());

            if (createAcsDbInfo.ExecuteNonQuery() <= 0)
                throw new Exception("Не удалось записать данные о БД");
        }
        #endregion

        /// <summary>
        /// Creates [MigrationData] if it is absent and stores MigrationCompleteFlag as its [Id].
        /// Because [Id] is the primary key, a second insert on the same file would fail. The
        /// HasMigrationFlag check in ProcessMigration stops a marked file before this point.
        /// </summary>
        private void SetMigrationLabel(SqliteConnection sqlite)
        {
            Logger.Log("Создание таблицы миграций, если её нет");
            string migrationTable = @"CREATE TABLE IF NOT EXISTS [MigrationData]([Id] TEXT NOT NULL PRIMARY KEY, [AddtionalData] TEXT )";
            SQLiteWriter.Execute(sqlite, migrationTable);
            Logger.Log("Записывание миграционных данных");
            string insertMigrationId = $"INSERT INTO [MigrationData] ([Id]) VALUES ('{MigrationCompleteFlag}')";

            SQLiteWriter.Execute(sqlite, insertMigrationId);
        }

        /// <summary>
        /// Sets [GroupId] and [PositionId] of each person named in _employeeUpdateCache. A pair
        /// with one empty half writes Guid.Empty for that half. Entries with no Person row are
        /// skipped but still counted for progress. Each UPDATE runs outside any transaction, and
        /// the method returns at once on cancellation.
        /// </summary>
        private void UpdateEmployers(SqliteConnection sqlite, CancellationToken cancellationToken)
        {
            MoveDescription md = new MoveDescription
            {
                Count = _employeeUpdateCache.Count,
                Iteration = 0,
                OperationName = TextResourcesHelper.GetString(TextResources.EmployeeUpdateProcess)
            };

            int updateEmp = 1;

            Logger.Log($"Обновление должностей и подразделений. Всего {_employeeUpdateCache.Count}");

            if (_employeeUpdateCache.Count > 0)
            {
                MoveProcess?.Invoke(this, md);

                foreach (KeyValuePair<Guid, (Guid division, Guid position)> employeeUpdate in _employeeUpdateCache)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    Guid employeeHash = employeeUpdate.Key;
                    Guid divisionId = employeeUpdate.Value.division;
                    Guid positionId = employeeUpdate.Value.position;

                    if (_employeeCache.TryGetValue(employeeHash, out int employeeId))
                    {
                        string query = $"UPDATE [Person] SET [GroupId] = '{divisionId.ToUpper()}', [PositionId] = '{positionId.ToUpper()}' WHERE [id] = {employeeId}";

                        SQLiteWriter.Execute(sqlite, query);
                    }

                    if (updateEmp % 10 == 0)
                    {
                        md.Iteration = updateEmp;
                        MoveProcess?.Invoke(this, md);
                    }

                    updateEmp++;
                }
            }
        }

        #region Скрипты

        /// <summary>
        /// Получить список событий, что необходимо переносить в ACS
        /// </summary>
        private static string GetEventsList()
        {
            string eventMask = string.Concat(_acsEvents.Select(x => "'" + x.ToUpper() + "', "));
            return eventMask.Substring(0, eventMask.Length - 2);
        }

        /// <summary>
        /// win-win:
        /// Возвращает список событий, которые нужно перенести
        /// </summary>
        public static SqlDataReader GetEvents(SqlConnection connection)
        {
            // The column order of this SELECT must match the indices MoveEvents reads. The caller
            // owns and disposes the returned reader.
            string eventsList = GetEventsList();

            SqlCommand getEventsCommand = new SqlCommand(
                $"SELECT [DateTime], [SubjectID], [SubjectTypeID], [SubjectName], [MessageTypeID], [MessageCategoryID], [MessageTextID], [SubSubjectID], [SubSubjectTypeID], [UserID], [UserName], [DivisionID], [KeyID], [PositionID]" +
                    $" FROM [VNEvent].[dbo].[Event] WHERE [MessageTypeID] IN (" + eventsList + ")", connection);

            return getEventsCommand.ExecuteReader();
        }

        /// <summary>
        /// Возвращает кол-во событий, которые нужно перенести
        /// </summary>
        public static int EventsCount(SqlConnection connection)
        {
            string eventsList = GetEventsList();

            SqlCommand eventsCount = new SqlCommand(
                $"SELECT COUNT([ID]) FROM [VNEvent].[dbo].[Event] WHERE [MessageTypeID] IN (" + eventsList + ")", connection);

            using (SqlDataReader reader = eventsCount.ExecuteReader())
            {
                if (reader.Read())
                    return reader.GetInt32(0);
            }

            return 0;
        }

        /// <summary>
        /// win-win:
        /// Получить список локализаций для определённого сообщения
        /// </summary>
        public static List<(string locale, string text)> GetMessages(SqlConnection connection, Guid id)
        {
            SqlCommand messagesCommand = new SqlCommand(
                $"SELECT [Text], [Locale] FROM [VNEvent].[dbo].[MessageText] WHERE [ID] = '{id.ToUpper()}'", connection);

            List<(string locale, string text)> result = new List<(string locale, string text)>();

            using (SqlDataReader reader = messagesCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add((reader.GetString(1), reader.GetString(0)));
                }
            }

            return result;
        }

        /// <summary>
        /// win-win:
        /// Получить список ключей идентификатор - код
        /// </summary>
        public static SqlDataReader GetAccessKeys(SqlConnection connection)
        {
            SqlCommand keys = new SqlCommand(
                @"SELECT [ID], [EmployeeHashID], [Code] FROM [VNEvent].[dbo].[AccessKeys]", connection);

            return keys.ExecuteReader();
        }

        /// <summary>
        /// win-win:
        /// Возвращает количество ключей
        /// </summary>
        public static int KeysCount(SqlConnection connection)
        {
            SqlCommand count = new SqlCommand
                ("SELECT COUNT([ID]) FROM [VNEvent].[dbo].[AccessKeys]", connection);

            using (SqlDataReader reader = count.ExecuteReader())
            {
                if (reader.Read())
                    return reader.GetInt32(0);
            }

            return 0;
        }

        /// <summary>
        /// win-win:
        /// Возвращает список сотрудников
        /// </summary>
        public static SqlDataReader GetEmployers(SqlConnection connection)
        {
            SqlCommand employers = new SqlCommand(
                @"SELECT [ID], [EmployeeID], [Name], [Surname], [Patronymic], [Position], [WorkPhone], [PersonalPhone], [Division], [Photo] FROM [VNEvent].[dbo].[Employers]", connection);

            return employers.ExecuteReader();
        }

        #region Сотрудники, что фигурируют в истории, но не имеют собственной
        /// <summary>
        /// Finds the people named in [SubSubjectID] of migrated events who have no [Employers] row.
        /// MAX([SubSubjectName]) picks one name per id, and the timeout is 300 seconds. A timer
        /// checks the token every 5 seconds and cancels the command when it is set. If cancellation
        /// is seen after the reader opens, TaskCanceledException is thrown, which ProcessMigration
        /// treats as a cancellation.
        /// </summary>
        public IReadOnlyList<(Guid id, string surname)> GetOldEmployees(SqlConnection connection, CancellationToken cancellationToken)
        {

            MoveProcess?.Invoke(this, new MoveDescription { OperationName = TextResourcesHelper.GetString(TextResources.EmployeeCountProcess) });

            Logger.Log("Вычисляем сотрудников старого образца");
            SqlCommand cmdEmployeesWithoutInfo = new SqlCommand(
                 "SELECT [SubSubjectID], MAX([SubSubjectName])\r\n" +
                "FROM [VNEvent].[dbo].[Event]\r\n" +
                "WHERE [SubSubjectID] is not null\r\n" +
                "AND ([SubSubjectID] NOT IN (SELECT [ID] FROM [VNEvent].[dbo].[Employers]))\r\n" +
                "AND [MessageTypeID] IN (" + GetEventsList() + @")
                GROUP BY [SubSubjectID]", connection)
            { CommandTimeout = 300 };

            // 5000 is only the initial capacity; the list grows as needed.
            List<(Guid, string)> employeesWithoutInfo = new List<(Guid, string)>(5000);
            // The timer lives only for the using block, so the callbacks stop once the rows are
            // read.
            using (Timer cancelCommandTimer = new Timer(cancelCommand, (cmdEmployeesWithoutInfo, cancellationToken), 5000, 5000))
            using (SqlDataReader reader = cmdEmployeesWithoutInfo.ExecuteReader())
            {
                if (cancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException("Запрос сотрудников старого образца успешно абортирован. Прерываем дальнейшее исполнение");

                while (reader.Read())
                {
                    employeesWithoutInfo.Add((reader.SafeGetGuid(0), reader.SafeGetString(1)));
                }
            }

            // Runs on a timer thread; it receives the command and token as one boxed tuple because
            // the timer callback takes a single object.
            void cancelCommand(object arg)
            {
                var (cmd, cToken) = ((SqlCommand, CancellationToken))arg;
                if (cToken.IsCancellationRequested)
                {
                    Logger.Log("Абортируем команду вычисления сотрудников так как запущена остановка миграции");
                    cmd.Cancel();
                }
            }

            return employeesWithoutInfo;
        }
        #endregion

        /// <summary>
        /// win-win:
        /// Возвращает количество сотрудников
        /// </summary>
        public static int EmployersCount(SqlConnection connection)
        {
            SqlCommand count = new SqlCommand
                ("SELECT COUNT([ID]) FROM [VNEvent].[dbo].[Employers]", connection);

            using (SqlDataReader reader = count.ExecuteReader())
            {
                if (reader.Read())
                    return reader.GetInt32(0);
            }

            return 0;
        }

        /// <summary>
        /// Compares the highest DBVersion with MinVNEventVersion and throws if the query yields no
        /// row.
        /// </summary>
        public static bool SatisfiesVersionRequirements(SqlConnection connection)
        {
            SqlCommand version = new SqlCommand
                ("SELECT MAX(Version) FROM VNEvent.dbo.DBVersion", connection);

            using (SqlDataReader reader = version.ExecuteReader())
            {
                if (reader.Read())
                    return reader.GetInt32(0) >= MinVNEventVersion;
                throw new Exception("Нет данных о версии бд VNEvent");
            }
        }
        #endregion
    }
}
