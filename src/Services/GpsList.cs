using SQLite;

namespace AlvaVel.Services
{
    /// <summary>
    /// One fix waiting in LocationUpdateService until it is written to TrackDatabase.db.
    /// </summary>
    public class GpsList
    {
        public double Distance { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Speed { get; set; }
        public double Heading { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public bool Valid { get; set; }
    }

    /// <summary>
    /// The table of TrackDatabase.db. SQLite assigns Id on insert.
    /// </summary>
    public class GpsLogData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Speed { get; set; }
        public double Heading { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public bool Valid { get; set; }
    }
}
