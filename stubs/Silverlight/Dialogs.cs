// Stand-in for the Silverlight 5 runtime's dialogs, images and paging view. MessageBox prints its
// text and answers as its caller set (OK unless set); the file dialogs return the file their caller
// chose (none: the dialog was cancelled); BitmapImage reads a JPEG's size and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows
{
    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public static class MessageBox
    {
        /// <summary>What the next OKCancel box answers.</summary>
        public static MessageBoxResult Answer = MessageBoxResult.OK;

        /// <summary>The text of the last box shown.</summary>
        public static string LastText;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            LastText = messageBoxText;
            Console.WriteLine("[MessageBox] " + messageBoxText);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
        }
    }
}

namespace System.Windows.Controls
{
    public class OpenFileDialog
    {
        /// <summary>The file the user picks; null cancels the dialog.</summary>
        public static FileInfo Chosen;

        public bool Multiselect { get; set; }
        public string Filter { get; set; }
        public FileInfo File { get; private set; }
        public IEnumerable<FileInfo> Files { get { return File == null ? new FileInfo[0] : new[] { File }; } }

        public bool? ShowDialog()
        {
            File = Chosen;
            return File != null;
        }
    }

    public class SaveFileDialog
    {
        /// <summary>The path the user picks; null cancels the dialog.</summary>
        public static string Chosen;

        private string _path;
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }

        public bool? ShowDialog()
        {
            _path = Chosen;
            return _path != null;
        }

        public Stream OpenFile()
        {
            return new FileStream(_path, FileMode.Create, FileAccess.Write);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>Reads the size from the JPEG's frame header; a stream that is no JPEG gives 0 x 0.</summary>
        public void SetSource(Stream streamSource)
        {
            var data = new MemoryStream();
            streamSource.CopyTo(data);
            var b = data.ToArray();
            PixelWidth = PixelHeight = 0;
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return;
            for (int i = 2; i + 8 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
            {
                if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
                {
                    PixelHeight = b[i + 5] << 8 | b[i + 6];
                    PixelWidth = b[i + 7] << 8 | b[i + 8];
                    return;
                }
            }
        }
    }
}

namespace System.Windows.Data
{
    /// <summary>A paged view over a list: the pager reads its item and page counts.</summary>
    public class PagedCollectionView : IEnumerable
    {
        private readonly List<object> _items;
        public PagedCollectionView(IEnumerable source) { _items = source.Cast<object>().ToList(); }
        public int PageSize { get; set; }
        public int ItemCount { get { return _items.Count; } }
        public int PageCount { get { return PageSize <= 0 ? 1 : (_items.Count + PageSize - 1) / PageSize; } }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }
}

// Namespaces the module imports and calls nothing from: one real type of each.
namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Media.Animation { public class Storyboard { } }
namespace System.Windows.Browser { public static class HtmlPage { } }
