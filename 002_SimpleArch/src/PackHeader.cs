using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SimpleArch
{
    [Serializable]
    public class PackHeader
    {
        [Serializable]
        public struct PackTime
        {
            public int Year;
            public int Month;
            public int Day;
            public int Hour;
            public int Minute;
            public int Second;
            public static PackTime FromDateTime(DateTime dateTime)
            {
                var pt = new PackTime();
                pt.Year = dateTime.Year;
                pt.Month = dateTime.Month;
                pt.Day = dateTime.Day;
                pt.Hour = dateTime.Hour;
                pt.Minute = dateTime.Minute;
                pt.Second = dateTime.Second;
                return pt;
            }
            public static DateTime ToDateTime(PackTime time)
            {
                return new DateTime(
                    time.Year,
                    time.Month,
                    time.Day,
                    time.Hour,
                    time.Minute,
                    time.Second
                );
            }
        }
        [Serializable]
        public struct FileEntry
        {
            public string LocalName;
            public Int64 ContentSize;
        }
        public static int SizeOfStruct
        {
            get
            {
                return Marshal.SizeOf(typeof(PackHeader));
            }
        }
        public static byte[] ToBytes(PackHeader header)
        {
            var bytes = new byte[SizeOfStruct];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var ptr = handle.AddrOfPinnedObject();
                Marshal.StructureToPtr(header, ptr, true);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
        public static PackHeader FromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length < SizeOfStruct)
            {
                throw new Exception("Can't decode PackHeader, because incorrect bytes block");
            }
            PackHeader ret;
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                ret = (PackHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(PackHeader));
            }
            finally
            {
                handle.Free();
            }
            return ret;
        }
        public int Version;
        public PackTime CreationTime;
        public List<FileEntry> Files;
    }
}
