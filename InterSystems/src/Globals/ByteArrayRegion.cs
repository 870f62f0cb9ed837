namespace InterSystems.Globals
{
    /// <summary>
    /// Represents a portion of type byte[] defined by an offset and length.  This type is supported as a function
    /// return type only.  It can be used to optimize the number of buffer copies required to transfer
    /// a function result from server to client.  When this type is returned, the byte array returned
    /// contains data that must <em>immediately</em> be read or copied.  At the time of immediate read/copy only,
    /// the fields of a <seealso cref="ByteArrayRegion"/> instance become valid to refer to the location and extent of the data.
    /// 
    /// The server-side programmer must ensure <em>only</em> immediate read/copy before making <em>ANY</em> other function call
    /// that returns a <seealso cref="ByteArrayRegion"/>.
    /// </summary>
    public class ByteArrayRegion
    {
        private byte[] __sourceArray = null;
        private int __offset = 0;
        private int __length = 0;

        /// <summary>
        /// Initializes a <seealso cref="ByteArrayRegion"/> to null.
        /// </summary>
        public ByteArrayRegion()
        {
            this.__sourceArray = null;
            this.__offset = 0;
            this.__length = 0;
        }

        /// <summary>
        /// Creates a <seealso cref="ByteArrayRegion"/> with the specified parameters.
        /// </summary>
        /// <param name="sourceArray"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public ByteArrayRegion(byte[] sourceArray, int offset, int length)
        {
            this.__sourceArray = sourceArray;
            this.__offset = offset;
            this.__length = length;
        }

        /// <summary>
        /// The byte array containing the bytes for this region.  User code must set to refer to the byte array itself.
        /// </summary>
        public virtual byte[] SourceArray
        {
            get
            {
                return this.__sourceArray;
            }
            set
            {
                this.__sourceArray = value;
            }
        }

        /// <summary>
        /// The starting byte offset from which to read/copy data from this region.  User code must set to refer to offset within byte array itself.
        /// </summary>
        public virtual int Offset
        {
            get
            {
                return this.__offset;
            }
            set
            {
                this.__offset = value;
            }
        }

        /// <summary>
        /// The number of bytes to read/copy from the specified byte region.  User code must set to refer to number of bytes from the specified offset.
        /// </summary>
        public virtual int Length
        {
            get
            {
                return this.__length;
            }
            set
            {
                this.__length = value;
            }
        }

        /// <summary>
        /// Convenience method for setting all relevant fields in one method call.
        /// </summary>
        /// <param name="sourceArray"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public void Set(byte[] sourceArray, int offset, int length)
        {
            this.__sourceArray = sourceArray;
            this.__offset = offset;
            this.__length = length;
        }

    }
}
