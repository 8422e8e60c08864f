/*
 * Stores offline article entries (label, picture link, content, creation time) in the SQLite file
 * OfflineDB.db under the app data directory, using sqlite-net. Each method opens its own
 * connection, does one job and closes it, so no connection is shared between calls. The table is
 * created by CreateDB, or by ArtikelExist when the file was missing. SaveToDB and DeleteFromDB
 * assume the table already exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Essentials;

namespace AlvaVel.Helpers
{
    //Alle Post Eintragungen speichern
    class DB_OfflineDB
    {
        public async void CreateDB()
        {

            string DBFilename = "OfflineDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            // The existence check comes before any connection is opened, because opening a
            // sqlite-net connection creates the file, and that is what lets the table be created
            // only once.
            var dbExists = File.Exists(dbPath + "/" + DBFilename);


            if (!dbExists)
            {
                // Any failure to create the file or table is swallowed, so callers get no signal
                // that it failed.
                try
                {
                    var dbcon = new SQLiteConnection(Path.Combine(dbPath, DBFilename), true);
                    dbcon.CreateTable<OfflineDB>();
                    dbcon.Close();
                }
                catch
                {

                }
            }

        }



        public async Task<bool> ArtikelExist(string Artikel)
        {
            string DBFilename = "OfflineDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            var dbExists = File.Exists(dbPath + "/" + DBFilename);

            // The connection is opened after dbExists was read, so a first call creates an empty
            // file here and then its table below.
            var db = new SQLiteConnection(Path.Combine(dbPath, DBFilename), true);

            if (!dbExists)
            {
                try
                {
                    db.CreateTable<OfflineDB>();
                }
                catch
                {

                }

            }

            // A label matches when it contains Artikel anywhere, so "Rad" finds both "Fahrrad" and
            // "Radweg". The result is true for one or more matches.
            var ReturnDB = db.Query<OfflineDB>("select * from OfflineDB where Label Like ?", "%" + Artikel + "%");
            db.Close();

            if (ReturnDB.Count > 0)
            {

                return true;
            }
            else
            {
                return false;
            }
        }




        public async Task<bool> SaveToDB(string Artikel, string Link, string content)
        {
            string DBFilename = "OfflineDB.db";
            string dbPath = FileSystem.AppDataDirectory;

            var db = new SQLiteConnection(Path.Combine(dbPath, DBFilename), true);

            // There is no duplicate check, so saving the same label twice gives two rows with
            // separate Ids. CreationDate holds the local time as text in the current culture's
            // format.
            var Eintrag = new OfflineDB()
            {
                Label = Artikel,
                PictureLink = Link,
                Content = content,
                CreationDate = DateTime.Now.ToString()
            };

            db.Insert(Eintrag);
            db.Close();

            return true;

        }




        public async Task<bool> DeleteFromDB(string Artikel)
        {


            string DBFilename = "OfflineDB.db";
            string dbPath = FileSystem.AppDataDirectory;

            var db = new SQLiteConnection(Path.Combine(dbPath, DBFilename), true);

            // Only a label exactly equal to Artikel is deleted, and only the first such row. The
            // method returns true whether or not a row was found.
            var ReturnDB = db.Query<OfflineDB>("select * from OfflineDB where Label = ?", Artikel).FirstOrDefault();
            if (ReturnDB != null)
            {
                //Execute your Delete Query  
                db.RunInTransaction(() => { db.Delete(ReturnDB); });
            }

            db.Close();

            return true;



        }
    }
}
