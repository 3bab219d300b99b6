-- Schema of ACSEventsTemplate.dbs, the empty ACS events file that the migrator copies when the
-- product has none yet: sqlite3 ACSEventsTemplate.dbs < ACSEventsTemplate.sql
CREATE TABLE [AcsDbInfo] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [AcsDbId] BLOB, [AcsDbName] TEXT, [LastUsageInt64] INTEGER, [Hash] TEXT);
CREATE TABLE [Key] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [KeyId] TEXT, [LastUsageInt64] INTEGER, [Hash] TEXT, [Data] TEXT, [IsGuest] INTEGER);
CREATE TABLE [Person] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [LastUsageInt64] INTEGER, [PersonId] TEXT, [Hash] TEXT, [Name] TEXT, [Surname] TEXT, [Patronymic] TEXT, [Number] TEXT, [WorkPhone] TEXT, [PersonalPhone] TEXT, [EMail] TEXT, [Comment] TEXT, [Group] TEXT, [GroupId] TEXT, [Position] TEXT, [PositionId] TEXT, [Photo] BLOB);
CREATE TABLE [Car] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [CarId] TEXT, [LastUsageInt64] INTEGER, [Hash] TEXT, [Number] TEXT, [Model] TEXT, [Color] TEXT, [Comments] TEXT);
CREATE TABLE [MessageText] ([Id] TEXT NOT NULL, [Culture] TEXT NOT NULL, [Text] TEXT, [LastUsageInt64] INTEGER, PRIMARY KEY ([Id], [Culture]));
CREATE TABLE [Event] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [EventTimeInt64] INTEGER, [SubjectId] TEXT, [SubjectTypeId] TEXT, [SubjectName] TEXT, [MessageTypeId] TEXT, [MessageSubtypeId] TEXT, [MessageCategoryId] TEXT, [MessageTextId] TEXT, [PersonId] INTEGER REFERENCES [Person]([Id]), [KeyId] INTEGER REFERENCES [Key]([Id]), [CarId] INTEGER REFERENCES [Car]([Id]), [UserId] TEXT, [AcsDbInfoId] INTEGER REFERENCES [AcsDbInfo]([Id]), [BreathalyzerFactor] REAL);
