CREATE TABLE Reports (
    WebflowName nvarchar(100),
    CrName nvarchar(100),
    SectionName nvarchar(100),
    CreationDate datetime,
    IsChanged int,
    Report nvarchar(4000)
)
GO
CREATE VIEW ShortReport AS
SELECT WebflowName, CrName, SectionName, IsChanged,
    CAST(CreationDate AS varchar) AS FullDate,
    CAST(DAY(CreationDate) AS int) AS cD,
    CAST(MONTH(CreationDate) AS int) AS cM,
    CAST(YEAR(CreationDate) AS int) AS cY
FROM Reports
GO
CREATE PROCEDURE PivotedResults @pYear int, @pMonth int, @pCrNamePattern nvarchar(100) AS
SELECT WebflowName, CrName, SectionName,
    MAX(CASE WHEN cD = 1 THEN IsChanged END) AS [1],
    MAX(CASE WHEN cD = 2 THEN IsChanged END) AS [2],
    MAX(CASE WHEN cD = 3 THEN IsChanged END) AS [3],
    MAX(CASE WHEN cD = 4 THEN IsChanged END) AS [4],
    MAX(CASE WHEN cD = 5 THEN IsChanged END) AS [5],
    MAX(CASE WHEN cD = 6 THEN IsChanged END) AS [6],
    MAX(CASE WHEN cD = 7 THEN IsChanged END) AS [7],
    MAX(CASE WHEN cD = 8 THEN IsChanged END) AS [8],
    MAX(CASE WHEN cD = 9 THEN IsChanged END) AS [9],
    MAX(CASE WHEN cD = 10 THEN IsChanged END) AS [10],
    MAX(CASE WHEN cD = 11 THEN IsChanged END) AS [11],
    MAX(CASE WHEN cD = 12 THEN IsChanged END) AS [12],
    MAX(CASE WHEN cD = 13 THEN IsChanged END) AS [13],
    MAX(CASE WHEN cD = 14 THEN IsChanged END) AS [14],
    MAX(CASE WHEN cD = 15 THEN IsChanged END) AS [15],
    MAX(CASE WHEN cD = 16 THEN IsChanged END) AS [16],
    MAX(CASE WHEN cD = 17 THEN IsChanged END) AS [17],
    MAX(CASE WHEN cD = 18 THEN IsChanged END) AS [18],
    MAX(CASE WHEN cD = 19 THEN IsChanged END) AS [19],
    MAX(CASE WHEN cD = 20 THEN IsChanged END) AS [20],
    MAX(CASE WHEN cD = 21 THEN IsChanged END) AS [21],
    MAX(CASE WHEN cD = 22 THEN IsChanged END) AS [22],
    MAX(CASE WHEN cD = 23 THEN IsChanged END) AS [23],
    MAX(CASE WHEN cD = 24 THEN IsChanged END) AS [24],
    MAX(CASE WHEN cD = 25 THEN IsChanged END) AS [25],
    MAX(CASE WHEN cD = 26 THEN IsChanged END) AS [26],
    MAX(CASE WHEN cD = 27 THEN IsChanged END) AS [27],
    MAX(CASE WHEN cD = 28 THEN IsChanged END) AS [28],
    MAX(CASE WHEN cD = 29 THEN IsChanged END) AS [29],
    MAX(CASE WHEN cD = 30 THEN IsChanged END) AS [30],
    MAX(CASE WHEN cD = 31 THEN IsChanged END) AS [31]
FROM ShortReport
WHERE cY = @pYear AND cM = @pMonth AND CrName LIKE @pCrNamePattern
GROUP BY WebflowName, CrName, SectionName
ORDER BY WebflowName, CrName, SectionName
GO
