/*
 * Holds one line of loading-screen text, identified by an id, that can show a percentage until it
 * is marked finished.
 */
namespace SpaceGame.States
{
    class LoadingTextLine
    {
        private string _message;
        private bool _hasPercent;
        private int _percent;
        private string _id;
        private bool _finished;

        public LoadingTextLine(string message, string id, bool hasPercent)
        {
            _message = message;
            _id = id;

            _hasPercent = hasPercent;
        }

        /// <summary>
        /// Replaces the text and the percent flag but keeps the id, percent and finished state.
        /// </summary>
        public void SetMessage(string message, bool hasPercent)
        {
            _message = message;
            _hasPercent = hasPercent;
        }

        public string GetCompiledTextLine()
        {
            // For example, the message Loading at 40 percent reads Loading (40%); once finished,
            // or without a percent, only the message is shown.
            if (_hasPercent && !_finished)
                return _message + " (" + _percent + "%)";
            else
                return _message;
        }

        public void SetPercent(int percent)
        {
            _percent = percent;
        }

        public void SetFinished(bool finished)
        {
            _finished = finished;
        }

        public bool IsFinished()
        {
            return _finished;
        }

        public string GetID()
        {
            return _id;
        }
    }
}
