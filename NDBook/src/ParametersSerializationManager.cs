/*
 * Keeps a registry of named encoder and decoder pairs and writes each value as a tag followed by
 * its data, so DecodeValue can choose the matching reader. A tag is either a registered name, or
 * "#custom" plus a type name for types with a public WriteToStream(IStreamWriter) and a static
 * ReadFromStream(IStreamReader), or "#generic", which hands the value to the writer's WriteObj.
 * The static constructor registers the Unity vector, quaternion and color types before any other
 * use. ParametersStorage calls these two methods for each parameter value it stores and restores.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Менеджер для сериализации параметров
// логика энкодинга описывается в двух методах: encoder: object => stream, decoder: stream => object
static class ParametersSerializationManager {

    /// <summary>
    /// An encoder must write exactly the fields its decoder reads back, in the same order.
    /// </summary>
    public delegate void EncoderFunc(IStreamWriter writer, object value);

    public delegate object DecoderFunc(IStreamReader reader);

    /// <summary>
    /// Entries are appended without a duplicate check; Find returns the first match, so the
    /// earliest registration wins for both type and name.
    /// </summary>
    public static void RegisterTypeEncoder(Type type, string typeName, EncoderFunc encoder, DecoderFunc decoder) {
        m_encoders.Add(new EncoderEntry {
            type = type,
            name = typeName,
            encode = encoder,
            decode = decoder
        });
    }

    private class EncoderEntry {
        public Type type;
        public string name;
        public EncoderFunc encode;
        public DecoderFunc decode;
    }

    /// <summary>
    /// Запись типизированного значения в стрим
    /// </summary>
    public static void EncodeValue(IStreamWriter p_writer, object p_value) {
        // A null value has no type, skips the registry and falls through to the generic path.
        var valueType = p_value == null ? null : p_value.GetType();
        // Matches only the exact runtime type, so derived types don't use a base type's encoder.
        var entry = valueType == null ? null : m_encoders.Find((e) => { return e.type == valueType; });
        // если нашли энкодер, то записываем его вызов с типизацией
        if (entry != null) {
            // The name goes first so DecodeValue can read it before the data.
            p_writer.WriteObj(entry.name);
            entry.encode(p_writer, p_value);
        } else {
            bool writeGeneric = true;
            // если значение не является nil
            if (p_value != null) {
                // ищем метод WriteToStream
                var write_method = valueType.GetMethod("WriteToStream", new Type[] { typeof(IStreamWriter) });
                // если есть - записываем имя класса, пишем сам класс - причём сериализация происходит по "своим" правилам.
                if (write_method != null) {
                    p_writer.WriteObj("#custom");
                    // The full type name is stored so Type.GetType can resolve it when decoding.
                    p_writer.WriteObj(valueType.ToString());
                    write_method.Invoke(p_value, new object[] { p_writer });
                    writeGeneric = false;
                }
            }
            if (writeGeneric) {
                p_writer.WriteObj("#generic");
                p_writer.WriteObj(p_value);
            }
        }
    }

    /// <summary>
    /// Чтение типизированного значения из стрима
    /// </summary>
    public static object DecodeValue(IStreamReader reader) {
        // A tag that isn't a string becomes null and, since no entry is named null, fails the
        // Ensure below.
        var encoderName = reader.ReadObj() as string;
        object result = null;
        if (encoderName == "#generic") {
            result = reader.ReadObj();
        } else if (encoderName == "#custom") {
            var classTypeName = reader.ReadObj() as string;
            var classType = Type.GetType(classTypeName);
            Inv.Ensure(classType != null, "There is no [{0}] type within current project", classTypeName);
            var read_method = classType.GetMethod("ReadFromStream", new Type[] { typeof(IStreamReader) });
            Inv.Ensure(read_method != null, "There is no method ReadFromStream within type [{0}]", classType);
            // The method is invoked with no target, so ReadFromStream must be static.
            result = read_method.Invoke(null, new object[] { reader });
        } else {
            // находим имя энкодера
            var entry = m_encoders.Find((e) => { return e.name == encoderName; });
            Inv.Ensure(entry != null, "Encoder for [{0}] isn't registered !", encoderName);
            // запускаем алгоритм декодинга
            result = entry.decode(reader);
        }
        return result;
    }

    /// <summary>
    /// Any outside call to RegisterTypeEncoder runs this first, so the list exists and the built-in
    /// entries come before any added later.
    /// </summary>
    static ParametersSerializationManager() {
        m_encoders = new List<EncoderEntry>();

        RegisterTypeEncoder(typeof(Vector2), "Vector2", (writer, value) => {
            Vector2 vector = (Vector2)value;
            writer.WriteSingle(vector.x);
            writer.WriteSingle(vector.y);
        }, (reader) => {
            // C# evaluates arguments left to right, so the reads match the write order x, y.
            return new Vector2(reader.ReadSingle(), reader.ReadSingle());
        });
        RegisterTypeEncoder(typeof(Vector3), "Vector3", (writer, value) => {
            Vector3 vector = (Vector3)value;
            writer.WriteSingle(vector.x);
            writer.WriteSingle(vector.y);
            writer.WriteSingle(vector.z);
        }, (reader) => {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        });
        RegisterTypeEncoder(typeof(Vector4), "Vector4", (writer, value) => {
            Vector4 vector = (Vector4)value;
            writer.WriteSingle(vector.x);
            writer.WriteSingle(vector.y);
            writer.WriteSingle(vector.z);
            writer.WriteSingle(vector.w);
        }, (reader) => {
            return new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        });
        RegisterTypeEncoder(typeof(Quaternion), "Quaternion", (writer, value) => {
            Quaternion q = (Quaternion)value;
            writer.WriteSingle(q.x);
            writer.WriteSingle(q.y);
            writer.WriteSingle(q.z);
            writer.WriteSingle(q.w);
        }, (reader) => {
            return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        });
        // The tag need not equal the type name; colors are written as four floats r, g, b, a.
        RegisterTypeEncoder(typeof(Color), "Color.FRGBA", (writer, value) => {
            Color color = (Color)value;
            writer.WriteSingle(color.r);
            writer.WriteSingle(color.g);
            writer.WriteSingle(color.b);
            writer.WriteSingle(color.a);
        }, (reader) => {
            return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        });
    }

    private static List<EncoderEntry> m_encoders;
}
