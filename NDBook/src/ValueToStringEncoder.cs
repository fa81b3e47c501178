/*
 * Serialises single values to self-describing strings of the form "TypeFullName:value" and reads
 * them back. A registry filled in the static constructor holds encode and decode pairs for Guid,
 * string, the Unity vectors, Color and NDBInstanceId. Any other type is written with
 * Convert.ToString and read back by reflection through its static Parse. Lookups match the exact
 * runtime type, and null round-trips as "NULL".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System;
using UnityEngine;

public static class ValueToStringEncoder
{
    private class TypeEncoder
    {
        public Func<object, string> encode;
        public Func<string, object> decode;
    }

    /// <summary>
    /// A fixed culture for scalar encoding and parsing. The vector and colour encoders use the current culture,
    /// through string.Format and float.Parse.
    /// </summary>
    public static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");
    /// <summary>
    /// Keyed by exact runtime type. RegisterTypeEncoder adds to it and throws on a second
    /// registration for the same type.
    /// </summary>
    private static Dictionary<Type, TypeEncoder> m_encoders;
    
    static ValueToStringEncoder()
    {
        m_encoders = new Dictionary<Type, TypeEncoder>();

        RegisterTypeEncoder(typeof(System.Guid),
            (objGuid) =>
            {
                System.Guid guid = (System.Guid)objGuid;
                return guid.ToString();
            },
            (strGuid) =>
            {
                return new System.Guid(strGuid);
            });
        
        // Strings are stored as they are, and "System.String:NULL" stays distinct from a null
        // value because only the bare "NULL" decodes to null.
        RegisterTypeEncoder(typeof(string),
            (str) =>
            {
                return (string)str;
            },
            (str) =>
            {
                return str;
            });

        RegisterTypeEncoder(typeof(Vector2),
            (objVec) =>
            {
                Vector2 vec = (Vector2)objVec;
                // Components are joined with ';', so Vector2(1, 2) encodes as "1;2" and the full
                // value as "UnityEngine.Vector2:1;2".
                return string.Format("{0};{1}", vec.x, vec.y);
            },
            (strVec) =>
            {
                string[] components = strVec.Split(';');
                return new Vector2(float.Parse(components[0]), float.Parse(components[1]));
            });
        
        RegisterTypeEncoder(typeof(Vector3),
            (objVec) =>
            {
                Vector3 vec = (Vector3)objVec;
                return string.Format("{0};{1};{2}", vec.x, vec.y, vec.z);
            },
            (strVec) =>
            {
                string[] components = strVec.Split(';');
                return new Vector3(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]));
            });

        RegisterTypeEncoder(typeof(Vector4),
            (objVec) =>
            {
                Vector4 vec = (Vector4)objVec;
                return string.Format("{0};{1};{2};{3}", vec.x, vec.y, vec.z, vec.w);
            },
            (strVec) =>
            {
                string[] components = strVec.Split(';');
                return new Vector4(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]), float.Parse(components[3]));
            });

        RegisterTypeEncoder(typeof(Color),
            (objColor) =>
            {
                Color col = (Color)objColor;
                return string.Format("{0};{1};{2};{3}", col.r, col.g, col.b, col.a);
            },
            (strColor) =>
            {
                string[] components = strColor.Split(';');
                return new Color(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]), float.Parse(components[3]));
            });

        RegisterTypeEncoder(typeof (NDBInstanceId),
            (objInstanceId) =>
                {
                    // The id is stored as its encodedPath string and rebuilt by passing that
                    // string to the constructor.
                    return (objInstanceId as NDBInstanceId).encodedPath;
                },
            (strObjInstanceId) =>
                {
                    return new NDBInstanceId(strObjInstanceId);
                });
        
    }

    public static string EncodeValue(object p_value)
    {
        if (p_value == null)
        {
            return "NULL";
        }

        string str_value = string.Empty;
        Type value_type = p_value.GetType();
        TypeEncoder encoder;
        if (m_encoders.TryGetValue(value_type, out encoder))
        {
            // Only an exact type match uses a registered encoder; a subclass of a registered type
            // falls through to Convert.ToString.
            str_value = encoder.encode(p_value);
        }
        else
        {
            // Written with the culture that TryParseScalar reads back with.
            str_value = Convert.ToString(p_value, DefaultCulture.NumberFormat);
        }

        // Type.ToString gives the namespace-qualified name, so 42 becomes "System.Int32:42".
        return string.Format("{0}:{1}", value_type, str_value);
    }

    public static object DecodeValue(string p_value)
    {
        // An empty string decodes to null as well as "NULL".
        if (string.IsNullOrEmpty(p_value) || p_value == "NULL")
        {
            return null;
        }

        // The split is at the first ':', so the value part may itself contain colons. Input with
        // no ':' makes Substring throw.
        int sep_pos = p_value.IndexOf(':');
        string type_name = p_value.Substring(0, sep_pos);
        string value_str = p_value.Substring(sep_pos + 1, p_value.Length - sep_pos - 1);

        object val = null;
        // Type.GetType with a bare full name finds only types in mscorlib or the calling assembly,
        // so a name like "UnityEngine.Vector2" is matched against the registered types' FullName
        // instead. A name found by neither leaves curr_type null, and the dictionary lookup below
        // then throws.
        Type curr_type = Type.GetType(type_name);
        if (curr_type == null)
        {
            foreach (Type registered_type in m_encoders.Keys)
            {
                if (registered_type.FullName == type_name)
                {
                    curr_type = registered_type;
                    break;
                }
            }
        }

        TypeEncoder encoder;
        if (m_encoders.TryGetValue(curr_type, out encoder))
        {
            val = encoder.decode(value_str);
        }
        else
        {
            // Example: "System.Boolean:True" has no encoder and no Boolean.Parse(string,
            // IFormatProvider), so TryParseScalar falls back to Boolean.Parse("True").
            if (!TryParseScalar(value_str, curr_type, out val))
            {
                throw new Exception(string.Format("Fail to encode string [{0}], type: [{1}], encoded value: [{2}]", p_value, curr_type, value_str));
            }
        }

        return val;
    }

    public static void RegisterTypeEncoder(Type p_type, Func<object, string> p_encoder, Func<string, object> p_decoder)
    {
        m_encoders.Add(p_type, new TypeEncoder { encode = p_encoder, decode = p_decoder });
    }

    /// <summary>
    /// Parses an enum by name; other types try Parse(string, IFormatProvider) with the fixed culture
    /// first, then fall back to Parse(string). Any failure returns false.
    /// </summary>
    public static bool TryParseScalar(string p_str, Type p_type, out object p_scalar)
    {
        p_scalar = null;
        bool result = true;
        try
        {
            Type scalar_type = p_type;
            MethodInfo parse_method = null;
            // Enum names are matched case-sensitively, and Enum.Parse also accepts a numeric
            // string such as "2".
            if (scalar_type.IsEnum)
            {
                // Enum types have no Parse of their own.
                p_scalar = Enum.Parse(scalar_type, p_str);
                return true;
            }
            try
            {
                // GetMethod returns null when the overload is missing, and invoking null throws.
                // That exception, and a parse failure wrapped by Invoke, both lead the general
                // catch below to retry with the one-argument Parse.
                parse_method = scalar_type.GetMethod("Parse", new[] { typeof (string), typeof (System.IFormatProvider) });
                p_scalar = parse_method.Invoke(null, new object[] { p_str, DefaultCulture.NumberFormat });
            }
            catch (AmbiguousMatchException exc)
            {
                Logs.Log("Can't found method '{0}.Parse' with specified paramters !", scalar_type);
                throw exc;
            }
            catch (System.Exception)
            {
                // Without Parse(string) the invoke throws; the outer catch turns that into false.
                parse_method = scalar_type.GetMethod("Parse", new[] { typeof(string) });
                p_scalar = parse_method.Invoke(null, new object[] { p_str });
            }
        }
        catch (System.Exception)
        {
            result = false;
        }

        return result;
    }
}
