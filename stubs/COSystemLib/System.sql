-- Stand-in for the base platform's own tables, which come with COSystemLib and cannot be had here:
-- only the ones and the columns that ActivityManagementLib joins (SQL Server T-SQL).

create table System_Department
(
    DepartmentID bigint identity(1,1) primary key,
    DepartmentName nvarchar(100),
    AncestorName nvarchar(500)
)

create table System_Users
(
    UserID bigint identity(1,1) primary key,
    UserName nvarchar(50)
)

create table System_File
(
    ID bigint identity(1,1) primary key,
    FileID bigint,
    CreateUserID bigint
)
