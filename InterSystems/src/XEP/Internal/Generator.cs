/*
 * Builds server class definitions from .NET types, loads them and compiles them through persister
 * calls. The entry generate(className, type) asks the server whether the class is missing, current
 * or recompiled, and refuses to replace a recompiled class whose extent holds data. It then walks
 * the type graph recursively (base types in full mode, interfaces, embedded property types and
 * resolver-supplied implementations), loading each class text before appending its name to a list,
 * and compiles the list in order. The codeGenerator field is replaced for each class by
 * getClassText, so createClass, generateIndices, generateProperties and the bulk-method builders
 * act on the class currently being built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using InterSystems.XEP.Attributes;
namespace InterSystems.XEP.Internal
{
	internal sealed class Generator
	{
		/// <summary>
		/// Results of eventUpToDate: NO_SUCH when the server replies "false", RECOMPILED when it
		/// replies "recompiled", UP_TO_DATE for any other reply.
		/// </summary>
		private const int EVENT_NO_SUCH = 0;
		private const int EVENT_UP_TO_DATE = 1;
		private const int EVENT_RECOMPILED = 2;
		private EventPersister persister;
		private XMLClassGenerator codeGenerator;
		/// <summary>
		/// Flat mode, the default, makes final classes with bulk insert and fetch methods and does
		/// not generate base classes; setImportMode(false) selects full mode, which generates bases
		/// and can demand a user id key.
		/// </summary>
		private bool flatMode = true;
		internal Generator(EventPersister persister)
		{
			this.persister = persister;
		}
		internal void setImportMode(bool flat)
		{
			flatMode = flat;
		}
		/// <summary>
		/// Returns the names of the classes loaded and compiled; an empty list means the server
		/// reported the class up to date, so nothing was sent.
		/// </summary>
		internal List<string> generate(string className, Type type)
		{
			var generatedClasses = new List<string>();
			className = TypeMap.normalizeName(className);
			TypeMap.isEvent(type, new System.Collections.Generic.Stack<Type>());
			int eventState = eventUpToDate(type, className);
			if (eventState == EVENT_UP_TO_DATE)
			{
				return generatedClasses;
			}
			bool extentEmpty = this.extentEmpty(className);
			// Example: a class reported as recompiled with rows in its extent throws here, while
			// one that does not exist yet, or has an empty extent, is regenerated.
			if ((eventState == EVENT_RECOMPILED) && extentEmpty == false)
			{
				throw new XEPException("Cannot import - extent for " + className + " not empty.");
			}
			generatedClasses = new List<string>();
			generate(type, false, generatedClasses);
			compile(generatedClasses);
			// The extent was checked before generation, so cleanup runs only when it was empty
			// beforehand.
			if (extentEmpty)
			{
				cleanupExtent(className);
			}
			return generatedClasses;
		}
		/// <summary>
		/// Uses the last write time of the assembly file holding the type (the top-level type for
		/// nested ones) as a version stamp; it becomes the IMPORTTIMESTAMP parameter and is sent to
		/// CompareTimestamp, so rebuilding the assembly changes the stamp of every type in it. The
		/// text follows the current culture's date format.
		/// </summary>
		internal static string getClassLastCompiled(Type type)
		{
			if (type.IsNested)
			{
				type = TypeMap.getTopLevelClass(type);
			}
			string path = new Uri(type.Assembly.CodeBase).LocalPath;
			return new FileInfo(path).LastWriteTime.ToString();
		}
		/// <summary>
		/// Recursive worker: generic types throw, enums produce no class, and a type whose full
		/// name is already in the list is skipped.
		/// </summary>
		private void generate(Type type, bool serial, List<string> generatedClasses)
		{
			// Monitor locks are re-entrant for the owning thread, so the recursive calls below do
			// not block; other threads cannot interleave class building through the shared
			// codeGenerator field.
			lock (this)
			{
				if (type.IsGenericType)
				{
					throw new XEPException("Cannot import generic type: " + type);
				}
				if (type.IsEnum)
				{
					return;
				}
				if (generatedClasses.Contains(type.FullName))
				{
					return;
				}
				if (serial && generatedClasses.Contains(type.FullName))
				{
					return;
				}
				Type baseType = type.BaseType;
				// Bases come first, and only in full mode, stopping at Object, so a base precedes
				// its subclass in the list and compiles before it.
				if (!flatMode)
				{
					if (baseType != null && baseType != typeof(Object))
					{
						generate(baseType, serial, generatedClasses);
					}
				}
				// Interfaces are generated in both modes.
				var interfaces = type.GetInterfaces();
				for (int i = 0; i < interfaces.Length; i++)
				{
					generate(interfaces[i], serial, generatedClasses);
				}
				string shortClassName = TypeMap.normalizeName(type.FullName);
				var embeddedTypes = new List<Type>();
				// The class text is captured as a string before the embedded types are generated,
				// because their generation replaces codeGenerator.
				string classText = getClassText(shortClassName, type, serial, embeddedTypes);
				foreach (Type embeddedType in embeddedTypes)
				{
					string embTypeClassName = TypeMap.normalizeName(embeddedType.FullName);
					bool embeddedSerial = false;
					// An embedded type becomes a serial class in flat mode or when marked
					// Embedded; otherwise it is generated as persistent.
					if (flatMode || TypeMap.annotatedWith(embeddedType, typeof(Embedded)))
					{
						embeddedSerial = true;
					}
					// An embedded type is regenerated only when the server reports its class as
					// missing or recompiled.
					if (eventUpToDate(embeddedType, TypeMap.normalizeName(embTypeClassName)) != EVENT_UP_TO_DATE)
					{
						generate(embeddedType, embeddedSerial, generatedClasses);
					}
				}
				// Loading happens here, while compilation waits for the whole list, so every
				// dependent class is present before any compile.
				Util.loadClass(persister, classText);
				generatedClasses.Add(shortClassName);
				if (persister.interfaceResolver != null)
				{
					if (type.IsInterface)
					{
						// For an interface, the resolver is asked with no declaring class or field
						// name, and the type it returns is generated after the interface.
						Type implClass = persister.interfaceResolver.GetImplementationType(null, null, type);
						if (implClass != null)
						{
							generate(implClass, serial, generatedClasses);
						}
					}
				}
			}
		}
		/// <summary>
		/// Sends the class name and the assembly stamp to CompareTimestamp and maps the string
		/// reply to one of the event states.
		/// </summary>
		private int eventUpToDate(Type type, string cosClassName)
		{
			lock (this)
			{
				string status = (string)persister.CallFunction("CompareTimestamp", "%apiXEP", new 
					Object[] { cosClassName, getClassLastCompiled(type) });
				if (status.Equals("recompiled"))
				{
					return EVENT_RECOMPILED;
				}
				else
				{
					if (status.Equals("false"))
					{
						return EVENT_NO_SUCH;
					}
				}
				return EVENT_UP_TO_DATE;
			}
		}
		/// <summary>
		/// Builds the class header. Example: "a.b.Order" gives the short name "Order", used as the
		/// SQL table name. In full mode an interface or abstract type becomes abstract; flat and
		/// serial classes are final and get IMPORTFLAGS 1, others 0.
		/// </summary>
		private object createClass(Type type, string className, bool serial)
		{
			object ret;
			string shortName = className;
			int classNameStart = className.LastIndexOf(".");
			if (classNameStart != -1)
			{
				shortName = className.Substring(classNameStart + 1);
			}
			ret = codeGenerator.createEmptyClass(className);
			// Serial classes take the serial-object superclass and get no table settings.
			if (serial)
			{
				codeGenerator.addSuper(ret, "%Library.SerialObject");
			}
			else
			{
				Type baseType = type.BaseType;
				Type[] interfaces = type.GetInterfaces();
				// Example: in full mode, a type with base Object and no interfaces still gets the
				// single persistent superclass rather than a built list.
				if (flatMode || ((baseType == typeof(Object)) && (interfaces.Length == 0)))
				{
					codeGenerator.addSuper(ret, "%Library.Persistent");
				}
				else
				{
					addSupers(type.IsInterface, ret, baseType, interfaces);
				}
				if (!flatMode && (type.IsInterface || type.IsAbstract))
				{
					codeGenerator.makeAbstract(ret);
				}
				else
				{
					codeGenerator.addDdlAllowed(ret);
					codeGenerator.setSqlTableName(ret, shortName);
					codeGenerator.setClassType(ret, "persistent");
				}
			}
			codeGenerator.createParameter(ret, "IMPORTTIMESTAMP", getClassLastCompiled(type));
			if (flatMode || serial)
			{
				codeGenerator.defineIsFinal(ret, true);
			}
			if (flatMode || serial)
			{
				codeGenerator.createParameter(ret, "IMPORTFLAGS", "1");
			}
			else
			{
				codeGenerator.createParameter(ret, "IMPORTFLAGS", "0");
			}
			return ret;
		}
		/// <summary>
		/// Starts a fresh XMLClassGenerator and asks the server for the global name used by the
		/// bulk methods. It then adds the header, indices, properties and, in flat mode, bulk
		/// methods in that order, and returns the serialized definition.
		/// </summary>
		private string getClassText(string shortClassName, Type type, bool serial, List
			<Type> embeddedTypes)
		{
			codeGenerator = new XMLClassGenerator();
			string globalName = (string)persister.CallFunction("GetGlobalName", "%apiXEP", new 
				Object[] { shortClassName });
			object classDef = createClass(type, shortClassName, serial);
			generateIndices(classDef, type);
			generateProperties(type, classDef, embeddedTypes);
			if (flatMode)
			{
				generateBulkInsertCode(classDef, globalName);
				generateBulkFetchCode(classDef, globalName);
			}
			return codeGenerator.saveAsString(classDef);
		}
		/// <summary>
		/// Adds one property per field that FieldInfo.getAllFields returns for the mode, leaving
		/// out fields that carry a generated Id. A normalized name of 180 characters or more
		/// throws, so 179 is the longest accepted.
		/// </summary>
		private void generateProperties(Type classType, object classDef, List<Type> embeddedTypes
			)
		{
			List<System.Reflection.FieldInfo> fields = FieldInfo.getAllFields(classType, flatMode);
			for (int i = 0; i < fields.Count; i++)
			{
				var field = fields[i];
				string fieldName = TypeMap.normalizeName(field.Name);
				if (fieldName.Length > 179)
				{
					throw new XEPException("Property name for " + fieldName + " is longer than 180 characters."
						);
				}
				if (generatedIdField(field))
				{
					continue;
				}
				var fieldType = field.FieldType;
				string cosType;
				// The interface resolver is passed to type mapping only in flat mode; full mode
				// passes null.
				if (flatMode)
				{
					cosType = TypeMap.getCOSType(field, fieldType, persister.GetInterfaceResolver()
						, embeddedTypes);
				}
				else
				{
					cosType = TypeMap.getCOSType(field, fieldType, null, embeddedTypes);
				}
				codeGenerator.createProperty(classDef, fieldName, cosType);
			}
		}
		/// <summary>
		/// Emits the id key and indices; interfaces get none. At most one field may carry Id: one
		/// declared on this type becomes the id key, while one inherited from a base only marks the
		/// key as supplied.
		/// </summary>
		private void generateIndices(object classDef, Type type)
		{
			if (type.IsInterface)
			{
				return;
			}
			List<System.Reflection.FieldInfo> propertyFields = FieldInfo.getAllFields(type, flatMode);
			string[] idKey = null;
			var indexAttrs = (Index[])type.GetCustomAttributes(typeof(Index), false);
			bool idSpecifiedExplicitly = false;
			Id[] isIdAttrs = null;
			System.Reflection.FieldInfo idField = null;
			for (int i = 0; i < propertyFields.Count; i++)
			{
				isIdAttrs = (Id[])TypeMap.GetAttributes(propertyFields[i], typeof(Id), false);
				if (isIdAttrs.Length == 1)
				{
					if (idField != null)
					{
						throw new XEPException("Cannot have more than one @Id.");
					}
					if (propertyFields[i].DeclaringType == type)
					{
						idField = propertyFields[i];
					}
					else
					{
						idSpecifiedExplicitly = true;
					}
				}
			}
			// A generated Id must be long? and adds no id key here; a user Id must be int, long,
			// string, int? or long?, and it becomes an id key named after the field.
			if (idField != null)
			{
				isIdAttrs = (Id[])TypeMap.GetAttributes(idField, typeof(Id), false);
				if (isIdAttrs[0].generated)
				{
					if (idField.FieldType != typeof(long?))
					{
						throw new XEPException("Generated @Id has to be System.Int64? type.");
					}
				}
				else
				{
					Type t = idField.FieldType;
					if (t != typeof(int) && t != typeof(long) && t != typeof(string) && t != typeof(int?
						) && t != typeof(long?))
					{
						throw new XEPException("User defined @Id can be only System.Int32, System.Int64 or System.String."
							);
					}
					string name = TypeMap.normalizeName(idField.Name);
					codeGenerator.createIdKey(classDef, name, name);
				}
			}
			// Without Index attributes the method ends here, after the full-mode check for a root,
			// non-embedded type with no Id.
			if (indexAttrs == null || indexAttrs.Length == 0)
			{
				// A derived class takes its id key from its base, which is checked on its own.
				if (flatMode == false && idField == null && idSpecifiedExplicitly == false && type.BaseType == typeof(Object))
				{
					if (type.GetCustomAttributes(typeof(Embedded), false).Length == 0)
					{
						throw new XEPException("Unable to import " + type.Name + ". User defined id key required in full mode."
							);
					}
				}
				return;
			}
			for (int indexNo = 0; indexNo < indexAttrs.Length; indexNo++)
			{
				string[] fieldNames = indexAttrs[indexNo].fields;
				string index = indexAttrs[indexNo].name;
				// The name is checked before the skip below, so an invalid name throws even when
				// the index is then ignored.
				verifyIndexName(index);
				// Indices are skipped when the type has no fields or the index name is empty.
				if (propertyFields.Count != 0 && !index.Equals(""))
				{
					string foundFields = "";
					for (int j = 0; j < fieldNames.Length; j++)
					{
						bool found = false;
						fieldNames[j] = TypeMap.normalizeName(fieldNames[j]);
						// Each index field must match a field by name, or the import throws.
						for (int k = 0; k < propertyFields.Count; k++)
						{
							string fieldName = propertyFields[k].Name;
							// remove <>k__BackingField from the name here
							if (fieldName.EndsWith("k__BackingField"))
							{
								// Backing fields of auto-properties match by property name:
								// "<Age>k__BackingField" loses its first character, then
								// ">k__BackingField", leaving "Age".
								fieldName = fieldName.Substring(1);
								fieldName = fieldName.Replace(">k__BackingField", "");
							}
							if (fieldName.Equals(fieldNames[j]))
							{
								if (!foundFields.Equals(""))
								{
									foundFields += ",";
								}
								// Example: index fields "a" and "b", both found, give foundFields
								// "a,b".
								foundFields += fieldNames[j];
								found = true;
								break;
							}
						}
						if (!found)
						{
							throw new XEPException("Invalid index " + index + " (index field " + fieldNames[j
								] + " not found)");
						}
					}
					if (!foundFields.Equals(""))
					{
						switch (indexAttrs[indexNo].type)
						{
							case IndexType.none:
								{
									break;
								}

							case IndexType.simple:
								{
									codeGenerator.createIndex(classDef, index, foundFields);
									break;
								}

							// At most one idkey index is allowed, and none on a class whose own
							// field carries Id.
							case IndexType.idkey:
								{
									if (idKey != null)
									{
										throw new XEPException("Only one IDKEY allowed.");
									}
									if (idField != null)
									{
										throw new XEPException("IDKEY specified for a class already marked with @Id.");
									}
									codeGenerator.createIdKey(classDef, index, foundFields);
									idKey = fieldNames;
									break;
								}

							// bitmap and bitslice pass their enum name, for example "bitmap", as
							// the index type.
							default:
								{
									codeGenerator.createIndex(classDef, index, foundFields, indexAttrs[indexNo].type.ToString
										());
									break;
								}
						}
					}
				}
			}
		}
		/// <summary>
		/// Index names containing "_" or "$" are rejected.
		/// </summary>
		private static void verifyIndexName(string indexName)
		{
			if (indexName.Contains("_") || indexName.Contains("$"))
			{
				throw new XEPException("Invalid index name: " + indexName);
			}
		}
		/// <summary>
		/// Issues one Compile call per class, in the order that generate listed them.
		/// </summary>
		private void compile(List<string> classes)
		{
			lock (this)
			{
				foreach (var className in classes)
				{
					Util.callApiXEP(persister, "Compile", new Object[] { className });
				}
			}
		}
		/// <summary>
		/// A reply of "0" means the extent holds data; any other reply counts as empty.
		/// </summary>
		private bool extentEmpty(string className)
		{
			var result = persister.CallFunction("IsExtentEmpty", "%apiXEP", new Object[] { 
				className });
			return !result.Equals("0");
		}
		private void cleanupExtent(string className)
		{
			Util.callApiXEP(persister, "CleanUpExtent", new Object[] { className });
		}
		/// <summary>
		/// True only when the field's first Id attribute is marked generated.
		/// </summary>
		private static bool generatedIdField(System.Reflection.FieldInfo field)
		{
			Id[] isIdAttrs = (Id[])TypeMap.GetAttributes(field, typeof(Id), false);
			if (isIdAttrs.Length > 0 && isIdAttrs[0].generated == true)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Joins superclass names with commas for a single addSuper call. Example: an interface
		/// extending I1 and I2 gets "I1,I2", using normalized names.
		/// </summary>
		private void addSupers(bool isInterface, object classDef, Type superClass, Type[] 
			interfaces)
		{
			string supers = "";
			if (isInterface == false)
			{
				supers = "%Library.Persistent";
			}
			if (superClass != null && superClass != typeof(object))
			{
				if (supers.Equals("") == false)
				{
					supers += ",";
				}
				supers = TypeMap.normalizeName(superClass.FullName);
			}
			for (int i = 0; i < interfaces.Length; i++)
			{
				if (supers.Equals("") == false)
				{
					supers += ",";
				}
				supers += TypeMap.normalizeName(interfaces[i].FullName);
			}
			codeGenerator.addSuper(classDef, supers);
		}
		/// <summary>
		/// Adds a static BulkFetch(fetch) method. It runs the fetch code repeatedly until
		/// %qscc(%qacn) is 100 and passes the global node for each row's first column to
		/// $zobjexport. It returns the row count, or -1 if an exception is caught.
		/// </summary>
		private void generateBulkFetchCode(object classDef, string globalName)
		{
			string body = "	Set rows=0\r\n" + "	Try {\r\n" + "		For {\r\n" + "			Xecute fetch\r\n" + "			If %qscc(%qacn)=100 Set x=$zobjexport(0,8) Quit\r\n" + "			If $zobjexport(" + globalName + "(%datax(%qacn,1)),50) Set x=$zobjexport(%qmsgid,1),x=$zobjexport(%qacn,2)\r\n" + "			Set rows=rows+1\r\n" + "		}\r\n" + "	} Catch exception {\r\n" + "		Set rows=-1\r\n" + "	}\r\n" + "	Quit rows\r\n";
			var classMethod = codeGenerator.createMethod(classDef, "BulkFetch");
			codeGenerator.defineIsStatic(classMethod, true);
			codeGenerator.defineReturnType(classMethod, "%Integer");
			codeGenerator.defineArguments(classMethod, new string[] { "%String" }, new string
				[] { "fetch" });
			codeGenerator.defineBody(classMethod, body);
		}
		/// <summary>
		/// Adds a static BulkInsert(ids, count) method that stores count records in the class
		/// global. With ids 0 each record is subscripted by $seq. With ids 1, two items are read
		/// per record, and the first serves as the subscript through indirection. Any other value
		/// uses $seq and also passes the subscript to $zobjexport. The method returns 0, or 400 if
		/// an exception is caught.
		/// </summary>
		private void generateBulkInsertCode(object classDef, string globalName)
		{
			string body = "	Set error=0\r\n" + "	Try {\r\n" + "		If ids=0 {\r\n" + "			For i=1:1:count Set " + globalName + "($seq(" + globalName + "))=$zobjexport($zla($zobjexport(4,13)),13)\r\n" + "		} ElseIf ids=1 {\r\n" + "			For i=1:1:count Set @(\"" + globalName + "(\"_$zobjexport($zla($zobjexport(4,13)),13)_\")\")=$zobjexport($zla($zobjexport(4,13)),13)\r\n" + "		} Else {\r\n" + "			For i=1:1:count Set subscript=$seq(" + globalName + ")," + globalName + "(subscript)=$zobjexport($zla($zobjexport(4,13)),13) set x=$zobjexport(subscript,18)\r\n" + "		}\r\n" + "	} Catch exception {\r\n" + "		Set error=400\r\n" + "	}\r\n" + "	Quit error\r\n";
			var classMethod = codeGenerator.createMethod(classDef, "BulkInsert");
			codeGenerator.defineIsStatic(classMethod, true);
			codeGenerator.defineReturnType(classMethod, "%Integer");
			codeGenerator.defineArguments(classMethod, new string[] { "%Integer", "%Integer" } 
				, new string[] { "ids", "count" });
			codeGenerator.defineBody(classMethod, body);
		}
	}
}
