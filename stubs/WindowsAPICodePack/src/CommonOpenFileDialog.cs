// Stand-in for the outside "Windows API Code Pack" shell dialogs (Microsoft.WindowsAPICodePack.Dialogs),
// which no package registry serves. Only the members the program calls: CommonOpenFileDialog with
// IsFolderPicker, InitialDirectory, FileName, the Ensure* flags, Filters and ShowDialog(), shown with
// the Windows Forms folder and file dialogs.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// A filter of the file dialog: a display name and its extensions separated by commas or
    /// semicolons ("*.png;*.jpg" or "png,jpg").
    /// </summary>
    public class CommonFileDialogFilter
    {
        public string DisplayName { get; set; }
        public string ExtensionList { get; set; }

        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        internal string ToFormsFilter()
        {
            var patterns = ExtensionList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim())
                .Select(e => e.StartsWith("*") ? e : "*." + e.TrimStart('.'));
            string list = string.Join(";", patterns);
            return DisplayName + " (" + list + ")|" + list;
        }
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureValidNames { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.SelectedPath = InitialDirectory ?? string.Empty;
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            using (var dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = InitialDirectory ?? string.Empty;
                dialog.CheckFileExists = EnsureFileExists;
                dialog.CheckPathExists = EnsurePathExists;
                dialog.ValidateNames = EnsureValidNames;
                dialog.Filter = string.Join("|", Filters.Select(f => f.ToFormsFilter()));
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }
    }
}
