/*
 * Rebuilds application objects from the byte lists the persister stores. The entry readObject
 * takes a record's bytes and id keys, creates the object and fills its fields in class-info order.
 * Each field code picks a reader: scalar wrappers, arrays of up to five dimensions, lists,
 * dictionaries, referenced or embedded objects, or BinaryFormatter blobs. Readers consume items
 * from a shared VList cursor, and nested structures arrive as byte blobs that are wrapped in
 * temporary lists from the persister's pool and recycled afterwards. The Event decides, through
 * its skip flags, whether arrays, collections and objects are read or only stepped over, and it
 * supplies the records that referenced objects and superclass levels need.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace InterSystems.XEP.Internal
{
    /// <summary>
    /// Read the byte array and construct the app object.
    /// </summary>
    internal sealed class Deserializer
    {
        /// <summary>
        /// One formatter shared by every call, so readSerialized locks it while swapping its binder
        /// and deserializing.
        /// </summary>
        internal static BinaryFormatter formatter = new BinaryFormatter();

        /// <summary>
        /// Read the byte array and construct the app object.
        /// </summary>
        /// <param name="xevent">Event object</param>
        /// <param name="persister">The persister object</param>
        /// <param name="classInfo">Corresponding class info</param>
        /// <param name="data">byte array to deserialize</param> 
        /// <param name="idKeyValues">Id key values for this object, class</param>        
        /// <returns>the object associated with type and id</returns>
        internal static object readObject(Event xevent, EventPersister persister, ClassInfo classInfo, Byte[] data, string[] idKeyValues)
        {
            // A missing or empty record yields null rather than an empty object.
            if (data == null || data.Length == 0)
            {
                return null;
            }

            // The list comes from the persister's pool and is returned to it at the end of the
            // method.
            VList vList = persister.getList(data);

            // get actual class of object if not flat
            if (!classInfo.flat)
            {
                // For non-flat classes the record begins with a type-name string, so reading it
                // here also advances the cursor past it before any field is read.
                String className = vList.getString();
                if (className != null)
                {
                    classInfo = getActualType(persister, className);
                }
            }

            object obj = createObject(persister, classInfo, classInfo.type);

            // Id keys are set directly on the object because the field loop in the VList overload
            // skips id-key fields and reads nothing for them.
            if (idKeyValues != null && classInfo.idKeys != null)
            {
                TypeMap.setIdKeys(obj, classInfo.idKeys, idKeyValues);
            }

            // Walks from the actual type up to the type whose base is object. For C : B : A :
            // object it reads the record keyed by the ids plus "C" with C's class info, then the
            // ids plus "B" with B's info. The record loaded first is read last, with A's info.
            if (!classInfo.flat)
            {
                // Read persistent objects from all superclasses
                // until we have read the subclass.
                Type subClassType = classInfo.type;
                Type superClassType = subClassType.BaseType;

                VList vListTemp = persister.getList();

                while (superClassType != typeof(object))
                {
                    // Each level's record is found by appending the current level's type name to
                    // the id keys as one extra subscript.
                    data = xevent.getData(classInfo, getIdKeysForSubclass(idKeyValues, subClassType.Name));
                    // One pooled list is reused for every level, so it is cleared before being
                    // pointed at the next record's bytes.
                    vListTemp.clear();
                    vListTemp.setAuxList(data);
                    obj = readObject(xevent, persister, classInfo, vListTemp, obj);
                    subClassType = superClassType;
                    classInfo = persister.getClassInfo(subClassType);
                    superClassType = subClassType.BaseType;
                }

                persister.recycleList(vListTemp);
            }

            // The original list, already past its type-name string, supplies the fields of the
            // topmost persistent level.
            obj = readObject(xevent, persister, classInfo, vList, obj);
            persister.recycleList(vList);

            return obj;
        }

        /// <summary>
        /// Copies the id keys and appends the name, so ["12","7"] with "Person" becomes
        /// ["12","7","Person"].
        /// </summary>
        private static object[] getIdKeysForSubclass(object[] idKeyValues, string subClassName)
        {
            // Alter idKeyValues to include subClassName as last idKeyValue            
            object[] alteredIdKeyValues = new object[idKeyValues.Length + 1];
            for (int i = 0; i < idKeyValues.Length; ++i)
            {
                alteredIdKeyValues[i] = idKeyValues[i];
            }
            alteredIdKeyValues[idKeyValues.Length] = subClassName;
            return alteredIdKeyValues;
        }

        /// <summary>
        /// Read the fields of the object from the list.
        /// </summary>
        /// <param name="xevent">Event object</param> 
        /// <param name="persister">The persister object</param>
        /// <param name="classInfo">Corresponding class info</param>
        /// <param name="vList">Contains the serialized object</param>        
        /// <param name="obj">the object associated with type and id</param>
        /// <returns>the object</returns>
        internal static object readObject(Event xevent, EventPersister persister, ClassInfo classInfo, VList vList, object obj)
        {
            // Fields are read strictly in classInfo.fieldInfo order because the VList is a forward
            // cursor. That order must match the order in which the fields were written.
            for (int i = 0, iLim = classInfo.fieldInfo.Length; i < iLim; i++)
            {
                FieldInfo fieldInfo = classInfo.fieldInfo[i];
                // Id-key fields take no slot in the stream, so nothing is consumed for them.
                if (fieldInfo.isIdKey)
                {
                    continue;
                }

                object value = null;
                int code = fieldInfo.code;
                // The array dimension is tested before the type code, so an array of any element
                // type goes to readArray.
                if (fieldInfo.arrayDim > 0)
                {
                    value = readArray(xevent, persister, vList, fieldInfo);
                }
                else if (code <= FieldInfo.TYPE_MAX_WRAPPER)
                {
                    value = readWrapper(vList, fieldInfo);
                }
                else if (code == FieldInfo.TYPE_OBJECT)
                {
                    value = readObjectType(xevent, persister, vList, fieldInfo);
                }
                else if (code == FieldInfo.TYPE_LIST)
                {
                    value = readList(xevent, persister, vList, fieldInfo);
                }
                else if (code == FieldInfo.TYPE_DICTIONARY)
                {
                    value = readDictionary(xevent, persister, vList, fieldInfo);
                }
                else if (code == FieldInfo.TYPE_SERIALIZED)
                {
                    value = readSerialized(xevent, vList.getBytes(), fieldInfo.field.FieldType);
                }
                else
                {
                    throw new XEPException("Unknown type: " + code);
                }
                // The value is assigned even when a reader returned null, so skipped or absent
                // data clears the field.
                fieldInfo.setter(obj, value);
            }
            return obj;
        }

        /// <summary>
        /// Read wrapper class/primitive from byte array.
        /// </summary>
        /// <param name="vList">Contains the serialized object</param> 
        /// <param name="fieldInfo">Fieldinfo object</param>
        /// <returns>the object</returns>
        private static object readWrapper(VList vList, FieldInfo fieldInfo)
        {
            // Each branch consumes exactly one list item of the matching kind. Any code at or
            // below TYPE_MAX_WRAPPER that is not listed here falls through to the exception.
            int code = fieldInfo.code;
            if (code == FieldInfo.TYPE_STRING)
            {
                return vList.getString();
            }
            if (code == FieldInfo.TYPE_INT32)
            {
                return vList.getInt32();
            }
            if (code == FieldInfo.TYPE_INT64)
            {
                return vList.getInt64();
            }
            if (code == FieldInfo.TYPE_UINT32)
            {
                return vList.getUInt32();
            }
            if (code == FieldInfo.TYPE_UINT64)
            {
                return vList.getUInt64();
            }
            if (code == FieldInfo.TYPE_DOUBLEW)
            {
                return vList.getDoubleW();
            }
            if (code == FieldInfo.TYPE_SINGLE)
            {
                return vList.getSingle();
            }
            if (code == FieldInfo.TYPE_INT16)
            {
                return vList.getInt16();
            }
            if (code == FieldInfo.TYPE_UINT16)
            {
                return vList.getUInt16();
            }
            if (code == FieldInfo.TYPE_DATETIME)
            {
                return vList.getDateTime();
            }
            if (code == FieldInfo.TYPE_DECIMAL)
            {
                return vList.getDecimal();
            }
            if (code == FieldInfo.TYPE_BOOLEANW)
            {
                return vList.getBooleanW();
            }
            if (code == FieldInfo.TYPE_BYTEW)
            {
                return vList.getByteW();
            }
            if (code == FieldInfo.TYPE_SBYTEW)
            {
                return vList.getSByteW();
            }
            if (code == FieldInfo.TYPE_CHARW)
            {
                return vList.getCharW();
            }
            if (code == FieldInfo.TYPE_ENUM)
            {
                // Enums are stored by name. A null or empty name gives null, otherwise Enum.Parse
                // maps the name to a member of the field's type.
                string value = vList.getString();
                if (String.IsNullOrEmpty(value))
                {
                    return null;
                }
                return Enum.Parse(fieldInfo.type, value);
            }
            if (code == FieldInfo.TYPE_GUID)
            {
                return vList.getGuid();
            }
            if (code == FieldInfo.TYPE_URI)
            {
                return vList.getUri();
            }
            if (code == FieldInfo.TYPE_VERSION)
            {
                return vList.getVersion();
            }
            throw new XEPException("Unknown type: " + code);
        }

        /// <summary>
        /// Read an array of up to five dimensions returning the corresponding Array.
        /// </summary>
        /// <param name="xevent">Event object</param> 
        /// <param name="persister">The persister object</param>
        /// <param name="vList">Contains the serialized object</param> 
        /// <param name="fieldInfo">Fieldinfo object</param>
        /// <returns>the object</returns>
        private static object readArray(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            // When the event skips arrays, the single item holding the array is stepped over so
            // that later fields stay aligned, and the field becomes null.
            if (xevent.skipArrays())
            {
                vList.skip(1);
                return null;
            }

            int code = fieldInfo.code;
            // A serialized array is one BinaryFormatter blob of the whole field type, not a nested
            // list.
            if (code == FieldInfo.TYPE_SERIALIZED)
            {
                return readSerialized(xevent, vList.getBytes(), fieldInfo.field.FieldType);
            }

            if (fieldInfo.arrayDim == 1)
            {
                return read1DimArray(xevent, persister, vList, fieldInfo);
            }

            if (fieldInfo.arrayDim == 2)
            {
                return read2DimArray(xevent, persister, vList, fieldInfo);
            }

            if (fieldInfo.arrayDim == 3)
            {
                return read3DimArray(xevent, persister, vList, fieldInfo);
            }

            if (fieldInfo.arrayDim == 4)
            {
                return read4DimArray(xevent, persister, vList, fieldInfo);
            }

            if (fieldInfo.arrayDim == 5)
            {
                return read5DimArray(xevent, persister, vList, fieldInfo);
            }
            throw new XEPException("Only up to five dimensional arrays supported.");
        }

        private static object read1DimArray(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            int code = fieldInfo.code;
            // A one-dimensional array is a single byte blob, and null means the array was null.
            // Byte arrays are stored raw and char arrays as bytes that TypeMap converts.
            Byte[] bytes = vList.getBytes();
            if (bytes == null)
            {
                return null;
            }

            if (code == FieldInfo.TYPE_BYTEW)
            {
                return bytes;
            }
            else if (code == FieldInfo.TYPE_CHARW)
            {
                return TypeMap.ToCharArray(bytes);
            }

            // Other element types are a list inside the blob, and its item count gives the array
            // length. For example, three stored strings create a string array of length three.
            VList vListTemp = persister.getList(bytes);
            Type type = fieldInfo.type;
            int i = 0, iLim = vListTemp.count();
            Array array = Array.CreateInstance(type, iLim);

            if (code == FieldInfo.TYPE_STRING)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getString(), i);
                }
            }
            else if (code == FieldInfo.TYPE_INT32)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getInt32(), i);
                }
            }
            else if (code == FieldInfo.TYPE_INT64)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getInt64(), i);
                }
            }
            else if (code == FieldInfo.TYPE_INT16)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getInt16(), i);
                }
            }
            else if (code == FieldInfo.TYPE_UINT32)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getUInt32(), i);
                }
            }
            else if (code == FieldInfo.TYPE_UINT64)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getUInt64(), i);
                }
            }
            else if (code == FieldInfo.TYPE_UINT16)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getUInt16(), i);
                }
            }
            else if (code == FieldInfo.TYPE_DOUBLEW)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getDoubleW(), i);
                }
            }
            else if (code == FieldInfo.TYPE_SINGLE)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getSingle(), i);
                }
            }
            else if (code == FieldInfo.TYPE_OBJECT)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(readObjectType(xevent, persister, vListTemp, fieldInfo), i);
                }
            }
            else if (code == FieldInfo.TYPE_DECIMAL)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getDecimal(), i);
                }
            }
            else if (code == FieldInfo.TYPE_DATETIME)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getDateTime(), i);
                }
            }
            else if (code == FieldInfo.TYPE_BOOLEANW)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getBooleanW(), i);
                }
            }
            else if (code == FieldInfo.TYPE_GUID)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getGuid(), i);
                }
            }
            else if (code == FieldInfo.TYPE_URI)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getUri(), i);
                }
            }
            else if (code == FieldInfo.TYPE_VERSION)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getVersion(), i);
                }
            }
            else if (code == FieldInfo.TYPE_SBYTEW)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(vListTemp.getSByte(), i);
                }
            }
            else if (code == FieldInfo.TYPE_ENUM)
            {
                // Enum arrays are created again with the element type TypeMap derives from the
                // field's declared type, so that null elements can be stored. Empty names become
                // null and other names go through Enum.Parse.
                type = TypeMap.getArrayType(fieldInfo.field.FieldType);
                array = Array.CreateInstance(type, iLim);
                for (i = 0; i < iLim; i++)
                {
                    string value = vListTemp.getString();
                    if (String.IsNullOrEmpty(value))
                    {
                        array.SetValue(null, i);
                    }
                    else
                    {
                        array.SetValue(Enum.Parse(fieldInfo.type, value), i);
                    }
                }
            }
            else if (code == FieldInfo.TYPE_DICTIONARY)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(readDictionary(xevent, persister, vListTemp, fieldInfo), i);
                }
            }
            else if (code == FieldInfo.TYPE_LIST)
            {
                for (i = 0; i < iLim; i++)
                {
                    array.SetValue(readList(xevent, persister, vListTemp, fieldInfo), i);
                }
            }
            persister.recycleList(vListTemp);
            return array;
        }

        private static Array read2DimArray(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            // Each dimension level is a blob holding one entry per index of the outermost
            // dimension, and each entry is the next lower level's blob. A null blob makes the
            // whole array null.
            VList vListTemp = getTempList(persister, vList);
            if (vListTemp == null)
            {
                return null;
            }
            int i = 0, iLim = vListTemp.count();

            Array array = null;
            Array array1d = null;
            // The result is sized from the first non-null row as rows × that row's length. Rows
            // stored as null leave their slots at the default value, and the method returns null
            // if every row is null. Later rows are expected to be no longer than the first.
            for (i = 0; i < iLim; i++)
            {
                array1d = (Array)read1DimArray(xevent, persister, vListTemp, fieldInfo);
                if (array1d != null)
                {
                    if (array == null)
                    {
                        array = Array.CreateInstance(TypeMap.getArrayType(fieldInfo.field.FieldType), iLim, array1d.Length);
                    }

                    for (int j = 0; j < array1d.Length; j++)
                    {
                        array.SetValue(array1d.GetValue(j), i, j);
                    }
                }
            }
            persister.recycleList(vListTemp);
            return array;
        }

        private static Array read3DimArray(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            VList vListTemp = getTempList(persister, vList);
            if (vListTemp == null)
            {
                return null;
            }

            int i, iLim = vListTemp.count();

            Array array = null;
            Array array2d = null;
            for (i = 0; i < iLim; i++)
            {
                array2d = read2DimArray(xevent, persister, vListTemp, fieldInfo);
                // The cube is sized from the first non-null 2D slice, [iLim, rows, cols]. Each
                // slice is then copied element by element at outer index i.
                if (array == null && array2d != null)
                {
                    array = Array.CreateInstance(TypeMap.getArrayType(fieldInfo.field.FieldType), iLim, array2d.GetLength(0), array2d.GetLength(1));
                }

                if (array2d != null)
                {
                    for (int j = array2d.GetLowerBound(0); j <= array2d.GetUpperBound(0); j++)
                    {
                        for (int k = array2d.GetLowerBound(1); k <= array2d.GetUpperBound(1); k++)
                        {
                            array.SetValue(array2d.GetValue(j, k), i, j, k);
                        }
                    }
                }
            }
            persister.recycleList(vListTemp);
            return array;
        }

        private static Array read4DimArray(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            VList vListTemp = getTempList(persister, vList);
            if (vListTemp == null)
            {
                return null;
            }
            int i, iLim = vListTemp.count();

            Array array = null;
            Array array3d = null;
            for (i = 0; i < iLim; i++)
            {
                array3d = read3DimArray(xevent, persister, vListTemp, fieldInfo);
                if (array == null && array3d != null)
                {
                    // This uses the same scheme as the 3D reader: the first non-null 3D block
                    // fixes the three inner lengths.
                    array = Array.CreateInstance(TypeMap.getArrayType(fieldInfo.field.FieldType), new int[] { iLim, array3d.GetLength(0), array3d.GetLength(1), array3d.GetLength(2) });
                }

                if (array3d != null)
                {
                    for (int j = array3d.GetLowerBound(0); j <= array3d.GetUpperBound(0); j++)
                    {
                        for (int k = array3d.GetLowerBound(1); k <= array3d.GetUpperBound(1); k++)
                        {
                            for (int l = array3d.GetLowerBound(2); l <= array3d.GetUpperBound(2); l++)
                            {
                                array.SetValue(array3d.GetValue(j, k, l), i, j, k, l);
                            }
                        }
                    }
                }
            }
            persister.recycleList(vListTemp);
            return array;
        }

        private static Array read5DimArray(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            VList vListTemp = getTempList(persister, vList);
            if (vListTemp == null)
            {
                return null;
            }
            int i, iLim = vListTemp.count();

            Array array = null;
            Array array4d = null;
            for (i = 0; i < iLim; i++)
            {
                array4d = read4DimArray(xevent, persister, vListTemp, fieldInfo);
                if (array == null && array4d != null)
                {
                    // The first non-null 4D block fixes the four inner lengths, and null blocks
                    // leave default values.
                    array = Array.CreateInstance(TypeMap.getArrayType(fieldInfo.field.FieldType), new int[] { iLim, array4d.GetLength(0), array4d.GetLength(1), array4d.GetLength(2), array4d.GetLength(3) });
                }

                if (array4d != null)
                {
                    for (int j = array4d.GetLowerBound(0); j <= array4d.GetUpperBound(0); j++)
                    {
                        for (int k = array4d.GetLowerBound(1); k <= array4d.GetUpperBound(1); k++)
                        {
                            for (int l = array4d.GetLowerBound(2); l <= array4d.GetUpperBound(2); l++)
                            {
                                for (int m = array4d.GetLowerBound(3); m <= array4d.GetUpperBound(3); m++)
                                {
                                    array.SetValue(array4d.GetValue(j, k, l, m), i, j, k, l, m);
                                }
                            }
                        }
                    }
                }
            }
            persister.recycleList(vListTemp);
            return array;
        }

        private static object readSerialized(Event xevent, Byte[] byteArray, Type declaredType)
        {
            // A null blob, or an event that skips objects, yields null without deserializing.
            if (byteArray == null || xevent.skipObjects())
            {
                return null;
            }

            // The bytes are copied into a stream that is rewound to the start so that Deserialize
            // reads from the beginning.
            MemoryStream ms = new MemoryStream();
            ms.Write(byteArray, 0, byteArray.Length);
            ms.Flush();
            ms.Position = 0;
            // The binder is a property of the shared formatter. Holding the lock across both
            // setting it and deserializing keeps another thread from replacing it mid-read.
            lock (formatter)
            {
                formatter.Binder = new FieldTypeBinder(declaredType);
                return formatter.Deserialize(ms);
            }
        }

        /// <summary>
        /// Lets the formatter build only the field's declared type and the types it is made of (the types
        /// of its fields, its elements and type arguments, and the types assignable to one of those other
        /// than object), so the stored bytes can name no other type.
        /// </summary>
        private sealed class FieldTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Allowed types, seeded with the declared field type so that allowed[0] is always that
            /// type.
            /// </summary>
            readonly List<Type> allowed = new List<Type>();

            internal FieldTypeBinder(Type declaredType)
            {
                allow(declaredType);
            }

            void allow(Type type)
            {
                // The containment check stops the recursion on types that refer to themselves or
                // to each other.
                if (allowed.Contains(type))
                {
                    return;
                }
                allowed.Add(type);
                // Element types of arrays and the type arguments of generics are added
                // recursively.
                if (type.HasElementType)
                {
                    allow(type.GetElementType());
                }
                foreach (Type argument in type.GetGenericArguments())
                {
                    allow(argument);
                }
                // Fields are collected from every level of the base chain because DeclaredOnly
                // returns only one level's fields. Fields marked NonSerialized are left out
                // because the formatter does not write them.
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (System.Reflection.FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsNotSerialized)
                        {
                            allow(field.FieldType);
                        }
                    }
                }
            }

            bool isAllowed(Type type)
            {
                // A type passes if it is listed, is an array of a passing element type, is a
                // generic type whose arguments all pass, or derives from or implements a listed
                // type other than object. For example, List<Foo> passes when Foo is listed.
                return allowed.Contains(type)
                    || (type.IsArray && isAllowed(type.GetElementType()))
                    || (type.IsGenericType && Array.TrueForAll(type.GetGenericArguments(), isAllowed))
                    || allowed.Exists(a => a != typeof(object) && a.IsAssignableFrom(type));
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type is resolved from the assembly and name written in the stream. A name
                // the assembly does not know gives null and is rejected.
                Type type = Assembly.Load(assemblyName).GetType(typeName);
                if (type == null || !isAllowed(type))
                {
                    // The message names allowed[0], the field's declared type.
                    throw new SerializationException("Type " + typeName + " cannot be read into a field of type " + allowed[0].FullName + ".");
                }
                // An accepted type, such as a subclass, adds its own field types, so that types
                // found later in the same stream can be bound.
                allow(type);
                return type;
            }
        }

        private static IList readList(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            // When collections are skipped, the single item for the list is stepped over and the
            // field becomes null.
            if (xevent.skipCollections())
            {
                vList.skip(1);
                return null;
            }

            VList vListTemp = getTempList(persister, vList);
            if (vListTemp == null)
            {
                return null;
            }

            Type type = fieldInfo.type;
            // A field declared as the IList interface cannot be created directly, so ArrayList is
            // used. Other declared types are created through their parameterless constructor.
            if (type == typeof(IList))
            {
                type = typeof(ArrayList);
            }

            IList collection = (IList)Activator.CreateInstance(type);

            int code = fieldInfo.types[0].code;
            // Every item up to the end of the blob is one element, described by types[0].
            while (!vListTemp.atEnd())
            {
                collection.Add(readObjectOrWrapper(xevent, persister, vListTemp, code, fieldInfo.types[0]));
            }

            persister.recycleList(vListTemp);
            return collection;
        }

        private static object readDictionary(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            if (xevent.skipCollections())
            {
                vList.skip(1);
                return null;
            }

            VList vListTemp = getTempList(persister, vList);
            if (vListTemp == null)
            {
                return null;
            }

            Type type = fieldInfo.type;
            if (type == typeof(IDictionary))
            {
                // A field declared as the IDictionary interface is created as a Hashtable.
                type = typeof(Hashtable);
            }

            IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
            VList vListDict;
            while (!vListTemp.atEnd())
            {
                // Each entry is its own nested list holding the key and then the value, read with
                // types[0] and types[1]. A repeated key overwrites the earlier value through the
                // indexer.
                vListDict = vListTemp.getVList();
                dictionary[
                    readObjectOrWrapper(xevent, persister, vListDict, fieldInfo.types[0].code, fieldInfo.types[0])
                    ] = readObjectOrWrapper(xevent, persister, vListDict, fieldInfo.types[1].code, fieldInfo.types[1]);
            }
            persister.recycleList(vListTemp);
            return dictionary;
        }

        /// <summary>
        /// Read a object or wrapper class/primitive from byte array.
        /// </summary>
        /// <param name="xevent">Event object</param>  
        /// <param name="persister">The persister object</param>
        /// <param name="vList">Contains the byte array</param> 
        /// <param name="code">The corresponding type for the object</param> 
        /// <param name="fieldInfo">Fieldinfo object</param>
        /// <returns>The object</returns>
        private static object readObjectOrWrapper(Event xevent, EventPersister persister, VList vList, int code, FieldInfo fieldInfo)
        {
            // This follows the same dispatch as the field loop, but it has no serialized case, and
            // the type code is passed in separately from fieldInfo.
            if (fieldInfo.arrayDim > 0)
            {
                return readArray(xevent, persister, vList, fieldInfo);
            }

            if (code <= FieldInfo.TYPE_MAX_WRAPPER)
            {
                return readWrapper(vList, fieldInfo);
            }

            if (code == FieldInfo.TYPE_OBJECT)
            {
                // A skipped object element still consumes its one item, so that the following
                // elements stay aligned.
                if (xevent.skipObjects()) // For skipping objects not in row.
                {
                    vList.skip(1);
                    return null;
                }

                return readObjectType(xevent, persister, vList, fieldInfo);
            }

            if (code == FieldInfo.TYPE_DICTIONARY)
            {
                return readDictionary(xevent, persister, vList, fieldInfo);
            }

            if (code == FieldInfo.TYPE_LIST)
            {
                return readList(xevent, persister, vList, fieldInfo);
            }

            throw new XEPException("Unknown type: " + code);
        }

        /// <summary>
        /// Reads the nested byte array and wraps it in a temporary list.
        /// </summary>
        /// <param name="persister">The persister object</param>
        /// <param name="vList">Contains the byte array</param>  
        /// <returns>The temporary list, or null if there is no data</returns>
        private static VList getTempList(EventPersister persister, VList vList)
        {
            // A null blob gives null. The caller must recycle any list returned here.
            Byte[] bytes = vList.getBytes();
            if (bytes == null)
            {
                return null;
            }
            return persister.getList(bytes);
        }

        /// <summary>
        /// Gets the actual core class info for the corresponding type and read the object.
        /// </summary>
        /// <param name="vList">Contains the byte array</param>  
        /// <param name="persister">The persister object</param>
        /// <param name="fieldInfo">Fieldinfo object</param>
        /// <param name="xevent">Event object</param>  
        /// <returns>The object</returns>
        private static object readObjectType(Event xevent, EventPersister persister, VList vList, FieldInfo fieldInfo)
        {
            ClassInfo classInfo = persister.getClassInfo(fieldInfo.type);
            // A non-flat class that is not embedded is stored by reference as an id-key string,
            // and its record is then loaded through the event. A null string means a null
            // reference.
            if (!classInfo.flat && !fieldInfo.embedded)
            {
                if (fieldInfo.arrayDim != 0)
                {
                    // Inside arrays, each reference is wrapped in its own nested list.
                    vList = vList.getVList();
                }
                String idKeyValue = vList.getString();
                if (idKeyValue == null)
                {
                    return null;
                }
                // Compound id keys are joined by a literal "||", so "12||7" splits into
                // ["12","7"].
                string[] idKeyValues = Regex.Split(idKeyValue, "\\|\\|");
                Byte[] bytes = xevent.getData(classInfo, idKeyValues);
                return readObject(xevent, persister, classInfo, bytes, idKeyValues);
            }

            // Flat or embedded objects are stored inline as a nested blob and read with the field
            // type's class info.
            VList vListTemp = getTempList(persister, vList);
            if (vListTemp == null)
            {
                return null;
            }

            object obj = createObject(persister, classInfo, fieldInfo.type);
            obj = readObject(xevent, persister, classInfo, vListTemp, obj);
            persister.recycleList(vListTemp);
            return obj;
        }

        /// <summary>
        /// Creates an object with constructor.
        /// </summary>
        /// <param name="persister">The persister object</param>
        /// <param name="classInfo">Corresponding class info</param>
        /// <param name="type">The object type</param>
        /// <returns>The object</returns>
        internal static object createObject(EventPersister persister, ClassInfo classInfo, Type type)
        {
            try
            {
                // The class info's constructor is tried first. If it throws, an implementation
                // type is looked up from the declaring and requested types.
                return classInfo.constructor();
            }
            catch (Exception exc)
            {
                Type implType = Util.getImplementationClass(persister, type.DeclaringType, type);
                if (implType == null)
                {
                    // If no implementation type is found, the constructor's exception is wrapped
                    // in an XEPException and thrown.
                    throw new XEPException(exc);
                }

                return Activator.CreateInstance(implType);
            }
        }

        private static ClassInfo getActualType(EventPersister persister, String typeName)
        {
            // The first and last characters are dropped, the rest is split on '~' and the last
            // part is kept. For example, "~A~B~" gives "A~B", then "B".
            typeName = typeName.Substring(1, typeName.Length - 2);
            string[] typeNames = typeName.Split('~');
            typeName = typeNames[typeNames.Length - 1];
            return persister.getClassInfo(typeName);
        }
    }
}
