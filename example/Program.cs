/*
 * Command-line driver that opens one DBconn, prints the account's current service period, records
 * a backup and then a restore entry for the given file under this machine's name, and lists the
 * account's backups. All calls share that one connection, which the using block disposes at the
 * end.
 */
using System;
using System.Data;
using System.IO;
using backup;

// Usage: example <webid> <office name> <file>
// Records a backup and a restore of the file for the account, then lists its backups.
class Program {
    static void Main(string[] args) {
        string webid = args[0], office = args[1];
        FileInfo file = new FileInfo(args[2]);

        using (DBconn db = new DBconn()) {
            string[] period = db.GetServicePeriod(webid);
            // Two empty strings mean that no service period covers today.
            if (period[0] == "" && period[1] == "")
                Console.WriteLine("No service period covers today.");
            else
                Console.WriteLine("Service period: {0} to {1}", period[0], period[1]);

            // FileInfo.Length throws if the file does not exist, so the file must be present
            // before anything is recorded.
            bool saved = db.InsertBackupList(webid, Environment.MachineName, office, file.DirectoryName, file.Name, DateTime.Now, file.Length);
            Console.WriteLine("Backup recorded: {0}", saved);

            bool restored = db.InsertRestoreList(webid, Environment.MachineName, office, file.DirectoryName, file.Name, DateTime.Now, file.Length);
            Console.WriteLine("Restore recorded: {0}", restored);

            Console.WriteLine("Backups, newest first:");
            foreach (DataRow row in db.FillBackupList(webid).Rows)
                Console.WriteLine("  {0}  {1:yyyy-MM-dd HH:mm:ss}  {2} bytes", row["file_name"], row["input_date"], row["data_size"]);
        }
    }
}
