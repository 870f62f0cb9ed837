/*
 * Turns a SELECT statement into a query for object ids, then loads each matching object through
 * the Event by its id. The constructor rewrites the field list to %ID and forces id order. Execute
 * must run before GetNext. For a remote event, Execute reads every id into a list while holding
 * the lock on Util.buffer, and GetNext walks that list. For a local event, GetNext reads the data
 * reader one row at a time. currentId holds the id of the object last fetched, which UpdateCurrent
 * and DeleteCurrent act on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InterSystems.Data.CacheClient;
using InterSystems.XEP.Internal;


namespace InterSystems.XEP
{
	/// <summary>
	/// The EventQuery class supports queries on persistent objects of the Type specified when instantiated. The query text must be an
	/// SQL SELECT statement; its field list is replaced by %ID, so the query returns object ids.
	/// </summary>
	/// <typeparam name="T">The C# class to apply the query to.</typeparam>
	public sealed class EventQuery<T> where T : class
	{
		/// <summary>
		/// Set by GetNext; Execute resets it to null.
		/// </summary>
		object currentId;
		/// <summary>
		/// Fixed in the constructor; when true, ids are passed as strings to
		/// readObject/updateObject/deleteObject, otherwise cast to int.
		/// </summary>
		bool hasIdKeys;
		bool closed;
		string sqlText;
		Event xevent;
		CacheCommand command;
		CacheDataReader resultSet;
		/// <summary>
		/// Used only for remote events: all ids from the last Execute, with idCounter as the index
		/// of the next one to load.
		/// </summary>
		ArrayList ids;
		int idCounter;
		/// <summary>
		/// Keeps the parameter values in the order they were added, because the remote bulk fetch
		/// takes them as a plain object array.
		/// </summary>
		ArrayList parameters = new ArrayList();

		internal EventQuery(string sql, CacheADOConnection connection, Event e)
		{
			closed = false;
			sqlText = sql;
			xevent = e;
			ids = new ArrayList();
			// The first "from" in any case is located and 5 is added to skip it and one space; for
			// "select name from Sample.Person where age > ?" the index is 12, so the text from 17
			// gives "SELECT %ID FROM Sample.Person where age > ?".
			int idx = sqlText.ToLower().IndexOf("from") + 5;
			sqlText = "SELECT %ID FROM " + sqlText.Substring(idx);
			// An ORDER BY is appended only when the query has none, so ids normally come back in
			// ascending order.
			if (!sqlText.ToUpper().Contains("ORDER BY"))
			{
				sqlText += " ORDER BY %ID";
			}
			command = new CacheCommand(sqlText, connection);
			if(xevent.persister.getIdKeys(xevent.type) != null)
			{
				hasIdKeys = true;
			}
		}
		/// <summary>
		/// Add a parameter to the query command.
		/// </summary>
		/// <param name="val">The value of the parameter</param>
		/// <exception cref="XEPException">If the parameter cannot be added.</exception>
		public void AddParameter(object val)
		{
			checkIfClosed();
			CacheParameter parameter = new CacheParameter();
			parameter.Value = val;
			// Parameters bind in the order they are added, so calls must follow the order of the
			// placeholders.
			command.Parameters.Add(parameter);
			parameters.Add(val);
		}
		/// <summary>
		/// Executes the query.
		/// </summary>
		/// <exception cref="XEPException">If the query fails to execute.</exception>
		public void Execute()
		{
			checkIfClosed();
			currentId = null;
			if (resultSet != null)
			{
				resultSet.Close();
			}
			// For remote events the whole reader is drained into ids inside the lock, so later
			// GetNext calls load objects by id and never touch the reader.
			if (xevent is RemoteEvent)
			{
				lock (Util.buffer)
				{
					resultSet = command.ExecuteReader();
					getAllIds();
				}
			} 
			else 
			{
				resultSet = command.ExecuteReader();
			}
		}
		
		/// <summary>
		/// Executes the query and fetches all resulting objects.
		/// For remote connections, objects that have no children (flat) and a split factor of 3 or more,
		/// the bulk fetch is split into multiple concurrent remote bulk fetch operations.
		/// In all other cases the query is executed and all objects are returned as with GetAll().
		/// </summary>
		public T[] ExecuteAndFetchAll(int splitFactor) {
			// Falls back to a single sequential fetch for local events, a split factor below 3, or
			// a class that is not flat.
			if((this.xevent is LocalEvent) || (splitFactor < 3) || !this.xevent.persister.getClassInfo(xevent.type).flat) {
				this.Execute();
				List<T> list = this.GetAll();
        		// The array is created with the event's runtime type, not built from List.ToArray.
        		T[] res = (T[])Array.CreateInstance(xevent.type, list.Count);
				list.CopyTo(res);
				return res;
			}

			command.Prepare(); // query has to be prepared before calling the remote bulk fetch
			// The recorded parameter values are copied into an object array to go with the server
			// cursor number.
			object[] parameterValues = (object[])Array.CreateInstance(typeof(object), this.parameters.Count);
			this.parameters.CopyTo(parameterValues, 0);

			// defend in depth - xevent should not have this ability for non-flat objects (see if statement above) - hence cast
			return (T[])((RemoteEvent)xevent).remoteBulkFetch(xevent.persister.adoNETConnection, this.command.GetCurrentServerCursorNumber(),
				xevent.persister.getClassInfo(xevent.type), this.sqlText, parameterValues, splitFactor);
		}

		/// <summary>
		/// Gets the next object from the query result.
		/// </summary>
		/// <returns>The next object returned by the query or null if there are no more objects.</returns>
		/// <exception cref="XEPException">If the object cannot be retrieved.</exception>
		public T GetNext()
		{
			checkIfClosed();
			if (resultSet == null)
			{
				throw new XEPException("Execute has not been called.");
			}
			if (xevent is RemoteEvent) 
			{
				lock (this) 
				{
					// The end of the id list gives null; idCounter advances only after an object
					// is loaded.
					if (idCounter == ids.Count) 
					{
						return null;
					}
					currentId = ids[idCounter];
					T obj;
					if (hasIdKeys) 
					{
						obj = (T)xevent.readObject(currentId.ToString());
					}
					else 
					{
						obj = (T)xevent.GetObject((int)currentId);
					}
					++idCounter;
					return obj;
				}
			}
			lock (resultSet)
			{
				if (!resultSet.Read())
				{
					return null;
				}
				// Each Read moves the reader forward one row, so objects come back in query order.
				currentId = resultSet.GetValue(0);
				if (hasIdKeys)
				{
					return (T)xevent.readObject(currentId.ToString());
				}
				return (T)xevent.GetObject((int)currentId);
			}
		}
		/// <summary>
		/// Updates the object retrieved by getNext() with the modifications made to an object and saves it to the database.
		/// </summary>
		/// <param name="obj">The modified object.</param>
		/// <exception cref="XEPException">If there is no current object.</exception>
		public void UpdateCurrent(T obj)
		{
			// Works on whichever id GetNext last stored, for either path.
			lock (this)
			{
				checkIfClosed();
				if (currentId == null)
				{
					throw new XEPException("No current object.");
				}
				if (hasIdKeys)
				{
					xevent.updateObject(currentId.ToString(), obj);
				}
				else
				{
					xevent.UpdateObject((int)currentId, obj);
				}
			}
		}
		/// <summary>
		/// Deletes from the persistence layer the object that was last fetched in getNext().
		/// </summary>
		/// <exception cref="XEPException">If the object cannot be deleted.</exception>
		public void DeleteCurrent()
		{
			lock (this)
			{
				checkIfClosed();
				if (currentId == null)
				{
					throw new XEPException("No current object.");
				}
				if(hasIdKeys)
				{
					xevent.deleteObject(currentId.ToString());
				}
				else
				{
					xevent.DeleteObject((int)currentId);
				}
			}
		}
		/// <summary>
		/// Close the open query.
		/// </summary>
		public void Close()
		{
			// A second Close returns at once, so calling it again is harmless.
			if (closed)
			{
				return;
			}
			lock (this)
			{
				if (resultSet != null)
				{
					resultSet.Close();
				}
				command.Dispose();
				closed = true;
			}
		}
		/// <summary>
		/// Retrieve all objects as a generic List<Type>.
		/// </summary>
		public List<T> GetAll()
		{
			checkIfClosed();
			List<T> list = new List<T>();
			// Stops at the first null, and starts from the current position, so objects already
			// fetched with GetNext are not included.
			for (T o; (o = GetNext()) != null; )
			{
				list.Add(o);
			}
			return list;
		}
		/// <summary>
		/// Set the depth of object relations to traverse. 
		/// Deeper relationships load slower, so a lower level may help performance.
		/// See GetFetchLevel().
		/// </summary>
		public void SetFetchLevel(int level)
		{
			// The level is stored on the shared Event, not on this query.
			xevent.fetchLevel = level;
		}
		/// <summary>
		/// The depth of object relations to traverse.
		/// See SetFetchLevel(int).
		/// </summary>
		public int GetFetchLevel()
		{
			return xevent.fetchLevel;
		}
		void checkIfClosed()
		{
			if (closed)
			{
				throw new XEPException("Query is closed.");
			}
		}
		void getAllIds()
		{
			// Clearing the list and resetting idCounter means a repeated Execute starts over from
			// the first id.
			ids.Clear();
			while (resultSet.Read())
			{
				object id = resultSet.GetValue(0);
				if (hasIdKeys)
				{
					ids.Add(id.ToString());
				}
				else
				{
					ids.Add((int)id);
				}
			}
			idCounter = 0;
		}
	}
}
