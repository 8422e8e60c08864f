/*
 * Defines the sqlite-net row for offline entries. SQLite assigns Id on insert, and CreationDate is
 * stored as text.
 */
using SQLite;

namespace AlvaVel.Helpers
{
    public class OfflineDB
    {
 
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Label { get; set; }
        public string PictureLink { get; set; }
        public string Content { get; set; }
        public string CreationDate { get; set; }


    }
}
