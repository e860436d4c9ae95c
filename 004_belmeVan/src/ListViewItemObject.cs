/*
 * Holds one cell of a list row: text, an icon source, and flags for showing text, icon and button,
 * all false by default. Icon is rebuilt on every read: from IconPath as a resource image first,
 * else from the file's shell icon through GetFileIcon, else null.
 */
using System;
using System.Windows.Media.Imaging;

namespace belmeVan
{
    public class ListViewItemObject
    {
        public ListViewItemObject()
        {
            TextEnable = false;
            IconEnable = false;
            ButtonEnable = false;
        }

        public String IconPath { get; set; }

        public String FilePath { get; set; }

        public Boolean TextEnable { get; set; }
        public Boolean IconEnable { get; set; }

        public Boolean ButtonEnable { get; set; }
        public BitmapSource Icon
        {
            get
            {
                if (IconPath != null)
                {
                    BitmapSource image = new BitmapImage(new Uri(IconPath, UriKind.Relative));
                    return image;
                }
                else if (FilePath != null)
                {
                    CItem it = GetFileIcon(FilePath);
                    return it != null ? it.image : null;
                }
                return null;
            }
        }
        
        public String Text { get; set; }
        /// <summary>
        /// Returns null when Win32FileInfo cannot fill the item for the file.
        /// </summary>
        public CItem GetFileIcon(String filename)
        {
            CItem it = new CItem();
            if (Win32FileInfo.GetFileInfo(filename, ref it))
                return it;
            return null;
        }
    }
}
