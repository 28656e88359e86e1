// Stand-in of SimpleFileBrowser: the load dialog returns the path in UNITY_FILE_PICK, or is cancelled when it is unset.
using System;
using System.Collections;
using System.IO;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;
            public Filter(string name, params string[] extensions) { this.name = name; this.extensions = extensions; }
        }

        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) { }
        /// <summary>
        /// Filters are ignored here and this always reports true, while SimpleFileBrowser returns
        /// false when no set filter has the given extension.
        /// </summary>
        public static bool SetDefaultFilter(string defaultFilter) => true;

        public static IEnumerator WaitForLoadDialog(PickMode pickMode = PickMode.Files, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            Success = false;
            Result = null;
            yield return null;
            var pick = Environment.GetEnvironmentVariable("UNITY_FILE_PICK");
            Success = !string.IsNullOrEmpty(pick);
            Result = Success ? new[] { Path.GetFullPath(pick) } : null;
        }
    }

    public static class FileBrowserHelpers
    {
        public static byte[] ReadBytesFromFile(string sourcePath) => File.ReadAllBytes(sourcePath);
    }
}
