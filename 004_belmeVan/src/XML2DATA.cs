/*
 * Turns a flat string sequence into list rows for running processes and attached USB devices,
 * handing each row to a BackgroundWorker as soon as it is built. Conversion scans StructData for
 * the markers "ProcessID" and "USBID"; after each marker it calls a helper that reads the
 * following entries and returns the index the scan should resume from. Process entries run until
 * the next "USBID" marker, while USB entries run to the end of the array. Rows leave through
 * ReportProgress with a percentage of 0, so the worker must have WorkerReportsProgress enabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace belmeVan
{
    public class XML2DATA
    {
        /// <summary>
        /// Used by every log call; only the three-argument Conversion sets it, so the two-argument
        /// overload keeps whatever log an earlier call stored.
        /// </summary>
        private Log log;
        private BackgroundWorker _backgroundWorker;
        public List<ListViewItems> Conversion(StringStruct ss, BackgroundWorker _backgroundWorker, Log log)
        {
            this.log = log;
            return Conversion(ss, _backgroundWorker);
        }

        public List<ListViewItems> Conversion(StringStruct ss, BackgroundWorker _backgroundWorker)
        {
            this._backgroundWorker = _backgroundWorker;
            List<ListViewItems> list = new List<ListViewItems>();
            for (int i = 0; i < ss.StructData.Length; i++)
            {
                // The process helper returns the index of a following "USBID" marker, so the check
                // just below sees that marker in the same pass and reads the USB section at once.
                // If no marker follows, the helper returns this same index and the scan moves on
                // one entry at a time.
                if (ss.StructData[i] == "ProcessID")
                {
                    Log.LogWrite(log, LogType.Info, "XML2DATA.Conversion", "Add application information");
                    i = GetProcessInfo(i, ss, list);
                }
                if (ss.StructData[i] == "USBID")
                {
                    Log.LogWrite(log, LogType.Info, "XML2DATA.Conversion", "Add USB information");
                    i = GetUSBInfo(i, ss, list);
                }
            }
            return list;
        }

        private int GetProcessInfo(int i, StringStruct ss, List<ListViewItems> ListViewItemsArray)
        {
            for (int j = i + 1; j < ss.StructData.Length; j++)
            {
                if (ss.StructData[j] == "USBID")
                {
                    i = j;
                    break;
                }
                try
                {
                    // Any failure while parsing the entry, looking up the process (for example one
                    // that has already exited) or reading its main module lands in the catch
                    // below, which logs it and moves to the next entry.
                    ProcessInfo pinfo = new ProcessInfo(ss.StructData[j]);

                    Process processById = Process.GetProcessById(pinfo.ID);
                    pinfo.MainWindowTitle = processById.MainWindowTitle;
                    pinfo.FileName = processById.MainModule.FileName;
                    // Processes with an empty window title or module path get no row.
                    if (pinfo.MainWindowTitle == "" || pinfo.FileName == "")
                    {
                        Log.LogWrite(log, LogType.Info, "XML2DATA.GetProcessInfo", "continue");
                        continue;
                    }
                    Log.LogWrite(log, LogType.Info, "XML2DATA.GetProcessInfo", "processInfo.MainWindowTitle: " + pinfo.MainWindowTitle + ", processInfo.FileName: " + pinfo.FileName);
                    // The main window handle is kept as a 32-bit value on the item for use when
                    // the row's close command is sent.
                    pinfo.Handle = processById.MainWindowHandle.ToInt32();
                    ListViewItems listViewItems;

                    // Usage strictly above 3.0 gets the red status icon: 3.5 is red, exactly 3.0
                    // is yellow. Both variants show a close button in the third column.
                    if (pinfo.CPUUsage > 3.0)
                    {
                        listViewItems = new ListViewItems
                        {
                            col1 = new ListViewItemObject
                            {
                                IconPath = ICON_TYPE.RedIcon,
                                IconEnable = true
                            },
                            col2 = new ListViewItemObject
                            {
                                IconEnable = true,
                                TextEnable = true
                            },
                            col3 = new ListViewItemObject
                            {
                                IconPath = ICON_TYPE.CloseIcon,
                                IconEnable = true
                            }
                        };
                    }
                    else
                    {
                        listViewItems = new ListViewItems
                        {
                            col1 = new ListViewItemObject
                            {
                                IconPath = ICON_TYPE.YellowIcon,
                                IconEnable = true
                            },
                            col2 = new ListViewItemObject
                            {
                                IconEnable = true,
                                TextEnable = true
                            },
                            col3 = new ListViewItemObject
                            {
                                IconPath = ICON_TYPE.CloseIcon,
                                IconEnable = true
                            }
                        };
                    }
                    listViewItems.ItemType = ItemTypes.Process;
                    listViewItems.ItemProcess = pinfo;
                    listViewItems.col2.Text = listViewItems.ItemProcess.MainWindowTitle;
                    listViewItems.col2.FilePath = listViewItems.ItemProcess.FileName;
                    _backgroundWorker.ReportProgress(0, listViewItems);
                }
                catch (System.Exception ex)
                {
                    Log.LogWrite(log, LogType.Error, "XML2DATA.Conversion", "Process get failed: " + ex.Message);
                }
            }
            return i;
        }

        private int GetUSBInfo(int i, StringStruct ss, List<ListViewItems> ListViewItemsArray)
        {
            UsbTopology consumptionTopology = new UsbTopology();
            // The topology is read once per call, and a null result becomes an empty list so the
            // loops below simply find no matches.
            List<DeviceInfo> topology = consumptionTopology.GetTopology() ?? new List<DeviceInfo>();
            // No end marker is checked here, so every entry after "USBID" up to the end of the
            // array is treated as a device id.
            for (int j = i + 1; j < ss.StructData.Length; j++)
            {
                foreach (DeviceInfo deviceInfo in topology)
                {
                    string usbId = ss.StructData[j];
                    // Substring match: one id can match several devices, and an empty id matches
                    // every device because IndexOf with an empty string returns 0.
                    if (deviceInfo.Owner.DeviceId.IndexOf(usbId) >= 0)
                    {
                        ListViewItems listViewItems = new ListViewItems
                        {
                            col1 = new ListViewItemObject
                            {
                                IconPath = ICON_TYPE.RedIcon,
                                IconEnable = true
                            },
                            col2 = new ListViewItemObject
                            {
                                IconEnable = true,
                                TextEnable = true
                            },
                            col3 = new ListViewItemObject
                            {
                                IconPath = ICON_TYPE.EjectIcon,
                                IconEnable = true
                            }
                        };
                        listViewItems.ItemType = ItemTypes.Device;
                        listViewItems.ItemHandle = deviceInfo.Owner.Handle;
                        listViewItems.col2.Text = deviceInfo.DeviceName;
                        listViewItems.col2.FilePath = deviceInfo.PartitionInfo.Disk;
                        _backgroundWorker.ReportProgress(0, listViewItems);
                        Log.LogWrite(log, LogType.Error, "XML2DATA.Conversion", "GetUSBInfo: FilePAth:" + deviceInfo.PartitionInfo.Disk);
                    }
                    // The resume index advances only while the topology has devices; with an empty
                    // topology the marker index is returned and Conversion rescans the ids one by
                    // one.
                    i = j; 
                }
            }
            return i;
        }
    }
}
