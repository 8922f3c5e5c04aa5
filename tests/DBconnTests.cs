/*
 * xUnit tests that run DBconn against a live MariaDB. Each test gets its own DBconn and a fresh
 * random webid, so rows left by other tests or runs never match its queries. Scalar seeds service
 * periods and checks stored rows over a separate MySqlConnection built from the same environment
 * variables. Several tests close the connection at the end to check failure handling: the inserts
 * return false, while GetServicePeriod throws.
 */
using System;
using System.Data;
using System.Linq;
using backup;
using MySql.Data.MySqlClient;
using Xunit;

// Runs against the MariaDB that setup.sh starts, with DB_SERVER, DB_USER and DB_PASSWORD set.
public class DBconnTests : IDisposable {
    readonly DBconn db = new DBconn();
    /// <summary>
    /// The "N" format gives 32 hex digits without dashes, and xUnit builds a new instance for each
    /// test, so every test gets its own id.
    /// </summary>
    readonly string webid = Guid.NewGuid().ToString("N");

    public void Dispose() {
        db.Dispose();
    }

    // Runs the tests' own SQL on a connection of their own; each @p0, @p1... takes values[i].
    static object Scalar(string sql, params object[] values) {
        string cs = string.Format("SERVER={0};Uid={1};Pwd={2};charset=utf8;", Environment.GetEnvironmentVariable("DB_SERVER"),
            Environment.GetEnvironmentVariable("DB_USER"), Environment.GetEnvironmentVariable("DB_PASSWORD"));
        using (MySqlConnection conn = new MySqlConnection(cs))
        using (MySqlCommand comm = new MySqlCommand(sql, conn)) {
            for (int i = 0; i < values.Length; i++) comm.Parameters.AddWithValue("@p" + i, values[i]);
            conn.Open();
            return comm.ExecuteScalar();
        }
    }

    static void AddPeriod(string webid, DateTime sdate, DateTime edate) {
        Scalar("INSERT INTO sollerex.tbl_backup_month (web_id, sdate, edate) VALUES (@p0, @p1, @p2)", webid, sdate, edate);
    }

    // DBconn reads its settings once per domain, so a refused login is tried in a domain of its own.
    static void OpenWithRefusedPassword() {
        // DoCallBack cannot return a value, so the state is stored as domain data and the caller
        // reads it back with GetData.
        using (DBconn refused = new DBconn()) AppDomain.CurrentDomain.SetData("state", refused.DBState);
    }

    [Fact]
    public void ClosesAndReopensTheConnection() {
        Assert.Equal(DBconn.State.Open, db.DBState);
        db.CloseDB();
        Assert.Equal(DBconn.State.Close, db.DBState);
        db.OpenDB();
        Assert.Equal(DBconn.State.Open, db.DBState);
        // A fresh webid has no period, so the reopened connection answers with two empty strings.
        Assert.Equal(new[] { "", "" }, db.GetServicePeriod(webid));

        string password = Environment.GetEnvironmentVariable("DB_PASSWORD");
        // Environment variables are process-wide, so the new domain sees the wrong password, and
        // the finally block restores it for later connections.
        Environment.SetEnvironmentVariable("DB_PASSWORD", password + "-wrong");
        AppDomain domain = AppDomain.CreateDomain("refused", null, AppDomain.CurrentDomain.SetupInformation);
        try {
            domain.DoCallBack(OpenWithRefusedPassword);
            Assert.Equal(DBconn.State.Close, domain.GetData("state"));
        } finally {
            Environment.SetEnvironmentVariable("DB_PASSWORD", password);
            AppDomain.Unload(domain);
        }
    }

    [Fact]
    public void InsertBackupListRecordsTheRowAndReturnsFalseOnFailure() {
        DateTime when = new DateTime(2026, 3, 4, 5, 6, 7);
        Assert.True(db.InsertBackupList(webid, "pc1", "office1", "/data", "a.bak", when, 1234));

        DataRow row = Assert.Single(db.FillBackupList(webid).Rows.Cast<DataRow>());
        // The whole row is compared, which fixes the column order and types FillBackupList
        // returns, with the size coming back as a long (1234L).
        Assert.Equal(new object[] { webid, "pc1", "office1", "/data", "a.bak", when, 1234L }, row.ItemArray);

        db.CloseDB();
        // With the connection closed, the insert reports failure by returning false rather than
        // throwing.
        Assert.False(db.InsertBackupList(webid, "pc1", "office1", "/data", "b.bak", when, 1));
    }

    [Fact]
    public void FillBackupListReturnsOnlyTheAccountsRowsNewestFirst() {
        string other = Guid.NewGuid().ToString("N");
        db.InsertBackupList(webid, "pc", "office", "/d", "old.bak", new DateTime(2026, 1, 1), 1);
        db.InsertBackupList(webid, "pc", "office", "/d", "new.bak", new DateTime(2026, 2, 1), 2);
        db.InsertBackupList(other, "pc", "office", "/d", "other.bak", new DateTime(2026, 3, 1), 3);

        DataTable list = db.FillBackupList(webid);
        // Only this account's two rows come back, the later input_date first, and the other
        // account's newer row is excluded.
        Assert.Equal(new[] { "new.bak", "old.bak" }, list.Rows.Cast<DataRow>().Select(r => (string)r["file_name"]));
        Assert.Empty(db.FillBackupList(Guid.NewGuid().ToString("N")).Rows);
    }

    [Fact]
    public void GetServicePeriodReturnsThePeriodCoveringToday() {
        DateTime today = DateTime.Today;
        AddPeriod(webid, today.AddDays(-10), today.AddDays(10));
        Assert.Equal(new[] { today.AddDays(-10).ToString("yyyy-MM-dd"), today.AddDays(10).ToString("yyyy-MM-dd") }, db.GetServicePeriod(webid));

        string endsToday = Guid.NewGuid().ToString("N");
        AddPeriod(endsToday, today.AddDays(-30), today);
        // A period that ends today still counts, so the end bound is inclusive.
        Assert.Equal(today.ToString("yyyy-MM-dd"), db.GetServicePeriod(endsToday)[1]);

        string expired = Guid.NewGuid().ToString("N");
        AddPeriod(expired, today.AddDays(-30), today.AddDays(-1));
        Assert.Equal(new[] { "", "" }, db.GetServicePeriod(expired));

        db.CloseDB();
        // Unlike the inserts, GetServicePeriod throws on a closed connection.
        Assert.ThrowsAny<Exception>(() => db.GetServicePeriod(webid));
    }

    [Fact]
    public void InsertRestoreListRecordsTheRowAndReturnsFalseOnFailure() {
        Assert.True(db.InsertRestoreList(webid, "pc1", "office1", "/data", "a.bak", new DateTime(2026, 3, 4), 99));
        // data_size is read back as a long, hence 99L.
        Assert.Equal(99L, Scalar("SELECT data_size FROM easy_databackup.database_restorelog WHERE webid = @p0 AND file_name = @p1", webid, "a.bak"));

        db.CloseDB();
        Assert.False(db.InsertRestoreList(webid, "pc1", "office1", "/data", "b.bak", DateTime.Now, 1));
    }
}
