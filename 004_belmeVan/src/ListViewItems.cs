/*
 * One row of a list: its ItemTypes kind, process info, window handle and the cells of its three
 * columns.
 */
using System;

namespace belmeVan
{
    public class ListViewItems
    {        
        /// <summary>
        /// Gets or sets which ItemType 
        /// </summary>
        public ItemTypes ItemType { get; set; }

        public ProcessInfo ItemProcess { get; set; }

        public IntPtr ItemHandle { get; set; }

        public ListViewItemObject col1 { get; set; }
        public ListViewItemObject col2 { get; set; }
        public ListViewItemObject col3 { get; set; }
    }
}
