/*
 * Each call writes a new SQLite file in its own temporary folder and returns a connection string
 * naming it, so tests that call it separately do not share data.
 */
using System.IO;
using Microsoft.Data.Sqlite;

namespace Tests
{
    /// <summary>Makes a SQLite file with the EMP and DEPT tables and the EMPS_OF procedure for the provider stand-in.</summary>
    public static class TestDatabase
    {
        public static string Create()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "scott.db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                // One command runs the whole script. USER_ARGUMENTS and USER_SOURCE are plain
                // tables holding the procedure's argument list and query text. EMP_ENAME_UK and
                // the DEPTNO reference supply the unique-key and foreign-key rows the schema tests
                // read.
                command.CommandText = @"
create table DEPT(DEPTNO NUMBER(2) primary key, DNAME VARCHAR2(14));
create table EMP(EMPNO NUMBER(4) primary key, ENAME VARCHAR2(10), DEPTNO NUMBER(2) references DEPT(DEPTNO));
create unique index EMP_ENAME_UK on EMP(ENAME);
create view EMP_DEPT as select ENAME, DNAME from EMP join DEPT using (DEPTNO);
insert into DEPT values (10, 'ACCOUNTING'), (20, 'RESEARCH'), (30, 'SALES');
insert into EMP values (7782, 'CLARK', 10), (7369, 'SMITH', 20), (7499, 'ALLEN', 30), (7839, 'KING', 10);
create table USER_ARGUMENTS(OBJECT_NAME, ARGUMENT_NAME, POSITION, DATA_TYPE, IN_OUT);
create table USER_SOURCE(NAME, TEXT);
insert into USER_ARGUMENTS values ('EMPS_OF', 'DEPTS', 1, 'VARCHAR2', 'IN'), ('EMPS_OF', 'RC', 2, 'REF CURSOR', 'OUT');
insert into USER_SOURCE values ('EMPS_OF', 'select ENAME from EMP where instr('','' || :DEPTS || '','', '','' || DEPTNO || '','') > 0 order by ENAME');";
                command.ExecuteNonQuery();
            }
            // The file persists after this connection closes, so the returned Data Source lets
            // later connections read the same rows.
            return "Data Source=" + path + ";User Id=scott;Password=tiger";
        }
    }
}
