/*
 * A plain record of one song's name, author, time, location, path and volume modifier, with a
 * read-write property for each.
 */
namespace SpaceGame.XML
{
    class SongData
    {
        private string _name;
        private string _author;
        private string _time;
        private string _location;
        private string _path;
        private float _volumeModifier;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }
        public string Time
        {
            get { return _time; }
            set { _time = value; }
        }
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        public float VolumeModifier
        {
            get { return _volumeModifier; }
            set { _volumeModifier = value; }
        }

        /// <summary>
        /// The empty constructor leaves every string null and the volume modifier at 0 until the
        /// properties are set.
        /// </summary>
        public SongData()
        {

        }
    }
}
