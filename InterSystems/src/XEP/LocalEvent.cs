using System;
using System.Collections.Generic;
using InterSystems.Globals;
using InterSystems.XEP.Internal;

namespace InterSystems.XEP
{
	/// <summary>Represents an event that runs against a local database through node references of the persister's globals connection.</summary>
	public sealed class LocalEvent : Event
	{
		internal LocalEvent(EventPersister persister, string className, int indexMode) : base(persister, className, indexMode)
		{
		}
		internal override bool exists(ClassInfo classInfo, object[] ids)
		{
			return persister.getNode(classInfo.type).HasData(ids);
		}
		internal override byte[] getData(ClassInfo classInfo, long id)
		{
			return persister.getNode(classInfo.type).GetBytes(id);
		}
		internal override byte[] getData(ClassInfo classInfo, object[] ids)
		{
			return persister.getNode(classInfo.type).GetBytes(ids);
		}
		internal override void setData(ClassInfo classInfo, byte[] data, int length, object[] idKeys)
		{
			if (idKeys != null)
			{
				persister.getNode(classInfo.type).SetFromRegion(data, 0, length, idKeys);
			}
			else
			{
				setData(classInfo, data, length);
			}
		}
		internal override long setData(ClassInfo classInfo, byte[] data, int length)
		{
			return persister.getNode(classInfo.type).SetNextSubNode(data, 0, length);
		}
		internal override long[] setDataBulk(ClassInfo classInfo, object[] objects, List<byte[]> bas)
		{
			long[] ids = new long[bas.Count];
			for (int i = 0; i < ids.Length; i++)
			{
				ids[i] = setData(classInfo, bas[i], bas[i].Length);
			}
			setGeneratedKeys(classInfo, objects, ids);
			return ids;
		}
		internal override void setDataBulkIdsAsync(ClassInfo classInfo, object[] objects, List<byte[]> bas)
		{
			for (int i = 0; i < objects.Length; i++)
			{
				if (classInfo == null || classInfo.type != objects[i].GetType())
				{
					classInfo = persister.getClassInfo(objects[i].GetType());
				}
				setData(classInfo, bas[i], bas[i].Length, TypeMap.getIdValues(objects[i], classInfo, false));
			}
		}
	}
}
