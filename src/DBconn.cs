/*
 * Wraps one MySQL connection that keeps backup and restore records and reads a client's current
 * service period. The constructor builds the connection, one shared command and an adapter bound
 * to that command, then opens the connection. Each query method overwrites the shared command's
 * text and parameters before running, so each call replaces the last call's settings. Callers
 * construct the object, run queries, then call Dispose to release the connection, command and
 * adapter.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Web;
using MySql.Data.MySqlClient;

namespace backup {
    public class DBconn : IDisposable {

        public enum State { Close=0, Open=1 };
        /// <summary>
        /// Server, user and password come from the DB_SERVER, DB_USER and DB_PASSWORD environment
        /// variables and use fixed defaults when those are unset. The database name is always
        /// fixed.
        /// </summary>
        static readonly string _servername = Environment.GetEnvironmentVariable("DB_SERVER") ?? "203.0.113.10";
        static readonly string _user = Environment.GetEnvironmentVariable("DB_USER") ?? "<db_user>";
        static readonly string _database = "easy_databackup";
        static readonly string _port = "3306";
        static readonly string _password = Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "<db_password>";
        string connectionstring;

        MySqlConnection conn;
        MySqlCommand comm;
        MySqlDataAdapter adapter;
        MySqlDataReader reader;

	    public State DBState { get; private set; }

	    public DBconn() {

            // The format indices match the argument order: 0 is the server, 1 the user, 2 the
            // database and 3 the password. "allow user variables" lets SQL text use @-variables
            // next to bound parameters.
            connectionstring = string.Format("SERVER={0};Database={2};Uid={1};Pwd={3};allow user variables=true;charset=utf8;", _servername, _user, _database, _password);

            conn = new MySqlConnection(connectionstring);
            comm = new MySqlCommand();
            comm.Connection = conn;
            comm.CommandType = CommandType.Text;
            // The adapter wraps the same command object, so FillBackupList only has to set comm's
            // text and parameters before calling Fill.
            adapter = new MySqlDataAdapter(comm);
            // The connection opens at construction. If that fails, DBState stays Close.
            OpenDB();
	    }
        #region DB 오픈 메소드
	    public void OpenDB() {

            // DBState defaults to Close (0), so the first call tries to open.
            if (this.DBState == State.Close) {

                try {
                    conn.Open();
                }
                catch {
                } finally {
                    // DBState follows the connection, so it stays Close when conn.Open throws and
                    // OpenDB can be called again.
                    this.DBState = conn.State == ConnectionState.Open ? State.Open : State.Close;
                }
            }
        }
        #endregion

        #region DB 닫기 메소드
        /// <summary>
        /// DB 닫기
        /// </summary>
	    public void CloseDB() {

            // DBState becomes Close in finally even when conn.Close throws.
            if (this.DBState == State.Open) {

                try {
                    conn.Close();
                }
                catch {
                } finally {
                    this.DBState = State.Close;
                }
            }
        }
        #endregion

        

        #region 백업 리스트 조회
        public DataTable FillBackupList(string webid) {

            DataTable dtBackup = new DataTable();

            // Rows for one webid come back with the newest input_date first.
            comm.CommandText = "SELECT * FROM database_backup WHERE webid = @webid ORDER BY input_date desc;";

            // Parameters are cleared because the command is shared, and a previous call's values
            // would otherwise stay attached.
            comm.Parameters.Clear();

            comm.Parameters.AddWithValue("@webid", webid);

            try {

                // Fill opens a closed connection for the query and closes it afterwards.
                adapter.Fill(dtBackup);

            } catch (Exception) {
                throw;

            }

            return dtBackup;

        }
        #endregion

        #region 백업 리스트 저장
        public bool InsertBackupList(string webid, string pc_name, string office_name, string directory, string file_name,  DateTime input_date, long data_size) {


            comm.CommandText = "INSERT INTO database_backup (webid, pc_name, office_name, directory, file_name, input_date, data_size) VALUES (@webid,@pc_name,@office_name,@directory,@file_name,@input_date,@data_size)"; 

            comm.Parameters.Clear();
            comm.Parameters.AddWithValue("@webid", webid);
            comm.Parameters.AddWithValue("@pc_name", pc_name);
            comm.Parameters.AddWithValue("@office_name", office_name);
            comm.Parameters.AddWithValue("@directory", directory);
            comm.Parameters.AddWithValue("@file_name", file_name);
            comm.Parameters.AddWithValue("@input_date", input_date);
            comm.Parameters.AddWithValue("@data_size", data_size);
           

            try {
                // Any exception is swallowed and reported only as false, so callers see success or
                // failure but no cause.
                comm.ExecuteNonQuery();
                return true;
            } catch (Exception) {

                return false;
            }

        }
        #endregion

        #region 서비스기간
        public string[] GetServicePeriod(string strWebId) {

            // When no row matches, both entries stay empty strings.
            string[] str_Period = new string[] { "", "" };

            comm.Parameters.Clear();
            comm.Parameters.AddWithValue("webid", strWebId);

            // Matches periods that cover today, where sdate is no later than now and edate is
            // today or later. Both dates are returned as yyyy-mm-dd text.
            comm.CommandText = "SELECT DATE_FORMAT(sdate, '%Y-%m-%d') AS start_date,DATE_FORMAT(edate, '%Y-%m-%d') AS end_date  from sollerex.tbl_backup_month where web_id=@webid AND sdate <= now() AND edate >=DATE_FORMAT(now(), '%Y-%m-%d');";

            reader = comm.ExecuteReader();

            try {

                // When several rows match, the last row read wins.
                while (reader.Read()) {

                    str_Period[0] = reader["start_date"].ToString();
                    str_Period[1] = reader["end_date"].ToString();

                }
            } catch {


            } finally {

                // The reader is closed in finally because a MySQL connection allows only one open
                // reader, and the shared command needs the connection free for its next call.
                reader.Close();
            }

            return str_Period;

        }

        #endregion


        #region 복구 리스트 저장

        /// <summary>
        /// Follows the same pattern as InsertBackupList, writing into the restore log with
        /// restore_date in place of input_date.
        /// </summary>
        public bool InsertRestoreList(string webid, string pc_name, string office_name, string directory, string file_name, DateTime restore_date, long data_size) {

            comm.CommandText = "INSERT INTO database_restorelog (webid, pc_name, office_name, directory, file_name, restore_date, data_size) VALUES (@webid,@pc_name,@office_name,@directory,@file_name,@restore_date,@data_size)";

            comm.Parameters.Clear();
            comm.Parameters.AddWithValue("@webid", webid);
            comm.Parameters.AddWithValue("@pc_name", pc_name);
            comm.Parameters.AddWithValue("@office_name", office_name);
            comm.Parameters.AddWithValue("@directory", directory);
            comm.Parameters.AddWithValue("@file_name", file_name);
            comm.Parameters.AddWithValue("@restore_date", restore_date);
            comm.Parameters.AddWithValue("@data_size", data_size);


            try {

                comm.ExecuteNonQuery();
                return true;

            } catch (Exception) {

                return false;
            }

        }
        #endregion

        ~DBconn() {
            // Passing false skips managed cleanup, because those objects may already be finalized.
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;

        protected virtual void Dispose(bool disposing) {
            // The disposed flag makes repeat calls do nothing.
            if (disposed) {
                return;
            }

            if (disposing) {
                try {
                    conn.Dispose();
                    comm.Dispose();
                    adapter.Dispose();

                    // The reader exists only after GetServicePeriod has run, so it is closed only
                    // if it was created and is still open.
                    if (null != reader && !reader.IsClosed) reader.Close();
                } catch (NullReferenceException) {
                } finally {
                    // Fields are cleared in finally, even when one of the dispose calls throws.
                    conn = null;
                    comm = null;
                    adapter = null;
                    reader = null;
                }
            }

            disposed = true;
        }

    }
}
