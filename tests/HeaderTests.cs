using System.Text;
using FWTool;
using Xunit;

namespace FWTool.Tests
{
    // Job "open a .gdac/.gdaw file": checkOpenFile maps the first 64 bytes onto HEADER_INFO.
    public class HeaderTests
    {
        private static byte[] header(string signature, string fileExt, string keyword, string moduleName, string versionCode)
        {
            byte[] data = new byte[64];
            Encoding.ASCII.GetBytes(signature).CopyTo(data, 0);
            Encoding.ASCII.GetBytes(fileExt).CopyTo(data, 4);
            Encoding.ASCII.GetBytes(keyword).CopyTo(data, 8);
            Encoding.ASCII.GetBytes(moduleName).CopyTo(data, 16);
            Encoding.ASCII.GetBytes(versionCode).CopyTo(data, 40);
            return data;
        }

        [Fact]
        public void BytesToStruct_MapsTheFileHeader()
        {
            byte[] data = header("GDAC", "gpl", "KENL", "LP-3000", "V1.02");

            Header.HEADER_INFO info = (Header.HEADER_INFO)Header.BytesToStruct(data, typeof(Header.HEADER_INFO));

            Assert.Equal("GDAC", Encoding.ASCII.GetString(info.header_signed));
            Assert.Equal("gpl", info.file_ext);
            Assert.Equal("KENL", info.keyword);
            Assert.Equal("LP-3000", info.module_name);
            Assert.Equal("V1.02", info.version_code);
        }

        [Fact]
        public void BytesToStruct_ZeroPadsAShorterInput()
        {
            byte[] data = new byte[20];
            System.Array.Copy(header("GDAW", "dfw", "BOTS", "LP-3000", "V1.02"), data, 20);

            Header.HEADER_INFO info = (Header.HEADER_INFO)Header.BytesToStruct(data, typeof(Header.HEADER_INFO));

            Assert.Equal("dfw", info.file_ext);
            Assert.Equal("BOTS", info.keyword);
            Assert.Equal("LP-3", info.module_name);
            Assert.Equal("", info.version_code);
        }
    }
}
