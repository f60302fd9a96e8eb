// Stand-in for msgpack-cli's MsgPack.BoxingPacker (boxed objects to MessagePack and back), handing the
// encoding on to the MessagePack NuGet package.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MessagePack;

namespace MsgPack
{
    /// <summary>
    /// Packs null, booleans, numbers, strings, byte arrays, maps (IDictionary) and lists (IEnumerable).
    /// Unpacks to the boxed forms the old packer gave: strings and binaries come back as byte[],
    /// arrays as object[], maps as Dictionary&lt;object, object&gt;, integers as int or long (ulong
    /// past long), floats as float or double.
    /// </summary>
    public class BoxingPacker
    {
        public byte[] Pack(object o)
        {
            var buffer = new ArrayBufferWriter<byte>();
            var writer = new MessagePackWriter(buffer);
            Write(ref writer, o);
            writer.Flush();
            return buffer.WrittenSpan.ToArray();
        }

        public object Unpack(byte[] buf)
        {
            var reader = new MessagePackReader(new ReadOnlyMemory<byte>(buf));
            return Read(ref reader);
        }

        static void Write(ref MessagePackWriter writer, object o)
        {
            switch (o)
            {
                case null: writer.WriteNil(); return;
                case bool b: writer.Write(b); return;
                case sbyte v: writer.Write(v); return;
                case byte v: writer.Write(v); return;
                case short v: writer.Write(v); return;
                case ushort v: writer.Write(v); return;
                case int v: writer.Write(v); return;
                case uint v: writer.Write(v); return;
                case long v: writer.Write(v); return;
                case ulong v: writer.Write(v); return;
                case float v: writer.Write(v); return;
                case double v: writer.Write(v); return;
                case char v: writer.Write(v); return;
                case string s: writer.WriteString(Encoding.UTF8.GetBytes(s)); return;
                // The old format has no binary type: bytes go out as raw, as strings do.
                case byte[] bytes: writer.WriteString(bytes); return;
                case IDictionary map:
                    writer.WriteMapHeader(map.Count);
                    foreach (DictionaryEntry e in map)
                    {
                        Write(ref writer, e.Key);
                        Write(ref writer, e.Value);
                    }
                    return;
                case IEnumerable list:
                    var items = new List<object>();
                    foreach (object item in list) items.Add(item);
                    writer.WriteArrayHeader(items.Count);
                    foreach (object item in items) Write(ref writer, item);
                    return;
                default:
                    throw new NotSupportedException("BoxingPacker cannot pack " + o.GetType());
            }
        }

        static object Read(ref MessagePackReader reader)
        {
            switch (reader.NextMessagePackType)
            {
                case MessagePackType.Nil:
                    reader.ReadNil();
                    return null;
                case MessagePackType.Boolean:
                    return reader.ReadBoolean();
                case MessagePackType.Integer:
                    if (reader.NextCode == MessagePackCode.UInt64)
                    {
                        ulong u = reader.ReadUInt64();
                        return u <= long.MaxValue ? (object)(long)u : u;
                    }
                    long l = reader.ReadInt64();
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case MessagePackType.Float:
                    return reader.NextCode == MessagePackCode.Float32 ? (object)reader.ReadSingle() : reader.ReadDouble();
                case MessagePackType.String:
                    return Bytes(reader.ReadStringSequence());
                case MessagePackType.Binary:
                    return Bytes(reader.ReadBytes());
                case MessagePackType.Array:
                    var array = new object[reader.ReadArrayHeader()];
                    for (int i = 0; i < array.Length; i++) array[i] = Read(ref reader);
                    return array;
                case MessagePackType.Map:
                    int count = reader.ReadMapHeader();
                    var dic = new Dictionary<object, object>();
                    for (int i = 0; i < count; i++)
                    {
                        object key = Read(ref reader);
                        dic[key] = Read(ref reader);
                    }
                    return dic;
                default:
                    throw new NotSupportedException("BoxingPacker cannot unpack " + reader.NextMessagePackType);
            }
        }

        static byte[] Bytes(ReadOnlySequence<byte>? seq)
        {
            return seq.HasValue ? seq.Value.ToArray() : null;
        }
    }
}
