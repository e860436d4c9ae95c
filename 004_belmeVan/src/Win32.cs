/*
 * Reads a file's shell icon, display name and type name through SHGetFileInfoW and stores them in
 * a CItem, with the icon converted to a WPF BitmapSource.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace belmeVan
{
	public class Win32
	{
		[DllImport("shell32.dll", CharSet=CharSet.Unicode, ExactSpelling=true)]
		public static extern IntPtr SHGetFileInfoW(string pszPath, FileAttributesFlags dwFileAttributes, ref SHFILEINFOW psfi, uint  cbSizeFileInfo, ShellFileInfoFlags uFlags);

		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);
	}

	public class Win32FileInfo
	{
		/// <summary>
		/// Returns true in every case; the item is filled from the structure as SHGetFileInfoW
		/// leaves it.
		/// </summary>
		public static bool GetFileInfo(string fileName, ref CItem item)
		{
			SHFILEINFOW fileInfo;
			fileInfo = new SHFILEINFOW();
			
			Win32.SHGetFileInfoW(fileName, FileAttributesFlags.FILE_ATTRIBUTE_NORMAL, 
			                     ref fileInfo,
			                     (uint)Marshal.SizeOf(fileInfo),
			                     ShellFileInfoFlags.SHGFI_ICON|ShellFileInfoFlags.SHGFI_DISPLAYNAME|ShellFileInfoFlags.SHGFI_TYPENAME);
			item.image = Imaging.CreateBitmapSourceFromHIcon(fileInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			// The bitmap holds its own copy of the icon, so the shell's icon handle is destroyed.
			Win32.DestroyIcon(fileInfo.hIcon);
			item.type = fileInfo.szTypeName;
			item.name = fileInfo.szDisplayName;
			return true;
		}
	}

	/// <summary>
	/// Holds the results of GetFileInfo: the icon bitmap, the display name and the type name.
	/// </summary>
	public class CItem
	{
		public BitmapSource image{get; set;}
		public string name{get; set;}
		public string type{get; set;}
	}
}
