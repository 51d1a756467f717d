using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FWTool.Models;

namespace FWTool.ViewModels
{
    public class RS232ViewModel
    {
        /// <summary>
        /// connection下拉選單的清單
        /// </summary>
        public ObservableCollection<RS232> RS232List { get; set; } = new ObservableCollection<RS232>();

        public RS232 addPort(string portName)
        {
            RS232 port = new RS232 { connectPort = portName };
            RS232List.Add(port);
            return port;
        }

        /// <summary>
        /// 頁面清單的物件與選單不同，依port名稱移除
        /// </summary>
        public void removePort(List<RS232> rs232List)
        {
            foreach (RS232 x in rs232List)
            {
                RS232 item = RS232List.FirstOrDefault(p => p.connectPort == x.connectPort);
                if (item != null)
                {
                    RS232List.Remove(item);
                }
            }
        }
    }
}
