using System.Collections.Generic;
using System.Collections.ObjectModel;
using FWTool.Models;

namespace FWTool.ViewModels
{
    public class USBViewModel
    {
        /// <summary>
        /// usbConnection下拉選單的清單
        /// </summary>
        public ObservableCollection<USB> USBList { get; set; } = new ObservableCollection<USB>();

        public USB addPort(USB usb)
        {
            USBList.Add(usb);
            return usb;
        }

        /// <summary>
        /// 移除頁面清單中的裝置，清單是同一批物件
        /// </summary>
        public void removePort(List<USB> usbList)
        {
            foreach (USB x in usbList)
            {
                USBList.Remove(x);
            }
        }
    }
}
