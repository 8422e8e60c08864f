/*
 * Keeps partner records that pair a display name with a device ID in LocationDB.db in the app data
 * directory. It also looks up a partner's phone number in a second database, SMSPartnerPDB.db,
 * kept in the MyDocuments folder. Every method opens and closes its own sqlite-net connection.
 * Name searches use substring LIKE matching and take the first hit, while deletes match the name
 * exactly. SearchSMSDeviceByName links the two databases only through the DeviceID of the first
 * name match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace AlvaVel.Helpers
{
    class DB_Partner
    {
        /// <summary>
        /// Filled by SearchDeviceByName with the device IDs of every match of the latest search;
        /// each call replaces the list.
        /// </summary>
        private List<string> PDBitemlist;

        /// <summary>
        /// Returns true when the file already existed or the table was created, and false when
        /// creation threw. An existing file is taken as having the table without any check.
        /// </summary>
        public async Task<bool> CreateDB()
        {

            string Filename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            bool ifExist = File.Exists(dbPath + "/" + Filename);
            // From Xamarin.Essentials
            // data directory of the application.

            await Task.Delay(1);

            if (ifExist)
            {
                return true;
            }

            try
            {
                var activeDB = new SQLiteConnection(Path.Combine(dbPath, Filename), true);
                {
                    activeDB.CreateTable<LocationDB>();
                }
                activeDB.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<string> SearchSMSDeviceByName(string Name)
        {

            string Filename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            bool ifExist = File.Exists(dbPath + "/" + Filename);

            // Result codes: "NF" when either database file is absent, "NE" when no name matches or
            // no phone entry has that device ID, otherwise the phone number itself.
            if (ifExist == false)
            {
                return "NF";
            }

            var db = new SQLiteConnection(Path.Combine(dbPath, Filename), true);
            // When several partners have names containing Name, only the first row returned is
            // used.
            LocationDB Match = db.Query<LocationDB>("select * from LocationDB where Name Like ?", "%" + Name + "%").FirstOrDefault();


            if (Match != null)
            {
                string DeviceID = Match.DeviceID;
                // The first connection is closed before the second database is opened, so at most
                // one is open at a time.
                db.Close();
                //die Telefonnummer als zweiste Datei auslesen
                string SMSFilename = "SMSPartnerPDB.db";
                // The phone database is looked up in MyDocuments, not in the app data directory
                // used for LocationDB.db.
                string SMSdbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                bool SMSifExist = File.Exists(SMSdbPath + "/" + SMSFilename);


                if (!SMSifExist)
                {
                    return "NF";
                }


                var SMSdb = new SQLiteConnection(Path.Combine(SMSdbPath, SMSFilename), true);

                // DeviceID is matched whole, so an ID that contains another returns only its own partner.
                SMSDB Partner = SMSdb.Query<SMSDB>("select * from SMSDB where DeviceID = ?", DeviceID).FirstOrDefault();
                SMSdb.Close();

                if (Partner != null)
                {
                    return Partner.Phone;
                }
                else
                {

                    return "NE";
                }


            }
            else
            {
                db.Close();

                return "NE";
            }



        }


        public async Task<bool> NameExist(string Name)
        {
            string DBFilename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            var dbExists = File.Exists(dbPath + "/" + DBFilename);

            var db = new SQLiteConnection(Path.Combine(dbPath, DBFilename), true);

            // On a first call the file was just created by opening the connection above, and the
            // table is created here, so the query that follows has a table to read.
            if (!dbExists)
            {
                try
                {
                    db.CreateTable<LocationDB>();
                }
                catch
                {

                }

            }

            // True for any name containing Name, so "Anna" also matches "Annabell".
            var Matches = db.Query<LocationDB>("select * from LocationDB where Name Like ?", "%" + Name + "%");
            db.Close();

            if (Matches.Count > 0)
            {

                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Speichern der übergebenen Daten
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public async Task<bool> SaveToDB(string Name, string DeviceID)
        {
            string DBFilename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;

            var db = new SQLiteConnection(Path.Combine(dbPath, DBFilename), true);

            // Nothing checks for an existing name or device ID. The same pair saved twice gives
            // two rows, and later searches use whichever row comes first.
            var Eintrag = new LocationDB()
            {
                Name = Name,
                DeviceID = DeviceID,
            };

            db.Insert(Eintrag);
            db.Close();

            return true;

        }


        public async Task<List<LocationDB>> ReadData()
        {

            var PartnerList = new List<LocationDB>();
            string Filename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            bool ifExist = File.Exists(dbPath + "/" + Filename);


            var activeDB = new SQLiteConnection(Path.Combine(dbPath, Filename), true);
            if (ifExist)
            {
                // The result is an empty list when the table is empty and also when the file was
                // new.
                if (activeDB.Table<LocationDB>().Count() != 0)
                {
                    foreach (var i in activeDB.Table<LocationDB>())
                    {
                        PartnerList.Add(i);
                    }
                }
            }
            else
            {
                try
                {
                    activeDB.CreateTable<LocationDB>();
                }
                catch
                {

                }

            }
            activeDB.Close();
            await Task.Delay(1);
            return PartnerList;


        }

        /// <summary>
        /// Reads the same rows as ReadData but returns only the names, in table order.
        /// </summary>
        public async Task<List<string>> ReadDataByName()
        {

            List<string> itemlist = new List<string>();
            string Filename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            bool ifExist = File.Exists(dbPath + "/" + Filename);


            var activeDB = new SQLiteConnection(Path.Combine(dbPath, Filename), true);
            if (ifExist)
            {
                if (activeDB.Table<LocationDB>().Count() != 0)
                {
                    foreach (var i in activeDB.Table<LocationDB>())
                    {
                        itemlist.Add(i.Name);
                    }
                }
            }
            else
            {
                try
                {
                    activeDB.CreateTable<LocationDB>();
                }
                catch
                {

                }
            }
            activeDB.Close();
            await Task.Delay(1);
            return itemlist;


        }

        public async Task<string> SearchDeviceByName(string Name)
        {

            string Filename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;
            bool ifExist = File.Exists(dbPath + "/" + Filename);


            var db = new SQLiteConnection(Path.Combine(dbPath, Filename), true);
            var Matches = db.Query<LocationDB>("select * from LocationDB where Name Like ?", "%" + Name + "%");
            // The shared field is replaced on every call, so it only ever holds the device IDs of
            // the latest search.
            PDBitemlist = new List<string>();
            if (Matches.Count > 0)
            {
                PDBitemlist.Clear();
                foreach (var i in Matches)
                {
                    PDBitemlist.Add(i.DeviceID);

                }

                db.Close();
                // Returns the device ID of the first match. "Kein Eintrag" stands for no match, so
                // callers must compare against that text, not null.
                return PDBitemlist[0];
            }
            else
            {
                db.Close();

                return "Kein Eintrag";
            }


        }





        public async Task<bool> DeleteFromDB(string Name)
        {


            string DBFilename = "LocationDB.db";
            string dbPath = FileSystem.AppDataDirectory;

            var db = new SQLiteConnection(Path.Combine(dbPath, DBFilename), true);
            // Only a name exactly equal to Name is deleted, and only the first such row. True is
            // returned even when nothing matched.
            var Match = db.Query<LocationDB>("select * from LocationDB where Name = ?", Name).FirstOrDefault();
            if (Match != null)
            {
                //Execute your Delete Query  
                db.RunInTransaction(() => { db.Delete(Match); });
            }

            db.Close();

            return true;



        }

    }
}
