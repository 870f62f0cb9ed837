using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using InterSystems.Data.CacheClient;
using InterSystems.XEP.Internal;
using System.Threading.Tasks;
using System.Threading;
using System.Text.RegularExpressions;

namespace InterSystems.XEP
{
    /// <summary>
    /// An <c>Event</c> is a class used to execute persistence operations (Store, GetObject, etc.) on a specific type (the "EventType").
    /// <c>Event</c> objects are instantiated via <see cref="EventPersister.CreateEvent"/>.
    /// </summary>
    public abstract class Event
    {
        /// <summary>
        /// Specifies the use of asynchronous indexing on the event created via <see cref="EventPersister.CreateEvent">CreateEvent</see>. 
        /// This option is specified at the time an <c>Event</c> is created.
        /// <para>
        /// Asynchronous indexing can improve runtime performance, however it causes
        /// stored objects to only be available for query once the indexing process 
        /// has completed. 
        /// This process is job based which means a sufficient number of free jobs 
        /// are required to be configured.  
        /// This option is not supported on a class that uses the user defined key feature.
        /// </para>
        /// </summary>
        public const int INDEX_MODE_ASYNC_ON = 0;

        /// <summary>
        /// Disables asynchronous indexing on the event created via 
        /// <see cref="EventPersister.CreateEvent"/>. This option is specified at the time an
        /// <c>Event</c> is created. If the synchronous indexing option is also specified,
        /// <c>INDEX_MODE_ASYNC_OFF</c> ignored.
        /// <para>
        /// Disabling asynchronous indexing means that objects are indexed synchronously 
        /// with respect to the insertion via <see cref="Event.Store(object)">Store</see>
        /// when user defined indices are present. 
        /// This means that objects are available for query immediately 
        /// after insertion via <see cref="Event.Store(object)">Store</see> but overall 
        /// performance may be reduced.</para>
        /// </summary>
        public const int INDEX_MODE_ASYNC_OFF = 1;

        /// <summary>
        /// Enables synchronous indexing. Specified at the time an <c>Event</c> is created 
        /// via <see cref="EventPersister.CreateEvent"/>. This option takes priority over
        /// <c>INDEX_MODE_ASYNC_OFF</c> if both options are specified. 
        /// Processes any indexing.
        /// </summary>
        public const int INDEX_MODE_SYNC = 2;

        /// <summary>Informs XEP to initialize all object fields that have corresponding fields 
        /// in the COS class upon retrieval via
        /// <see cref="Event.GetObject(long)">GetObject</see>.
        /// <para>
        /// Note: The fetch level is set at an event level, meaning that it applies to every object
        ///       retrieved by an event.
        /// </para></summary>
        public const int FETCH_LEVEL_ALL = 10;

        /// <summary>
        /// Fetch level used by <see cref="Event.GetObject(long)">GetObject</see>
        /// to initialize only the built in .NET data types of the object. The fetch level is set 
        /// at an event level, so it applies to every object retrieved by an event.
        /// </summary>
        public const int FETCH_LEVEL_DATATYPES_ONLY = 11;

        /// <summary>
        /// Fetch level used by <see cref="Event.GetObject(long)">GetObject</see>
        /// to skip initializing the array fields of the object. The fetch level is set 
        /// at an event level, so it applies to every object retrieved by an event. 
        /// </summary>
        public const int FETCH_LEVEL_NO_ARRAY_TYPES = 12;

        /// <summary>
        /// Fetch level used by <see cref="Event.GetObject(long)">GetObject</see> to skip 
        /// initializing the <see cref="AbstractCache">AbstractCache</see> and 
        /// <see cref="Persistent">Persistent</see> fields of the object. 
        /// The fetch level is set at an event level, so it applies to every object 
        /// retrieved by an event.
        /// </summary>
        public const int FETCH_LEVEL_NO_OBJECT_TYPES = 13;

        /// <summary>
        /// Fetch level used by <see cref="Event.GetObject(long)">GetObject</see> 
        /// to skip initializing the collection fields of the object. 
        /// The fetch level is set at an event level, so it applies to every object 
        /// retrieved by an event.
        /// </summary>
        public const int FETCH_LEVEL_NO_COLLECTIONS = 14;

        private const int MAX_BUFFER_SIZE = 500000;

        internal EventPersister persister = null;

        internal Type type = null;

        internal int indexMode;

        internal int fetchLevel = FETCH_LEVEL_ALL;

        #region Abstract functions
        #region Bind based functions
        internal abstract bool exists(ClassInfo classInfo, Object[] idValues);

        internal abstract byte[] getData(ClassInfo classInfo, Int64 id);

        internal abstract byte[] getData(ClassInfo classInfo, Object[] ids);

        internal abstract void setData(ClassInfo classInfo, byte[] data, int length, Object[] sArray);

        internal abstract Int64 setData(ClassInfo classInfo, byte[] data, int length);

        internal abstract Int64[] setDataBulk(ClassInfo classInfo, Object[] objects, List<byte[]> bas);

        internal abstract void setDataBulkIdsAsync(ClassInfo classInfo, Object[] objects, List<byte[]> bas);
        #endregion
        #endregion

        #region Constructor
        internal Event(EventPersister persister, String className, int indexMode)
        {
            this.persister = persister;

            this.indexMode = indexMode;

            // Load event type
            type = EventPersister.loadClass(className);

            // Get class info for type
            ClassInfo classInfo = persister.getClassInfo(type);

            if (classInfo.globalName == null || classInfo.cosClassName == null)
                throw new XEPException("Corresponding COS class not found, make sure to call importSchema first.");
            if (indexMode != INDEX_MODE_SYNC)
                initIndexing();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Releases resources associated with <c>Event</c> instance. This
        /// should always be called. The preferred usage is via C#<c>using</c>
        /// statement or VB <c>Try...Finally</c>. There is no need to call this
        /// for any <c>Event</c> instances obtained via 
        /// <see cref="EventQuery{T}.GetEvent">GetType</see>.
        /// <para>
        /// Example: <code>using (Event ev = persister.CreateEvent("MyNamespace.MyType")) {}</code>
        /// or
        /// <code>try finally { ev.Close(); }</code>
        /// Use whichever method is compatible with the .NET framework in use.
        /// </para>
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Stores object in the cache. Nested objects are stored as well. 
        /// Returns the id assigned to the object, which is also set on
        /// objects that have a GeneratedKeyField defined.
        /// </summary>
        /// <param name="obj">Object to be stored in the cache</param>
        /// <returns>Id assigned to the object</returns>
        /// <remarks>If the <c>Store</c> method fails to signal normally with an exception, then assume the persistent object was <b>NOT</b> stored. 
        /// This is true whether you use a transaction. 
        /// Callers that need more detailed information about failures (for example, 
        /// the constraint that caused the failure) should use the <see cref="EventPersister.LastException">LastException</see> 
        /// property to explore the error information in the exception object and in any InnerExceptions.</remarks>
        public Int64 Store(Object obj)
        {
            if (obj == null)
                throw new XEPException("Cannot store null object.");
            return writeObject(obj, persister.getClassInfo(type));
        }

        /// <summary>
        /// Stores object in the cache. Nested objects are stored as well.
        /// Returns the id's assigned to the object, which are also set on objects that 
        /// have a GeneratedKeyField defined.
        /// </summary>
        /// <param name="objects">Object to be stored in the cache</param>
        /// <returns>Ids assigned to objects</returns>
        /// <remarks>If the Store method fails to signal normally with an exception,
        /// then assume the persistent object was <b>NOT</b> stored. This is true
        /// whether you use a transaction. Callers that need more detailed information
        /// about failures (for example, the constraint that caused the failure) should 
        /// use the <see cref="EventPersister.LastException">LastException</see> property to 
        /// explore the error information in the exception object and in any 
        /// InnerExceptions.</remarks>
        public Int64[] Store(Object[] objects)
        {
            if (objects == null)
                throw new XEPException("Cannot store null object array.");
            ClassInfo classInfo = persister.getClassInfo(type);
            Int64[] answer = new Int64[objects.Length];
            List<byte[]> bas = new List<byte[]>();
            XEP.Internal.VList list = persister.getList();
            for (int i = 0; i < objects.Length; i++)
            {
                Object obj = objects[i];
                if (obj == null)
                    throw new XEPException("Cannot store null object: object # " + i + " is null.");
                if (classInfo == null || classInfo.type != obj.GetType())
                {
                    classInfo = persister.getClassInfo(obj.GetType());
                }
                Serializer.writeObject(this, persister, obj, classInfo, list);
                if (list.length != 0)
                    bas.Add(list.copyData());
                list.clear();
            }
            persister.recycleList(list);
            if (bas.Count == 0)
                return answer;
            if (classInfo.idKeys == null || classInfo.generatedKeyField != null)
            {
                answer = setDataBulk(classInfo, objects, bas);
            }
            else
            {
                setDataBulkIds(classInfo, objects, bas);
            }
            return answer;
        }

        /// <summary>
        /// Creates a class <see cref="EventQuery"/> strongly typed to return <typeparamref name="T"/> objects.
        /// </summary>
        /// <typeparam name="T">Persistent type. This is the event type or a subclass of it.</typeparam>
        /// <param name="sqlText">SQL query (not XQL)</param>
        /// <returns>Query instance</returns>
        public EventQuery<T> CreateQuery<T>(String sqlText) where T : class
        {
            EventPersister.validateStringParameter(sqlText, "sql query text");
            return new EventQuery<T>(sqlText, persister.adoNETConnection, this);
        }

        /// <summary>Returns the object with specified id. 
        /// The type of object returned is based upon the <c>Event.type</c> value.
        /// </summary>
        /// <param name="id">Id of object</param>
        /// <returns>Object with the specified id</returns>
        /// <seealso cref="EventQuery{T}"/>
        public Object GetObject(Int64 id)
        {
            ClassInfo classInfo = persister.getClassInfo(type);
            return Deserializer.readObject(this, persister, classInfo, getData(classInfo, id),
                    new String[] { id.ToString() });
        }

        /// <summary>Updates the object with specified id to match the inputted object.
        /// </summary>
        /// <param name="id">Id of object</param>
        /// <param name="obj">Updated object</param>
        public void UpdateObject(Int64 id, Object obj)
        {
            if (obj == null)
                throw new XEPException("Cannot store null object.");
            updateObject(Convert.ToString(id), obj);
        }

        /// <summary>Deletes the object with the specified id from the cache.</summary>
        /// <param name="id">Id of object</param>
        public void DeleteObject(Int64 id)
        {
            deleteObject(Convert.ToString(id));
        }

        /// <summary>Returns the object with specified idkey.
        /// If you have defined user defined keys with the "IdKey" argument of the
        /// <see cref="IdKeyAttribute">IdKey</see> attribute, you can use this method instead
        /// of <see cref="Event.GetObject(long)">GetObject(Int64)</see>.
        /// </summary>
        /// <param name="idkeys">The user defined keys of the object</param>
        /// <returns>Object with the specified idkeys</returns>
        public Object GetObject(Object[] idkeys)
        {
            return readObject(buildIdKey(idkeys));
        }

        /// <summary>Updates the object with specified idkeys to match the inputted object.
        /// If you have defined user defined keys with the "IdKey" argument of the
        /// <see cref="IdKeyAttribute">IdKey</see> attribute, you can use this method instead
        /// of <see cref="Event.UpdateObject(Int64, Object)">UpdateObject(Int64, Object)</see>.</summary>
        /// <param name="idkeys">The user defined keys of the object</param>
        /// <param name="obj">Updated object</param>
        public void UpdateObject(Object[] idkeys, Object obj)
        {
            updateObject(buildIdKey(idkeys), obj);
        }

        /// <summary>Deletes the object with the specified idkeys from the cache.
        /// If you have defined user defined keys with the "IdKey" argument of the
        /// <see cref="IdKeyAttribute">IdKey</see> attribute, you can use this method instead
        /// of <see cref="Event.DeleteObject(Int64)">DeleteObject(Int64)</see>.</summary>
        /// <param name="idkeys">The user defined keys of the object</param>
        public void DeleteObject(Object[] idkeys)
        {
            deleteObject(buildIdKey(idkeys));
        }

        /// <summary>
        /// Indicates if an object or type is "registered" as an <c>Event</c>. Registered types
        /// either have their [Class] attribute's "Event" property set to true, or inherit from a type whose
        /// "Event" property is true, or have one or more declared properties or fields bearing the [Id] attribute set to true.
        /// If an object/type is not a registered event then XEP will treat it a stand-alone, non-event data structure, meaning
        /// that no "root" object exists and so no superclass fields will be initialized.
        /// <para>
        /// If the class has a declared <see cref="IdAttribute">[Id]</see> field, that
        /// field's numeric value is used as the object's id.
        /// </para>
        /// </summary>
        /// <param name="objectOrClass">Object or type</param>
        /// <exception cref="XEPException">Thrown if inputted object or type is not registered.</exception>
        public static void IsEvent(Object objectOrClass)
        {
           if(objectOrClass == null)
                throw new XEPException("Null object or class.");
           Type type = null;
           if (objectOrClass is Type)
               type = (Type)objectOrClass;
           else
               type = objectOrClass.GetType();
           TypeMap.isEvent(type, new Stack<Type>());
        }

        /// <summary>
        /// Starts asynchronous indexing of objects that are
        /// stored using this <c>Event</c> instance.
        /// <para>
        /// Note: asynchronous indexing is not supported if the <c>Event</c> instance's
        /// class fields are annotated with <see cref="IdKeyAttribute">[IdKey]</see>.
        /// </para></summary>
        public void StartIndexing()
        {
            if (indexMode == INDEX_MODE_SYNC)
                throw new XEPException("Unable to start async indexing: event created with synchronous indexing option selected.");
            if (asyncIndexingCheck())
            {
                Util.callApiXEP(persister, "StartIndexing", persister.getCOSClassName(type));
            }
        }

        /// <summary>
        /// Stops asynchronous indexing of objects that are
        /// stored using this <c>Event</c> instance.
        /// <para>
        /// Note: asynchronous indexing is not supported if the <c>Event</c> instance's
        /// class fields are annotated with <see cref="IdKeyAttribute">[IdKey]</see>.
        /// </para>
        /// </summary>
        public void StopIndexing()
        {
            if (indexMode == INDEX_MODE_SYNC)
                throw new XEPException("Unable to stop async indexing: event created with synchronous indexing option selected.");
            if (asyncIndexingCheck())
            {
                Util.callApiXEP(persister, "StopIndexing", persister.getCOSClassName(type));
            }
        }

        /// <summary>
        /// Waits until all indexing has completed or a timeout is reached or indexing threads are
        /// not running properly.
        /// Returns true if indexing is completed, false otherwise.
        /// <para>
        /// Note: does nothing and returns true if the <c>Event</c> instance's class fields 
        /// are annotated with <see cref="IdKeyAttribute">[IdKey]</see>.
        /// </para>
        /// </summary>
        /// <param name="timeout">Number of seconds to wait until timeout is reached</param>
        /// <returns>True if indexing completed, otherwise false</returns>
        public bool WaitForIndexing(int timeout)
        {
            if (indexMode == INDEX_MODE_SYNC)
                throw new XEPException("Unable to get status of async indexing: event created with synchronous indexing option selected.");
            if (asyncIndexingCheck())
            {
                Object answer = persister.CallFunction("WaitForIndexing", "%apiXEP", new Object[] { persister.getCOSClassName(type), timeout });
                return (!(answer.Equals("0")));
            }
            return true;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// If store succeeds, returns the id assigned to the object, which is
        /// also the value set for the GeneratedKeyField if it is present.
        /// Otherwise returns 0.
        /// </summary>
        internal Int64 writeObject(Object obj, ClassInfo classInfo)
        {
            XEP.Internal.VList list = Serializer.writeObject(this, persister, obj, classInfo);
            Int64 id = 0;
            if (classInfo.idKeys == null || classInfo.generatedKeyField != null)
            {
                if (indexMode == INDEX_MODE_SYNC && (classInfo.indexCount > 0 || classInfo.generatedKeyField != null))
                {
                    id = persister.insertObject(classInfo.cosClassName, list.copyData());
                }
                else
                {
                    id = setData(classInfo, list.data, list.length);
                }
                if (classInfo.generatedKeyField != null)
                    classInfo.generatedKeyField.SetValue(obj, id);
            }
            else // user defined id keys; generatedKeyField == null
            {
                Object[] ids = TypeMap.getIdValues(obj, classInfo, true);
                if (indexMode == INDEX_MODE_SYNC && classInfo.indexCount > 0)
                {
                    XEP.Internal.VList idValues = persister.getList();
                    for (int j = 0; j < ids.Length; j++)
                    {
                        idValues.append(ids[j]);
                    }
                    persister.insertObject(classInfo.cosClassName, idValues.copyData(), list.copyData());
                    persister.recycleList(idValues);
                }
                else
                {
                    setData(classInfo, list.data, list.length, ids);
                }
            }
            persister.recycleList(list);
            return id;
        }

        internal Object readObject(String idKey)
        {
            String[] idKeys = Regex.Split(idKey, "\\|\\|");
            ClassInfo classInfo = persister.getClassInfo(type);
            return Deserializer.readObject(this, persister, classInfo, getData(classInfo, idKeys), idKeys);
        }

        internal void deleteObject(String id)
        {
            Util.callApiXEP(persister, "DeleteObject", persister.getCOSClassName(type), id);
        }

        internal void updateObject(String id, Object obj)
        {
            ClassInfo classInfo = persister.getClassInfo(type);
            XEP.Internal.VList vlist = Serializer.writeObject(this, persister, obj, classInfo);
            Util.callApiXEP(persister, "UpdateObject", classInfo.cosClassName, id, vlist.copyData());
            persister.recycleList(vlist);
        }

        #endregion

        #region id key helper methods

        // validates idKey types so that toString forms a concatenated string without problems
        static bool isValidId(Type type)
        {
            // Make sure that type is one of Int32, Int64, System.String
            return (type == typeof(string) || type == typeof(int) || type == typeof(long));
        }

        static String buildIdKey(Object[] idKeys)
        {
            String answer = "";
            for (int i = 0; i < idKeys.Length; i++)
            {
                Object idKey = idKeys[i];
                if (idKey == null)
                    throw new XEPException("IDKEY component cannot be null.");
                if (!isValidId(idKey.GetType()))
                    throw new XEPException("Invalid IDKEY field type: " + idKey.GetType() + ".");
                answer += idKey.ToString();
                if (i != idKeys.Length - 1)
                    answer += "||";
            }
            return answer;
        }
        #endregion

        #region indexing methods
        bool asyncIndexingCheck()
        {
            ClassInfo classInfo = persister.getClassInfo(type);
            if (classInfo.idKeys != null)
            {
                if (classInfo.indexCount != 0)
                    throw new XEPException("Asynchronous indexing not supported in conjunction with use of user defined id keys. Use synchronous indexing instead.");
                return false;
            }
            return true;
        }

        internal bool skipCollections()
        {
            return fetchLevel == FETCH_LEVEL_DATATYPES_ONLY || fetchLevel == FETCH_LEVEL_NO_COLLECTIONS;
        }

        internal bool skipObjects()
        {
            return fetchLevel == FETCH_LEVEL_DATATYPES_ONLY || fetchLevel == FETCH_LEVEL_NO_OBJECT_TYPES;
        }

        internal bool skipArrays()
        {
            return fetchLevel == FETCH_LEVEL_DATATYPES_ONLY || fetchLevel == FETCH_LEVEL_NO_ARRAY_TYPES;
        }

        private void initIndexing()
        {
            ClassInfo classInfo = persister.getClassInfo(type);
            if (classInfo.idKeys != null)
            {
                if (classInfo.indexCount == 0)
                    return;
                throw new XEPException("Asynchronous indexing not supported in conjunction with use of user defined id keys. Use synchronous indexing instead.");
            }
            if(indexMode == INDEX_MODE_ASYNC_ON)
                Util.callApiXEP(persister, "StartIndexing", persister.getCOSClassName(type));
            else
                Util.callApiXEP(persister, "StopIndexing", persister.getCOSClassName(type));
        }
        #endregion

        #region bulk methods

        internal void setGeneratedKeys(ClassInfo classInfo, Object[] objects, long[] ids)
        {
            if (classInfo.generatedKeyField != null)
            {
                for (int j = 0; j < ids.Length; j++)
                    classInfo.generatedKeyField.SetValue(objects[j], ids[j]);
            }
        }

        internal void setDataBulkIds(ClassInfo classInfo, Object[] objects, List<byte[]> bas)
        {
            int size = objects.Length;
            if(indexMode == INDEX_MODE_SYNC && classInfo.indexCount > 0)
            {
                XEP.Internal.VList idValues = persister.getList();
                for (int i = 0; i < size; i++)
                {
                    Object obj = objects[i];
                    if (classInfo == null || classInfo.type != obj.GetType())
                    {
                        classInfo = persister.getClassInfo(obj.GetType());
                    }
                    Object[] ids = TypeMap.getIdValues(obj, classInfo, true);
                    idValues.clear();
                    for (int j = 0; j < ids.Length; j++)
                        idValues.append(ids[j]);
                    persister.insertObject(classInfo.cosClassName, idValues.copyData(), bas[i]);
                }
                persister.recycleList(idValues);
            }
            else
                setDataBulkIdsAsync(classInfo, objects, bas);
        }
        #endregion

        #region parallel API
        /* This is a non-transactional method used to take advantage of multiple cores through
         * multi-threading. The inputted object array is divided into splitFactor - 1 partitions.
         * Each partition is serialized by a separate task (serializeTask), which places each
         * serialized object on a concurrent queue, or into a concurrent map under its object when
         * the class has ids. A single store task takes the serialized objects in turn and stores
         * them, then writes the created id into the GeneratedKeyField of the object it was
         * serialized from if it exists.
         * 
         * Lastly, in the main thread we wait until all tasks are complete before returning control
         * to the user. Ensures objects are stored *before* return from the parallel method and
         * before writing the created ids.
*/

        public void ParallelStore(object[] objects, int splitFactor)
        {
            if (splitFactor <= 2)
            {
                Store(objects);
                return;
            }

            ClassInfo classInfo = persister.getClassInfo(type);
            if (this is RemoteEvent && classInfo.flat)
            {
                ((RemoteEvent)this).bulkStore(objects, splitFactor);
                return;
            }

            parallelInsertQueue = classInfo.idKeys == null && classInfo.generatedKeyField == null ? new ConcurrentQueue<byte[]>() : null;
            parallelFault = null;
            int start = 0;
            int numIndicesPerSerializeTask = objects.Length / (splitFactor - 1);
            int end = numIndicesPerSerializeTask - 1;
            List<Task> tasks = new List<Task>(splitFactor);
            // splitFactor - 1 serialization tasks
            for (int i = 0; i < (splitFactor - 2); i++)
            {
                int taskStart = start;
                int taskEnd = end;
                tasks.Add(Task.Factory.StartNew(() => runSerializeTask(objects, classInfo, taskStart, taskEnd)));
                start = end + 1;
                end = start + numIndicesPerSerializeTask - 1;
            }
            if (start < objects.Length)
            {
                tasks.Add(Task.Factory.StartNew(() => runSerializeTask(objects, classInfo, start, objects.Length - 1)));
            }
            tasks.Add(Task.Factory.StartNew(() => runStoreTask(objects, classInfo)));

            // Wait until all tasks are complete before returning, then throw the first failure
            while (tasks.Count > 0)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].IsCompleted)
                    {
                        if (tasks[i].IsFaulted && parallelFault == null)
                            parallelFault = tasks[i].Exception.InnerException;
                        tasks.RemoveAt(i);
                        break;
                    }
                }
                Thread.Sleep(0);
            }
            if (parallelFault != null)
                throw new XEPException(parallelFault);
        }

        // The first failure of a parallel store's tasks; once it is set the store task stops waiting for records.
        internal volatile Exception parallelFault;
        internal ConcurrentQueue<byte[]> parallelInsertQueue = new ConcurrentQueue<byte[]>();
        internal ConcurrentDictionary<Object, byte[]> parallelInsertMap = new ConcurrentDictionary<Object, byte[]>();

        // The serialized record of obj, the next object to store: off the queue, or from the map when ids are kept.
        internal bool takeRecord(Object obj, out byte[] ba)
        {
            return parallelInsertQueue != null ? parallelInsertQueue.TryDequeue(out ba) : parallelInsertMap.TryRemove(obj, out ba);
        }

        internal void runStoreTask(object[] objects, ClassInfo classInfo)
        {
            int count = objects.Length;
            while (true)
            {
                byte[] ba;
                Object obj = objects[objects.Length - count];
                if (takeRecord(obj, out ba))
                {
                    count--;
                    if (classInfo.idKeys == null || classInfo.generatedKeyField != null)
                    {
                        long newId;
                        if (indexMode == INDEX_MODE_SYNC && classInfo.indexCount > 0)
                        {
                            newId = persister.insertObject(classInfo.cosClassName, ba);
                        }
                        else
                        {
                            newId = setData(classInfo, ba, ba.Length);
                        }
                        if (classInfo.generatedKeyField != null)
                        {
                            try
                            {
                                classInfo.generatedKeyField.SetValue(obj, newId);
                            }
                            catch (Exception e)
                            {
                                throw new XEPException(e);
                            }
                        }
                    }
                    else
                    {
                        Object[] ids = TypeMap.getIdValues(obj, classInfo, true);
                        if (indexMode == INDEX_MODE_SYNC && classInfo.indexCount > 0)
                        {
                            XEP.Internal.VList idValues = persister.getList();
                            for (int j = 0; j < ids.Length; j++)
                            {
                                idValues.append(ids[j]);
                            }
                            persister.insertObject(classInfo.cosClassName, idValues.copyData(), ba);
                            persister.recycleList(idValues);
                        }
                        else
                        {
                            setData(classInfo, ba, ba.Length, ids);
                        }
                    }
                    if (count == 0)
                    {
                        break;
                    }
                }
                else if (parallelFault != null)
                {
                    break;
                }
            }
        }

        internal void runSerializeTask(object[] objects, ClassInfo classInfo, int start, int end)
        {
            XEP.Internal.VList vList = persister.getList();
            for (int i = start; i <= end; i++)
            {
                if (objects[i] == null)
                    throw new XEPException("Cannot store null object: object # " + i + " is null.");
                Serializer.writeObject(this, persister, objects[i], classInfo, vList);
                if (parallelInsertQueue != null)
                {
                    parallelInsertQueue.Enqueue(vList.copyData());
                }
                else
                {
                    parallelInsertMap.TryAdd(objects[i], vList.copyData());
                }
                vList.clear();
            }
            persister.recycleList(vList);
        }

        internal void runBulkStoreTask(int idKeyType, ClassInfo classInfo, object[] objects)
        {
            int count = 0;
            int offset = 0;
            int countRemaining = objects.Length;
            byte[] globalNameBytes = Util.ToByteArray(classInfo.cosClassName);
            int globalNameLength = globalNameBytes.Length;
            lock (Util.buffer)
            {
                offset = Util.set4ByteInt(globalNameLength, offset);
                Array.Copy(globalNameBytes, 0, Util.buffer, offset, globalNameLength);
                offset += globalNameLength;
                byte[] ba;
                while (true)
                {
                    Object obj = objects[objects.Length - countRemaining];
                    if (takeRecord(obj, out ba))
                    {
                        countRemaining--;
                        count++;
                        if (ba.Length != 0)
                        {
                            if (idKeyType == RemoteEvent.USER_KEYS)
                            {
                                offset = RemoteEvent.writeIdKeys(obj, classInfo, offset);
                            }
                            int actualLen = ba.Length;
                            offset = Util.set4ByteInt(actualLen, offset);
                            Array.Copy(ba, 0, Util.buffer, offset, actualLen);
                            offset += actualLen;
                        }
                        if (offset > MAX_BUFFER_SIZE)
                        {
                            offset = ((RemoteEvent)this).flushBuffer(count, offset, idKeyType, globalNameBytes, globalNameLength);
                            count = 0;
                        }
                        if (countRemaining == 0)
                        {
                            break;
                        }
                    }
                    else if (parallelFault != null)
                    {
                        break;
                    }
                }
                if (offset > 0)
                {
                    Util.remoteBulkStore(persister.adoNETConnection, Util.buffer, count, offset, idKeyType);
                }
            }
        }

        internal int flushBuffer(int count, int offset, int idKeyType, byte[] globalNameBytes, int globalNameLength)
        {
            Util.remoteBulkStore(persister.adoNETConnection, Util.buffer, count, offset, idKeyType);
            offset = 0;
            offset = Util.set4ByteInt(globalNameLength, offset);
            Array.Copy(globalNameBytes, 0, Util.buffer, offset, globalNameLength);
            offset += globalNameLength;
            return offset;
        }
        #endregion
    }
}
