-- Stands in for the accounting program's SQL Server database (Microsoft SQL Server, schema dbo) of a SQL mandant.
-- Loaded into MariaDB started with sql_mode=MSSQL; the database dbo takes the place of the schema dbo.
-- Only the tables and columns that the queries in 008 InfoniqaDB read, plus the settings that InfoniqaSettingsExtractor reads.
-- The session holds the lock the tests hold, so a reload does not run under another run's tests.
SELECT GET_LOCK('archivar_infoniqa_db', 600);
CREATE DATABASE IF NOT EXISTS dbo;
CREATE USER IF NOT EXISTS 'archivar'@'localhost' IDENTIFIED BY 'archivar';
CREATE USER IF NOT EXISTS 'archivar'@'127.0.0.1' IDENTIFIED BY 'archivar';
GRANT ALL ON dbo.* TO 'archivar'@'localhost';
GRANT ALL ON dbo.* TO 'archivar'@'127.0.0.1';
USE dbo;

DROP TABLE IF EXISTS Buchung, OffenerPostenKredi, OffenerPostenDebi, PersonenkontoKredi, PersonenkontoDebi, Konto, Ini, Mandant;

-- origin: 0 Fibu, 1 Debitoren, 2 Kreditoren, 3 others; buchtype 0: the amount was entered; fhaben 1: credit side
CREATE TABLE Buchung (beleg INT NOT NULL, [index] INT NOT NULL, lastuserchanged VARCHAR(50) NOT NULL DEFAULT '',
  OpId VARCHAR(20) NOT NULL DEFAULT '', konto VARCHAR(20) NOT NULL DEFAULT '', origin INT NOT NULL, [date] DATETIME NOT NULL,
  amount DECIMAL(19,2) NOT NULL DEFAULT 0, fwamount DECIMAL(19,2) NOT NULL DEFAULT 0, buchtype INT NOT NULL DEFAULT 0,
  fhaben INT NOT NULL DEFAULT 0, [text] VARCHAR(100) NOT NULL DEFAULT '', DocId VARCHAR(32) NOT NULL DEFAULT '',
  code VARCHAR(20) NOT NULL DEFAULT '', PRIMARY KEY (beleg, [index]));
CREATE TABLE OffenerPostenKredi (m_OpId VARCHAR(20) NOT NULL PRIMARY KEY, m_OpDatum DATETIME NOT NULL,
  m_Betrag DECIMAL(19,2) NOT NULL DEFAULT 0, m_BetragFW DECIMAL(19,2) NOT NULL DEFAULT 0,
  m_LzBetrag DECIMAL(19,2) NOT NULL DEFAULT 0, m_LaufNr INT NOT NULL DEFAULT 0, m_PkKey INT NOT NULL);
CREATE TABLE OffenerPostenDebi LIKE OffenerPostenKredi;
CREATE TABLE PersonenkontoKredi (m_PkKey INT NOT NULL PRIMARY KEY, m_Bezeichnung VARCHAR(100) NOT NULL DEFAULT '',
  m_Bezeichnung2 VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE PersonenkontoDebi LIKE PersonenkontoKredi;
CREATE TABLE Konto (m_KtoId VARCHAR(20) NOT NULL PRIMARY KEY, m_CurId VARCHAR(3) NOT NULL DEFAULT '');

-- The settings the COM interface reads with IniLesen(section, key), and the mandant's own data
CREATE TABLE Ini (section INT NOT NULL, [key] INT NOT NULL, [value] VARCHAR(260) NOT NULL DEFAULT '', PRIMARY KEY (section, [key]));
CREATE TABLE Mandant (m_Name VARCHAR(100) NOT NULL, m_PfadVorjahr VARCHAR(260) NOT NULL DEFAULT '', m_DatumAnfang DATETIME NOT NULL);

-- T-SQL's STR(number, length): the rounded number right-aligned in length characters, '*' when it does not fit
DROP FUNCTION IF EXISTS STR;
CREATE FUNCTION STR(n DOUBLE, len INT) RETURNS VARCHAR(64) DETERMINISTIC
  RETURN IF(CHAR_LENGTH(CAST(ROUND(n) AS CHAR)) > len, REPEAT('*', len), LPAD(CAST(ROUND(n) AS CHAR), len, ' '));

SELECT RELEASE_LOCK('archivar_infoniqa_db');
