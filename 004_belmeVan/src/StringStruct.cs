using System;

namespace belmeVan
{
    /// <summary>
    /// The parser result that the service writes on the belmeVanParserData pipe. Setting StreamData
    /// splits it into StructData, one item per line, empty lines dropped: "ProcessID", then one
    /// "&lt;process id&gt;,&lt;CPU usage %&gt;" item per program, then "USBID", then one USB device id
    /// per item.
    /// </summary>
    public struct StringStruct
    {
        public string StreamData
        {
            set
            {
                StructData = value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public string[] StructData { get; private set; }
    }
}
