using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using InterSystems.Data.CacheClient;
using InterSystems.Globals;

namespace InterSystems.XEP
{
	/// <summary>
	/// An EventPersister is a connection to a specific database namespace on a server.
	/// <para>
	/// The recommended method to instantiate a persister is: {@link
	/// PersisterFactory#getPersister()}
	/// </para>
	/// </summary>
	public sealed class EventPersister
	{
		internal bool closed;
		internal bool isUnicode;
		internal string serverLocale;
		internal Internal.Generator generator;
		internal InterfaceResolver interfaceResolver;
		internal CacheADOConnection adoNETConnection;
		internal CacheTransaction transaction;

		// maintains a list of classes and corresponding nodes
		// supports iteration across all instances of the same class
		internal Dictionary<Type, NodeReference> nodeMap;

		// caches global info as to the structure of an object
		private Dictionary<Type, Internal.ClassInfo> classInfo;

		// a queue of lists that has a life cycle tied to the connection
		private Stack<Internal.VList> vListQueue;

		private Globals.Connection globalsConnection;

		// optimization that stores objects into a dictionary - only used during write
		internal Dictionary<object, Dictionary<object, object>> objectCache;

		// flag that indicates whether the persister is local or remote
		internal bool local = true;

		// version of the XEP protocol (corresponds to XEP_BASE_CURRENT_VERSION in ClassRecord.h)
		internal string protocolVersion = PersisterFactory.PROTOCOL_VERSION;

		// -------------------------------------------------
		// core XEP calls
		// -------------------------------------------------

		/// <summary>
		/// Sole constructor; marked internal to make it only invokable by
		/// {@link PersisterFactory}.
		/// </summary>
		internal EventPersister()
		{
			closed = true;
			vListQueue = new Stack<Internal.VList>();
			classInfo = new Dictionary<Type, Internal.ClassInfo>();
			nodeMap = new Dictionary<Type, NodeReference>();
			objectCache = new Dictionary<object, Dictionary<object, object>>();
		}

		/// <summary>
		/// Retrieves the underlying ADO.NET connection
		/// <para>
		/// For a local connection, supported only when ADO.NET is available.
		/// </para>
		/// 
		/// </summary>
		/// <returns> the ADO.NET connection
		/// </returns>
		/// <exception cref="XEPException"> thrown if connection is not available </exception>
		public DbConnection GetAdoNetConnection()
		{
			if (closed)
			{
				throw new XEPException("The underlying connection is closed.");
			}
			if (local && adoNETConnection == null)
			{
				adoNETConnection = (CacheADOConnection) globalsConnection.GetADOConnection();
			}
			return adoNETConnection;
		}

		/// <summary>
		/// This retrieves the underlying Globals <seealso cref="Connection"/>.
		/// <para>
		/// This can be used to create a new <seealso cref="NodeReference"/>. Node
		/// references may be used to call other APIs to perform query operations,
		/// and may be used with the <seealso cref="KeyValueIterator"/> to iterate
		/// over the nodes of a selected tree.
		/// </para>
		/// 
		/// </summary>
		/// <returns> the globals <seealso cref="Connection"/>. </returns>
		public Connection GetConnection()
		{
			return globalsConnection;
		}

		/// <summary>
		/// Allows an interface resolver to be set which allows interfaces to be mapped
		/// to concrete classes when reading.
		/// </summary>
		/// <param name="interfaceResolver"> the interface resolver </param>
		public void SetInterfaceResolver(InterfaceResolver interfaceResolver)
		{
			lock (this)
			{
				this.interfaceResolver = interfaceResolver;
			}
		}

		/// <summary>
		/// Returns the interface resolver.  If null, an exception with stack trace will
		/// be shown.  If an interface resolver is installed, then the name of the
		/// class represented by the interface will be printed instead with an
		/// indication that the interface resolver failed.
		/// </summary>
		/// <returns> the interface resolver if set, or {@code null} if one is not installed. </returns>
		public InterfaceResolver GetInterfaceResolver()
		{
			return interfaceResolver;
		}

		/// <summary>
		/// Connects to a host with the given login credentials.
		/// 
		/// Supported only when ADO.NET is available.
		/// </summary>
		/// <param name="host"> host name or IP address </param>
		/// <param name="port"> port number </param>
		/// <param name="nmspace"> Cache namespace name </param>
		/// <param name="username"> login user name </param>
		/// <param name="password"> login password
		/// </param>
		/// <exception cref="XEPException"> thrown on error </exception>
		public void Connect(string host, int port, string nmspace, string username, string password)
		{
			Internal.Util.initBuffer();

			validateStringParameter(host, "host");
			if (host.ToUpper().Equals("SPCHOST"))
			{
				throw new XEPException("This flavor of connect is for TCP/IP connections only. Use the alternate overloading for local connections.");
			}
			validateStringParameter(nmspace, "namespace");

			adoNETConnection = new CacheADOConnection();
			adoNETConnection.ConnectionString = "Server = " + host + ";Port=" + port + "; Namespace=" + nmspace + "; Password = " + password + "; User ID = " + username + "; Pooling=false;";

			adoNETConnection.Open();
			closed = false;

			isUnicode = adoNETConnection.ServerUnicode;
			serverLocale = adoNETConnection.ServerLocaleString;

			local = false;
			handshake();
		}

		/// <summary>
		/// Connects to a host with the given login credentials.
		/// 
		/// If no local default globals connection already exists, it creates one before connecting to it.
		/// </summary>
		/// 
		/// <param name="nmspace"> Cache namespace name </param>
		/// <param name="username"> login user name </param>
		/// <param name="password"> login password
		/// </param>
		/// <exception cref="XEPException"> thrown on error </exception>
		public void Connect(string nmspace, string username, string password)
		{
			validateStringParameter(nmspace, "namespace");

			lock (this)
			{
				if (!closed)
				{
					throw new XEPException("Cannot connect, already connected.");
				}

				if (globalsConnection == null)
				{
					globalsConnection = ConnectionContext.GetConnection();
				}
				globalsConnection.Connect(nmspace, username, password);
				local = true;
				closed = false;
				handshake();
				adoNETConnection = (CacheADOConnection) globalsConnection.GetADOConnection();
			}
		}

		/// <summary>
		/// Closes the persister if not already closed
		/// </summary>
		/// <exception cref="XEPException"> thrown on error
		/// </exception>
		public void Close()
		{
			if (closed)
			{
				return;
			}

			if (adoNETConnection != null)
			{
				adoNETConnection.Close();
			}

			if (local)
			{
				lock (nodeMap)
				{
					foreach (NodeReference nref in nodeMap.Values)
					{
						nref.Close();
					}
				}

				nodeMap.Clear();

				if (globalsConnection != null)
				{
					globalsConnection.Close();
				}
			}
			closed = true;
		}

		/// <summary>
		/// Invokes a Cache procedure or subroutine.
		/// </summary>
		/// <param name="procedureName"> name of the puclic procedure or subroutine command </param>
		/// <param name="routineName"> name of the rotuine containing the procedure/subroutine </param>
		/// <param name="args"> procedure/subroutine parameters </param>
		/// <exception cref="XEPException"> thrown on error </exception>
		public void CallProcedure(string procedureName, string routineName, params object[] args)
		{
			checkIfClosed();
			if (local)
			{
				globalsConnection.CallProcedure(procedureName, routineName, args);
			}
			else
			{
				Internal.Util.remoteProcedure(adoNETConnection, this, procedureName, routineName, args);
			}
		}

		/// <summary>
		/// Invokes a Cache function.
		/// </summary>
		/// <param name="functionName"> external name of the function </param>
		/// <param name="routineName"> name of the routine containing the function </param>
		/// <param name="args"> function parameters
		/// </param>
		/// <returns> the function return value as an object </returns>
		/// <exception cref="XEPException"> thrown on error </exception>
		public object CallFunction(string functionName, string routineName, params object[] args)
		{
			if (local)
			{
				return globalsConnection.CallFunction(functionName, routineName, args);
			}
			return Internal.Util.remoteFunction(adoNETConnection, this, functionName, routineName, args);
		}


		/// <summary>
		/// Invokes a class method on the server.
		/// </summary>
		/// <param name="className"> the class containing the classmethod </param>
		/// <param name="methodName"> the classmethod name </param>
		/// <param name="args"> the classmethod parameters
		/// </param>
		/// <returns> the classmethod return value </returns>
		/// <exception cref="XEPException"> thrown on error </exception>
		public object CallClassMethod(string className, string methodName, params object[] args)
		{
			if (local)
			{
				return globalsConnection.CallClassMethod(className, methodName, args);
			}
			return Internal.Util.remoteClassMethod(adoNETConnection, this, className, methodName, args);
		}

		/// <summary>
		/// Invokes a void class method on the server.
		/// </summary>
		/// <param name="className"> the class containing the classmethod </param>
		/// <param name="methodName"> the classmethod name </param>
		/// <param name="args"> the classmethod parameters </param>
		/// <exception cref="XEPException"> thrown if method does not exist or has arguments that cannot be converted </exception>
		public void CallVoidClassMethod(string className, string methodName, params object[] args)
		{
			if (local)
			{
				globalsConnection.CallVoidClassMethod(className, methodName, args);
			}
			else
			{
				Internal.Util.remoteVoidClassMethod(adoNETConnection, this, className, methodName, args);
			}
		}

		/// <summary>
		/// Invokes a class method on the server returning a byte array.
		/// </summary>
		/// <param name="className"> the class containing the classmethod </param>
		/// <param name="methodName"> the classmethod name </param>
		/// <param name="args"> the classmethod parameters
		/// </param>
		/// <returns> the classmethod return value </returns>
		/// <exception cref="XEPException"> thrown on error </exception>
		public byte[] CallBytesClassMethod(string className, string methodName, params object[] args)
		{
			if (local)
			{
				return (byte[]) globalsConnection.CallBytesClassMethod(className, methodName, args);
			}
			else
			{
				return Internal.Util.remoteBytesClassMethod(adoNETConnection, this, className, methodName, args);
			}
		}

		/// <summary>
		/// Invokes a second level Cache function.
		/// </summary>
		/// <param name="functionName"> external name of the function </param>
		/// <param name="routineName"> name of the routine containing the function </param>
		/// <param name="args"> function parameters
		/// </param>
		/// <returns> the function return value </returns>
		/// <exception cref="XEPException"> thrown if an error occurs on the operation </exception>
		public byte[] CallBytesFunction(string functionName, string routineName, params object[] args)
		{
			if (local)
			{
				return (byte[]) globalsConnection.CallBytesFunction(functionName, routineName, args);
			}
			else
			{
				return Internal.Util.remoteBytesFunction(adoNETConnection, this, functionName, routineName, args);
			}
		}

		/// <summary>
		/// Invokes a class method on the server returning a list.
		/// </summary>
		/// <param name="className"> the class containing the classmethod </param>
		/// <param name="methodName"> the classmethod name </param>
		/// <param name="args"> the classmethod parameters
		/// </param>
		/// <returns> the classmethod return value </returns>
		/// <exception cref="XEPException"> thrown on error </exception>
		public object CallListClassMethod(string className, string methodName, params object[] args)
		{
			if (local)
			{
				return globalsConnection.CallListClassMethod(className, methodName, args);
			}
			return Internal.Util.remoteListClassMethod(adoNETConnection, this, className, methodName, args);
		}

		/// <summary>
		/// Invokes an extrinsic function.
		/// </summary>
		/// 
		/// <param name="functionName"> external name of the function </param>
		/// <param name="routineName"> name of the routine containing the function </param>
		/// <param name="args"> function parameters
		/// </param>
		/// <returns> the function return value as an object </returns>
		/// <exception cref="XEPException"> thrown on error </exception>
		public object CallListFunction(string functionName, string routineName, params object[] args)
		{
			if (local)
			{
				return globalsConnection.CallListFunction(functionName, routineName, args);
			}
			return Internal.Util.remoteListFunction(adoNETConnection, this, functionName, routineName, args);
		}

		/// <summary>
		/// Retrieves an <seealso cref="Event"/> used to create an extent of events.
		/// </summary>
		/// 
		/// <param name="className"> the name of the class the event represents
		/// </param>
		/// <returns> an <seealso cref="Event"/> for use with {@link Event#setAttribute(String,
		///         Object)} and {@link #save()}
		/// @throws XEPException if no connection exists, or an invalid background attributes
		/// exists </returns>
		public Event GetEvent(string className)
		{
			checkIfClosed();
			validateStringParameter(className, "class name");
			lock (this)
			{
				return local ? (Event) new LocalEvent(this, className, Event.INDEX_MODE_ASYNC_ON) : (Event) new RemoteEvent(this, className, Event.INDEX_MODE_ASYNC_ON);
			}
		}

		/// <summary>
		/// Retrieves a <seealso cref="Event"/> used to create an extent of events
		/// </summary>
		/// 
		/// <param name="className"> the name of the class the event represents </param>
		/// <param name="indexMode"> <tt>Event.VALUE</tt> for value indexes, </tt>Event.ID<tt> for ID indexes </param>
		/// <returns> an <seealso cref="Event"/> for use with {@link Event#setAttribute(String,
		///         Object)} and {@link #save()}
		/// @throws XEPException if no connection exists, or an invalid background attributes
		/// exists </returns>
		public Event GetEvent(string className, int indexMode)
		{
			checkIfClosed();
			validateStringParameter(className, "class name");
			return local ? (Event) new LocalEvent(this, className, indexMode) : (Event) new RemoteEvent(this, className, indexMode);
		}

		/// <summary>
		/// Imports the first level database schema only (for backward compatibility).
		/// </summary>
		/// 
		/// 
		/// <param name="classOrDLLName"> a class name, or the name of a .dll file </param>
		/// <returns> class names loaded </returns>
		/// <exception cref="XEPException"> if an error occurs during import </exception>
		public string[] ImportSchema(string classOrDLLName)
		{
			validateStringParameter(classOrDLLName, "class or DLL file name");
			string[] classNames = getClassesFromDLL(classOrDLLName);
			return ImportSchema(loadClasses(classNames), true);

		}

		/// <summary>
		/// Imports the entire object tree schema.
		/// </summary>
		/// <param name="classOrDLLName"> name of a .dll or name of class </param>
		/// <returns> class names loaded </returns>
		/// <exception cref="XEPException"> if an error occurs during import </exception>
		public string[] ImportSchemaFull(string classOrDLLName)
		{
			validateStringParameter(classOrDLLName, "class or DLL file name");
			string[] classNames = getClassesFromDLL(classOrDLLName);
			return ImportSchema(loadClasses(classNames), false);
		}

		/// <summary>
		/// Imports full schema from the list of class names. Useful for .NET classes that do not belong to
		/// an aggregating .DLL / library.
		/// </summary>
		/// <param name="classNames"> the array of class names </param>
		/// <returns> class names loaded </returns>
		/// <exception cref="XEPException"> if an error occurs during import </exception>
		public string[] ImportSchemaFull(string[] classNames)
		{
			return ImportSchema(loadClasses(classNames), false);
		}

		/// <summary>
		/// Imports the first level database schema only using package.Class names (for backward compatibility).
		/// </summary>
		/// <param name="classNames"> the array of class names </param>
		/// <returns> class names loaded </returns>
		/// <exception cref="XEPException"> if an error occurs during import </exception>
		public string[] ImportSchema(string[] classNames)
		{
			return ImportSchema(loadClasses(classNames), true);
		}

		// -------------------------------------------------
		// -------------------------------------------------

		/// <summary>
		/// Deletes all the instances of a given class
		/// </summary>
		/// 
		/// <param name="classname"> the name of the class to delete
		/// </param>
		/// <exception cref="XEPException"> if an error occurs </exception>
		public void DeleteExtent(string className)
		{
			checkIfClosed();
			validateStringParameter(className, "class name");
			Internal.Util.callApiXEP(this, "DeleteExtent", new string[] {className});
		}

		/// <summary>
		/// Deletes all the instances of a given class as well as its schema definition.
		/// </summary>
		/// <param name="classname"> the name of the class to delete </param>
		/// <exception cref="XEPException"> if an error occurs </exception>
		public void DeleteClass(string className)
		{
			checkIfClosed();
			validateStringParameter(className, "class name");
			Internal.Util.callApiXEP(this, "DeleteClass", new string[] {className});

		}

		/// <summary>
		/// Begins a transaction
		/// </summary>
		/// <exception cref="XEPException"> if a transaction is already in progress </exception>
		public void StartTransaction()
		{
			checkIfClosed();
			if (local)
			{
				globalsConnection.StartTransaction();
			}
			else
			{
				transaction = adoNETConnection.BeginTransaction();
			}
		}

		/// <summary>
		/// Commits a transaction
		/// </summary>
		/// <exception cref="XEPException"> if a transaction is not in progress </exception>
		public void Commit()
		{
			checkIfClosed();
			if (local)
			{
				globalsConnection.Commit();
			}
			else
			{
				if (transaction == null)
				{
					throw new XEPException("Cannot commit - transaction not started.");
				}
				transaction.Commit();
			}
		}

		/// <summary>
		/// Rolls back the current transaction level
		/// </summary>
		/// <exception cref="XEPException"> if a transaction is not in progress </exception>
		public void Rollback()
		{
			checkIfClosed();
			if (local)
			{
				globalsConnection.Rollback();
			}
			else
			{
				if (transaction == null)
				{
					throw new XEPException("Cannot rollback - transaction not started.");
				}
				transaction.Rollback();
			}
		}

		/// <summary>
		/// Rolls back all transactions in progress to the level specified.  The transaction
		/// level can be queried with getTransactionLevel().
		/// <para>
		/// Supported only when ADO.NET is available.
		/// </para>
		/// 
		/// </summary>
		/// <param name="level"> a non-negative integer specifying the desired level of rollback </param>
		public void Rollback(int level)
		{
			checkIfClosed();
			if (local)
			{
				globalsConnection.Rollback(level);
			}
			else
			{
				throw new NotSupportedException("Not supported.");
			}
		}


		/// <summary>
		/// Returns the current transaction level (nesting depth).
		/// <para>
		/// Supported only when ADO.NET is available.
		/// </para>
		/// 
		/// </summary>
		/// <returns> integer transaction level. </returns>
		/// <exception cref="XEPException"> thrown on error. </exception>
		public int GetTransactionLevel()
		{
			checkIfClosed();
			if (local)
			{
				return globalsConnection.TransactionLevel();
			}
			else
			{
				throw new NotSupportedException("Not supported.");
			}

		}

		/// <summary>
		/// Gets class global info
		/// </summary>
		/// 
		/// <param name="className"> the name of the class whose global information is requested
		/// </param>
		/// <returns> the class global as a String
		/// </returns>
		/// <exception cref="XEPException"> if an error occurs </exception>
		public string GetGlobalName(string className)
		{
			checkIfClosed();
			validateStringParameter(className, "class name");
			Type type = loadClass(className);
			validateSchema(type);

			Internal.ClassInfo info = getClassInfo(type);
			if (info == null || info.globalName == null)
			{
				throw new XEPException("Corresponding global name not found, make sure to call importSchema first.");
			}
			return info.globalName;
		}

		// -------------------------------------------------
		// utility methods
		// -------------------------------------------------

		internal Internal.FieldInfo[] getIdKeys(Type type)
		{
			Internal.ClassInfo info;
			lock (classInfo)
			{
				if (!classInfo.TryGetValue(type, out info))
				{
					return null;
				}
			}

			lock (info)
			{
				Internal.FieldInfo[] fieldInfoArray = info.idKeys;

				if (fieldInfoArray == null)
				{
					Type baseType = type.BaseType;

					if (baseType == typeof(Object))
					{
						return null;
					}

					fieldInfoArray = getIdKeys(baseType);

					if (fieldInfoArray != null)
					{
						info.idKeys = fieldInfoArray;
					}
				}

				return fieldInfoArray;
			}
		}

		internal string getCOSClassName(Type type)
		{
			string className;
			lock (classInfo)
			{
				className = classInfo[type].cosClassName;
			}
			return className;
		}

		internal static Type loadClass(string className)
		{
			Type type = Type.GetType(className);

			if (type != null)
			{
				return type;
			}
			Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly asm in asms)
			{
				type = asm.GetType(className);
				if (type != null)
				{
					return type;
				}
			}

			// check the inner class possibility
			int lastIndex = className.LastIndexOf('.');
			if (lastIndex == -1)
			{
				throw new Exception("Class not found: " + className);
			}

			className = className.Substring(0, lastIndex) + '+' + className.Substring(lastIndex + 1, className.Length - (lastIndex + 1));
			foreach (Assembly asm in asms)
			{
				type = asm.GetType(className);
				if (type != null)
				{
					return type;
				}
			}
			throw new Exception("Class not found: " + className);
		}

		internal void validateSchema(Type type)
		{
			Internal.ClassInfo info;

			lock (this)
			{
				lock (classInfo)
				{
					if (!classInfo.TryGetValue(type, out info))
					{
						info = new Internal.ClassInfo(type, this);
						classInfo[type] = info;
					}
				}

				string globalLastChanged = Internal.Generator.getClassLastCompiled(type);
				string normalizedName = Internal.TypeMap.normalizeName(type.FullName);
				info.cosClassName = normalizedName;

				Dictionary<string, string> fields = new Dictionary<string, string>();
				string classLastChanged = getMetaData(type, info, normalizedName, fields);

				Internal.FieldInfo[] fieldInfoArray = Internal.FieldInfo.getFieldInfo(this, type, info.flat);

				if (classLastChanged != null)
				{
					// a differing compile timestamp would indicate a refactor, which is not supported
					globalLastChanged.Equals(classLastChanged);
				}

				Type superType = type.BaseType;

				if (!info.flat)
				{
					for (; superType != null && superType != typeof(Object) && (!classInfo.ContainsKey(superType)); superType = superType.BaseType)
					{
						validateSchema(superType);
					}
				}

				foreach (Internal.FieldInfo fi in fieldInfoArray)
				{
					if (fi.isTypeObject() && (!classInfo.ContainsKey(fi.type)))
					{
						validateSchema(fi.type);
					}
					else if (fi.isList())
					{
						Internal.FieldInfo fiChild = fi.types[0];
						if (fiChild.isTypeObject() && (!classInfo.ContainsKey(fiChild.type)))
						{
							validateSchema(fiChild.type);
						}
					}
					else if (fi.isDictionary())
					{
						Internal.FieldInfo fiKey = fi.types[0];
						if (fiKey.isTypeObject() && (!classInfo.ContainsKey(fiKey.type)))
						{
							validateSchema(fiKey.type);
						}
						Internal.FieldInfo fiValue = fi.types[1];
						if (fiValue.isTypeObject() && (!classInfo.ContainsKey(fiValue.type)))
						{
							validateSchema(fiValue.type);
						}
					}
				}

				if (info.idKeys == null)
				{
					//no ID attribute, no id field attributes
					info.fieldInfo = fieldInfoArray;
					info.processIdAttribute(fieldInfoArray);
				}
				else
				{
					info.processIdKeys(fieldInfoArray, info);

					for (int i = 0; i < info.idKeys.Length; i++)
					{
						if (info.idKeys[i].type == null)
						{
							Type superIdClass = type;
							while (superIdClass != typeof(Object))
							{
								superIdClass = superIdClass.BaseType;
								Internal.FieldInfo[] superIdKeys = getClassInfo(superIdClass).idKeys;
								for (int j = 0; j < superIdKeys.Length; j++)
								{
									if (superIdKeys[j].field.Equals(info.idKeys[i].field))
									{
										info.idKeys[i] = superIdKeys[j];
									}
								}
								if (info.idKeys[i] != null)
								{
									break;
								}
							}
						}
					}
				}
			}
		}

		private Internal.FieldInfo[] refactorCheck(Dictionary<string, string> cosInfo, Internal.FieldInfo[] dotNetInfoArray)
		{
			return null;
		}

		/// <summary>
		/// gets the metadata for a specific class from the database
		/// <p>
		/// [0] - timelastcompiled (or -1 if error)
		/// [1] - 0/1 to indicate if the class is flat or not (or error string)
		/// [2] - the global
		/// [3] - extent file (indexed or not)
		/// [4] - index count (number of property indexes)
		/// [5] - list of properties that make up the id (separated by :)
		///       %% if not specified (IRISGenerated)
		/// [6] - variable X count size
		/// [odd] - cos field
		/// [even] - cos type
		/// 
		/// </summary>
		/// <param name="type"> the .NET class </param>
		/// <param name="classInfo"> the .NET class info for the type </param>
		/// <param name="className"> the class name </param>
		/// <param name="fields"> a map referencing field names to types
		/// </param>
		/// <returns> the timestamp as number of seconds since 1970 </returns>
		private string getMetaData(Type type, Internal.ClassInfo classInfo, string className, Dictionary<string, string> fields)
		{
			string[] metaData;
			string timeLC;
			lock (this)
			{
				metaData = ((string) CallFunction("GetMetaData", "%apiXEP", className)).Split(new char[] {','});


				timeLC = metaData[0];
				if (timeLC.Equals("-1"))
				{
					throw new XEPException("Matching class " + className + " not found [ " + metaData[1] + "]");
				}
			} //end lock        


			// process field by field
			string flatOrNot = metaData[1];
			lock (classInfo)
			{
				if (flatOrNot.Equals("0"))
				{
					classInfo.flat = false;
				}

				if (!metaData[2].Equals(""))
				{
					classInfo.globalName = metaData[2].Substring(1);
					classInfo.globalNameAsBytes = Internal.Util.ToByteArray('^' + classInfo.globalName);
				}

				// [3] - extent file (indexed or not)
				classInfo.isFinal = metaData[3].Equals("1");
			}

			// [4] - index count
			classInfo.indexCount = Int32.Parse(metaData[4]);

			// [5] - idlist of props up the hierarchy
			string[] idKeyArray = metaData[5].Split(new char[] {':'});

			List<FieldInfo> idKeysList = new List<FieldInfo>();

			Internal.FieldInfo[] fieldInfoArray = Internal.FieldInfo.getFieldInfo(this, classInfo.type, true);
			for (int i = 0; i < idKeyArray.Length; i++)
			{
				if (!idKeyArray[i].Equals("%%"))
				{
					// if the idkey does not equal %%
					idKeysList.Add(getKeys(idKeyArray[i], fieldInfoArray));
				}
			}

			if ((idKeyArray.Length == 1) && idKeyArray[0].Equals("%%"))
			{
				FieldInfo keys = getGeneratedIDKey(fieldInfoArray);
				if (keys != null)
				{
					idKeysList.Add(keys);
				}
			}

			if (idKeysList.Count > 0)
			{
				Internal.FieldInfo[] keyFieldInfo = new Internal.FieldInfo[idKeysList.Count];
				for (int i = 0; i < idKeysList.Count; i++)
				{
					keyFieldInfo[i] = new Internal.FieldInfo(this, classInfo.flat);
					keyFieldInfo[i].field = idKeysList[i];
				}
				lock (classInfo)
				{
					classInfo.idKeys = keyFieldInfo;
				}
			}

			classInfo.setInheritancePath();

			// [6] - variable +x count size
			int varCount = (metaData.Length - 6) / 2;

			if (varCount == 0)
			{
				return timeLC;
			}

			// variable size piece to the metadata
			for (int i = 6; i < metaData.Length; i += 2)
			{
				// [odd] - name, [even] - cos type
				if (!metaData[i].Equals("%%CLASSNAME"))
				{
					fields[metaData[i]] = metaData[i + 1];
				}
			}

			return timeLC;
		}

		private void checkIfClosed()
		{
			if (closed)
			{
				throw new XEPException("Not connected.");
			}
		}

		private void handshake()
		{
			lock (this)
			{
				string ip = "127.0.0.1";
				if (!local)
				{
					ip = adoNETConnection.getHostAddress();
				}

				string hsversion = (string) CallFunction("Handshake", "%apiXEP", protocolVersion, Internal.MachineInfo.UserName, Internal.MachineInfo.MachineName, Internal.MachineInfo.ExeName, Internal.MachineInfo.OSInfo, ip);

				// check results
				string[] hsinfo = hsversion.Split(new char[] {':'});
				protocolVersion = hsinfo[0];
				isUnicode = hsinfo[1].Equals("1");
				serverLocale = hsinfo[2];
			}
		}

		internal NodeReference createNode(string name)
		{
			return globalsConnection.CreateNodeReference(name);
		}

		internal Internal.VList getList(byte[] byteArray)
		{
			lock (vListQueue)
			{
				if (vListQueue.Count == 0)
				{
					return new Internal.VList(byteArray, isUnicode, serverLocale);
				}
				Internal.VList vList = vListQueue.Pop();
				vList.setAuxList(byteArray);
				return vList;
			}
		}

		internal Internal.VList getList()
		{
			lock (vListQueue)
			{
				if (vListQueue.Count == 0)
				{
					return new Internal.VList(isUnicode, serverLocale);
				}
				return vListQueue.Pop();
			}
		}

		internal void recycleList(Internal.VList vList)
		{
			lock (vListQueue)
			{
				vList.clear();
				vListQueue.Push(vList);
			}
		}

		internal NodeReference getNode(Type type)
		{
			NodeReference @ref;

			lock (nodeMap)
			{
				if (!nodeMap.TryGetValue(type, out @ref))
				{
					// based on the type, get the node name
					@ref = createNode(getClassInfo(type).globalName);
					nodeMap[type] = @ref;
				}
				return @ref;
			}
		}

		internal Internal.ClassInfo getClassInfo(Type type)
		{
			Internal.ClassInfo info;
			bool found;
			lock (classInfo)
			{
				found = classInfo.TryGetValue(type, out info);
			}
			if (!found)
			{
				validateSchema(type);
				lock (classInfo)
				{
					info = classInfo[type];
				}
			}
			return info;
		}

		internal Internal.ClassInfo getClassInfo(string className)
		{
			return getClassInfo(loadClass(className));
		}

		private string[] ImportSchema(Type[] classes, bool flat)
		{
			checkIfClosed();
			if (classes == null || classes.Length == 0)
			{
				throw new XEPException("Invalid argument: " + classes);
			}

			lock (this)
			{
				if (generator == null)
				{
					generator = new Internal.Generator(this);
				}
				generator.setImportMode(flat);

				List<string> list = new List<string>();
				foreach (Type type in classes)
				{
					if (!skipImport(type, flat))
					{
						list.AddRange(generator.generate(type.FullName, type));
					}
				}
				return list.ToArray();
			}
		}

		internal static void validateStringParameter(string parameter, string name)
		{
			if (String.IsNullOrEmpty(parameter))
			{
				throw new XEPException("Invalid " + name + " argument: " + parameter);
			}
		}

		private string[] getClassesFromDLL(string classOrDLLName)
		{
			string[] names = new string[] {classOrDLLName};
			if (classOrDLLName.EndsWith(".dll"))
			{
				// load the assembly
				Type[] classExportList = Assembly.LoadFrom(classOrDLLName).GetExportedTypes();
				names = new string[classExportList.Length];
				for (int i = 0; i < classExportList.Length; i++)
				{
					names[i] = classExportList[i].FullName;
				}
			}
			return names;
		}

		internal long insertObject(string className, byte[] data)
		{
			object result = CallFunction("InsertObjectNoId", "%apiXEP", className, data);

			long newId = 0;
			if (result.GetType() == typeof(int))
			{
				newId = (int) result;
			}
			else if (result.GetType() == typeof(string))
			{
				newId = long.Parse((string) result);
			}
			else if (result.GetType() == typeof(long))
			{
				newId = (long) result;
			}

			if (newId == -1)
			{
				throw new XEPException("Error inserting data.");
			}
			return newId;
		}

		internal void insertObject(string className, byte[] idList, byte[] data)
		{
			string result = (string) CallFunction("InsertObject", "%apiXEP", className, idList, data);
			if (!result.Equals(""))
			{
				throw new XEPException(result);
			}
		}

		private static FieldInfo getKeys(string idName, Internal.FieldInfo[] fieldInfoArray)
		{
			for (int i = 0; i < fieldInfoArray.Length; i++)
			{
				if (fieldInfoArray[i].field.Name.Equals(idName) || fieldInfoArray[i].field.Name.Equals("<" + idName + ">k__BackingField"))
				{
					return fieldInfoArray[i].field;
				}
			}
			throw new XEPException("Invalid ID: " + idName);
		}

		private static FieldInfo getGeneratedIDKey(Internal.FieldInfo[] fieldInfo)
		{
			// look for [Id(generated=true)], change to single ID
			int idIndex = -1;
			for (int i = 0; i < fieldInfo.Length; i++)
			{
				Attributes.Id[] attr = (Attributes.Id[]) Internal.TypeMap.GetAttributes(fieldInfo[i].field, typeof(Attributes.Id), true);
				if ((attr).Length == 1)
				{
					if (idIndex != -1)
					{
						throw new XEPException("More than one @Id found.");
					}
					if (attr[0].generated)
					{
						idIndex = i;
					}
				}
			}
			if (idIndex != -1)
			{
				return fieldInfo[idIndex].field;
			}
			return null;
		}

		private Type[] loadClasses(string[] classNames)
		{
			Type[] types = new Type[classNames.Length];
			for (int i = 0; i < classNames.Length; i++)
			{
				types[i] = loadClass(classNames[i]);
			}
			return types;
		}

		/// <summary>
		/// No need to import the interface resolver, it's already known on IRIS
		/// </summary>
		/// <param name="type"> the type to import </param>
		/// <param name="flatMode"> flat-mode vs. full-schema import </param>
		/// <returns> true to skip import </returns>
		private static bool skipImport(Type type, bool flatMode)
		{
			if (flatMode && type.IsInterface)
			{
				return true;
			}
			if (typeof(InterfaceResolver).IsAssignableFrom(type))
			{
				return true;
			}
			return false;
		}
	}
}
