/*
 * Holds a text of at most 20 characters plus a caret position, for a WPF view that draws each
 * character and each caret slot as a separate bound cell. Symbol1..Symbol20 expose one character
 * each. Caret0..Caret20 expose a brush that is black only at the caret slot. Editing methods
 * rebuild the string from substrings around the caret, then raise change notifications for every
 * cell so the view refreshes. The caret stays between 0 and the text length.
 */
using System.Windows.Media;
using WPFShared;

namespace MiraNeoDesktop
{
    public class SilentTextBoxViewModel : ViewModelBase
    {
        /// <summary>
        /// Maximum number of characters. It is also the index of the last caret slot, the one after
        /// the twentieth character.
        /// </summary>
        protected const int MAXIMAL_LENGTH = 20;

        protected string _text;
        /// <summary>
        /// Index of the gap the caret sits in: 0 is before the first character, and _text.Length is
        /// after the last.
        /// </summary>
        protected int _caretPosition;

        #region Symbol 1..20

        /// <summary>
        /// Each Symbol property returns the character at its one-based cell, or an empty string
        /// when the text is shorter. For "abc", Symbol3 is "c" and Symbol4 is "".
        /// </summary>
        public string Symbol1 { get { return _text.Length <= 0 ? "" : _text[0].ToString(); } }
        public string Symbol2 { get { return _text.Length <= 1 ? "" : _text[1].ToString(); } }
        public string Symbol3 { get { return _text.Length <= 2 ? "" : _text[2].ToString(); } }
        public string Symbol4 { get { return _text.Length <= 3 ? "" : _text[3].ToString(); } }
        public string Symbol5 { get { return _text.Length <= 4 ? "" : _text[4].ToString(); } }
        public string Symbol6 { get { return _text.Length <= 5 ? "" : _text[5].ToString(); } }
        public string Symbol7 { get { return _text.Length <= 6 ? "" : _text[6].ToString(); } }
        public string Symbol8 { get { return _text.Length <= 7 ? "" : _text[7].ToString(); } }
        public string Symbol9 { get { return _text.Length <= 8 ? "" : _text[8].ToString(); } }
        public string Symbol10 { get { return _text.Length <= 9 ? "" : _text[9].ToString(); } }
        public string Symbol11 { get { return _text.Length <= 10 ? "" : _text[10].ToString(); } }
        public string Symbol12 { get { return _text.Length <= 11 ? "" : _text[11].ToString(); } }
        public string Symbol13 { get { return _text.Length <= 12 ? "" : _text[12].ToString(); } }
        public string Symbol14 { get { return _text.Length <= 13 ? "" : _text[13].ToString(); } }
        public string Symbol15 { get { return _text.Length <= 14 ? "" : _text[14].ToString(); } }
        public string Symbol16 { get { return _text.Length <= 15 ? "" : _text[15].ToString(); } }
        public string Symbol17 { get { return _text.Length <= 16 ? "" : _text[16].ToString(); } }
        public string Symbol18 { get { return _text.Length <= 17 ? "" : _text[17].ToString(); } }
        public string Symbol19 { get { return _text.Length <= 18 ? "" : _text[18].ToString(); } }
        public string Symbol20 { get { return _text.Length <= 19 ? "" : _text[19].ToString(); } }

        /// <summary>
        /// Notifies all twenty cells, because an edit can shift every character after the caret.
        /// </summary>
        protected void UpdateText()
        {
            OnPropertyChanged("Symbol1");
            OnPropertyChanged("Symbol2");
            OnPropertyChanged("Symbol3");
            OnPropertyChanged("Symbol4");
            OnPropertyChanged("Symbol5");
            OnPropertyChanged("Symbol6");
            OnPropertyChanged("Symbol7");
            OnPropertyChanged("Symbol8");
            OnPropertyChanged("Symbol9");
            OnPropertyChanged("Symbol10");
            OnPropertyChanged("Symbol11");
            OnPropertyChanged("Symbol12");
            OnPropertyChanged("Symbol13");
            OnPropertyChanged("Symbol14");
            OnPropertyChanged("Symbol15");
            OnPropertyChanged("Symbol16");
            OnPropertyChanged("Symbol17");
            OnPropertyChanged("Symbol18");
            OnPropertyChanged("Symbol19");
            OnPropertyChanged("Symbol20");
        }

        #endregion

        #region Caret0 .. Caret20
        /// <summary>
        /// Black marks the caret slot and every other slot is white, so exactly one of the 21 slots
        /// shows a caret.
        /// </summary>
        protected Brush GetCaretBrush(int position)
        {
            return _caretPosition != position ? Brushes.White : Brushes.Black;
        }

        public Brush Caret0 { get { return GetCaretBrush(0); } }
        public Brush Caret1 { get { return GetCaretBrush(1); } }
        public Brush Caret2 { get { return GetCaretBrush(2); } }
        public Brush Caret3 { get { return GetCaretBrush(3); } }
        public Brush Caret4 { get { return GetCaretBrush(4); } }
        public Brush Caret5 { get { return GetCaretBrush(5); } }
        public Brush Caret6 { get { return GetCaretBrush(6); } }
        public Brush Caret7 { get { return GetCaretBrush(7); } }
        public Brush Caret8 { get { return GetCaretBrush(8); } }
        public Brush Caret9 { get { return GetCaretBrush(9); } }
        public Brush Caret10 { get { return GetCaretBrush(10); } }
        public Brush Caret11 { get { return GetCaretBrush(11); } }
        public Brush Caret12 { get { return GetCaretBrush(12); } }
        public Brush Caret13 { get { return GetCaretBrush(13); } }
        public Brush Caret14 { get { return GetCaretBrush(14); } }
        public Brush Caret15 { get { return GetCaretBrush(15); } }
        public Brush Caret16 { get { return GetCaretBrush(16); } }
        public Brush Caret17 { get { return GetCaretBrush(17); } }
        public Brush Caret18 { get { return GetCaretBrush(18); } }
        public Brush Caret19 { get { return GetCaretBrush(19); } }
        /// <summary>
        /// Slot 20 lies after the last allowed character and is reached only when the text holds 20
        /// characters.
        /// </summary>
        public Brush Caret20 { get { return GetCaretBrush(MAXIMAL_LENGTH); } }

        protected void UpdateCaret()
        {
            OnPropertyChanged("Caret0");
            OnPropertyChanged("Caret1");
            OnPropertyChanged("Caret2");
            OnPropertyChanged("Caret3");
            OnPropertyChanged("Caret4");
            OnPropertyChanged("Caret5");
            OnPropertyChanged("Caret6");
            OnPropertyChanged("Caret7");
            OnPropertyChanged("Caret8");
            OnPropertyChanged("Caret9");
            OnPropertyChanged("Caret10");
            OnPropertyChanged("Caret11");
            OnPropertyChanged("Caret12");
            OnPropertyChanged("Caret13");
            OnPropertyChanged("Caret14");
            OnPropertyChanged("Caret15");
            OnPropertyChanged("Caret16");
            OnPropertyChanged("Caret17");
            OnPropertyChanged("Caret18");
            OnPropertyChanged("Caret19");
            OnPropertyChanged("Caret20");
        }

        #endregion

        public SilentTextBoxViewModel()
        {
            _text = "";
            _caretPosition = 0;
        }

        /// <summary>
        /// Null or empty input clears the text. Longer input is cut to its first 20 characters. The
        /// caret always moves to the end: for a 25-character input, 20 characters are kept and the
        /// caret becomes 20.
        /// </summary>
        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                _text = "";
                _caretPosition = 0;
            }
            else
            {
                if (text.Length > MAXIMAL_LENGTH)
                {
                    text = text.Substring(0, MAXIMAL_LENGTH);
                }

                _text = text;
                _caretPosition = _text.Length;
            }

            UpdateText();
            UpdateCaret();
        }

        public string GetText()
        {
            return _text;
        }

        public void InsertSymbol(string symbol)
        {
            // The literal "..." counts as three characters. Any other symbol contributes only its
            // first character, so symbol needs at least one. An insert that would pass 20
            // characters is dropped unchanged: with 18 characters, "..." is refused but a single
            // symbol is accepted.
            var symbolsToInsert = string.Compare(symbol, "...") == 0 ? 3 : 1;

            // check length
            if (_text.Length + symbolsToInsert > MAXIMAL_LENGTH) return;

            // insert symbol and change caret position
            if (_text.Length == _caretPosition)
            {
                _text += symbol.Substring(0, symbolsToInsert);
            }
            else // insert to _caretPosition 
            {
                // Example: text "abcd", caret 2 and symbol "x" give "ab"+"x"+"cd" = "abxcd" with
                // caret 3.
                var part1 = _text.Substring(0, _caretPosition);
                var part2 = symbol.Substring(0, symbolsToInsert);
                var part3 = _text.Substring(_caretPosition);

                _text = part1 + part2 + part3;
            }

            _caretPosition += symbolsToInsert;

            UpdateText();
            UpdateCaret();
        }

        /// <summary>
        /// Overwrites the character at the caret with the first character of symbol, even for
        /// "...", and moves the caret right. The length does not change, so no limit check is
        /// needed. At the end of the text it falls back to InsertSymbol, which applies the limit
        /// and the three-character rule.
        /// </summary>
        public void ReplaceSymbol(string symbol)
        {
            // replacing is identical to inserting in the end of string
            if (_text.Length == _caretPosition)
            {
                InsertSymbol(symbol);
                return;
            }

            var part1 = _text.Substring(0, _caretPosition);
            var part2 = symbol[0].ToString();
            // Example: text "abcd", caret 1 and symbol "x" give "a"+"x"+"cd" = "axcd" with caret
            // 2.
            var part3 = _text.Substring(_caretPosition + 1);

            _text = part1 + part2 + part3;

            _caretPosition++;

            UpdateText();
            UpdateCaret();
        }

        /// <summary>
        /// Removes symbol to the left of caret.
        /// </summary>
        public void RemoveSymbolLeft()
        {
            // check caret position
            if (_caretPosition == 0)
            {
                return;
            }

            // remove symbol
            var part1 = _text.Substring(0, _caretPosition - 1);
            // Example: text "abcd" with caret 2 gives "a"+"cd" = "acd" with caret 1, so the caret
            // stays right after "a".
            var part2 = _text.Substring(_caretPosition);

            _text = part1 + part2;
            _caretPosition--;

            UpdateText();
            UpdateCaret();
        }

        /// <summary>
        /// Deletes the character at the caret. The caret index stays the same because the following
        /// characters move left into its slot. At the end of the text nothing happens.
        /// </summary>
        public void RemoveSymbolRight()
        {
            // check caret position
            if (_caretPosition == _text.Length)
            {
                return;
            }

            // remove symbol
            var part1 = _text.Substring(0, _caretPosition);
            var part2 = _text.Substring(_caretPosition + 1);

            _text = part1 + part2;

            UpdateText();
            UpdateCaret();
        }

        /// <summary>
        /// Moves the caret without editing and stops at 0. Only the caret brushes are refreshed,
        /// since the characters are unchanged.
        /// </summary>
        public void ShiftCaretToLeft()
        {
            if (_caretPosition == 0)
            {
                return;
            }

            _caretPosition--;

            UpdateCaret();
        }

        /// <summary>
        /// Stops at the text length, so the caret never passes the last character.
        /// </summary>
        public void ShiftCaretToRight()
        {
            if (_caretPosition == _text.Length)
            {
                return;
            }

            _caretPosition++;

            UpdateCaret();
        }
    }
}
