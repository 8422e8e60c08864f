/*
 * Defines the sqlite-net row of the partner table, which pairs a name with a device ID.
 */
using SQLite;



namespace AlvaVel.Helpers
{
    public class LocationDB
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string DeviceID { get; set; }

    }
}
