-- Схема базы данных сервера приложений Allabex (T-SQL; та часть, которую выполняет и SQLite).

CREATE TABLE BIN_REPORTS (
    VER_ID int NOT NULL,
    REPORT_NAME varchar(200) NOT NULL,
    DATA image NULL,
    PRIMARY KEY (VER_ID, REPORT_NAME)
)
GO

CREATE PROCEDURE LOAD_BIN_REPORT @nVerId int, @cReportName varchar(200), @vData varbinary(max)
AS
DELETE FROM BIN_REPORTS WHERE VER_ID = @nVerId AND REPORT_NAME = @cReportName;
INSERT INTO BIN_REPORTS (VER_ID, REPORT_NAME, DATA) VALUES (@nVerId, @cReportName, @vData);
GO
