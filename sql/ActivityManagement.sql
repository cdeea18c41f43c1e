-- The activity-management module's tables and its batch-arrangement procedure (SQL Server T-SQL).
-- The base platform's tables that these join (System_Department, System_Users, System_File) come first.

create table Activity_Plan
(
    ID bigint identity(1,1) primary key,
    Month nvarchar(20),
    DateBegin datetime,
    DateEnd datetime,
    Theme nvarchar(200),
    Kind nvarchar(50),
    Form nvarchar(50),
    Type nvarchar(50)
)

create table Activity_PlanArrangement
(
    ID bigint identity(1,1) primary key,
    PlanID bigint,
    DepartmentID bigint,
    RemindDay int,
    IsChecked tinyint default 0,
    CheckUserID bigint,
    CheckDate datetime,
    Remark nvarchar(2000),
    CreateUserID bigint
)

create table Activity_ActivityProgram
(
    ID bigint identity(1,1) primary key,
    PlanArrangementID bigint,
    LeaderGroupHeader bigint,
    WriteUserID bigint,
    IsChecked tinyint default 0,
    CheckUserID bigint,
    CheckDate datetime,
    FileID bigint,
    CreateUserID bigint
)

create table Activity_ActivitySummary
(
    ID bigint identity(1,1) primary key,
    PlanArrangementID bigint,
    WriteUserID bigint,
    IsChecked tinyint default 0,
    CheckUserID bigint,
    CheckDate datetime,
    FileID bigint,
    CreateUserID bigint
)
GO

-- Arranges a plan to each department whose DepartmentID stands in the comma-separated @DepartmentIDs.
create procedure Activity_PlanArrangementInsertMore
    @PlanID bigint,
    @DepartmentIDs varchar(max),
    @RemindDay int,
    @IsChecked tinyint,
    @Remark nvarchar(2000),
    @UserID bigint
as
begin
    insert into Activity_PlanArrangement (PlanID, DepartmentID, RemindDay, IsChecked, Remark, CreateUserID)
    select @PlanID, DepartmentID, @RemindDay, @IsChecked, @Remark, @UserID
    from System_Department
    where concat(',', @DepartmentIDs, ',') like concat('%,', DepartmentID, ',%')
end
GO
