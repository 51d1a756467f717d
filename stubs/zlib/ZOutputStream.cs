// Stand-in for zlib.ZOutputStream of the zlib.net package, which no registry here serves.
// Only what MainWindow.DecompressData calls: the zlib data written to it is inflated into the
// wrapped stream by finish(). The 2-byte zlib header is skipped; System.IO.Compression's
// DeflateStream inflates the deflate body after it.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public class ZOutputStream : Stream
    {
        private Stream output;
        private MemoryStream input = new MemoryStream();

        public ZOutputStream(Stream output)
        {
            this.output = output;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            input.Write(buffer, offset, count);
        }

        /// <summary>
        /// 解壓縮已寫入的資料到輸出流
        /// </summary>
        public void finish()
        {
            input.Position = 2;
            using (DeflateStream inflater = new DeflateStream(input, CompressionMode.Decompress, true))
            {
                inflater.CopyTo(output);
            }
            input.SetLength(0);
            output.Flush();
        }

        // Nothing is inflated before finish(), so there is nothing to flush yet.
        public override void Flush()
        {
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
