// Stand-in for the StandaloneFileBrowser asset (namespace SFB): no dialog opens; the chosen path comes from the
// environment variable GAME_FILE_DIALOG_PATH. Unset or empty = the player cancels (callback with "" or an empty
// array). A folder: the save panel answers folder/defaultName.extension; otherwise the path itself is the answer.
// The callback runs at once, as the standalone (desktop) form of the asset does.
using System;
using System.IO;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>The setting that answers the dialogs.</summary>
        public const string PathVariable = "GAME_FILE_DIALOG_PATH";
        static string Chosen => Environment.GetEnvironmentVariable(PathVariable) ?? "";

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            string path = Chosen;
            if (path.Length > 0 && Directory.Exists(path))
                path = Path.Combine(path, string.IsNullOrEmpty(extension) ? defaultName : defaultName + "." + extension);
            cb?.Invoke(path);
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string path = Chosen;
            cb?.Invoke(path.Length > 0 ? new[] { path } : new string[0]);
        }
    }
}
