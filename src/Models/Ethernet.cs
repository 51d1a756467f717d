namespace FWTool.Models
{
    public class Ethernet
    {
        public string PrinterName { get; set; }
        public string HW_Ver { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public byte DHCP { get; set; }
        public string MAC { get; set; }
        public string GATEWAY { get; set; }
        public string MASK { get; set; }
    }
}
