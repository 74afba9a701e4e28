// Stand-in for Internet Explorer (the SHDocVw COM interop library), which can't be had here. It opens
// no window: it writes to the console the address that it was asked to open.
using System;

namespace SHDocVw
{
    public class InternetExplorerClass
    {
        public bool Visible { get; set; }

        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            Console.WriteLine("Internet Explorer: " + URL);
        }
    }
}
