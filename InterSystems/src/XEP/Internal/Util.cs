/*
 * Sends requests to the server over an ADO.NET connection through one large static byte buffer.
 * Bytes 0–13 hold a header of three little-endian 32-bit integers, the fixed value 88 and a
 * one-byte function code, and the request payload follows from offset 14. Each remote method fills
 * the payload with either a UTF-8 global reference plus raw record bytes or a VList of marshalled
 * parameters, writes the header, makes the call and decodes the reply. All of this happens while
 * holding a lock on the buffer, so concurrent callers cannot overwrite one another's request.
 * initBuffer must run before any of them, since they all lock and write the shared buffer.
 */
namespace InterSystems.XEP.Internal
{
    using System;
    using InterSystems.Data.CacheClient;
    using System.Text;

    /// <summary>
    /// Series of miscellaneous utility functions.
    /// </summary>
    internal sealed class Util
    {
        // <summary>
        // Class-wide buffer.
        // </summary>

        internal static byte[] buffer;

        /// <summary>
        /// Separate 14-byte header used only by the four-argument writeHeader overload and
        /// remoteBulkStore, for sends whose payload lives in a caller-supplied array rather than
        /// the shared buffer.
        /// </summary>
        internal static byte[] header;

        /// <summary>
        /// Allocates the shared buffer only on the first call but rebuilds the header array on
        /// every call. Both get the fixed value 88 at index 12, and the header writers set it again
        /// before each request.
        /// </summary>
        internal static void initBuffer()
        {
            if (buffer == null)
            {
                // Every request must fit in these 50,000,000 bytes together with its 14 header
                // bytes; a larger global-plus-data payload makes Array.Copy throw
                // ArgumentException before anything is sent.
                buffer = new byte[50000000];
                buffer[12] = 88;
            }
            header = new byte[14];
            header[12] = 88;
        }

        /// <summary>
        /// Writes one record with function 'S'. The header gets the total payload length, the
        /// length of the encoded global reference and the data length, so the server can split the
        /// payload. For a 10-byte reference and 100 data bytes the fields are 110, 10 and 100, and
        /// the bytes occupy offsets 14 through 123. No reply is decoded.
        /// </summary>
        internal static void remoteStore(CacheADOConnection adoNETConnection,
                                         byte[] globalBytes,
                                         int globalBytesLength,
                                         byte[] data,
                                         int dataLength)
        {
            int bufferLength = dataLength + globalBytesLength;
            // The copies, the header and the call all stay under the lock because the buffer is
            // shared by every request.
            lock (buffer)
            {
                Array.Copy(globalBytes, 0, buffer, 14, globalBytesLength);
                Array.Copy(data, 0, buffer, globalBytesLength + 14, dataLength);
                writeHeader(((byte)'S'), bufferLength, globalBytesLength, dataLength);
                adoNETConnection.xepCall(buffer, bufferLength);
            }
        }

        /// <summary>
        /// Same layout as the 'S' store but with function 'K'; the reply is decoded as a single
        /// long, which is returned as the id.
        /// </summary>
        internal static long remoteStore(CacheADOConnection adoNETConnection,
                                         EventPersister persister,
                                         byte[] globalBytes,
                                         int globalBytesLength,
                                         byte[] data,
                                         int dataLength)
        {
            int bufferLength = dataLength + globalBytesLength;
            long id;
            lock (buffer)
            {
                Array.Copy(globalBytes, 0, buffer, 14, globalBytesLength);
                Array.Copy(data, 0, buffer, globalBytesLength + 14, dataLength);
                writeHeader(((byte)'K'), bufferLength, globalBytesLength, dataLength);
                // asLong reads the first long of the reply VList and recycles the list before the
                // lock is released.
                id = asLong(persister,
                            adoNETConnection.xepCallReturn(buffer,
                                                           bufferLength));
            }
            return id;
        }

        /// <summary>
        /// Builds the global reference text ^global(id) itself, encodes it as UTF-8 and stores with
        /// function 'I'. The header length fields count UTF-8 bytes, so a reference with non-ASCII
        /// characters is longer in bytes than its string Length.
        /// </summary>
        internal static void remoteStore(CacheADOConnection adoNETConnection,
                                         String global,
                                         String id,
                                         byte[] data,
                                         int dataLength)
        {

            byte[] globalBytes = ToByteArray("^" + global + "(" + id + ")");
            int globalBytesLength = globalBytes.Length;
            int bufferLength = dataLength + globalBytesLength;
            lock (buffer)
            {
                Array.Copy(globalBytes, 0, buffer, 14, globalBytesLength);
                Array.Copy(data, 0, buffer, globalBytesLength + 14, dataLength);
                writeHeader(((byte)'I'),
                            bufferLength,
                            globalBytesLength,
                            dataLength);
                adoNETConnection.xepCall(buffer, bufferLength);
            }
        }

        /// <summary>
        /// Unlike the stores, the payload is a VList of the number 3, the class name, the id, the
        /// length and the data bytes, sent with function 'F' and code 7 in the second header field.
        /// The reply goes through asString, so an empty server string comes back as null and a null
        /// one as an empty string.
        /// </summary>
        internal static String remoteUpdate(CacheADOConnection adoNETConnection,
                                            EventPersister persister,
                                            String className,
                                            String id,
                                            int length,
                                            byte[] data)
        {
            VList parms = persister.getList();
            parms.append(3);
            parms.append(className);
            parms.append(id);
            parms.append(length);
            parms.append(data);
            int bufferLength = parms.length;
            lock (buffer)
            {
                writeHeader(((byte)'F'),
                            bufferLength,
                            7,
                            0);
                Array.Copy(parms.data,
                           0,
                           buffer,
                           14,
                           bufferLength);
                // The list is recycled only after its bytes have been copied into the shared
                // buffer, so reusing it cannot change the request.
                persister.recycleList(parms);
                return asString(persister,
                                persister.adoNETConnection.xepCallReturn(buffer,
                                                                         bufferLength));
            }
        }

        /// <summary>
        /// Sends only the UTF-8 reference ^global(id) with function 'O', repeating its byte length
        /// in the first two header fields, and returns the reply bytes undecoded for the caller to
        /// parse.
        /// </summary>
        internal static byte[] remoteGetObject(CacheADOConnection adoNETConnection,
                                               String global,
                                               String id)
        {
            byte[] globalBytes = ToByteArray("^" + global + "(" + id + ")");
            lock (buffer)
            {
                Array.Copy(globalBytes,
                           0,
                           buffer,
                           14,
                           globalBytes.Length);
                writeHeader(((byte)'O'),
                            globalBytes.Length,
                            globalBytes.Length,
                            0);
                return adoNETConnection.xepCallReturn(buffer,
                                                      globalBytes.Length);
            }
        }

        /// <summary>
        /// Function 'E' with the same layout as remoteGetObject; the answer comes from
        /// xepCallError, and only a result of exactly 1 counts as existing.
        /// </summary>
        internal static bool remoteExists(CacheADOConnection adoNETConnection,
                                          String global,
                                          String id)
        {
            byte[] globalBytes = ToByteArray("^" + global + "(" + id + ")");
            lock (buffer)
            {
                Array.Copy(globalBytes,
                           0,
                           buffer,
                           14,
                           globalBytes.Length);
                writeHeader(((byte)'E'),
                            globalBytes.Length,
                            globalBytes.Length,
                            0);
                return adoNETConnection.xepCallError(buffer,
                                                     globalBytes.Length) == 1;
            }
        }

        /// <summary>
        /// Calls for routine %apiXEP are handed to remoteMethod, which encodes the function name as
        /// a numeric code instead of sending names. Otherwise the payload is the function name, the
        /// routine name, the argument count and the arguments, sent as 'M' with 1 in the second
        /// header field, and the reply is decoded with asObject.
        /// </summary>
        internal static Object remoteFunction(CacheADOConnection adoNETConnection,
                                              EventPersister persister,
                                              String functionName,
                                              String routineName,
                                              params Object[] parameters)
        {
            // The comparison is case-sensitive, and a null routine name throws
            // NullReferenceException here.
            if (routineName.Equals("%apiXEP"))
            {
                return remoteMethod(adoNETConnection,
                                    persister,
                                    functionName,
                                    parameters);
            }
            else
            {
                lock (buffer)
                {
                    int bufferLength = writeParameters(persister,
                                                       functionName,
                                                       routineName,
                                                       parameters);
                    writeHeader(((byte)'M'),
                                bufferLength,
                                1,
                                0);
                    return asObject(persister,
                                    adoNETConnection.xepCallReturn(buffer,
                                                                   bufferLength));
                }
            }
        }

        /// <summary>
        /// Same payload as remoteFunction but with 0 in the second header field, and the reply is
        /// read and discarded. In this file that field selects the 'M' call kind: 0 procedure, 1
        /// function, 2 void class method, 3 class method, 4 function and 5 class method returning
        /// raw reply bytes.
        /// </summary>
        internal static void remoteProcedure(CacheADOConnection adoNETConnection,
                                            EventPersister persister,
                                            String procedureName,
                                            String routineName,
                                            params Object[] parameters)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister,
                                                   procedureName,
                                                   routineName,
                                                   parameters);
                writeHeader(((byte)'M'),
                            bufferLength,
                            0,
                            0);
                adoNETConnection.xepCallReturn(buffer,
                                               bufferLength);
            }
        }

        /// <summary>
        /// Sends only the marshalled arguments, with no names, using function 'F'; the method name
        /// becomes a code from 1 to 17 in the second header field. InsertObjectNoId decodes its
        /// reply with asObject and returns early, while every other name decodes it with asString.
        /// </summary>
        internal static Object remoteMethod(CacheADOConnection adoNETConnection,
                                            EventPersister persister,
                                            String methodName,
                                            params Object[] parameters)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister,
                                                   parameters);
                if (methodName.Equals("Handshake"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                1,
                                0);
                }
                else if (methodName.Equals("GetMetaData"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                2,
                                0);
                }
                else if (methodName.Equals("CompareTimestamp"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                3,
                                0);
                }
                else if (methodName.Equals("LoadClass"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                4,
                                0);
                }
                else if (methodName.Equals("Compile"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                5,
                                0);
                }
                else if (methodName.Equals("DeleteClass"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                6,
                                0);
                }
                else if (methodName.Equals("DeleteObject"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                7,
                                0);
                }
                else if (methodName.Equals("UpdateObject"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                8,
                                0);
                }
                else if (methodName.Equals("DeleteExtent"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                9,
                                0);
                }
                else if (methodName.Equals("IsExtentEmpty"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                10,
                                0);
                }
                else if (methodName.Equals("CleanUpExtent"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                11,
                                0);
                }
                else if (methodName.Equals("StartIndexing"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                12,
                                0);
                }
                else if (methodName.Equals("StopIndexing"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                13,
                                0);
                }
                else if (methodName.Equals("WaitForIndexing"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                14,
                                0);
                }
                else if (methodName.Equals("InsertObjectNoId"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                15,
                                0);
                    return asObject(persister,
                                    adoNETConnection.xepCallReturn(buffer,
                                                                   bufferLength));
                }
                else if (methodName.Equals("InsertObject"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                16,
                                0);
                }
                else if (methodName.Equals("GetGlobalName"))
                {
                    writeHeader(((byte)'F'),
                                bufferLength,
                                17,
                                0);
                }
                else
                {
                    // An unknown name throws after the arguments have already been written to the
                    // buffer, but before anything is sent.
                    throw new XEPException("Unknown XEP function.");
                }
                return asString(persister,
                                adoNETConnection.xepCallReturn(buffer,
                                                               bufferLength));
            }
        }

        /// <summary>
        /// Stores val little-endian at the given offset of the shared buffer; 300 becomes 44, 1, 0, 0.
        /// </summary>
        private static void write4ByteInt(int offset, int val)
        {
            buffer[offset] = (byte)val;
            buffer[offset + 1] = (byte)(val >> 8);
            buffer[offset + 2] = (byte)(val >> 16);
            buffer[offset + 3] = (byte)(val >> 24);
        }

        /// <summary>
        /// Fills the separate header array with the same layout as the shared buffer's header, but
        /// the arguments come in another order: len goes to bytes 0–3, hasIds to 4–7 and count to
        /// 8–11.
        /// </summary>
        internal static void writeHeader(int len, byte function, int count, int hasIds)
        {
            header[0] = (byte)len;
            header[1] = (byte)(len >> 8);
            header[2] = (byte)(len >> 16);
            header[3] = (byte)(len >> 24);
            header[4] = (byte)hasIds;
            header[5] = (byte)(hasIds >> 8);
            header[6] = (byte)(hasIds >> 16);
            header[7] = (byte)(hasIds >> 24);
            header[8] = (byte)count;
            header[9] = (byte)(count >> 8);
            header[10] = (byte)(count >> 16);
            header[11] = (byte)(count >> 24);
            header[12] = 88;
            header[13] = function;
        }

        /// <summary>
        /// Sends a caller-built payload with function 'G'. The header array carries the length,
        /// count and hasIds, and the connection sends header and payload together, so the shared
        /// buffer is not touched. A nonzero result from reading the reply header throws
        /// XEPException. The buffer parameter hides the static field, so the write of 88 at index
        /// 12 changes the caller's array.
        /// </summary>
        internal static long[] remoteBulkStore(CacheADOConnection adoNETConnection,
                                               byte[] buffer,
                                               int count,
                                               int bufferLength,
                                               int hasIds)
        {
            writeHeader(bufferLength, ((byte)'G'), count, hasIds);
            adoNETConnection.xepWriteHeaderAndSend(header, buffer, bufferLength);
            int result = adoNETConnection.xepReadHeader(false);
            if (result != 0) {
                throw new XEPException("Error in bulk store");
            } else {
                buffer[12] = 88;
            }
            long[] ids = new long[count];
            return ids;
        }

        /// <summary>
        /// Shared-buffer header writer: p0 goes to bytes 0–3, p4 to 4–7, p8 to 8–11, the marker to
        /// 12 and the function code to 13. Callers in this file usually pass the payload length as
        /// p0 and hold the buffer lock while calling.
        /// </summary>
        internal static void writeHeader(byte function, int p0, int p4, int p8)
        {
            buffer[12] = 88;
            buffer[13] = function;
            write4ByteInt(0, p0);
            write4ByteInt(4, p4);
            write4ByteInt(8, p8);
        }

        /// <summary>
        /// Reads one string from the reply and swaps the two empty values: null becomes "" and ""
        /// becomes null, while any other string is returned as is. checkParameters applies the
        /// outgoing half of this rule by sending "" arguments as null.
        /// </summary>
        private static String asString(EventPersister persister,
                                       byte[] ba)
        {
            VList vList = persister.getList(ba);
            String str = vList.getString();
            persister.recycleList(vList);
            if (str == null) {
                return "";
            }
            else if (str.Equals("")) {
                return null;
            } else {
                return str;
            }
        }

        /// <summary>
        /// Same swap as asString, applied to a decoded object: null becomes "", the string ""
        /// becomes null, and any other value, including non-string objects, passes through.
        /// </summary>
        private static Object asObject(EventPersister persister,
                                       byte[] ba)
        {
            VList vList = persister.getList(ba);
            Object obj = vList.getObject();
            persister.recycleList(vList);
            if (obj == null) {
                return "";
            }
            else if (obj.Equals("")) {
                return null;
            } else {
                return obj;
            }
        }

        /// <summary>
        /// Takes the first long of the reply and hands the list back to the persister with
        /// recycleList.
        /// </summary>
        private static long asLong(EventPersister persister, byte[] ba)
        {
            VList vList = persister.getList(ba);
            long val = vList.getLong();
            persister.recycleList(vList);
            return val;
        }

        /// <summary>
        /// Returns the decoded list without recycling it, so the caller keeps ownership of it.
        /// </summary>
        private static VList asVList(EventPersister persister,
                                     byte[] ba)
        {
            return persister.getList(ba);
        }

        /// <summary>
        /// Puts the function and routine names in front of the marshalled arguments. The payload is
        /// written to the shared buffer, so callers must hold its lock, and the returned value is
        /// the payload length.
        /// </summary>
        internal static int writeParameters(EventPersister persister,
                                            String functionName,
                                            String routineName,
                                            params Object[] parameters)
        {
            VList parms = persister.getList();
            parms.append(functionName);
            parms.append(routineName);
            return marshalParameters(parms, parameters, persister);
        }

        /// <summary>
        /// Marshals the arguments alone, for remoteMethod, which carries the call's identity in the
        /// header instead.
        /// </summary>
        internal static int writeParameters(EventPersister persister,
                                            params Object[] parameters)
        {
            return marshalParameters(persister.getList(), parameters, persister);
        }

        /// <summary>
        /// Appends the argument count and then each argument, copies the finished list into the
        /// shared buffer at offset 14 and recycles it. For name "f", routine "r" and arguments (1,
        /// "", null) the list is "f", "r", 2, 1, null: the trailing null is dropped and the empty
        /// string becomes null.
        /// </summary>
        private static int marshalParameters(VList vList,
                                             Object[] parameterArray,
                                             EventPersister persister)
        {
            System.Collections.ArrayList parameters = checkParameters(parameterArray);
            vList.append(parameters.Count);
            for (int i = 0; i < parameters.Count; i++)
            {
                vList.append(parameters[i]);
            }
            // The length is read before recycleList hands the list back to the persister.
            int bufferLength = vList.length;
            vList.copyData(buffer, 14);
            persister.recycleList(vList);
            return bufferLength;
        }

        /// <summary>
        /// Only trailing null arguments are allowed, and they are dropped, so the count sent
        /// excludes them: (1, null, null) gives [1], while (1, null, 2) throws XEPException. Empty
        /// strings become null entries, and a null array gives an empty list.
        /// </summary>
        private static System.Collections.ArrayList checkParameters(Object[] parameters)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            if(parameters == null) return list;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i] == null)
                {
                    for (int j = i + 1; j < parameters.Length; j++)
                    {
                        if (parameters[j] != null)
                        {
                            throw new XEPException("Cannot pass a non-null argument to the right of a null argument.");
                        }
                    }
                }
                else if (parameters[i].GetType() == typeof(string) && ((string)parameters[i]).Equals(""))
                {
                    list.Add(null);
                }
                else
                {
                    list.Add(parameters[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// Variant with a single leading name; it shares the same marshalling and the same
        /// requirement to hold the buffer lock.
        /// </summary>
        internal static int writeParameters(EventPersister persister,
                                            String className,
                                            Object[] parameters)
        {
            VList parms = persister.getList();
            parms.append(className);
            return marshalParameters(parms, parameters, persister);
        }

        /// <summary>
        /// Class-method call: the class and method names take the places of the function and
        /// routine names, with 3 in the second header field and the reply decoded by asObject.
        /// </summary>
        internal static Object remoteClassMethod(CacheADOConnection adoNETConnection,
                                                 EventPersister persister,
                                                 String className,
                                                 String methodName,
                                                 Object[] args)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister,
                                                   className,
                                                   methodName,
                                                   args);
                writeHeader(((byte)'M'), bufferLength, 3, 0);
                return asObject(persister,
                                adoNETConnection.xepCallReturn(buffer,
                                                               bufferLength));
            }
        }

        /// <summary>
        /// Works like remoteClassMethod but with 2 in the second header field; the reply is read
        /// and ignored.
        /// </summary>
        internal static void remoteVoidClassMethod(CacheADOConnection adoNETConnection,
                                                   EventPersister persister,
                                                   String className,
                                                   String methodName,
                                                   Object[] args)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister,
                                                   className,
                                                   methodName,
                                                   args);
                writeHeader(((byte)'M'), bufferLength, 2, 0);
                adoNETConnection.xepCallReturn(buffer,
                                               bufferLength);
            }
        }

        /// <summary>
        /// UTF-8 encoding used for every global reference, so the header lengths are byte counts,
        /// not character counts.
        /// </summary>
        internal static byte[] ToByteArray(String str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Function call with code 4 whose reply bytes are returned undecoded.
        /// </summary>
        internal static byte[] remoteBytesFunction(CacheADOConnection adoNETConnection,
                                                   EventPersister persister,
                                                   String functionName,
                                                   String routineName,
                                                   Object[] args)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister, functionName, routineName, args);
                writeHeader(((byte)'M'), bufferLength, 4, 0);
                return adoNETConnection.xepCallReturn(buffer, bufferLength);
            }
        }

        /// <summary>
        /// Class-method call with code 5 whose reply bytes are returned undecoded.
        /// </summary>
        internal static byte[] remoteBytesClassMethod(CacheADOConnection adoNETConnection,
                                                      EventPersister persister,
                                                      String className,
                                                      String methodName,
                                                      Object[] args)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister, className, methodName, args);
                writeHeader(((byte)'M'), bufferLength, 5, 0);
                return adoNETConnection.xepCallReturn(buffer, bufferLength);
            }
        }

        /// <summary>
        /// Same request as remoteBytesFunction; the only difference is that the reply is wrapped in
        /// a VList that is not recycled here.
        /// </summary>
        internal static VList remoteListFunction(CacheADOConnection adoNETConnection,
                                                                     EventPersister persister,
                                                                     String functionName,
                                                                     String routineName,
                                                                     Object[] args)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister, functionName, routineName, args);
                writeHeader(((byte)'M'), bufferLength, 4, 0);
                return asVList(persister, adoNETConnection.xepCallReturn(buffer, bufferLength));
            }
        }

        /// <summary>
        /// Same request as remoteBytesClassMethod, with the reply returned as a VList that is not
        /// recycled here.
        /// </summary>
        internal static VList remoteListClassMethod(CacheADOConnection adoNETConnection,
                                                                          EventPersister persister,
                                                                          String className,
                                                                          String methodName,
                                                                          Object[] args)
        {
            lock (buffer)
            {
                int bufferLength = writeParameters(persister, className, methodName, args);
                writeHeader(((byte)'M'), bufferLength, 5, 0);
                return asVList(persister, adoNETConnection.xepCallReturn(buffer, bufferLength));
            }
        }

        /// <summary>
        /// Stores many records under one global with function 'B'. The payload is the UTF-8 text
        /// ^global followed, for each record, by its length as a 4-byte integer and then its bytes.
        /// The header carries ptr - 14, the reference length and the record count. For a 2-byte
        /// reference and records of 10 and 20 bytes, ptr ends at 14 + 2 + 14 + 24 = 54, and 40 is
        /// sent as the length.
        /// </summary>
        internal static long[] bulkRemoteStore(
                                          CacheADOConnection adoNETConnection,
                                          EventPersister persister,
                                          String global,
                                          System.Collections.Generic.List<byte[]> bas)
        {
            lock (buffer)
            {
                int count = bas.Count;
                byte func = (byte)'B';
                byte[] globalBytes = ToByteArray("^" + global);
                Array.Copy(globalBytes, 0, buffer, 14, globalBytes.Length);
                int ptr = globalBytes.Length + 14;
                for (int i = 0; i < count; i++) {
                    byte[] ba = bas[i];
                    VList.write4ByteInt(buffer, ptr, ba.Length);
                    Array.Copy(ba, 0, buffer, ptr + 4, ba.Length);
                    ptr = ptr + ba.Length + 4;
                }

                writeHeader(func, ptr - 14, globalBytes.Length, count);

                byte[] reply = adoNETConnection.xepCallReturn(buffer, ptr - 14);
                // The reply holds two longs, the first id and the end of the range; their
                // difference must equal the record count or XEPException is thrown.
                VList returnValue = persister.getList(reply);
                long firstId = returnValue.getLong();
                long lastId = returnValue.getLong();
                if ((lastId - firstId) != count) {
                    throw new XEPException("Error storing data.");
                }

                // The ids are rebuilt from that range instead of being sent one by one: slot i
                // gets firstId + i, the last id being the end of the range (exclusive).
                long[] ids = new long[count];
                ids[0] = firstId;
                if (count == 1) {
                  return ids;
                }
                for (int i = 1; i < count; i++) {
                    ids[i] = (firstId + i);
                }
                return ids;
            }
        }

        /// <summary>
        /// Runs an %apiXEP function through persister.CallFunction and treats any non-empty string
        /// result as an error message, which it throws as XEPException. A null or empty result
        /// means success.
        /// </summary>
        internal static void callApiXEP(EventPersister persister, String tag,
                                        params Object[] args) {
            String error = (String) persister.CallFunction(tag, "%apiXEP", args);
            if ((error != null) && (!error.Equals(""))) {
                throw new XEPException(error);
            }
        }

        /// <summary>
        /// Writes number little-endian into the shared buffer at offset and returns the offset just
        /// after it, so calls can be chained. It takes no lock itself, so callers must already hold
        /// the buffer lock.
        /// </summary>
        internal static int set4ByteInt(int number, int offset) {
        buffer[offset] = (byte) number;
        buffer[offset + 1] = (byte) (number >> 8);
        buffer[offset + 2] = (byte) (number >> 16);
        buffer[offset + 3] = (byte) (number >> 24);
        return offset + 4;
    }

    /// <summary>
    /// Uploads class text by splitting it into at most five 30,000-character pieces and always
    /// sending five arguments, with unused ones padded by empty strings, which checkParameters
    /// sends as null entries. A 65,000-character text is sent as characters 0–29,999, 30,000–59,999
    /// and 60,000–64,999, followed by two empty strings. Text of 150,000 UTF-16 characters or more
    /// throws before anything is sent.
    /// </summary>
    internal static void loadClass(EventPersister persister, String classText) {
        if (classText.Length < 30000) {
            callApiXEP(persister, "LoadClass",
                       classText, "", "", "", "");
        } else if (classText.Length < 60000) {
            callApiXEP(persister, "LoadClass",
                       classText.Substring(0, 30000),
                       classText.Substring(30000), "", "", "");
        } else if (classText.Length < 90000) {
            callApiXEP(persister, "LoadClass",
                       classText.Substring(0, 30000),
                       classText.Substring(30000, 30000),
                       classText.Substring(60000), "", "");
        } else if (classText.Length < 120000) {
            callApiXEP(persister, "LoadClass",
                       classText.Substring(0, 30000),
                       classText.Substring(30000, 30000),
                       classText.Substring(60000, 30000),
                       classText.Substring(90000), "");
        } else if (classText.Length < 150000) {
            callApiXEP(persister, "LoadClass",
                       classText.Substring(0, 30000),
                       classText.Substring(30000, 30000),
                       classText.Substring(60000, 30000),
                       classText.Substring(90000, 30000),
                       classText.Substring(120000));
        } else {
            throw new XEPException("Class text too long.");
        }
    }

    /// <summary>
    /// Asks the persister's interface resolver for the implementation type, passing null as its
    /// middle argument; when there is no resolver it returns null.
    /// </summary>
    internal static System.Type getImplementationClass(EventPersister persister, System.Type declaringClass, System.Type clazz) {
        InterfaceResolver resolver = persister.GetInterfaceResolver();
        if (resolver == null) {
            return null;
        }
        return resolver.GetImplementationType(declaringClass, null, clazz);
    }
}
}
