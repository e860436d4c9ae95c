/*
 * Walks the local machine's Plug and Play device tree through cfgmgr32 and collects leaf devices
 * of one setup class that sit under a fixed chain of parent devices. GetTopology opens a machine
 * handle and starts RetrieveSubNodes at the root's first child. The recursion shares that handle,
 * the depth counter level and the result list. CheckClassID prunes each level so that only the
 * expected path is followed, and the getters read registry properties and WMI data for each kept
 * node.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Management;
using System.Collections.Generic;

namespace belmeVan
{
	class UsbTopology
	{
		[DllImport("cfgmgr32", CharSet=CharSet.Auto)]
			public static extern uint CM_Connect_Machine(string UNCServerName, ref IntPtr phMachine);
	
		[DllImport("cfgmgr32")]
			public static extern uint CM_Disconnect_Machine(IntPtr hMachine);
	
		[DllImport("cfgmgr32", CharSet=CharSet.Auto)]
			public static extern uint CM_Locate_DevNode_Ex(ref IntPtr pdnDevInst,IntPtr pDeviceID,uint ulFlags,IntPtr hMachine);
	
		[DllImport("cfgmgr32", CharSet=CharSet.Auto)]
			public static extern uint CM_Get_Child_Ex(ref IntPtr pdnDevInst, IntPtr pDeviceID, uint ulFlags, IntPtr hMachine);
	
		[DllImport("cfgmgr32", CharSet=CharSet.Auto)]
			public static extern uint CM_Get_Sibling_Ex(ref IntPtr pdnDevInst, IntPtr pDeviceID, uint ulFlags, IntPtr hMachine);
	
		[DllImport("cfgmgr32", CharSet=CharSet.Auto)]
			public static extern uint CM_Get_Device_ID_Ex(IntPtr dnDevInst, byte[] Buffer, uint BufferLen, uint ulFlags, IntPtr hMachine);
	
		[DllImport("cfgmgr32", CharSet=CharSet.Auto)]
			public static extern uint CM_Get_DevNode_Registry_Property_Ex(IntPtr dnDevInst, uint ulProperty, IntPtr pulRegDataType, byte[] Buffer, ref uint pulLength, uint ulFlags, IntPtr hMachine);
	
		[DllImport("cfgmgr32")]
		public static extern int CM_Request_Device_Eject_Ex(IntPtr dnDevInst,out PNP_VETO_TYPE pVetoType,StringBuilder pszVetoName,int ulNameLength,int ulFlags, IntPtr hMachine);
	
		/// <summary>
		/// The lengths are in characters, and callers double them to get UTF-16 byte sizes.
		/// </summary>
		enum Constants
		{
			CR_SUCCESS = 0x00000000,
			CM_DRP_DEVICEDESC = 0x00000001,     // DeviceDesc (R/W)
				CM_DRP_HARDWAREID = 0x00000002,     // HardwareID (R/W)
				CM_DRP_CLASSGUID = 0x00000009,     // ClassGUID (R/W)
				CM_DRP_FRIENDLYNAME         = 0x0000000D,           // FriendlyName (R/W)
				CM_DRP_LOCATION_INFORMATION         = 0x0000000E,           // LocationInformation (R/W)
				MAX_PATH                    = 260,
				MAX_GUID_STRING_LEN         = 39,   // 38 chars + terminating null
				MAX_DEVICE_ID_LEN           = 200,
			}
	
		/// <summary>
		/// Set by GetTopology and used by every query in the walk; it is valid only between connect
		/// and disconnect.
		/// </summary>
		IntPtr m_hMachine = IntPtr.Zero;

		/// <summary>
		/// This is a field, so a second GetTopology call on the same instance appends to the list
		/// it returned before.
		/// </summary>
		List<DeviceInfo> deviceInfoArray = new List<DeviceInfo>();

		/// <summary>
		/// Returns null when the connection fails; otherwise it returns the list filled by the
		/// walk, which is empty if no node passes the filters.
		/// </summary>
		public List<DeviceInfo> GetTopology()
		{
			if (CM_Connect_Machine(System.Environment.MachineName, ref m_hMachine) == (uint)Constants.CR_SUCCESS)
			{
				IntPtr dn = IntPtr.Zero;
				// A null device ID pointer locates the root node; its first child starts the walk
				// at level 1.
				CM_Locate_DevNode_Ex(ref dn, IntPtr.Zero, 0, m_hMachine);

				IntPtr child = IntPtr.Zero;
				CM_Get_Child_Ex(ref child, dn, 0, m_hMachine);
				DeviceInfo di = new DeviceInfo();
				RetrieveSubNodes(child, di);
				CM_Disconnect_Machine(m_hMachine);
				return deviceInfoArray;
			}
			return null;
		}
	
		/// <summary>
		/// Depth of the sibling list being walked: RetrieveSubNodes raises it on entry and lowers
		/// it on exit, so the root's children are at 1.
		/// </summary>
		int level = 0;

		/// <summary>
		/// These are compared against lower-cased class GUIDs, so they must stay lower case.
		/// </summary>
		string UsbGuid = "{36fc9e60-c465-11cf-8056-444553540000}";
		string SystemGuid = "{4d36e97d-e325-11ce-bfc1-08002be10318}";

		/// <summary>
		/// Visits dn and all its later siblings. A node that passes the filter is filled into di.
		/// If it has children, the walk recurses with a new DeviceInfo whose Owner is di. If it has
		/// none, it is added when its class GUID matches. Each result is therefore a leaf, and its
		/// Owner chain holds its kept ancestors.
		/// </summary>
		void RetrieveSubNodes(IntPtr dn,DeviceInfo di)
		{
			level++;
			do
			{
				IntPtr devinstChild = System.IntPtr.Zero;
				IntPtr devinstNext = System.IntPtr.Zero;

				// The next sibling is read first; a failure yields zero, which ends the loop after
				// this node.
				if (CM_Get_Sibling_Ex(ref devinstNext, dn, 0, m_hMachine) != (uint)Constants.CR_SUCCESS)
				{
					devinstNext = System.IntPtr.Zero;
				}
	
				// 39 characters times two gives 78 bytes, enough for a braced GUID and its null in
				// UTF-16.
				uint ulLen = (uint)Constants.MAX_GUID_STRING_LEN * 2;
				byte[] RegBuffer = new byte[ulLen];
	
				// Nodes with no readable class GUID are skipped together with their whole subtree.
				uint ret = CM_Get_DevNode_Registry_Property_Ex(dn, (uint)Constants.CM_DRP_CLASSGUID, IntPtr.Zero, RegBuffer, ref ulLen, 0, m_hMachine);
				if (ret == (uint)Constants.CR_SUCCESS)
				{
	
					int BufferLen = (int)Constants.MAX_DEVICE_ID_LEN * 2;
					byte[] Buffer = new byte[BufferLen];
					CM_Get_Device_ID_Ex(dn, Buffer, (uint)Constants.MAX_DEVICE_ID_LEN, 0, IntPtr.Zero);
					string sStr = Encoding.Unicode.GetString(Buffer);
					// The device ID is the text up to the first null, so it must be
					// null-terminated within the 400-byte buffer.
					string DeviceID = sStr.Substring(0,sStr.IndexOf('\0'));
	
					string ClassGuid=GetClassGuid(dn);
					
					// CheckClassID returns true for nodes to leave out.
					if (!CheckClassID(ref DeviceID , ref ClassGuid))
					{
						
						
						string DeviceName=GetDeviceName(dn);
						
						di.Handle= dn;
						
						di.DeviceName=DeviceName;
						di.DeviceId=DeviceID;
						
						string HardwareID=GetHardwareID(dn);
						
						di.HardwareId=HardwareID;
						di.ClassGuid=ClassGuid;
	
						string LocationInformation=GetLocation(dn);
	
						di.Location=LocationInformation;
						
						string Partition= GetPartition(DeviceID);
						
						di.PartitionInfo=new Partition(Partition);
						
						

						string Enable=string.Empty;
						
						// The WMI instance name looked up is the device ID with "_0" appended.
						GetEnable(DeviceID+@"_0", ref Enable);
	
						if (CM_Get_Child_Ex(ref devinstChild,  dn,0,m_hMachine) == (uint)Constants.CR_SUCCESS)
						{
							DeviceInfo di2 = new DeviceInfo();
	
							di2.Owner = di;
							RetrieveSubNodes(devinstChild, di2);
						}
						else
						{
							// Only childless nodes whose class GUID contains this value are
							// collected.
							if(di.ClassGuid.ToLower().IndexOf("4d36e967-e325-11ce-bfc1-08002be10318")>=0)
																			{
																				deviceInfoArray.Add(di);
																			}
						}								
						
					}

				}
				
				// A fresh object for the next sibling, with the same Owner, keeps entries already
				// added from being overwritten.
				di=new DeviceInfo { Owner = di.Owner };
				dn = devinstNext;
			} while (dn != System.IntPtr.Zero);

			level--;
		}
	
		/// <summary>
		/// Returns true when the node is off the expected path. At level 1 the device ID must
		/// contain "ROOT\ACPI", at level 2 "ACPI_HAL\PNP0C08" and at level 3 "ACPI\PNP0A08". At
		/// level 4 the class must be UsbGuid or SystemGuid, and at level 5 it must be UsbGuid.
		/// Deeper nodes are never rejected. ID checks are case-sensitive; class checks are not.
		/// </summary>
		bool CheckClassID(ref string DeviceID ,ref string ClassGuid)
		{
			if (level == 1 )
			{
				if (DeviceID.IndexOf(@"ROOT\ACPI")<0)
				{
					return true;
				}
			}

			if (level == 2 )
			{
				if (DeviceID.IndexOf(@"ACPI_HAL\PNP0C08")<0)
				{
					return true;
				}
			}

			if (level == 3 )
			{
				if (DeviceID.IndexOf(@"ACPI\PNP0A08")<0)
				{
					return true;
				}
			}

			if (level == 4 )
			{
				if (ClassGuid.ToLower().IndexOf(UsbGuid) < 0 && ClassGuid.ToLower().IndexOf(SystemGuid) < 0)
				{
					return true;
				}
			}

			if (level == 5)
			{
				if (ClassGuid.ToLower().IndexOf(UsbGuid) < 0)
				{
					return true;
				}
			}

			return false;
		}
	
		/// <summary>
		/// Falls back to the device description when no friendly name can be read.
		/// </summary>
		string GetDeviceName(IntPtr dn)
		{
			uint ulLen = 520;
			byte[] RegBuffer = new byte[460 * 2];
	
			if (CM_Get_DevNode_Registry_Property_Ex(dn, (uint)Constants.CM_DRP_FRIENDLYNAME, IntPtr.Zero, RegBuffer, ref ulLen, 0, m_hMachine) != (uint)Constants.CR_SUCCESS)
			{
				ulLen = 460 * 2;
				CM_Get_DevNode_Registry_Property_Ex(dn, (uint)Constants.CM_DRP_DEVICEDESC, IntPtr.Zero, RegBuffer, ref ulLen, 0, m_hMachine);
			}
			string sStr = Encoding.Unicode.GetString(RegBuffer);
			return sStr.Substring(0,sStr.IndexOf('\0'));
		}
	
		/// <summary>
		/// The property can hold several null-separated IDs; cutting at the first null keeps only
		/// the first.
		/// </summary>
		string GetHardwareID(IntPtr dn)
		{
			uint ulLen = 920 * 2;
			byte[] RegBuffer = new byte[ulLen];
	
			uint ret = CM_Get_DevNode_Registry_Property_Ex(dn, (uint)Constants.CM_DRP_HARDWAREID, IntPtr.Zero, RegBuffer, ref ulLen, 0, m_hMachine);
			if (ret != (uint)Constants.CR_SUCCESS)
			{
				// For example, a ret of 37 yields "{CM_DRP_HARDWAREID}:cr=37".
				return "{" + Constants.CM_DRP_HARDWAREID + "}" + ":cr=" + ret;
			}
			string sStr = Encoding.Unicode.GetString(RegBuffer);
			return sStr.Substring(0,sStr.IndexOf('\0'));
		}
		/// <summary>
		/// On failure the result contains neither UsbGuid nor SystemGuid, so the node is rejected
		/// at levels 4 and 5.
		/// </summary>
		string GetClassGuid(IntPtr dn)
		{
			uint ulLen = 460 * 2;
			byte[] RegBuffer = new byte[ulLen];

			if (CM_Get_DevNode_Registry_Property_Ex(dn, (uint)Constants.CM_DRP_CLASSGUID, IntPtr.Zero, RegBuffer, ref ulLen, 0, m_hMachine) != (uint)Constants.CR_SUCCESS)
			{
				return "{" + Constants.CM_DRP_CLASSGUID + "}";
			}
			string sStr = Encoding.Unicode.GetString(RegBuffer);
			return sStr.Substring(0,sStr.IndexOf('\0'));
		}
		string GetLocation(IntPtr dn)
		{
			uint ulLen = 460 * 2;
			byte[] RegBuffer = new byte[ulLen];
	
			if (CM_Get_DevNode_Registry_Property_Ex(dn, (uint)Constants.CM_DRP_LOCATION_INFORMATION , IntPtr.Zero, RegBuffer, ref ulLen, 0, m_hMachine) != (uint)Constants.CR_SUCCESS)
			{
				return string.Empty;
			}
			string sStr = Encoding.Unicode.GetString(RegBuffer);
			return sStr.Substring(0,sStr.IndexOf('\0'));
		}

		/// <summary>
		/// Compares each MSPower_DeviceEnable InstanceName with the given name, ignoring case. On a
		/// match, Enable receives that object's value, the last match winning, and the method
		/// returns true.
		/// </summary>
		bool GetEnable(string InstanceName, ref string Enable)
		{
			bool blStatus = false;
		
			var oManagementScope = new ManagementScope();
			oManagementScope.Path = new ManagementPath(@"\\.\root\wmi");
			oManagementScope.Connect();
			var oObjectQuery = new ObjectQuery("SELECT * FROM MSPower_DeviceEnable");
			var oManagementObjectSearcher = new ManagementObjectSearcher(oManagementScope, oObjectQuery);

			ManagementObjectCollection oObjectCollection = oManagementObjectSearcher.Get();

			foreach (ManagementObject oItem in oObjectCollection)
			{
				if (oItem["InstanceName"].ToString().ToLower() == InstanceName.ToLower())
				{
					blStatus = true;
					Enable= oItem["Enable"].ToString();
				}
			}
			oManagementObjectSearcher.Dispose();

			return blStatus;
		}
	
		/// <summary>
		/// Only device IDs containing "USBSTOR" are handled. The method finds the disk drive with
		/// the same PNP device ID, then its partitions and their logical disks, and builds text
		/// such as Partition="..."; Disk="E:"; VolumeLabel="DATA". Otherwise it returns an empty
		/// string.
		/// </summary>
		string GetPartition(string DeviceId)
		{
			if (DeviceId.IndexOf("USBSTOR")<0)
			{
				return string.Empty;
			}
			StringBuilder sb=new StringBuilder();
			ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_DiskDrive");

			ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oQuery);
			
			foreach (ManagementObject oReturn in oSearcher.Get()) {
				if (oReturn["PNPDeviceID"].ToString().ToLower()==DeviceId.ToLower())
				{
				

					ObjectQuery oQueryPartitions = new ObjectQuery("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + oReturn["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
					
					ManagementObjectSearcher oSearcherPartitions = new ManagementObjectSearcher(oQueryPartitions);
					
					foreach (ManagementObject oReturnPartitions in oSearcherPartitions.Get()) {
						sb.Append("Partition=\""+oReturnPartitions["Name"]+"\"");
						ObjectQuery oQueryLogicalDisks = new ObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + oReturnPartitions["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
						ManagementObjectSearcher oSearcherLogicalDisks = new ManagementObjectSearcher(oQueryLogicalDisks);
						
						foreach (ManagementObject oReturnLogicalDisks in oSearcherLogicalDisks.Get()) {
							sb.Append("; Disk=\""+oReturnLogicalDisks["Name"]	+"\"");
							System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();

							foreach (System.IO.DriveInfo d in allDrives)
							{
								// A logical disk name such as "E:" matches the drive whose root
								// "E:\" contains it.
								if(d.Name.IndexOf((string)oReturnLogicalDisks["Name"])>=0){
									sb.Append("; VolumeLabel=\""+d.VolumeLabel+"\"");
								}
							}


						}
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Throws Win32Exception with the return code when the request fails, returns the veto
		/// type's name when the eject is refused, and returns null otherwise. The null machine
		/// handle targets the local machine.
		/// </summary>
		public static string Eject(IntPtr dn)
		{
			StringBuilder sbVetoName = new StringBuilder(1024);        
			PNP_VETO_TYPE VetoType  ;
			int result;
			result = CM_Request_Device_Eject_Ex(dn, out VetoType, sbVetoName, sbVetoName.Capacity, 0,IntPtr.Zero);
			if (result!=0)
			{
				throw new System.ComponentModel.Win32Exception(result);
			}else if (VetoType!=PNP_VETO_TYPE.Ok)
			{
				return (VetoType.ToString());
			}
			return null;
		}
	}
}
