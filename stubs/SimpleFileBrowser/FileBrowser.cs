// Replacement for the SimpleFileBrowser dialog: prints the title and reads the chosen path from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public enum PickMode { Files }

        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public class Filter
        {
            internal readonly string extension;

            public Filter(string name, string extension)
            {
                this.extension = extension;
            }
        }

        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        private static List<Filter> filters = new List<Filter>();
        private static string defaultFilter;

        public static void SetFilters(bool showAllFilesFilter, params Filter[] newFilters)
        {
            filters = new List<Filter>(newFilters ?? new Filter[0]);
            defaultFilter = null;
        }

        public static bool SetDefaultFilter(string extension)
        {
            foreach (Filter f in filters)
            {
                if (string.Equals(f.extension, extension, StringComparison.OrdinalIgnoreCase))
                {
                    defaultFilter = f.extension;
                    return true;
                }
            }
            return false;
        }

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection,
            string initialPath, string initialFilename, string title, string saveButtonText)
        {
            // Callbacks run before this returns, and pickMode and multi-selection are ignored; the
            // real dialog calls them later, once the user closes it.
            Ask(true, initialPath, initialFilename, title, saveButtonText);
            if (Success)
            {
                if (onSuccess != null)
                {
                    onSuccess(Result);
                }
            }
            else if (onCancel != null)
            {
                onCancel();
            }
            return true;
        }

        public static IEnumerator WaitForSaveDialog(PickMode pickMode, bool allowMultiSelection, string initialPath,
            string initialFilename, string title, string saveButtonText)
        {
            Ask(true, initialPath, initialFilename, title, saveButtonText);
            yield return null;   // as with the real dialog, the waiting coroutine goes on in a later frame
        }

        public static IEnumerator WaitForLoadDialog(PickMode pickMode, bool allowMultiSelection, string initialPath,
            string initialFilename, string title, string loadButtonText)
        {
            Ask(false, initialPath, initialFilename, title, loadButtonText);
            // Ends without waiting a frame, unlike the real dialog's coroutine, which waits until
            // the dialog closes.
            yield break;
        }

        // One line of standard input is one answer; an empty line or the end of input cancels.
        // As in the real dialog, a load must name something that exists (else it asks again), and a
        // saved file name without an extension gets the selected filter's extension.
        private static void Ask(bool save, string initialPath, string initialFilename, string title, string buttonText)
        {
            Success = false;
            Result = null;
            string ext = defaultFilter ?? (filters.Count > 0 ? filters[0].extension : null);
            Console.WriteLine(title + " [" + buttonText + "]" + (string.IsNullOrEmpty(initialFilename) ? "" : " suggested: " + initialFilename + ext)
                + " - enter a path, an empty line cancels:");
            while (true)
            {
                string line = Console.In.ReadLine();
                if (line == null || line.Trim().Trim('"').Length == 0)
                {
                    Console.WriteLine("Dialog cancelled.");
                    return;
                }
                string path = line.Trim().Trim('"');
                path = string.IsNullOrEmpty(initialPath) ? Path.GetFullPath(path) : Path.GetFullPath(path, Path.GetFullPath(initialPath));
                if (save && !string.IsNullOrEmpty(ext) && !Path.HasExtension(path))
                {
                    path += ext;
                }
                bool isFile = File.Exists(path), isDir = Directory.Exists(path);
                bool ok = save ? !isDir : isFile;
                if (ok)
                {
                    Success = true;
                    Result = new string[] { path };
                    return;
                }
                Console.WriteLine("Not a valid choice: " + path + " - enter another path, an empty line cancels:");
            }
        }
    }
}
