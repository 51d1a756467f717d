/*
 * Holds the identifiers of one USB device and its port, plus a label built from them for display.
 */
namespace FWTool.Models
{
    public class USB
    {
        public string SN { get; set; }
        public string PortNumber { get; set; }
        public string PortDescritption { get; set; }
        public string PortName { get; set; }
        public bool isLinked { get; set; }
        public string DeviceInstance { get; set; }
        public string VIDPID { get; set; }
        public string DisplayName
        {
            get
            {
                // Unlinked devices give a null label, so lists showing these must allow for it; a
                // linked one reads as description then [port name].
                if (isLinked)
                    return PortDescritption + " [" + PortName + "]";
                else
                    return null;
            }
        }
    }
}
