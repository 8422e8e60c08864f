/*
 * A SQLite-net table row whose Id the database assigns on insert.
 */
using SQLite;

namespace AlvaVel
{
    public class LocationDB
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string DeviceID { get; set; }
    }
}
