namespace AlvaVel.Services
{
    public class LocationUpdateServiceBinder : Android.OS.Binder
    {
        protected LocationUpdateService service;

        public LocationUpdateService Service
        {
            get { return service; }
        }

        /// <summary>
        /// The binder never changes IsBound. Whoever binds or unbinds has to keep it current.
        /// </summary>
        public bool IsBound { get; set; }

        public LocationUpdateServiceBinder(LocationUpdateService service)
        {
            this.service = service;
        }
    }
}
