// Stand-in for the ETL host's data-flow pipeline types that a destination component derives from and calls.
// The host's metadata interfaces are plain classes here that hold their values; the host (or a test) fills them.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Pipeline
{
    public enum ComponentType { DestinationAdapter }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtsPipelineComponentAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public ComponentType ComponentType { get; set; }
        public int CurrentVersion { get; set; }
        public string IconResource { get; set; }
    }

    // Base of a data-flow component: the host sets ComponentMetaData and BufferManager, then calls the virtuals.
    public class PipelineComponent
    {
        public IDTSComponentMetaData100 ComponentMetaData { get; set; }
        public IDTSBufferManager100 BufferManager { get; set; }

        public virtual void ProvideComponentProperties() { }
        public virtual void PerformUpgrade(int pipelineVersion) { }
        public virtual DTSValidationStatus Validate() => DTSValidationStatus.VS_ISVALID;
        public virtual void AcquireConnections(object transaction) { }
        public virtual void ReleaseConnections() { }
        public virtual void PreExecute() { }
        public virtual void ProcessInput(int inputID, PipelineBuffer buffer) { }

        /// <summary>
        /// Outputs stay, since this metadata keeps no output collection; the host's method of this
        /// name also removes all outputs.
        /// </summary>
        public void RemoveAllInputsOutputsAndCustomProperties()
        {
            ComponentMetaData.InputCollection.RemoveAll();
            ComponentMetaData.CustomPropertyCollection.RemoveAll();
        }
    }

    // Rows of one buffer, each an array in the buffer type's column order (null or DBNull is a null value).
    public class PipelineBuffer
    {
        readonly IList<object[]> _rows;
        int _row = -1;

        public PipelineBuffer(IList<object[]> rows) { _rows = rows; }

        public bool NextRow() => ++_row < _rows.Count;
        public bool IsNull(int col) => _rows[_row][col] == null || _rows[_row][col] is DBNull;

        T Get<T>(int col) => (T)_rows[_row][col];
        public bool GetBoolean(int col) => Get<bool>(col);
        public decimal GetDecimal(int col) => Get<decimal>(col);
        public DateTime GetDateTime(int col) => Get<DateTime>(col);
        public DateTime GetDate(int col) => Get<DateTime>(col);
        public TimeSpan GetTime(int col) => Get<TimeSpan>(col);
        public DateTimeOffset GetDateTimeOffset(int col) => Get<DateTimeOffset>(col);
        public float GetSingle(int col) => Get<float>(col);
        public double GetDouble(int col) => Get<double>(col);
        public Guid GetGuid(int col) => Get<Guid>(col);
        public sbyte GetSByte(int col) => Get<sbyte>(col);
        public short GetInt16(int col) => Get<short>(col);
        public int GetInt32(int col) => Get<int>(col);
        public long GetInt64(int col) => Get<long>(col);
        public byte GetByte(int col) => Get<byte>(col);
        public ushort GetUInt16(int col) => Get<ushort>(col);
        public uint GetUInt32(int col) => Get<uint>(col);
        public ulong GetUInt64(int col) => Get<ulong>(col);
        public byte[] GetBytes(int col) => Get<byte[]>(col);
        public string GetString(int col) => Get<string>(col);
        public uint GetBlobLength(int col) => (uint)Get<byte[]>(col).Length;

        public byte[] GetBlobData(int col, int offset, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(Get<byte[]>(col), offset, data, 0, count);
            return data;
        }
    }
}

namespace Microsoft.SqlServer.Dts.Pipeline.Wrapper
{
    public enum DTSValidationStatus { VS_ISVALID, VS_ISBROKEN }

    public class DtsObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    // Metadata collection: indexed by position or by name.
    public class DtsCollection<T> : IEnumerable<T> where T : DtsObject, new()
    {
        readonly List<T> _items = new List<T>();

        public int Count => _items.Count;

        public T this[object index] => index is string name
            ? _items.Find(i => i.Name == name) ?? throw new ArgumentException("No object named " + name + " in the collection.")
            : _items[(int)index];

        public T New()
        {
            T item = new T();
            _items.Add(item);
            return item;
        }

        public void RemoveAll() => _items.Clear();
        public void RemoveObjectByIndex(object index) => _items.Remove(this[index]);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class IDTSComponentMetaData100
    {
        public string Name { get; set; }
        public int Version { get; set; }
        public DtsCollection<IDTSInput100> InputCollection { get; } = new DtsCollection<IDTSInput100>();
        public DtsCollection<IDTSCustomProperty100> CustomPropertyCollection { get; } = new DtsCollection<IDTSCustomProperty100>();
        public DtsCollection<IDTSRuntimeConnection100> RuntimeConnectionCollection { get; } = new DtsCollection<IDTSRuntimeConnection100>();

        // What the host logs and counts for this component.
        public List<string> Errors { get; } = new List<string>();
        public Dictionary<uint, uint> PerfCounters { get; } = new Dictionary<uint, uint>();

        public void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext, out bool cancel)
        {
            Errors.Add(subComponent + ": " + description);
            cancel = false;
        }

        public void IncrementPipelinePerfCounter(uint counterID, uint count)
        {
            PerfCounters.TryGetValue(counterID, out uint total);
            PerfCounters[counterID] = total + count;
        }
    }

    public class IDTSInput100 : DtsObject
    {
        public bool HasSideEffects { get; set; }
        public int Buffer { get; set; }
        public DtsCollection<IDTSInputColumn100> InputColumnCollection { get; } = new DtsCollection<IDTSInputColumn100>();
    }

    public class IDTSInputColumn100 : DtsObject
    {
        public DataType DataType { get; set; }
        public int LineageID { get; set; }
    }

    public class IDTSCustomProperty100 : DtsObject
    {
        public object Value { get; set; }
    }

    public class IDTSRuntimeConnection100 : DtsObject
    {
        public IDTSConnectionManager100 ConnectionManager { get; set; }
    }

    // Buffer types: each lays out the lineage IDs of its columns in order.
    public class IDTSBufferManager100
    {
        readonly List<int[]> _bufferTypes = new List<int[]>();

        public int RegisterBufferType(params int[] lineageIDs)
        {
            _bufferTypes.Add(lineageIDs);
            return _bufferTypes.Count - 1;
        }

        public int FindColumnByLineageID(int bufferType, int lineageID)
        {
            int col = Array.IndexOf(_bufferTypes[bufferType], lineageID);
            if (col < 0)
                throw new ArgumentException("Lineage ID " + lineageID + " is not in buffer type " + bufferType + ".");
            return col;
        }
    }
}
