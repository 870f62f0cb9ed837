/*
 * Runs event storage and retrieval over an ADO.NET connection by passing class global names, key
 * strings and serialized records to Util's remote calls. Single-record reads, existence checks and
 * stores address a record by its keys joined into a quoted, comma-separated string. Bulk stores
 * pack the class name and each serialized record into the shared Util.buffer while holding its
 * lock; the parallel variant splits the array into ranges for runSerializeTask tasks plus one
 * runBulkStoreTask. Bulk fetches collect every returned record's bytes, decode them on several
 * tasks by index and assemble them in order.
 */
using System;
using InterSystems.Data.CacheClient;
using InterSystems.XEP.Internal;
namespace InterSystems.XEP
{
	/// <summary>Represents an event that runs against a remote Cobjects server through an ADO.NET Cache connection specified by a <tt>CacheADOConnection</tt> object.</summary>
	public sealed class RemoteEvent : Event
	{
		/// <summary>
		/// Message code given to writeHeader for the bulk-fetch request.
		/// </summary>
		private const byte NETODBC_XEP_BULKFETCH = 87;
		/// <summary>
		/// Fetch state set by remoteBulkFetch: the record bytes to decode, and the decoded objects
		/// keyed by position.
		/// </summary>
		private System.Collections.Generic.List<byte[]> parallelFetchList;
		private System.Collections.Concurrent.ConcurrentDictionary<int, object> parallelFetchResults;
		internal RemoteEvent(EventPersister persister, string className, int indexMode) : base(persister, className, indexMode)
		{
		}
		internal override byte[] getData(ClassInfo classInfo, long id)
		{
			return Util.remoteGetObject(persister.adoNETConnection, classInfo.globalName, Convert.ToString(id));
		}
		internal override byte[] getData(ClassInfo classInfo, object[] ids)
		{
			return Util.remoteGetObject(persister.adoNETConnection, classInfo.globalName, getIdKeysAsString(ids));
		}
		internal override bool exists(ClassInfo classInfo, object[] ids)
		{
			return Util.remoteExists(persister.adoNETConnection, classInfo.globalName, getIdKeysAsString(ids));
		}
		internal override void setData(ClassInfo classInfo, byte[] data, int length, object[] idKeys)
		{
			if (idKeys != null)
			{
				Util.remoteStore(persister.adoNETConnection, classInfo.globalName, getIdKeysAsString
					(idKeys), data, length);
			}
			else
			{
				Util.remoteStore(persister.adoNETConnection, classInfo.globalNameAsBytes, classInfo
					.globalNameAsBytes.Length, data, length);
			}
		}
		/// <summary>
		/// Only classes with a generated key field return the id from the remote store; others
		/// return 0.
		/// </summary>
		internal override long setData(ClassInfo classInfo, byte[] data, int length)
		{
			if (classInfo.generatedKeyField != null)
			{
				return Util.remoteStore(persister.adoNETConnection, persister, classInfo.globalNameAsBytes
					, classInfo.globalNameAsBytes.Length, data, length);
			}
			else
			{
				Util.remoteStore(persister.adoNETConnection, classInfo.globalNameAsBytes, classInfo
					.globalNameAsBytes.Length, data, length);
				return 0;
			}
		}
		internal override long[] setDataBulk(ClassInfo classInfo, object[] objects, System.Collections.Generic.List<byte[]> bas)
		{
			long[] ids;
			// Locked on Util.buffer like the other bulk paths here; the returned ids are then
			// passed with the objects to setGeneratedKeys.
			lock (Util.buffer)
			{
				ids = Util.bulkRemoteStore(persister.adoNETConnection, persister, classInfo.globalName, bas);
			}
			setGeneratedKeys(classInfo, objects, ids);
			return ids;
		}
		internal override void setDataBulkIdsAsync(ClassInfo classInfo, object[] objects, System.Collections.Generic.List<byte[]> bas)
		{
			// Stores each object with its own call and key values, pairing objects[i] with bas[i];
			// classInfo is looked up again whenever an object's type differs from the previous
			// one.
			for (int i = 0; i < objects.Length; i++)
			{
				object obj = objects[i];
				if (classInfo == null || classInfo.type != obj.GetType())
				{
					classInfo = persister.getClassInfo(obj.GetType());
				}
				setData(classInfo, bas[i], bas[i].Length, TypeMap.getIdValues(obj, classInfo, false));
			}
		}
		/// <summary>
		/// Quotes each key and doubles inner quotes. Example: keys a, 5 and x"y give
		/// "a","5","x""y".
		/// </summary>
		private static string getIdKeysAsString(object[] idKeys)
		{
			string str = "";
			for (int i = 0; i < (idKeys.Length - 1); ++i)
			{
				str += "\"" + idKeys[i].ToString().Replace("\"", "\"\"") + "\",";
			}
			str += "\"" + idKeys[idKeys.Length - 1].ToString().Replace("\"", "\"\"") + "\"";
			return str;
		}
		// Writes the user key of obj into Util.buffer at offset, ahead of its record in a bulk store.
		internal static int writeIdKeys(object obj, ClassInfo classInfo, int offset)
		{
			// Writes a 4-byte length taken from the string's character count, then the key bytes,
			// and returns the offset just past them; bulkStore calls it while holding the
			// Util.buffer lock.
			string str = getIdKeysAsString(TypeMap.getIdValues(obj, classInfo, false));
			int strLength = str.Length;
			offset = Util.set4ByteInt(strLength, offset);
			System.Array.Copy(Util.ToByteArray(str), 0, Util.buffer, offset, strLength);
			return offset + strLength;
		}
		/// <summary>
		/// Uses splitFactor - 2 equal serialization ranges, a remainder range and one store task; a
		/// splitFactor of 2 or less falls back to the single-threaded bulkStore. Example: 10
		/// objects and splitFactor 4 give size 10/3 = 3, tasks for 0-2 and 3-5, a tail task for
		/// 6-9, and the store task.
		/// </summary>
		internal void bulkStore(object[] objects, int splitFactor)
		{
			if (splitFactor <= 2)
			{
				bulkStore(objects);
				return;
			}
			int i = 0;
			int size = objects.Length / (splitFactor - 1);
			int end = size - 1;
			ClassInfo classInfo = persister.getClassInfo(type);
			// A generated key field takes precedence over user id keys; having neither gives
			// NO_ID_KEYS.
			int idKeyType = NO_ID_KEYS;
			if (classInfo.generatedKeyField != null)
			{
				idKeyType = GENERATED_KEYS;
			}
			else
			{
				if (classInfo.idKeys != null)
				{
					idKeyType = USER_KEYS;
				}
			}
			var tasks = new System.Collections.Generic.List<System.Threading.Tasks.Task>(splitFactor);
			// User keys get a map keyed by object, and other modes get a queue; both are set up
			// before any task starts.
			if (idKeyType == USER_KEYS)
			{
				parallelInsertMap = new System.Collections.Concurrent.ConcurrentDictionary<object,
					byte[]>();
				parallelInsertQueue = null;
			}
			else
			{
				parallelInsertQueue = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
			}
			// Cleared so that a fault from an earlier call is not rethrown.
			parallelFault = null;
			for (int j = 0; j < (splitFactor - 2); j++)
			{
				// Copies are taken because the lambda captures variables, and i and end change on
				// the next pass.
				int taskStart = i;
				int taskEnd = end;
				tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => runSerializeTask(objects
					, classInfo, taskStart, taskEnd)));
				i = end + 1;
				end = i + size - 1;
			}
			if (i < objects.Length)
			{
				// This lambda captures i directly; i is not changed after this point, so the task
				// sees the final start.
				tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => runSerializeTask(objects
					, classInfo, i, objects.Length - 1)));
			}
			tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => runBulkStoreTask(idKeyType
				, classInfo, objects)));
			// Polls until every task finishes, removing one completed task per pass and yielding
			// with Sleep(0); the first fault found is kept and rethrown wrapped once all tasks are
			// done.
			while (tasks.Count > 0)
			{
				for (int j = 0; j < tasks.Count; j++)
				{
					if (tasks[j].IsCompleted)
					{
						if (tasks[j].IsFaulted && parallelFault == null)
						{
							parallelFault = tasks[j].Exception.InnerException;
						}
						tasks.RemoveAt(j);
						break;
					}
				}
				System.Threading.Thread.Sleep(0);
			}
			if (parallelFault != null)
			{
				throw new XEPException(parallelFault);
			}
		}
		/// <summary>
		/// Sends the class name and parameters under the bulk-fetch header through Util.buffer and
		/// receives byte arrays, each of which is flattened into per-record arrays. No records give
		/// an empty array of the event's type. Any exception is wrapped in XEPException, and the
		/// VList is recycled in every case.
		/// </summary>
		internal object[] remoteBulkFetch(CacheADOConnection adoNETConnection, int cursorNumber, ClassInfo
			 classInfo, string sqlText, object[] parameters, int splitFactor)
		{
			parallelFetchResults = new System.Collections.Concurrent.ConcurrentDictionary<int, object>();
			VList list = persister.getList();
			var serListNew = new System.Collections.Generic.List<byte[]>();
			try
			{
				lock (Util.buffer)
				{
					int len = Util.writeParameters(persister, classInfo.cosClassName, parameters);
					Util.writeHeader(NETODBC_XEP_BULKFETCH, len, 0, cursorNumber);
					var serList = adoNETConnection.xepCallReturnListByteArrays(Util.buffer, len);
					for (int i = 0; i < serList.Count; i++)
					{
						list.setAuxList(serList[i]);
						while (!list.atEnd())
						{
							serListNew.Add(list.getBytes());
						}
						list.clear();
					}
				}
				if (serListNew.Count == 0)
				{
					return (object[])System.Array.CreateInstance(type, 0);
				}
				parallelFetchList = serListNew;
				return getAllParallel(classInfo, splitFactor);
			}
			catch (Exception e)
			{
				throw new XEPException(e);
			}
			finally
			{
				persister.recycleList(list);
			}
		}
		/// <summary>
		/// Each task uses its own VList and writes its results by index, so the output keeps the
		/// received order whichever task finishes first.
		/// </summary>
		private void runBulkFetchTask(ClassInfo classInfo, int start, int end)
		{
			VList list = persister.getList();
			for (int i = start; i <= end; i++)
			{
				list.setAuxList(parallelFetchList[i]);
				parallelFetchResults[i] = Deserializer.readObject(this, persister, classInfo, list
					, Deserializer.createObject(persister, classInfo, classInfo.type));
			}
			persister.recycleList(list);
		}
		/// <summary>
		/// Uses splitFactor - 1 ranges of size / splitFactor records plus a remainder range.
		/// Example: 10 records and splitFactor 3 give 3 per range, with tasks for 0-2, 3-5 and 6-9.
		/// </summary>
		private object[] getAllParallel(ClassInfo classInfo, int splitFactor)
		{
			var tasks = new System.Collections.Generic.List<System.Threading.Tasks.Task>(splitFactor
				);
			int size = parallelFetchList.Count;
			int itemsPerThread = size / splitFactor;
			int start = 0;
			int end = itemsPerThread - 1;
			for (int i = 0; i < splitFactor - 1; i++)
			{
				int taskStart = start;
				int taskEnd = end;
				tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => runBulkFetchTask(classInfo
					, taskStart, taskEnd)));
				start = end + 1;
				end = start + itemsPerThread - 1;
			}
			if (start < size)
			{
				tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => runBulkFetchTask(classInfo
					, start, size - 1)));
			}
			System.Exception fault = null;
			while (tasks.Count > 0)
			{
				for (int j = 0; j < tasks.Count; j++)
				{
					if (tasks[j].IsCompleted)
					{
						if (tasks[j].IsFaulted && fault == null)
						{
							fault = tasks[j].Exception.InnerException;
						}
						tasks.RemoveAt(j);
						break;
					}
				}
				System.Threading.Thread.Sleep(0);
			}
			if (fault != null)
			{
				// The first fault is rethrown as is; remoteBulkFetch wraps it.
				throw fault;
			}
			var result = (object[])System.Array.CreateInstance(classInfo.type, size);
			for (int i = 0; i < size; i++)
			{
				result[i] = parallelFetchResults[i];
			}
			return result;
		}
		/// <summary>
		/// Single-threaded bulk store. Buffer layout: a 4-byte length and the class name bytes,
		/// then for each record an optional user key, a 4-byte length and the serialized bytes. A
		/// null array or element throws; records that serialize to zero bytes are skipped and not
		/// counted.
		/// </summary>
		internal void bulkStore(object[] objects)
		{
			ClassInfo classInfo = persister.getClassInfo(type);
			int idKeyType = NO_ID_KEYS;
			if (classInfo.generatedKeyField != null)
			{
				idKeyType = GENERATED_KEYS;
			}
			else
			{
				if (classInfo.idKeys != null)
				{
					idKeyType = USER_KEYS;
				}
			}
			if (objects == null)
			{
				throw new XEPException("Cannot store null object array.");
			}
			int bufLen = 0;
			int count = 0;
			VList list = persister.getList();
			byte[] cosClassNameBytes = Util.ToByteArray(classInfo.cosClassName);
			int cosClassNameBytesLength = cosClassNameBytes.Length;
			lock (Util.buffer)
			{
				bufLen = Util.set4ByteInt(cosClassNameBytesLength, bufLen);
				System.Array.Copy(cosClassNameBytes, 0, Util.buffer, bufLen, cosClassNameBytesLength
					);
				bufLen += cosClassNameBytesLength;
				for (int i = 0; i < objects.Length; i++)
				{
					object obj = objects[i];
					if (obj == null)
					{
						throw new XEPException("Cannot store null object: object # " + i + " is null."
							);
					}
					if (classInfo == null || classInfo.type != obj.GetType())
					{
						classInfo = persister.getClassInfo(obj.GetType());
					}
					Serializer.writeObject(this, persister, obj, classInfo, list);
					int len = list.length;
					if (len != 0)
					{
						if (idKeyType == USER_KEYS)
						{
							bufLen = writeIdKeys(obj, classInfo, bufLen);
						}
						bufLen = Util.set4ByteInt(len, bufLen);
						System.Array.Copy(list.data, 0, Util.buffer, bufLen, len);
						bufLen += len;
						count++;
						// Past 50,000,000 - 1,000,000 = 49,000,000 bytes the buffer goes to
						// flushBuffer, whose return becomes the new write offset, and the record
						// count restarts at 0.
						if (bufLen > (50000000 - 1000000))
						{
							bufLen = flushBuffer(count, bufLen, idKeyType, cosClassNameBytes, cosClassNameBytesLength
								);
							count = 0;
						}
					}
					list.clear();
				}
				persister.recycleList(list);
				if (bufLen > 0)
				{
					Util.remoteBulkStore(persister.adoNETConnection, Util.buffer, count, bufLen, idKeyType
						);
				}
			}
		}
		/// <summary>
		/// Key modes passed as idKeyType to the remote bulk store calls.
		/// </summary>
		internal static int NO_ID_KEYS = 0;
		internal static int USER_KEYS = 1;
		internal static int GENERATED_KEYS = 2;
	}
}
