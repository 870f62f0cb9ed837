/*
 * Describes one persistent field of a .NET type for the serializer: its wire type code, array rank,
 * element types of collections, and accessors. Codes up to TYPE_MAX_WRAPPER are single values; the
 * two naming sets (TYPE_INT / TYPE_INT32, ...) stand for the same codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace InterSystems.XEP.Internal
{
    internal sealed class FieldInfo
    {
        internal const int TYPE_STRING = 0;
        internal const int TYPE_INT = 1, TYPE_INT32 = 1;
        internal const int TYPE_LONG = 2, TYPE_INT64 = 2;
        internal const int TYPE_UINT = 3, TYPE_UINT32 = 3;
        internal const int TYPE_ULONG = 4, TYPE_UINT64 = 4;
        internal const int TYPE_DOUBLE = 5, TYPE_DOUBLEW = 5;
        internal const int TYPE_FLOAT = 6, TYPE_SINGLE = 6;
        internal const int TYPE_SHORT = 7, TYPE_INT16 = 7;
        internal const int TYPE_USHORT = 8, TYPE_UINT16 = 8;
        internal const int TYPE_DATE = 9, TYPE_DATETIME = 9;
        internal const int TYPE_DECIMAL = 10;
        internal const int TYPE_ENUM = 11;
        internal const int TYPE_BOOLEAN = 12, TYPE_BOOLEANW = 12;
        internal const int TYPE_BYTE = 13, TYPE_BYTEW = 13;
        internal const int TYPE_SBYTE = 14, TYPE_SBYTEW = 14;
        internal const int TYPE_CHAR = 15, TYPE_CHARW = 15;
        internal const int TYPE_GUID = 16;
        internal const int TYPE_URI = 17;
        internal const int TYPE_VERSION = 18;
        internal const int TYPE_MAX_WRAPPER = 18;
        internal const int TYPE_OBJECT = 19;
        internal const int TYPE_LIST = 20;
        internal const int TYPE_DICTIONARY = 21;
        internal const int TYPE_SERIALIZED = 22;

        // indexed by code; the enum slot is matched by Type.IsEnum
        static readonly Type[] wrappers = { typeof(string), typeof(int), typeof(long), typeof(uint), typeof(ulong), typeof(double), typeof(float),
            typeof(short), typeof(ushort), typeof(DateTime), typeof(decimal), null, typeof(bool), typeof(byte), typeof(sbyte), typeof(char),
            typeof(Guid), typeof(Uri), typeof(Version) };

        readonly EventPersister persister;

        internal System.Reflection.FieldInfo field;
        /// <summary>The field's type; for arrays the element type, for enums the enum type, for interfaces the resolved implementation.</summary>
        internal Type type;
        internal int code;
        internal int arrayDim;
        /// <summary>Element (list) or key and value (dictionary) descriptions.</summary>
        internal FieldInfo[] types;
        internal bool embedded;
        internal bool isIdKey;
        internal Func<object, object> getter;
        internal Action<object, object> setter;

        internal FieldInfo(EventPersister persister, bool flat)
        {
            this.persister = persister;
            embedded = flat;
        }

        internal bool isTypeObject() { return code == TYPE_OBJECT; }
        internal bool isList() { return code == TYPE_LIST; }
        internal bool isDictionary() { return code == TYPE_DICTIONARY; }

        internal static FieldInfo[] getFieldInfo(EventPersister persister, Type type, bool flat)
        {
            List<System.Reflection.FieldInfo> fields = getAllFields(type, flat);
            FieldInfo[] answer = new FieldInfo[fields.Count];
            for (int i = 0; i < answer.Length; i++)
            {
                System.Reflection.FieldInfo f = fields[i];
                FieldInfo fi = answer[i] = new FieldInfo(persister, flat);
                fi.field = f;
                fi.getter = f.GetValue;
                fi.setter = f.SetValue;
                fi.describe(f.FieldType, f.DeclaringType);
                if (TypeMap.GetAttributes(f, typeof(Attributes.Serialized), false).Length > 0)
                {
                    fi.code = TYPE_SERIALIZED;
                }
                fi.embedded |= TypeMap.GetAttributes(f, typeof(Attributes.Embedded), false).Length > 0 || TypeMap.annotatedWith(fi.type, typeof(Attributes.Embedded));
            }
            return answer;
        }

        /// <summary>
        /// The persistent instance fields of a type in declaration order, without [Transient] ones. A flat
        /// schema stores the base classes' fields too (base first); a full schema stores each class on its own.
        /// </summary>
        internal static List<System.Reflection.FieldInfo> getAllFields(Type type, bool flat)
        {
            List<System.Reflection.FieldInfo> list = new List<System.Reflection.FieldInfo>();
            if (flat && type.BaseType != null && type.BaseType != typeof(object))
            {
                list.AddRange(getAllFields(type.BaseType, true));
            }
            foreach (System.Reflection.FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (TypeMap.GetAttributes(f, typeof(Attributes.Transient), false).Length == 0)
                {
                    list.Add(f);
                }
            }
            return list;
        }

        void describe(Type t, Type declaringClass)
        {
            type = t;
            if (t.IsArray)
            {
                arrayDim = t.GetArrayRank();
                type = t.GetElementType();
            }
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (u.IsEnum)
            {
                type = u;
                code = TYPE_ENUM;
                return;
            }
            code = Array.IndexOf(wrappers, u);
            if (code >= 0)
            {
                return;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                code = TYPE_DICTIONARY;
                types = elements(type, 2, declaringClass);
            }
            else if (!type.IsArray && typeof(IList).IsAssignableFrom(type))
            {
                code = TYPE_LIST;
                types = elements(type, 1, declaringClass);
            }
            else
            {
                code = TYPE_OBJECT;
                if ((type.IsInterface || type.IsAbstract) && persister != null)
                {
                    type = Util.getImplementationClass(persister, declaringClass, type) ?? type;
                }
            }
        }

        FieldInfo[] elements(Type collection, int count, Type declaringClass)
        {
            Type[] args = collection.IsGenericType ? collection.GetGenericArguments() : new Type[] { typeof(object), typeof(object) };
            FieldInfo[] answer = new FieldInfo[count];
            for (int i = 0; i < count; i++)
            {
                answer[i] = new FieldInfo(persister, embedded);
                answer[i].describe(args[i], declaringClass);
            }
            return answer;
        }
    }
}
