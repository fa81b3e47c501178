/*
 * Holds a pack's header (a version, a creation time split into whole fields, and a list of file
 * entries giving a name and a content size) and turns it into bytes and back with BinaryFormatter.
 * FromBytes first checks the input against the byte length of an empty header, then deserializes
 * through Binder, which resolves only the header's own type names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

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
            /// <summary>
            /// Keeps whole seconds only: milliseconds and the DateTime's Kind are dropped, so a
            /// round trip through ToDateTime yields an Unspecified-kind value.
            /// </summary>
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
            /// <summary>
            /// The DateTime constructor throws ArgumentOutOfRangeException when the fields form no
            /// valid date, e.g. a default PackTime with Year, Month and Day all 0.
            /// </summary>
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
        /// <summary>
        /// Serializes a fresh header (Version 0, null Files) on every get, so the size is
        /// recomputed each time FromBytes calls it.
        /// </summary>
        public static int SizeOfStruct
        {
            get
            {
                return ToBytes(new PackHeader()).Length;
            }
        }
        public static byte[] ToBytes(PackHeader header)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, header);
                return ms.ToArray();
            }
        }
        public static PackHeader FromBytes(byte[] bytes)
        {
            // Any header with filled fields serializes to at least this many bytes, so shorter
            // arrays are turned away before deserializing.
            if (bytes == null || bytes.Length < SizeOfStruct)
            {
                throw new Exception("Can't decode PackHeader, because incorrect bytes block");
            }
            PackHeader ret;
            using (var ms = new MemoryStream(bytes))
            {
                ret = (PackHeader)new BinaryFormatter { Binder = new Binder() }.Deserialize(ms);
            }
            return ret;
        }
        // Lets a formatter read no types but the header's own, so a pack's bytes make no other objects.
        internal sealed class Binder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the FullName is compared and assemblyName is ignored; for the generic List
                // the FullName includes its type argument.
                foreach (var type in new[] { typeof(PackHeader), typeof(PackTime), typeof(FileEntry), typeof(List<FileEntry>), typeof(FileEntry[]) })
                {
                    if (type.FullName == typeName)
                    {
                        return type;
                    }
                }
                throw new SerializationException("Can't decode PackHeader, because it holds type " + typeName);
            }
        }
        /// <summary>
        /// Pack writes 1 here; nothing in this class reads or checks it.
        /// </summary>
        public int Version;
        public PackTime CreationTime;
        /// <summary>
        /// Entries are in the same order as their content in the pack stream, and that order is
        /// what lets the content be split back up.
        /// </summary>
        public List<FileEntry> Files;
    }
}
