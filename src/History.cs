using System.Data.OleDb;
using System.Collections.Generic;

namespace jalvoza.lanrera
{
    /// <summary>
    /// Keeps entered query texts for stepping back and forth; slot 0 always holds an empty string
    /// so stepping past the oldest entry shows a blank box.
    /// </summary>
    internal class History
    {
        List<string> history = new List<string>();

        public History() => history.Add(string.Empty);

        private int _index = 0;
        /// <summary>
        /// Reads never return below 0; setting any value past the end pins the index to the last
        /// entry, so Add with int.MaxValue points it at the newest item.
        /// </summary>
        private int Intex
        {
            get
            {
                if (_index >= 0) return _index;
                else return 0;
            }
            set
            {
                _index = value < history.Count ? value : _index = history.Count - 1;
            }
        }

        enum Step { up, down }

        Step step;
        public void Add(string text)
        {
            Intex = int.MaxValue;
            history.Add(text);
        }

        public string Up()
        {
            string res;
            // After a Down, the index already sits one past what was shown, so it is moved before
            // reading; otherwise it reads then moves.
            if (step == Step.down) res = history[--Intex];
            else res = history[Intex--];
            step = Step.up;
            return res;
        }

        public string Down()
        {
            string res;
            // Mirrors Up: after an Up the index sits one before what was shown, so it is moved
            // first to avoid repeating the same entry.
            if (step != Step.down) res = history[++Intex];
            else res = history[Intex++];
            step = Step.down;
            return res;
        }
    }
}
