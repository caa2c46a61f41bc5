/*
 * Plain record pairing a numeric id with a text string.
 */
namespace SpaceGame.XML
{
    #region XML Classes
    class DatapadTextData
    {
        public int _id;
        public string _text;
    }
    #endregion
}
