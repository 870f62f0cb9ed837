/*
 * Turns an object's persisted fields into a VList by dispatching on each FieldInfo's type code to
 * scalar, array, list, dictionary, nested-object and BinaryFormatter writers, which recurse into
 * each other for element values. For a class that is not flat, each base-class level is written
 * into its own list and stored through the Event first, leaving the caller's list with the
 * most-derived level's fields. Nested non-flat objects not marked embedded are stored separately
 * and written in place as their joined id keys. Temporary lists come from persister.getList and go
 * to persister.recycleList once appended to their parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

using InterSystems.XEP;
using InterSystems.XEP.Internal;

namespace InterSystems.XEP.Internal
{
    /// <summary>
    /// Has only static members; apart from the shared formatter, all state travels in the
    /// persister, Event and VList arguments.
    /// </summary>
    internal sealed class Serializer
    {
        /// <summary>
        /// Fills a fresh list from the persister's pool and returns it; unlike the temporaries
        /// below, this list is not passed to recycleList here, so the caller keeps it.
        /// </summary>
        internal static VList writeObject(Event xevent, EventPersister persister, object obj, ClassInfo classInfo)
        {
            VList vees = persister.getList();
            writeObject(xevent, persister, obj, classInfo, vees);
            return vees;
        }

        /// <summary>
        /// Writes the fields of one base-class level of obj, using the base ClassInfo, into a
        /// separate list and stores that list through writeSubclass with obj's id values taken from
        /// the same ClassInfo. For class C : B : A, writing C calls this for B, whose writeObject
        /// calls it again for A; A's segment (with the inheritance path) is stored first, then B's
        /// with the key suffix B, and C's fields remain for the original caller.
        /// </summary>
        private static void writeObjectSubclass(Event xevent, EventPersister persister, object obj, ClassInfo classInfo)
        {
            VList vList = persister.getList();
            writeObject(xevent, persister, obj, classInfo, vList);
            object[] idKeys = null;
            if (classInfo.idKeys != null)
            {
                // Keys come from the base ClassInfo and stay null when it has no idKeys.
                idKeys = TypeMap.getIdValues(obj, classInfo, true);
            }

            // copyData runs before recycleList, so the bytes handed on are taken while the list
            // still holds this level's fields.
            writeSubclass(classInfo, xevent, vList.copyData(), idKeys);
            persister.recycleList(vList);
        }

        /// <summary>
        /// Appends obj's fields for the level described by classInfo to vList, after handling the
        /// base-class chain when the class is not flat. Nested values recurse through the append
        /// helpers, which may store other objects through xevent.
        /// </summary>
        internal static void writeObject(Event xevent, EventPersister persister, object obj, ClassInfo classInfo, VList vList)
        {
            // Flat classes skip all inheritance handling and write their fields straight into
            // vList.
            if (!classInfo.flat)
            {
                Type baseType = classInfo.type.BaseType;
                if (baseType != typeof(System.Object))
                {
                    // The recursive call stores every base level itself; clearing afterwards
                    // leaves vList holding only this level's fields.
                    writeObjectSubclass(xevent, persister, obj, persister.getClassInfo(baseType));
                    vList.clear();
                }
                else
                {
                    // Only the top of the chain records the path, and it takes it from the runtime
                    // type's ClassInfo, so the stored root segment names the most-derived class of
                    // obj rather than the class whose fields it holds.
                    vList.append(persister.getClassInfo(obj.GetType()).inheritancePath);
                }
            }

            // A level with no field list still gets its base chain stored or its inheritance path
            // appended above before returning.
            if (classInfo.fieldInfo == null)
            {
                return;
            }

            int numFields = classInfo.fieldInfo.Length;
            for (int fNumber = 0; fNumber < numFields; fNumber++)
            {
                FieldInfo fieldInfo = classInfo.fieldInfo[fNumber];
                // Id-key fields are not written into the list; id values reach xevent separately
                // as the keys given to setData or writeSubclass.
                if (!fieldInfo.isIdKey)
                {
                    int code = fieldInfo.code;
                    System.Reflection.FieldInfo field = fieldInfo.field;

                    // arrayDim is tested first, so an array of any element type goes to
                    // appendArray; the remaining branches rely on wrapper codes being numbered at
                    // or below TYPE_MAX_WRAPPER.
                    if (fieldInfo.arrayDim > 0)
                    {
                        appendArray(xevent, persister, vList, field, obj, fieldInfo);
                    }
                    else if (code <= FieldInfo.TYPE_MAX_WRAPPER)
                    {
                        appendWrapper(vList, code, GetValue(obj, fieldInfo));
                    }
                    else if (code == FieldInfo.TYPE_OBJECT)
                    {
                        appendObjectType(xevent, persister, vList, field, obj, fieldInfo);
                    }
                    else if (code == FieldInfo.TYPE_LIST)
                    {
                        appendList(xevent, persister, vList, field, obj, fieldInfo);
                    }
                    else if (code == FieldInfo.TYPE_DICTIONARY)
                    {
                        appendDictionary(xevent, persister, vList, field, obj, fieldInfo);
                    }
                    else if (code == FieldInfo.TYPE_SERIALIZED)
                    {
                        appendSerialized(GetValue(obj, fieldInfo), vList);
                    }
                    else
                    {
                        // Fields appended before the unknown code stay in vList when this throws.
                        throw new XEPException("Unknown type: " + code);
                    }
                }
            }
        }

        /// <summary>
        /// Reads through the FieldInfo's getter delegate; the reflection field is only used by the
        /// helpers to tell a member access (non-null) from a value passed in directly (null).
        /// </summary>
        internal static object GetValue(object obj, FieldInfo fieldInfo)
        {
            return fieldInfo.getter(obj);
        }

        /// <summary>
        /// Casting the boxed value to the matching nullable type means a null value is passed as a
        /// null nullable rather than failing an unbox; strings, Uri and Version are plain reference
        /// casts. Enums are written by name through ToString, and sbyte is widened to short, so -5
        /// is appended as the short -5.
        /// </summary>
        private static void appendWrapper(VList vList, int code, object obj)
        {
            if (code == FieldInfo.TYPE_STRING)
            {
                vList.append((string)obj);
            }
            else if (code == FieldInfo.TYPE_INT)
            {
                vList.append((int?)obj);
            }
            else if (code == FieldInfo.TYPE_LONG)
            {
                vList.append((long?)obj);
            }
            else if (code == FieldInfo.TYPE_UINT)
            {
                vList.append((uint?)obj);
            }
            else if (code == FieldInfo.TYPE_ULONG)
            {
                vList.append((ulong?)obj);
            }
            else if (code == FieldInfo.TYPE_DOUBLE)
            {
                vList.append((double?)obj);
            }
            else if (code == FieldInfo.TYPE_FLOAT)
            {
                vList.append((float?)obj);
            } 
            else if (code == FieldInfo.TYPE_SHORT)
            {
                vList.append((short?)obj);
            }
            else if (code == FieldInfo.TYPE_USHORT)
            {
                vList.append((ushort?)obj);
            }
            else if (code == FieldInfo.TYPE_DATE)
            {
                vList.append((DateTime?)obj);
            }
            else if (code == FieldInfo.TYPE_DECIMAL)
            {
                vList.append((decimal?)obj);
            }
            else if (code == FieldInfo.TYPE_ENUM)
            {
                vList.append(((System.Enum)obj).ToString());
            }
            else if (code == FieldInfo.TYPE_BOOLEAN)
            {
                vList.append((bool?)obj);
            }
            else if (code == FieldInfo.TYPE_BYTE)
            {
                vList.append((byte?)obj);
            }
            else if (code == FieldInfo.TYPE_SBYTE)
            {
                vList.append((short?)((sbyte?)obj));
            }
            else if (code == FieldInfo.TYPE_CHAR)
            {
                vList.append((char?)obj);
            }
            else if (code == FieldInfo.TYPE_GUID)
            {
                vList.append((Guid?)obj);
            }
            else if (code == FieldInfo.TYPE_URI)
            {
                vList.append((Uri)obj);
            }
            else if (code == FieldInfo.TYPE_VERSION)
            {
                vList.append((Version)obj);
            }
        }

        /// <summary>
        /// When field is null, obj is itself the array, which is how collection elements arrive
        /// from appendObjectOrWrapper. A null array becomes a single null entry, and the dimension
        /// limit is only checked for non-null arrays.
        /// </summary>
        private static void appendArray(Event xevent, EventPersister persister, VList vList, System.Reflection.FieldInfo field, object obj, FieldInfo fieldInfo)
        {
            object array;
            if (field != null)
            {
                array = GetValue(obj, fieldInfo);
            }
            else
            {
                array = obj;
            }

            if (array == null)
            {
                vList.appendNull();
                return;
            }

            // Arrays whose element code is TYPE_SERIALIZED are written as one BinaryFormatter blob
            // whatever their rank.
            if (fieldInfo.code == FieldInfo.TYPE_SERIALIZED)
            {
                appendSerialized(array, vList);
            }
            else if (fieldInfo.arrayDim == 1)
            {
                append1DimArray(xevent, persister, array, fieldInfo, vList);
            }
            else if (fieldInfo.arrayDim == 2)
            {
                append2DimArray(xevent, persister, (Array)array, fieldInfo, vList);
            }
            else if (fieldInfo.arrayDim == 3)
            {
                append3DimArray(xevent, persister, (Array)array, fieldInfo, vList);
            }
            else if (fieldInfo.arrayDim == 4)
            {
                append4DimArray(xevent, persister, (Array)array, fieldInfo, vList);
            }
            else if (fieldInfo.arrayDim == 5)
            {
                append5DimArray(xevent, persister, (Array)array, fieldInfo, vList);
            }
            else
            {
                throw new XEPException("Only up to five dimensional arrays supported.");
            }
        }        

        /// <summary>
        /// Primitive and reference-value arrays go in with one typed append each; arrays of
        /// objects, enums, dictionaries and lists become a child list with one entry per element,
        /// appended to vList as a single entry.
        /// </summary>
        private static void append1DimArray(Event xevent, EventPersister persister, object array, FieldInfo fieldInfo, VList vList)
        {
            int code = fieldInfo.code;
            int length;

            if (code == FieldInfo.TYPE_BYTE)
            {
                vList.append((byte[])array);
            }
            else if (code == FieldInfo.TYPE_SBYTE)
            {
                // The cast to object makes the call bind to the append overload taking object
                // instead of a typed-array one.
                vList.append((object)(sbyte[])array);
            }
            else if (code == FieldInfo.TYPE_CHAR)
            {
                // A char array is stored as a string, so {'a','b'} becomes "ab".
                vList.append(new string((char[])array));
            }
            else if (code == FieldInfo.TYPE_STRING)
            {
                vList.append((string[])array);
            }
            else if (code == FieldInfo.TYPE_INT)
            {
                vList.append((int[])array);
            }
            else if (code == FieldInfo.TYPE_LONG)
            {
                vList.append((long[])array);
            }
            else if (code == FieldInfo.TYPE_UINT)
            {
                vList.append((uint[])array);
            }
            else if (code == FieldInfo.TYPE_ULONG)
            {
                vList.append((ulong[])array);
            }
            else if (code == FieldInfo.TYPE_DOUBLE)
            {
                vList.append((double[])array);
            }
            else if (code == FieldInfo.TYPE_SHORT)
            {
                vList.append((short[])array);
            }
            else if (code == FieldInfo.TYPE_USHORT)
            {
                vList.append((ushort[])array);
            }
            else if (code == FieldInfo.TYPE_FLOAT)
            {
                vList.append((float[])array);
            }
            else if (code == FieldInfo.TYPE_BOOLEAN)
            {
                vList.append((bool[])array);
            }
            else if (code == FieldInfo.TYPE_DECIMAL)
            {
                vList.append((decimal[])array);
            }
            else if (code == FieldInfo.TYPE_DATETIME)
            {
                vList.append((DateTime[])array);
            }
            else if (code == FieldInfo.TYPE_GUID)
            {
                vList.append((Guid[])array);
            }
            else if (code == FieldInfo.TYPE_URI)
            {
                vList.append((Uri[])array);
            }
            else if (code == FieldInfo.TYPE_VERSION)
            {
                vList.append((Version[])array);
            }
            else if (code == FieldInfo.TYPE_OBJECT)
            {
                length = ((Array)array).Length;
                VList vees = persister.getList();
                for (int i = 0; i < length; i++)
                {
                    // appendObjectType writes a null element as a null entry itself; it receives
                    // the array's own FieldInfo, whose arrayDim makes serializeIdKeys return
                    // referenced keys in byte form.
                    appendObjectType(xevent, persister, vees, null, ((object[])array)[i], fieldInfo);
                }
                vList.append(vees);
                persister.recycleList(vees);
            }
            else if (code == FieldInfo.TYPE_ENUM)
            {
                length = ((Array)array).Length;
                VList vees = persister.getList();
                for (int i = 0; i < length; i++)
                {
                    // Each enum element is written by its ToString name, as in appendWrapper.
                    vees.append(((Array)array).GetValue(i).ToString());
                }
                vList.append(vees);
                persister.recycleList(vees);
            }
            else if (code == FieldInfo.TYPE_DICTIONARY)
            {
                length = ((Array)array).Length;
                VList vees = persister.getList();
                for (int i = 0; i < length; i++)
                {
                    object obj = ((object[])array)[i];
                    // Null dictionary and list elements are checked here and written as null
                    // entries.
                    if (obj == null)
                    {
                        vees.appendNull();
                    }
                    else
                    {
                        appendDictionary(xevent, persister, vees, null, obj, fieldInfo);
                    }
                }
                vList.append(vees);
                persister.recycleList(vees);
            }
            else if (code == FieldInfo.TYPE_LIST)
            {
                length = ((Array)array).Length;
                VList vees = persister.getList();
                for (int i = 0; i < length; i++)
                {
                    object obj = ((object[])array)[i];
                    if (obj == null)
                    {
                        vees.appendNull();
                    }
                    else
                    {
                        appendList(xevent, persister, vees, null, ((object[])array)[i], fieldInfo);
                    }
                }
                vList.append(vees);
                persister.recycleList(vees);
            }
            else
            {
                throw new XEPException("Unknown type: " + code);
            }
        }

        /// <summary>
        /// Writes one element of a 2- to 5-dimensional array, unboxing value types to their plain
        /// type. Unlike append1DimArray, object, dictionary and list elements each get their own
        /// child list, so a null dictionary element becomes a one-entry list holding null rather
        /// than a bare null.
        /// </summary>
        private static void appendArrayElement(Event xevent, EventPersister persister, object element, FieldInfo fieldInfo, VList vList)
        {
            int code = fieldInfo.code;

            if (code == FieldInfo.TYPE_STRING)
            {
                vList.append((string)element);
            }
            else if (code == FieldInfo.TYPE_INT)
            {
                vList.append((int)element);
            }
            else if (code == FieldInfo.TYPE_LONG)
            {
                vList.append((long)element);
            }
            else if (code == FieldInfo.TYPE_UINT)
            {
                vList.append((uint)element);
            }
            else if (code == FieldInfo.TYPE_ULONG)
            {
                vList.append((ulong)element);
            }
            else if (code == FieldInfo.TYPE_DOUBLE)
            {
                // double and float are cast back to nullable before appending, while the other
                // numeric codes pass the plain value.
                vList.append((double?)(double)element);
            }
            else if (code == FieldInfo.TYPE_SHORT)
            {
                vList.append((short)element);
            }
            else if (code == FieldInfo.TYPE_USHORT)
            {
                vList.append((ushort)element);
            }
            else if (code == FieldInfo.TYPE_FLOAT)
            {
                vList.append((float?)(float)element);
            }
            else if (code == FieldInfo.TYPE_BOOLEAN)
            {
                vList.append((bool)element);
            }
            else if (code == FieldInfo.TYPE_DECIMAL)
            {
                vList.append((decimal)element);
            }
            else if (code == FieldInfo.TYPE_BYTE)
            {
                vList.append((byte)element);
            }
            else if (code == FieldInfo.TYPE_SBYTE)
            {
                vList.append((short)(sbyte)element);
            }
            else if (code == FieldInfo.TYPE_CHAR)
            {
                vList.append((char)element);
            }
            else if (code == FieldInfo.TYPE_GUID)
            {
                vList.append((Guid?)element);
            }
            else if (code == FieldInfo.TYPE_URI)
            {
                vList.append((Uri)element);
            }
            else if (code == FieldInfo.TYPE_VERSION)
            {
                vList.append((Version)element);
            }
            else if (code == FieldInfo.TYPE_OBJECT)
            {
                VList vees = persister.getList();
                appendObjectType(xevent, persister, vees, null, element, fieldInfo);
                vList.append(vees);
                persister.recycleList(vees);
            }
            else if (code == FieldInfo.TYPE_ENUM)
            {
                vList.append(element.ToString());
            }
            else if (code == FieldInfo.TYPE_DICTIONARY)
            {
                VList vees = persister.getList();
                if (element == null)
                {
                    vees.appendNull();
                }
                else
                {
                    appendDictionary(xevent, persister, vees, null, element, fieldInfo);
                }
                vList.append(vees);
                persister.recycleList(vees);
            }
            else if (code == FieldInfo.TYPE_LIST)
            {
                VList vees = persister.getList();
                if (element == null)
                {
                    vees.appendNull();
                }
                else
                {
                    appendList(xevent, persister, vees, null, element, fieldInfo);
                }
                vList.append(vees);
                persister.recycleList(vees);
            }
            else
            {
                throw new XEPException("Unknown type: " + code);
            }
        }

        /// <summary>
        /// Appends a list of rows, each row a list of the elements along the second dimension: an
        /// int[2,3] becomes two lists of three ints, and an int[2,0] becomes two empty lists.
        /// GetLength is read again on each pass.
        /// </summary>
        private static void append2DimArray(Event xevent, EventPersister persister, Array array, FieldInfo fieldInfo, VList vList)
        {
            VList dims = persister.getList();
            VList even = persister.getList();
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    appendArrayElement(xevent, persister, array.GetValue(i, j), fieldInfo, even);
                }                
                dims.append(even);
                // The same row list is reused, so it is cleared after being appended to dims to
                // start the next row empty.
                even.clear();
            }

            vList.append(dims);
            persister.recycleList(dims);
            persister.recycleList(even);
        }

        /// <summary>
        /// Same scheme one level deeper: for [i, j, k], odd collects the k elements, even collects
        /// the odd lists for each j, and dims collects each even list for i.
        /// </summary>
        private static void append3DimArray(Event xevent, EventPersister persister, Array array, FieldInfo fieldInfo, VList vList)
        {
            VList dims = persister.getList();
            VList even = persister.getList();
            VList odd = persister.getList();
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    for (int k = 0; k < array.GetLength(2); k++)
                    {
                        appendArrayElement(xevent, persister, array.GetValue(i, j, k), fieldInfo, odd);
                    }
                    even.append(odd);
                    odd.clear();
                }
                dims.append(even);
                even.clear();
            }

            vList.append(dims);
            persister.recycleList(dims);
            persister.recycleList(even);
            persister.recycleList(odd);
        }

        /// <summary>
        /// Four levels of nesting: lv holds the innermost elements, odd and even the middle levels,
        /// dims the outermost; each inner list is cleared after being appended to its parent.
        /// </summary>
        private static void append4DimArray(Event xevent, EventPersister persister, Array array, FieldInfo fieldInfo, VList vList)
        {
            VList dims = persister.getList();
            VList even = persister.getList();
            VList odd = persister.getList();
            VList lv = persister.getList();
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    for (int k = 0; k < array.GetLength(2); k++)
                    {
                        for (int l = 0; l < array.GetLength(3); l++)
                        {
                            appendArrayElement(xevent, persister, array.GetValue(i, j, k, l), fieldInfo, lv);
                        }
                        odd.append(lv);
                        lv.clear();
                    }
                    even.append(odd);
                    odd.clear();
                }
                dims.append(even);
                even.clear();
            }

            vList.append(dims);
            persister.recycleList(dims);
            persister.recycleList(even);
            persister.recycleList(odd);
            persister.recycleList(lv);
        }

        /// <summary>
        /// Five levels of nesting built like append4DimArray, with lv2 innermost and lv1 holding
        /// the lv2 lists; with a zero-length dimension, the lists built at that depth are appended
        /// empty.
        /// </summary>
        private static void append5DimArray(Event xevent, EventPersister persister, Array array, FieldInfo fieldInfo, VList vList)
        {
            VList dims = persister.getList();
            VList even = persister.getList();
            VList odd = persister.getList();
            VList lv1 = persister.getList();
            VList lv2 = persister.getList();
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    for (int k = 0; k < array.GetLength(2); k++)
                    {
                        for (int l = 0; l < array.GetLength(3); l++)
                        {
                            for (int m = 0; m < array.GetLength(4); m++)
                            {
                                appendArrayElement(xevent, persister, array.GetValue(i, j, k, l, m), fieldInfo, lv2);
                            }
                            lv1.append(lv2);
                            lv2.clear();
                        }
                        odd.append(lv1);
                        lv1.clear();
                    }
                    even.append(odd);
                    odd.clear();
                }
                dims.append(even);
                even.clear();
            }

            vList.append(dims);
            // All temporaries are recycled only after dims has been appended to vList.
            persister.recycleList(dims);
            persister.recycleList(even);
            persister.recycleList(odd);
            persister.recycleList(lv1);
            persister.recycleList(lv2);
        }

        /// <summary>
        /// One static formatter instance is shared by every serialized value written through this
        /// class.
        /// </summary>
        internal static BinaryFormatter formatter = new BinaryFormatter();

        /// <summary>
        /// Null becomes a null entry; otherwise the BinaryFormatter bytes of the whole object graph
        /// are appended, and the formatter throws SerializationException for a type in the graph
        /// that is not serializable.
        /// </summary>
        private static void appendSerialized(object obj, VList vList)
        {
            if (obj == null)
            {
                vList.appendNull();
            }
            else
            {
                MemoryStream memStream = new MemoryStream();
                formatter.Serialize(memStream, obj);
                vList.append(memStream.ToArray());
            }
        }

        /// <summary>
        /// Element handling comes from fieldInfo.types[0], applied to every element, so a list of
        /// objects passes the element FieldInfo to appendObjectOrWrapper. A null list becomes a
        /// null entry; an empty list becomes an empty child list.
        /// </summary>
        private static void appendList(Event xevent, EventPersister persister, VList vList, System.Reflection.FieldInfo field, object obj, FieldInfo fieldInfo)
        {
            IList list;
            if (field != null)
            {
                list = (IList)GetValue(obj, fieldInfo);
            }
            else
            {
                list = (IList)obj;
            }

            if (list == null)
            {
                vList.appendNull();
                return;
            }

            VList ourList = persister.getList();
            foreach (object element in list)
            {
                appendObjectOrWrapper(xevent, persister, ourList, fieldInfo.types[0].code, element, fieldInfo.types[0]);
            }

            vList.append(ourList);
            persister.recycleList(ourList);
        }

        /// <summary>
        /// Writes each key/value as a two-entry child list, key described by types[0] and value by
        /// types[1], in the order dictionary.Keys yields them: {"a": 1} with string keys and int
        /// values becomes one pair list holding "a" and 1. A null dictionary becomes a null entry.
        /// </summary>
        private static void appendDictionary(Event xevent, EventPersister persister, VList vList, System.Reflection.FieldInfo field, object obj, FieldInfo fieldInfo)
        {
            IDictionary dictionary;
            if (field != null)
            {
                dictionary = (IDictionary)GetValue(obj, fieldInfo);
            }
            else
            {
                dictionary = (IDictionary)obj;
            }

            if (dictionary == null)
            {
                vList.appendNull();
                return;
            }

            VList pair = persister.getList();
            VList dictVect = persister.getList();
            foreach (object key in dictionary.Keys)
            {
                int code = fieldInfo.types[0].code;
                FieldInfo info = fieldInfo.types[0];
                appendObjectOrWrapper(xevent, persister, pair, code, key, info);
                code = fieldInfo.types[1].code;
                info = fieldInfo.types[1];
				appendObjectOrWrapper(xevent, persister, pair, code, dictionary[key], info);
                dictVect.append(pair);
                // The pair list is reused, so it is cleared before the next key.
                pair.clear();
            }

            vList.append(dictVect);
            persister.recycleList(pair);
            persister.recycleList(dictVect);
        }

        /// <summary>
        /// Dispatches a single list element, dictionary key or dictionary value on fInfo, the
        /// element FieldInfo; any code not handled by the first branches goes to appendObjectType.
        /// </summary>
        private static void appendObjectOrWrapper(Event xevent, EventPersister persister, VList vList, int code, object val, FieldInfo fInfo)
        {
            if (fInfo.arrayDim > 0)
            {
                appendArray(xevent, persister, vList, null, val, fInfo);
            }
            else if (code <= FieldInfo.TYPE_MAX_WRAPPER)
            {
                appendWrapper(vList, code, val);
            }
            else if (code == FieldInfo.TYPE_DICTIONARY)
            {
                appendDictionary(xevent, persister, vList, null, val, fInfo);
            }
            else if (code == FieldInfo.TYPE_LIST)
            {
                appendList(xevent, persister, vList, null, val, fInfo);
            }
            else
            {
                appendObjectType(xevent, persister, vList, null, val, fInfo);
            }
        }

        /// <summary>
        /// Writes a nested object either as a reference or inline. When the runtime type's
        /// ClassInfo is not flat and the field is not embedded, the object must have id keys; it is
        /// stored through xevent unless already present and the field gets the joined keys.
        /// Otherwise its fields are written inline as a child list.
        /// </summary>
        private static void appendObjectType(Event xevent, EventPersister persister, VList vList, System.Reflection.FieldInfo field, object obj, FieldInfo fieldInfo)
        {
            object val;
            if (field == null)
            {
                val = obj;
            }
            else
            {
                val = GetValue(obj, fieldInfo);
            }

            if (val == null)
            {
                vList.appendNull();
                return;
            }

            System.Type type = val.GetType();
            VList typeVect = persister.getList();
            ClassInfo clsInfo = persister.getClassInfo(type);
            if (!clsInfo.flat && !fieldInfo.embedded)
            {
                object[] idKeys = null;
                if (clsInfo.idKeys != null)
                {
                    idKeys = TypeMap.getIdValues(val, clsInfo, true);
                }

                if (idKeys == null)
                {
                    // Without id values there is nothing to refer to, so the write fails here.
                    throw new XEPException("Unable to write reference: class " + clsInfo.type.Name + " does not have an IDKEY.");
                }
                // An object already in the event is not written again; only its reference is
                // appended below.
                if (!xevent.exists(clsInfo, idKeys))
                {
                    writeObject(xevent, persister, val, clsInfo, typeVect);
                    // A class with a base class goes through writeSubclass, which adds its type
                    // name to the keys; a root class is stored with its keys as they are, passing
                    // the list's data and length without calling copyData.
                    if (clsInfo.type.BaseType != typeof(System.Object))
                    {
                        writeSubclass(clsInfo, xevent, typeVect.copyData(), idKeys);
                    }
                    else
                    {
                        xevent.setData(clsInfo, typeVect.data, typeVect.length, idKeys);
                    }
                }
                // The reference is appended whether the object was just stored or already existed.
                vList.append(serializeIdKeys(persister, idKeys, fieldInfo));
            }
            else
            {
                // Inline objects still go through writeObject, so a non-flat embedded class stores
                // its base-class segments through xevent even though its own fields are nested
                // here.
                writeObject(xevent, persister, val, clsInfo, typeVect);
                vList.append(typeVect);
            }
            persister.recycleList(typeVect);
        }

        /// <summary>
        /// Joins the id values' ToString forms with "||", so keys 42 and "x" become "42||x".
        /// Whether the string is returned bare or wrapped is decided by the FieldInfo passed, which
        /// inside a 1-D object array is the array field's own info.
        /// </summary>
        private static object serializeIdKeys(EventPersister persister, Object[] idKeys, FieldInfo fieldInfo)
        {
            bool asList = false;
            if (fieldInfo.arrayDim > 0 || fieldInfo.code == FieldInfo.TYPE_LIST || fieldInfo.code == FieldInfo.TYPE_DICTIONARY)
            {
                asList = true;
            }
            String svKeys = idKeys[0].ToString();
            int nKeys;
            for (nKeys = 1; nKeys < idKeys.Length; nKeys++)
            {
                svKeys += "||" + idKeys[nKeys].ToString();
            }

            // For array, list or dictionary fields the string is wrapped in a one-entry VList and
            // returned as that list's bytes; other fields get the plain string.
            if (!asList)
            {
                return svKeys;
            }
            else
            {
                VList vees = persister.getList();
                vees.append(svKeys);
                byte[] ret = vees.copyData();
                persister.recycleList(vees);
                return ret;
            }
        }

        /// <summary>
        /// Stores one class level's bytes through xevent. A root class (base is Object) uses the id
        /// values as given; any other class gets a key array one longer, so the levels of one
        /// object get distinct keys: ids {7} for class B become {7, "B"}.
        /// </summary>
        internal static void writeSubclass(ClassInfo classInfo, Event xevent, byte[] data, object[] idValues)
        {
            if (classInfo.type.BaseType == typeof(System.Object))
            {                    
                xevent.setData(classInfo, data, data.Length, idValues);
            }
            else
            {
                /*
                 * Serialize type name as the last idKey
                 */
                object[] newKeys = new Object[idValues.Length + 1];
                // The original id values keep their positions; the new last slot is left for the
                // name.
                Array.Copy(idValues, 0, newKeys, 0, idValues.Length);
                newKeys[newKeys.Length - 1] = classInfo.type.Name;
                xevent.setData(classInfo, data, data.Length, newKeys);
            }
        }
    }
}
