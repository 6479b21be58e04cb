/*
 * A dictionary with object keys and values that can travel over Netcode. It writes an entry count,
 * then each key and value as a one-byte type tag followed by its payload, and rebuilds itself from
 * that stream when read. Byte keys are looked up through a table of pre-boxed bytes, so byte-keyed
 * calls reuse the same objects instead of boxing on every call. Nested Hashtables are written and
 * read through this same serialize path.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.Master
{
    [Serializable]
    public class Hashtable : Dictionary<object, object>, INetworkSerializable
    {
        /// <summary>
        /// Holds one boxed object per byte value, filled once by the static constructor. Index 7
        /// always holds the same boxed (byte)7.
        /// </summary>
        private static readonly object[] boxedByte = new object[256];

        static Hashtable()
        {
            for (int i = 0; i < 256; i++)
            {
                boxedByte[i] = (byte)i;
            }
        }

        /// <summary>
        /// The key stays a byte, so this[(byte)1] and an int key of 1 are different entries because
        /// byte and int values are never equal as objects.
        /// </summary>
        public object this[byte key]
        {
            get
            {
                // A missing key yields null instead of the KeyNotFoundException the base indexer
                // throws.
                if (!TryGetValue(boxedByte[key], out var value))
                {
                    return null;
                }
                return value;
            }
            set
            {
                this[boxedByte[key]] = value;
            }
        }

        public static object GetBoxedByte(byte value)
        {
            return boxedByte[value];
        }

        /// <summary>
        /// Like Dictionary.Add, this throws if the key is already present; use the indexer to
        /// overwrite.
        /// </summary>
        public void Add(byte key, object value)
        {
            base.Add(boxedByte[key], value);
        }

        public bool ContainsKey(byte key)
        {
            return base.ContainsKey(boxedByte[key]);
        }

        public void Remove(byte key)
        {
            base.Remove(boxedByte[key]);
        }

        /// <summary>
        /// The stream layout is an int count, then count tagged key and value pairs. The reader
        /// must consume them in exactly the order the writer produced them.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsWriter)
            {
                var writer = serializer.GetFastBufferWriter();
                int count = Count;
                writer.WriteValueSafe(in count);
                foreach (var kvp in this)
                {
                    WriteObject(writer, kvp.Key);
                    WriteObject(writer, kvp.Value);
                }
            }
            else
            {
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out int count);
                // Clearing first makes the received table replace the local contents instead of
                // merging with them.
                Clear();
                for (int i = 0; i < count; i++)
                {
                    var key = ReadObject(reader);
                    var value = ReadObject(reader);
                    // A Dictionary cannot hold a null key, so a pair whose key read back as null
                    // (tag 0) is dropped. Using the indexer lets a repeated key overwrite instead
                    // of throwing.
                    if (key != null)
                    {
                        this[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Tags 1 to 10 map to int, float, string, Vector3, Quaternion, byte, ulong, uint, double
        /// and Hashtable. ReadObject must use the same numbers, so changing one side means changing
        /// both.
        /// </summary>
        private void WriteObject(FastBufferWriter writer, object obj)
        {
            switch (obj)
            {
                case int i:
                    writer.WriteValueSafe((byte)1);
                    writer.WriteValueSafe(in i);
                    break;
                case float f:
                    writer.WriteValueSafe((byte)2);
                    writer.WriteValueSafe(in f);
                    break;
                case string s:
                    writer.WriteValueSafe((byte)3);
                    writer.WriteValueSafe(s);
                    break;
                // A Vector3 goes as x, y, z floats and a Quaternion as x, y, z, w, read back in
                // the same order.
                case Vector3 v3:
                    writer.WriteValueSafe((byte)4);
                    writer.WriteValueSafe(in v3.x);
                    writer.WriteValueSafe(in v3.y);
                    writer.WriteValueSafe(in v3.z);
                    break;
                case Quaternion q:
                    writer.WriteValueSafe((byte)5);
                    writer.WriteValueSafe(in q.x);
                    writer.WriteValueSafe(in q.y);
                    writer.WriteValueSafe(in q.z);
                    writer.WriteValueSafe(in q.w);
                    break;
                case byte b:
                    writer.WriteValueSafe((byte)6);
                    writer.WriteValueSafe(in b);
                    break;
                case ulong ul:
                    writer.WriteValueSafe((byte)7);
                    writer.WriteValueSafe(in ul);
                    break;
                case uint ui:
                    writer.WriteValueSafe((byte)8);
                    writer.WriteValueSafe(in ui);
                    break;
                case double d:
                    writer.WriteValueSafe((byte)9);
                    writer.WriteValueSafe(in d);
                    break;
                // A nested table serializes through its own NetworkSerialize, so tables nest to
                // any depth.
                case Hashtable h:
                    writer.WriteValueSafe((byte)10);
                    writer.WriteValueSafe(in h);
                    break;
                // Any other type, and null, writes only tag 0 with no payload, and it reads back
                // as null.
                default:
                    writer.WriteValueSafe((byte)0);
                    break;
            }
        }

        private object ReadObject(FastBufferReader reader)
        {
            reader.ReadValueSafe(out byte type);
            switch (type)
            {
                case 1:
                    reader.ReadValueSafe(out int i);
                    return i;
                case 2:
                    reader.ReadValueSafe(out float f);
                    return f;
                case 3:
                    reader.ReadValueSafe(out string s);
                    return s;
                case 4:
                    reader.ReadValueSafe(out float x);
                    reader.ReadValueSafe(out float y);
                    reader.ReadValueSafe(out float z);
                    return new Vector3(x, y, z);
                case 5:
                    reader.ReadValueSafe(out float qx);
                    reader.ReadValueSafe(out float qy);
                    reader.ReadValueSafe(out float qz);
                    reader.ReadValueSafe(out float qw);
                    return new Quaternion(qx, qy, qz, qw);
                case 6:
                    reader.ReadValueSafe(out byte b);
                    // Returns the cached boxed byte, so a received byte key is the same object
                    // that byte-keyed lookups use.
                    return boxedByte[b];
                case 7:
                    reader.ReadValueSafe(out ulong ul);
                    return ul;
                case 8:
                    reader.ReadValueSafe(out uint ui);
                    return ui;
                case 9:
                    reader.ReadValueSafe(out double d);
                    return d;
                case 10:
                    reader.ReadValueSafe(out Hashtable h);
                    return h;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null when the key is absent, because TryGetValue leaves the value as its
        /// default.
        /// </summary>
        public object Get(object key)
        {
            TryGetValue(key, out var value);
            return value;
        }
    }
}
