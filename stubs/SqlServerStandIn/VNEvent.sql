-- The VNEvent tables the migrator reads, for the SQL Server stand-in's SQLite file:
--   sqlite3 VNEvent.db < VNEvent.sql
-- GUIDs are stored as upper-case text, dates as 'yyyy-MM-dd HH:mm:ss.fff'.
CREATE TABLE DBVersion (Version int NOT NULL);
CREATE TABLE AccessKeys (ID uniqueidentifier PRIMARY KEY, EmployeeHashID uniqueidentifier, Code nvarchar);
CREATE TABLE Employers (ID uniqueidentifier PRIMARY KEY, EmployeeID uniqueidentifier, Name nvarchar, Surname nvarchar,
    Patronymic nvarchar, Position nvarchar, WorkPhone nvarchar, PersonalPhone nvarchar, Division nvarchar, Photo varbinary);
CREATE TABLE MessageText (ID uniqueidentifier, Text nvarchar, Locale nvarchar);
CREATE TABLE Event (ID integer PRIMARY KEY AUTOINCREMENT, DateTime datetime, SubjectID uniqueidentifier, SubjectTypeID uniqueidentifier,
    SubjectName nvarchar, MessageTypeID uniqueidentifier, MessageCategoryID uniqueidentifier, MessageTextID uniqueidentifier,
    SubSubjectID uniqueidentifier, SubSubjectTypeID uniqueidentifier, SubSubjectName nvarchar, UserID uniqueidentifier,
    UserName nvarchar, DivisionID uniqueidentifier, KeyID uniqueidentifier, PositionID uniqueidentifier);
