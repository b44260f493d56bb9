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
        private int Index
        {
            get
            {
                if (_index >= 0) return _index;
                else return 0;
            }
            set
            {
                _index = value < history.Count ? value : history.Count - 1;
            }
        }

        public void Add(string text)
        {
            history.Add(text);
            Index = int.MaxValue;
        }

        // The index sits on the entry shown last; each step moves it, then reads through the
        // clamped getter, so neither direction repeats an entry except at the ends.
        public string Up()
        {
            Index--;
            return history[Index];
        }

        public string Down()
        {
            Index++;
            return history[Index];
        }
    }
}
