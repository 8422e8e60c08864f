using SQLite;

namespace AlvaVel.Helpers
{
    //Nummern der Partner die mit der Übermittlung der Daten einverstanden sind
    public class SMSDB
    {

        /// <summary>
        /// Linked to LocationDB only through DeviceID, which is matched whole.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Phone { get; set; }
        public string DeviceID { get; set; }





    }
}
