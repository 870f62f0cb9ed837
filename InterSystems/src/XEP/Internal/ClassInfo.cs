/*
 * Holds what is needed to store one .NET type as database records: its storage names, inheritance
 * path, key fields and a compiled factory for empty instances. The constructor compiles the
 * factory once, up front. processIdKeys then matches the declared key fields against the type's
 * fields, reads the Id attributes, and rebuilds fieldInfo. setInheritancePath only has an effect
 * after flat is set to false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using InterSystems.XEP.Attributes;

namespace InterSystems.XEP.Internal
{
    internal sealed class ClassInfo
    {
        internal string globalName;
        internal byte[] globalNameAsBytes;
        internal string inheritancePath;
        internal string cosClassName;

        /// <summary>
        /// Defaults to true, so setInheritancePath leaves inheritancePath unset unless something
        /// clears this flag first.
        /// </summary>
        internal bool flat = true;
        internal bool isFinal;

        internal int indexCount;

        internal Type type;

        /// <summary>
        /// Key fields kept in key order; processIdKeys swaps each entry for the matching object
        /// from the full field list.
        /// </summary>
        internal FieldInfo[] idKeys;
        internal FieldInfo[] fieldInfo;
        internal System.Reflection.FieldInfo generatedKeyField;

        internal Func<object> constructor;

        /// <summary>
        /// Compiling the factory here means each later instance creation is a single delegate call
        /// instead of a reflection lookup.
        /// </summary>
        internal ClassInfo(Type type, EventPersister persister)
        {
            this.type = type;
            constructor = DynamicConstructor(type);
        }

        /// <summary>
        /// The lock on this keeps two concurrent calls from interleaving their rewrites of idKeys
        /// and fieldInfo.
        /// </summary>
        internal void processIdKeys(FieldInfo[] fieldInfoArray, ClassInfo classInfo)
        {
            lock (this)
            {
                // Entries are matched by field name, so a key with no same-named field keeps its
                // original object and is never marked.
                for (int index = 0; index < idKeys.Length; index++)
                {
                    for (int i = 0; i < fieldInfoArray.Length; i++)
                    {
                        if (fieldInfoArray[i].field.Name.Equals(idKeys[index].field.Name))
                        {
                            fieldInfoArray[i].isIdKey = true;
                            idKeys[index] = fieldInfoArray[i];
                            break;
                        }
                    }
                }

                // Collects every field not marked as a key, in declaration order. The loop below
                // also re-points each marked field's idKeys entry to that field object.
                List<FieldInfo> removedList = new List<FieldInfo>();
                int removedCount = 0;

                foreach (FieldInfo nextField in fieldInfoArray)
                {
                    if (!nextField.isIdKey)
                    {
                        removedList.Add(nextField);
                        removedCount++;
                    }
                    else
                    {
                        for (int i = 0; i < idKeys.Length; i++)
                        {
                            if (nextField.field.Name.Equals(idKeys[i].field.Name))
                            {
                                idKeys[i] = nextField;
                            }
                        }
                    }
                }

                // Runs after the name matching, so a non-generated Id replaces idKeys with a
                // one-element array that outlasts the ordering done above.
                processIdAttribute(fieldInfoArray);

                // add the generated key field here
                if (classInfo.generatedKeyField != null)
                {
                    // A generated key that is also in idKeys goes to the end of the list, after
                    // all non-key fields.
                    for (int i = 0; i < idKeys.Length; i++)
                    {
                        if (classInfo.generatedKeyField.Name.Equals(idKeys[i].field.Name))
                        {
                            removedList.Add(idKeys[i]);
                        }
                    }
                }

                // With no non-key fields and no generated key, fieldInfo keeps its earlier value
                // rather than becoming empty.
                if (removedList.Count > 0)
                {
                    // remove items so that we can put idkeys in the right order
                    fieldInfo = removedList.ToArray();
                }
            }
        }

        internal void setInheritancePath()
        {
            if (flat)
            {
                return;
            }
            String inheritancePath = "";
            Type concreteClass = type;
            Type superClass = concreteClass.BaseType;
            // Walks up the base types, putting each class in front of the path so far. The class
            // right below object is never added. For C : B : A, the loop yields "~B~C", then
            // "~B~C~".
            while (superClass != typeof(object))
            {
                inheritancePath = "~" + TypeMap.normalizeName(concreteClass.FullName) + inheritancePath;
                concreteClass = superClass;
                superClass = concreteClass.BaseType;
            }
            // A type that derives directly from object gives an empty path, so the field is left
            // unchanged.
            if (!inheritancePath.Equals(""))
            {
                this.inheritancePath = inheritancePath + "~";
            }
        }

        internal void processIdAttribute(FieldInfo[] fieldInfo)
        {
            bool hasId = false;
            for (int i = 0; i < fieldInfo.Length; i++)
            {
                Id[] attributeArray = (Id[])TypeMap.GetAttributes(fieldInfo[i].field, typeof(Id), true);
                if (attributeArray.Length == 1)
                {
                    // hasId is set by any Id, so this throws for every Id field after the first.
                    if (hasId)
                    {
                        throw new XEPException("More than one @Id found.");
                    }
                    if (attributeArray[0].generated)
                    {
                        if (hasId)
                        {
                            throw new XEPException("More than one generated Id found.");
                        }
                        generatedKeyField = fieldInfo[i].field;
                        hasId = true;
                    }
                    else
                    {
                        idKeys = new FieldInfo[1];
                        idKeys[0] = fieldInfo[i];
                        fieldInfo[i].isIdKey = true;
                        hasId = true;
                    }
                }
            }
        }

        private static Func<object> DynamicConstructor(Type type)
        {
            // skipVisibility is true and the method is tied to the type's module, so the emitted
            // code can use non-public types.
            var dynamicMethod = new DynamicMethod(string.Empty, typeof(object), Type.EmptyTypes, type.Module, true);
            var emitter = dynamicMethod.GetILGenerator();
            if (type.IsValueType)
            {
                // The local starts zeroed, so boxing it yields a default instance without calling
                // any constructor.
                emitter.DeclareLocal(type);
                emitter.Emit(OpCodes.Ldloc_0);
                emitter.Emit(OpCodes.Box, type);
            }
            else
            {
                // GetConstructor(Type.EmptyTypes) looks only for a public parameterless
                // constructor.
                emitter.Emit(OpCodes.Newobj, type.GetConstructor(Type.EmptyTypes));
            }
            emitter.Emit(OpCodes.Ret);

            return (Func<object>)dynamicMethod.CreateDelegate(typeof(Func<object>));
        }
    }
}
