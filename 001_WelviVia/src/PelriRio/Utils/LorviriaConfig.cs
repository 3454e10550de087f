/*
 * Holds printer constants: a USB GUID string, a global printer-type value, and a map from USB
 * vid/pid strings to PrinterType.
 */
using PelriRio.core;
using PelriRio.json;

namespace PelriRio.Utils
{
	public class LorviriaConfig
	{
		public const string USB_UUID = "28D78FAD-5A12-11D1-AE5B-0000F803A8C2";

		public static int gl_PrinterType = 0;

		public static readonly Map<string, PrinterType> USB_vids = new Map<string, PrinterType>
		{
			{"vid_0483&pid_5a02",PrinterType.T10},
			{"vid_0483&pid_572",PrinterType.T20}
	
		};

	}
}
