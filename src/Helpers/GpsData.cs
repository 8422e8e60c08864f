/*
 * Builds the path of TrackDatabase.db in the app data directory and checks whether the file
 * exists, without opening it or using the result.
 */
using Android.Widget;
using SQLite;
using System.IO;
using Xamarin.Essentials;


namespace AlvaVel.Helpers
{
    class GpsData
    {
        public async void CreateDB()
        {

            string DBFilename = "TrackDatabase.db";
            string dbPath = FileSystem.AppDataDirectory;
            var dbExists = File.Exists(dbPath + "/" + DBFilename);

        }


    }


}
