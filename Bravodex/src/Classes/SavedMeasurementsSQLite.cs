using BravaFen;
using SQLite;
using Bravodex.Model;

namespace Bravodex.Classes {
    public class SavedMeasurementsSQLite {
        string PathToDatabase { get; set; } = "";

        /// <summary>
        /// Opened by Initialise. Every public method reopens it if it is null.
        /// </summary>
        SQLiteConnection mDB = null;
        /// <summary>
        /// Number of deleted items found on last test for old deleted items
        /// </summary>
        public int NumberOfDeletedItems { get; internal set; } = 0;

        public SavedMeasurementsSQLite() {
            string Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            PathToDatabase = System.IO.Path.Combine(Path, "SavedMeasurements.db");
            Initialise();
        }

        /// <summary>
        /// Returns number of saved measurements
        /// </summary>
        public int Count() {
            // Counts every row, including those marked deleted.
            if (mDB == null)
                Initialise();

            return mDB.ExecuteScalar<int>("SELECT COUNT(Id) FROM SavedMeasurementFull");
        }

        public int Count(BravodexModes mode) {
            if (mDB == null)
                Initialise();

            // LIKE matches the enum name without regard to ASCII case.
            return mDB.ExecuteScalar<int>("SELECT COUNT(Id) FROM SavedMeasurementFull WHERE Mode LIKE (?)", mode.ToString());
        }


        /// <summary>
        /// Final removal of files that have been deleted more than 30 days ago.
        /// </summary>
        internal void TestForDeletedItems() {
            if (mDB == null)
                Initialise();

            var query = $"SELECT * FROM SavedMeasurementFull WHERE (Deleted = True) ORDER BY Id";

            var ret = mDB.Query<SavedMeasurementFull>(query);
            int count = ret.Count;
            var now = System.DateTime.Now;

            foreach (var r in ret) {
                if (now.Subtract(r.DeletedDate).TotalDays > 30) {
                    mDB.Delete<SavedMeasurementFull>(r.Id);
                    count--;
                }
            }

            NumberOfDeletedItems = count;
        }


        /// <summary>
        /// Restore deleted files
        /// </summary>
        /// <returns>Number of files restored</returns>
        public int RestoreDeleted() {
            if (mDB == null)
                Initialise();

            var query = $"SELECT * FROM SavedMeasurementFull WHERE (Deleted = True) ORDER BY Id";
            var ret = mDB.Query<SavedMeasurementFull>(query);

            int restored = 0;

            // DeletedDate is left as it was; only the flag is cleared.
            foreach (var r in ret) {
                r.Deleted = false;
                restored += mDB.Update(r);
            }

            // Recounts, so NumberOfDeletedItems drops to zero unless an update failed.
            TestForDeletedItems();

            return restored;
        }

        /// <summary>
        /// Store in the database, returns true if operation inserted 1 
        /// row without error
        /// </summary>
        public bool Store(SavedMeasurementFull smf) {
            if (mDB == null)
                Initialise();

            return mDB.Insert(smf) == 1;
        }

        /// <summary>
        /// Update the entry in the database, returns true if operation 
        /// updated 1 row without error
        /// </summary>
        public bool Update(SavedMeasurementFull smf) {
            if (mDB == null)
                Initialise();

            return mDB.Execute("UPDATE SavedMeasurementFull SET Name = (?) WHERE Id = (?)",
                smf.Name, smf.Id) == 1;
        }

        /// <summary>
        /// List summaries of saved measurements (ie not full values)
        /// </summary>
        public System.Collections.Generic.List<SavedMeasurementFull> ListSavedMeasurements(BravodexModes mode) {
            if (mDB == null)
                Initialise();
         
            string ModeString = mode.ToString();

            // Only summary columns are read, so the other properties stay at their defaults.
            // Soft-deleted rows are excluded.
            return mDB.Query<SavedMeasurementFull>(
                "SELECT Id, DateTime, Mode, Name, Warnings, ValueString FROM SavedMeasurementFull WHERE Mode LIKE (?) AND Deleted != True",
                ModeString);
        }

        /// <summary>
        /// List summaries of saved measurements (ie not full values) with filter
        /// </summary>
        public System.Collections.Generic.List<SavedMeasurementFull> ListSavedMeasurements(string nameFilter, BravodexModes mode) {
            if (mDB == null)
                Initialise();

            string ModeString = mode.ToString();

            // The filter is wrapped in % for a substring match. Any % or _ inside it also acts as
            // a wildcard.
            return mDB.Query<SavedMeasurementFull>(
                "SELECT Id, DateTime, Mode, Name, Warnings, ValueString FROM SavedMeasurementFull WHERE Name LIKE (?) AND Mode LIKE (?) AND Deleted != True",
                "%" + nameFilter + "%", ModeString);
        }

        /// <summary>
        /// List summaries of saved measurements (ie not full values) with filter
        /// </summary>
        public System.Collections.Generic.List<SavedMeasurementFull> ListSavedMeasurements(string nameFilter) {
            if (mDB == null)
                Initialise();

            return mDB.Query<SavedMeasurementFull>(
                "SELECT Id, DateTime, Mode, Name, Warnings, ValueString FROM SavedMeasurementFull WHERE Name LIKE (?) AND Deleted != True",
                "%" + nameFilter + "%");
         }

        /// <summary>
        /// List all saved measurements as summaries
        /// </summary>
        public System.Collections.Generic.List<SavedMeasurementFull> ListAll() {
            if (mDB == null)
                Initialise();

            return mDB.Query<SavedMeasurementFull>(
                "SELECT Id, DateTime, Mode, Name, Warnings, ValueString FROM SavedMeasurementFull WHERE Deleted != True");
        }

        /// <summary>
        /// Returns single saved item by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SavedMeasurementFull GetSavedMeasurement(int id) {
            if (mDB == null)
                Initialise();

            // Throws when no row has this id.
            return mDB.Get<SavedMeasurementFull>(id);
        }

        /// <summary>
        /// Returns the last N measurements in the database
        /// </summary>
        public System.Collections.Generic.List<SavedMeasurementFull> ListLastNMeasurements(int n) {
            if (mDB == null)
                Initialise();

            // Highest Ids first, meaning most recently inserted. A negative n means no limit in
            // SQLite.
            var query = $"SELECT * FROM SavedMeasurementFull WHERE Deleted != True ORDER BY Id DESC LIMIT {n.ToString()}";

            var list = mDB.Query<SavedMeasurementFull>(query);
            return list;
        }

        /// <summary>
        /// Deletes (ie marks for deletion) a single saved item by Id, returns true if operation 
        /// updated 1 row without error
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id) {
            if (mDB == null)
                Initialise();

            var sm = GetSavedMeasurement(id);
            sm.Deleted = true;
            sm.DeletedDate = System.DateTime.Now;
            return mDB.Update(sm) == 1;
        }

        private void Initialise() {
            mDB = new SQLiteConnection(PathToDatabase, true);                       // True makes tables storeDateTimeAsTicks

            var columns = mDB.GetTableInfo("SavedMeasurementFull");

            // A new table has no deleted rows, so the purge is skipped.
            if (columns.Count < 1) {                                                // No table yet exists so create it
                mDB.CreateTable<SavedMeasurementFull>();
                return;
            }
            else {
                bool HasDeletedColumn = false;
                foreach (var c in columns) 
                    if (c.Name == "Deleted")
                        HasDeletedColumn = true;

                // Older databases lack the Deleted column. Rows are read before the drop and
                // reinserted through Store, which does not reopen the connection because mDB is
                // already set.
                if (!HasDeletedColumn) {
                    // Preserve the entries, drop and recreate the table with the updated fields, restore the entries
                    var query = $"SELECT * FROM SavedMeasurementFull ORDER BY Id";
                    var ret = mDB.Query<SavedMeasurementFull>(query);
                    mDB.DropTable<SavedMeasurementFull>();
                    mDB.CreateTable<SavedMeasurementFull>();

                    foreach (var r in ret)
                        Store(r);
                }
            }

            // Runs the purge each time the database is opened.
            TestForDeletedItems();
        }
    }
}
