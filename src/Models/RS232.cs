namespace FWTool.Models
{
    public class RS232
    {
        public string connectPort { get; set; }
    }
}
