using System.Collections.Generic;
using System.Linq;
using FWTool.Models;
using FWTool.ViewModels;
using Xunit;

namespace FWTool.Tests
{
    // The USB and RS232 pages' lists, as the pages rebuild them on plug and unplug.
    public class ViewModelTests
    {
        [Fact]
        public void USBViewModel_KeepsJustThePrintersNowPresent()
        {
            USBViewModel viewmodel = new USBViewModel();
            USB first = new USB { PortDescritption = "LP-3000", PortName = "USB001", isLinked = true };
            USB second = new USB { PortDescritption = "LP-4000", PortName = "USB002", isLinked = true };
            List<USB> usbList = new List<USB> { first, second };
            Assert.Same(first, viewmodel.addPort(first));
            viewmodel.addPort(second);

            // The second printer was unplugged: the page rebuilds its list from the registry.
            viewmodel.removePort(usbList);
            USB rebuilt = new USB { PortDescritption = "LP-3000", PortName = "USB001", isLinked = true };
            viewmodel.addPort(rebuilt);

            Assert.Equal(new[] { "LP-3000 [USB001]" }, viewmodel.USBList.Select(x => x.DisplayName));
        }

        [Fact]
        public void RS232ViewModel_RemovesPortsByName()
        {
            RS232ViewModel viewmodel = new RS232ViewModel();
            Assert.Equal("COM1", viewmodel.addPort("COM1").connectPort);
            viewmodel.addPort("COM3");

            viewmodel.removePort(new List<RS232> { new RS232 { connectPort = "COM1" }, new RS232 { connectPort = "COM3" } });

            Assert.Empty(viewmodel.RS232List);
        }
    }
}
