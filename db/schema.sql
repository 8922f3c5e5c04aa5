-- Tables that src/DBconn.cs reads and writes. Safe to load twice.
CREATE DATABASE IF NOT EXISTS easy_databackup;
CREATE DATABASE IF NOT EXISTS sollerex;

CREATE TABLE IF NOT EXISTS easy_databackup.database_backup (
    webid VARCHAR(50),
    pc_name VARCHAR(100),
    office_name VARCHAR(100),
    directory VARCHAR(255),
    file_name VARCHAR(255),
    input_date DATETIME,
    data_size BIGINT
);

CREATE TABLE IF NOT EXISTS easy_databackup.database_restorelog (
    webid VARCHAR(50),
    pc_name VARCHAR(100),
    office_name VARCHAR(100),
    directory VARCHAR(255),
    file_name VARCHAR(255),
    restore_date DATETIME,
    data_size BIGINT
);

CREATE TABLE IF NOT EXISTS sollerex.tbl_backup_month (
    web_id VARCHAR(50),
    sdate DATE,
    edate DATE
);
