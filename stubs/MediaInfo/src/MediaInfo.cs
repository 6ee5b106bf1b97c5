// Stand-in for MediaInfoLib.MediaInfo: hands the calls on to Debian's libmediainfo.so.0 (MediaInfoA_*, UTF-8 strings).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MediaInfoLib
{
    public enum StreamKind
    {
        General = 0,
        Video = 1,
        Audio = 2,
        Text = 3,
        Other = 4,
        Image = 5,
        Menu = 6
    }

    public class MediaInfo : IDisposable
    {
        private const string Library = "libmediainfo.so.0";
        private const int InfoText = 1;
        private const int InfoName = 0;

        [DllImport(Library)] private static extern IntPtr MediaInfoA_New();
        [DllImport(Library)] private static extern void MediaInfoA_Delete(IntPtr handle);
        [DllImport(Library)] private static extern UIntPtr MediaInfoA_Open(IntPtr handle, byte[] fileName);
        [DllImport(Library)] private static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport(Library)] private static extern IntPtr MediaInfoA_Get(IntPtr handle, int streamKind, UIntPtr streamNumber, byte[] parameter, int kindOfInfo, int kindOfSearch);
        [DllImport(Library)] private static extern IntPtr MediaInfoA_Option(IntPtr handle, byte[] option, byte[] value);

        private IntPtr _handle;

        public MediaInfo()
        {
            _handle = MediaInfoA_New();
            MediaInfoA_Option(_handle, Utf8("CharSet"), Utf8("UTF-8"));
        }

        /// <summary>Returns 1 when the file could be opened, 0 otherwise.</summary>
        public int Open(string fileName)
        {
            return (int)MediaInfoA_Open(_handle, Utf8(fileName)).ToUInt32();
        }

        public void Close()
        {
            if (_handle != IntPtr.Zero)
                MediaInfoA_Close(_handle);
        }

        /// <summary>The text value of a field, "" when the stream or field is absent.</summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            var value = MediaInfoA_Get(_handle, (int)streamKind, (UIntPtr)(uint)streamNumber, Utf8(parameter), InfoText, InfoName);
            return FromUtf8(value);
        }

        public void Dispose()
        {
            if (_handle == IntPtr.Zero)
                return;
            MediaInfoA_Delete(_handle);
            _handle = IntPtr.Zero;
        }

        private static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\0");
        }

        private static string FromUtf8(IntPtr text)
        {
            if (text == IntPtr.Zero)
                return string.Empty;
            var length = 0;
            while (Marshal.ReadByte(text, length) != 0)
                length++;
            var bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
