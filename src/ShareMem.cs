/*
 * Opens or creates a 64 KiB named memory map, then polls it on a background thread. Each poll
 * reads the block as zero-terminated UTF-8 and passes any new, non-empty text to a callback.
 * Create must run before ReadText, which otherwise does nothing. Close sets a flag that ends the
 * polling and disposes the map.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace CYRARIX
{
    /// <summary>
    /// A named shared-memory block that the launcher writes its reply into.
    /// </summary>
    public class ShareMem
    {
        private const int SIZE = 64 * 1024;

        private MemoryMappedFile _file;
        /// <summary>
        /// volatile so the polling thread sees the flag that Close sets.
        /// </summary>
        private volatile bool _closed;

        public void Create(String name, Action<int, String> back)
        {
            int code = 1;
            String msg = "share mem created: " + name;
            try
            {
                // If a map with this name already exists, it is opened rather than created. On
                // failure _file keeps its previous value and -1 is reported.
                _file = MemoryMappedFile.CreateOrOpen(name, SIZE);
            }
            catch (Exception e)
            {
                code = -1;
                msg = "share mem " + name + " error: " + e.Message;
            }
            // The callback runs on the calling thread, whether or not creation succeeded.
            back?.Invoke(code, msg);
        }

        // hands on each new text found, until the timeout or Close
        public void ReadText(long timeoutMs, bool isOnce, Action<String> back, int intervalMs)
        {
            if (_file == null)
            {
                return;
            }
            var thread = new Thread(() =>
            {
                // last starts empty, so the first non-empty text counts. The same text found twice
                // in a row is passed on only once.
                String last = "";
                // The timeout counts from the start of the thread; for example, 5000 ms with a 100
                // ms interval gives about 50 reads.
                long end = FNPCUtil.GetMilliseconds() + timeoutMs;
                while (!_closed && FNPCUtil.GetMilliseconds() < end)
                {
                    String text = Read();
                    if (text.Length > 0 && text != last)
                    {
                        last = text;
                        back?.Invoke(text);
                        if (isOnce)
                        {
                            return;
                        }
                    }
                    // The loop also sleeps after a hit, so the interval holds between every pair
                    // of reads.
                    Thread.Sleep(intervalMs);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private String Read()
        {
            try
            {
                using (MemoryMappedViewAccessor view = _file.CreateViewAccessor(0, SIZE))
                {
                    var bytes = new byte[SIZE];
                    view.ReadArray(0, bytes, 0, SIZE);
                    // With no zero byte in the block, all 65536 bytes are decoded.
                    int length = Array.IndexOf(bytes, (byte)0);
                    return Encoding.UTF8.GetString(bytes, 0, length < 0 ? SIZE : length);
                }
            }
            catch (ObjectDisposedException)
            {
                // Once Close has disposed the map, a read in flight gives "" and the loop then
                // stops on _closed.
                return "";
            }
        }

        public void Close()
        {
            _closed = true;
            _file?.Dispose();
        }
    }
}
