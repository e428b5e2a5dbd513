/*
 * Contract for file previewers: a panel to display, extensions in upper case with a leading dot,
 * loading from bytes or from a path, and an optional text search.
 */
using System.Collections.Generic;
using System.Windows;

namespace RalnoRa.GC.Utils.PreviewFile
{
    public interface IFilePreviewer
    {
        void SetPreview(string fileName, byte[] content, bool forcedNewPanel = false);

        string FileName { get; set; }

        List<string> Extensions { get; }

        UIElement Panel { get; }
    }

    public interface IFilePreviewerSearch : IFilePreviewer
    {
        void FindText(string value);
    }
}
