-- 远航学苑 数据库结构（SQL Server）
CREATE TABLE Student (
    S_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    S_Name nvarchar(50) NOT NULL,
    S_PassWord nvarchar(50) NOT NULL,
    S_RealName nvarchar(50) NULL,
    S_Telephone nvarchar(20) NULL,
    S_LastLogin datetime NULL
)
GO
-- 课程类别，CT_Belong_CT_ID 为上级类别
CREATE TABLE Class_Type (
    CT_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CT_Name nvarchar(50) NOT NULL,
    CT_Belong_CT_ID int NOT NULL DEFAULT 0
)
GO
-- 试卷，TestPaIsUse = 1 为启用
CREATE TABLE New_TestPaper_TBL (
    TestPaPKID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TestPaName nvarchar(100) NOT NULL,
    TestPaBelongProject int NOT NULL,
    TestPaAddPeople nvarchar(50) NULL,
    TestPaIsUse bit NOT NULL DEFAULT 0
)
GO
-- 学员答卷，TestPaperSubStatus = 1 为已提交
CREATE TABLE New_TestPaper_User_TBL (
    TPU_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TestPaperPKID int NOT NULL,
    UserPKID int NOT NULL,
    TestPaperSubStatus bit NOT NULL DEFAULT 0
)
GO
CREATE VIEW New_View_User_TestPaper AS
SELECT p.TestPaPKID, p.TestPaName, p.TestPaBelongProject, p.TestPaAddPeople, p.TestPaIsUse, u.UserPKID, u.TestPaperSubStatus
FROM New_TestPaper_User_TBL u INNER JOIN New_TestPaper_TBL p ON p.TestPaPKID = u.TestPaperPKID
GO
CREATE VIEW New_View_TestPaper_TBL AS
SELECT p.*, c.CT_Name, c.CT_Belong_CT_ID
FROM New_TestPaper_TBL p LEFT JOIN Class_Type c ON c.CT_ID = p.TestPaBelongProject
GO
-- 学员登录：@ReturnCode 为学员的 S_ID，用户名或密码不对时为 0
CREATE PROCEDURE Student_Login
    @StudentName nvarchar(50),
    @StudentPassword nvarchar(50),
    @ReturnCode int OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @ReturnCode = ISNULL((SELECT TOP 1 S_ID FROM Student WHERE S_Name = @StudentName AND S_PassWord = @StudentPassword), 0);
    UPDATE Student SET S_LastLogin = GETDATE() WHERE S_ID = @ReturnCode;
END
GO
-- 文章栏目（列表页）
CREATE TABLE Article_List (
    AL_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AL_Name nvarchar(50) NOT NULL
)
GO
CREATE TABLE Article (
    A_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    A_Title nvarchar(200) NOT NULL,
    A_Content nvarchar(max) NULL,
    A_Belong_AL_ID int NOT NULL,
    A_AddTime datetime NOT NULL DEFAULT GETDATE()
)
GO
