/*
 * Stores the measurement folder as plain text; stepping and resetting do nothing, so only
 * SetNewValue or text input change it.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Folder the measurements are saved in; chosen through a folder dialog, not stepped.
    /// </summary>
    public class DataFolderItem : ParameterItem
    {
        protected string _path = "";

        public string Path { get { return _path; } }

        public override string Name { get { return GuiResource.DataPath; } }
        public override string Unit { get { return ""; } }
        public override bool IsImageRepresentation { get { return false; } }
        public override bool IsStringRepresentation { get { return true; } }

        public override string ToString() { return _path; }

        public void SetNewValue(string path)
        {
            // Null is skipped and an equal path raises no event; the string is not checked against
            // the file system here.
            if (path == null || path == _path) return;
            _path = path;
            OnParameterChanged();
        }

        public override void TryToDecrement() { }
        public override void TryToIncrement() { }
        /// <summary>
        /// Text input goes straight through SetNewValue.
        /// </summary>
        public override void TryToSetNewValue(string strValue) { SetNewValue(strValue); }
        public override void SetDefaultValue() { }
    }
}
