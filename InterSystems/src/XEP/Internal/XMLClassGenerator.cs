/*
 * Builds a class definition as XML export text by writing directly to one StringWriter. Callers
 * must start with createEmptyClass, which creates the writer and opens the Export and Class
 * elements. They then add members in the order they should appear, and finish with saveClass or
 * saveAsString, which close Class and Export. The classDef, method and def arguments are never
 * read: each member is written at the writer's current position, so an instance builds one class
 * at a time and element order depends only on call order. Tag syntax is handled by a small set of
 * private helpers that share the closedElement flag.
 */
using System;
using System.Text;
using System.IO;
using InterSystems.Data.CacheClient;
using InterSystems.XEP;

namespace InterSystems.XEP.Internal
{
    /// <summary>
    /// This class takes parameters from the caller and generates class definitions in XML export format.
    /// </summary>
    class XMLClassGenerator
    {
        #region Private members
        /// <summary>
        /// Created anew by createEmptyClass, so no other API method can be called before it.
        /// </summary>
        StringWriter writer;
        /// <summary>
        /// False while a start tag has been written without its closing '&gt;', so attributes can
        /// still be appended to it.
        /// </summary>
        bool closedElement = true;
        #endregion

        #region API methods
        /// <summary>
        /// Closes the Method element opened by createMethod; defineBody also closes it, so a method
        /// is finished by only one of the two.
        /// </summary>
        internal void saveMethod(Object method)
        {
            endElement("Method");
        }

        /// <summary>
        /// Resets the flag so a fresh writer does not inherit an open tag, then leaves Class open
        /// for the member calls that follow.
        /// </summary>
        internal Object createEmptyClass(String name)
        {
            writer = new StringWriter();
            closedElement = true;
            startDocument();
            startElement("Export");
            addAttribute("generator", "Cache");
            addAttribute("version", "23");
            startElement("Class");
            addAttribute("name", name);
            // The returned writer is only a handle; the other methods write to the field, not to
            // this value.
            return writer;
        }

        internal void addSuper(Object classDef, String name)
        {
            startElement("Super");
            writeElement(name);
            endElement("Super");
        }

        /// <summary>
        /// Writes the single character '1' for true and '0' for false as the element text.
        /// </summary>
        internal void useProcedureBlock(Object classDef, bool yesno)
        {
            startElement("ProcedureBlock");
            if (yesno)
                writeElement('1');
            else
                writeElement('0');
            endElement("ProcedureBlock");
        }

        internal void defineReturnType(Object method, String type)
        {
            startElement("ReturnType");
            writeElement(type);
            endElement("ReturnType");
        }

        internal void defineIsFinal(Object def, bool isFinal)
        {
            startElement("Final");
            if (isFinal)
                writeElement('1');
            else
                writeElement('0');
            endElement("Final");
        }

        internal void defineIsStatic(Object method, bool isStatic)
        {
            startElement("ClassMethod");
            if (isStatic)
                writeElement('1');
            else
                writeElement('0');
            endElement("ClassMethod");
        }

        /// <summary>
        /// Ends Method as well as Implementation, so the body must be the last part written for a
        /// method.
        /// </summary>
        internal void defineBody(Object method, String body)
        {
            startElement("Implementation");
            startCDATA();
            writeElement(body);
            endCDATA();
            endElement("Implementation");
            endElement("Method");
        }

        /// <summary>
        /// Joins the arguments into one FormalSpec string. For example, types
        /// {"%Integer","%String"}, names {"a","b"}, byRef {true,false} and defaults {"5",null} give
        /// "&amp;a:%Integer=5,b:%String". names and byRef must be at least as long as types, and so
        /// must defaultValues when it is not null.
        /// </summary>
        internal void defineArguments(Object method, String[] types, String[] names, bool[] byRef, String[] defaultValues)
        {
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < types.Length; i++)
            {
                if (byRef[i])
                    buf.Append("&");
                buf.Append(names[i]);
                buf.Append(":");
                buf.Append(types[i]);
                if (defaultValues != null && defaultValues[i] != null)
                {
                    buf.Append("=" + defaultValues[i]);
                }
                // Adds a comma after every argument but the last, so a single argument has no
                // separator.
                if (i != types.Length - 1)
                    buf.Append(",");
            }
            startElement("FormalSpec");
            startCDATA();
            writeElement(buf.ToString());
            endCDATA();
            endElement("FormalSpec");
        }

        /// <summary>
        /// Leaves Method open with its name attribute, so the return type, flags, arguments and
        /// body calls write inside it.
        /// </summary>
        internal Object createMethod(Object classDef, String name)
        {
            startElement("Method");
            addAttribute("name", name);
            return classDef;
        }

        internal Object createParameter(Object classDef, String name, String val)
        {
            startElement("Parameter");
            addAttribute("name", name);
            startElement("Type");
            writeElement("STRING");
            endElement("Type");
            startElement("Default");
            startCDATA();
            writeElement(val);
            endCDATA();
            endElement("Default");
            endElement("Parameter");
            return classDef;
        }

        /// <summary>
        /// Same layout as the string overload, with the number converted to text and typed INTEGER.
        /// </summary>
        internal Object createParameter(Object classDef, String name, int val)
        {
            String valString = Convert.ToString(val);
            startElement("Parameter");
            addAttribute("name", name);
            startElement("Type");
            writeElement("INTEGER");
            endElement("Type");
            startElement("Default");
            startCDATA();
            writeElement(valString);
            endCDATA();
            endElement("Default");
            endElement("Parameter");
            return classDef;
        }

        /// <summary>
        /// Writes the literal "true" or "false" inside CDATA in the Default element.
        /// </summary>
        internal Object createParameter(Object classDef, String name, bool val)
        {
            String valString = "true";
            if (!val)
                valString = "false";
            startElement("Parameter");
            addAttribute("name", name);
            startElement("Type");
            writeElement("BOOLEAN");
            endElement("Type");
            startElement("Default");
            startCDATA();
            writeElement(valString);
            endCDATA();
            endElement("Default");
            endElement("Parameter");
            return classDef;
        }

        /// <summary>
        /// Chooses an overload only when the declared type and the runtime type of val agree. For
        /// example, "INTEGER" with a boxed int is accepted, but "INTEGER" with a long throws.
        /// </summary>
        internal Object createClassParameter(Object classDef, String name, Object val,
                String type)
        {
            if (type.Equals("BOOLEAN") && (val is Boolean))
                return createParameter(classDef, name, ((Boolean)val).Equals(true));
            else if (type.Equals("INTEGER") && (val is int))
                return createParameter(classDef, name, ((int)val));
            else if (type.Equals("STRING") && (val is String))
                return createParameter(classDef, name, ((String)val));
            else
            {
                throw new Exception("Unsupported parameter type");
            }
        }

        /// <summary>
        /// Only 3 and 4 write a digit; any other value leaves an empty System element.
        /// </summary>
        internal void defineSystem(Object def, int val)
        {
            startElement("System");
            if (val == 4)
                writeElement('4');
            else if (val == 3)
                writeElement('3');
            endElement("System");
        }

        /// <summary>
        /// Closes Class and Export and returns a reader over all the text written since
        /// createEmptyClass.
        /// </summary>
        internal Object saveClass(Object classDef)
        {
            endElement("Class");
            endElement("Export");
            writer.Flush();
            return new StringReader(writer.ToString());
        }

        /// <summary>
        /// Does the same closing as saveClass but returns the text itself, so only one of the two
        /// should finish a class.
        /// </summary>
        internal String saveAsString(Object classDef)
        {
            endElement("Class");
            endElement("Export");
            writer.Flush();
            return writer.ToString();
        }

        /// <summary>
        /// Fills byRef with false and leaves every default null, so the full overload writes each
        /// argument as name:type with no '&amp;' or '='.
        /// </summary>
        internal void defineArguments(Object method, String[] types, String[] names)
        {
            bool[] byRef = new bool[types.Length];
            for (int i = 0; i < byRef.Length; i++)
                byRef[i] = false;
            String[] defaultVals = new String[types.Length];
            defineArguments(method, types, names, byRef, defaultVals);

        }

        /// <summary>
        /// The type string may carry a collection prefix. For example, "list %String" writes
        /// Collection "list" and Type "%String", and then the MAXLEN parameter because the
        /// remaining type is "%String".
        /// </summary>
        internal Object createProperty(Object classDef, String name, String type)
        {
            startElement("Property");
            addAttribute("name", name);
            if (type.StartsWith("list "))
            {
                type = type.Substring(5);
                startElement("Collection");
                writeElement("list");
                endElement("Collection");
            }
            // The "array " prefix also writes a STORAGEDEFAULT parameter whose value is "list".
            if (type.StartsWith("array "))
            {
                type = type.Substring(6);
                startElement("Collection");
                writeElement("array");
                endElement("Collection");
                startElement("Parameter");
                addAttribute("name", "STORAGEDEFAULT");
                addAttribute("value", "list");
                endElement("Parameter");
            }
            startElement("Type");
            writeElement(type);
            endElement("Type");
            // The MAXLEN check runs after any prefix is removed, so string collections also get
            // it.
            if (type.Equals("%String"))
            {
                startElement("Parameter");
                addAttribute("name", "MAXLEN");
                addAttribute("value", "10000");
                endElement("Parameter");
            }
            endElement("Property");
            return classDef;
        }

        internal void addDdlAllowed(Object classDef)
        {
            startElement("DdlAllowed");
            writeElement("1");
            endElement("DdlAllowed");
        }

        internal Object createIndex(Object classDef, String name, String properties, String type)
        {
            startElement("Index");
            addAttribute("name", name);
            startElement("Properties");
            writeElement(properties);
            endElement("Properties");
            startElement("Type");
            writeElement(type);
            endElement("Type");
            endElement("Index");
            return classDef;
        }

        /// <summary>
        /// Writes an Index with IdKey set to 1; createIndex writes the same element without the
        /// IdKey flag.
        /// </summary>
        internal Object createIdKey(Object classDef, String name, String properties)
        {
            startElement("Index");
            addAttribute("name", name);
            startElement("IdKey");
            writeElement("1");
            endElement("IdKey");
            startElement("Properties");
            writeElement(properties);
            endElement("Properties");
            endElement("Index");
            return classDef;
        }

        internal Object createIndex(Object classDef, String name, String properties)
        {
            startElement("Index");
            addAttribute("name", name);
            startElement("Properties");
            writeElement(properties);
            endElement("Properties");
            endElement("Index");
            return classDef;
        }

        /// <summary>
        /// Each property becomes a Value numbered from 1 with the property name nested inside. For
        /// example, {"a","b"} gives Value name="1" containing a, and Value name="2" containing b.
        /// The Data element is named by defaultDataLocation, not by name.
        /// </summary>
        internal Object createStorage(Object classDef, String name, String[] properties, 
                String dataLocation, String idLocation, String indexLocation,
                String streamLocation, String defaultDataLocation)
        {
            startElement("Storage");
            addAttribute("name", "Default");
            startElement("Type");
            writeElement("%Library.CacheStorage");
            endElement("Type");
            startElement("DataLocation");
            writeElement(dataLocation);
            endElement("DataLocation");
            startElement("DefaultData");
            writeElement(name + "DefaultData");
            endElement("DefaultData");
            startElement("IdLocation");
            writeElement(idLocation);
            endElement("IdLocation");
            startElement("IndexLocation");
            writeElement(indexLocation);
            endElement("IndexLocation");
            startElement("StreamLocation");
            writeElement(streamLocation);
            endElement("StreamLocation");
            startElement("Data");
            addAttribute("name", defaultDataLocation);
            for (int j = 0; j < properties.Length; j++)
            {
                startElement("Value");
                addAttribute("name", Convert.ToString(j+1));
                startElement("Value");
                writeElement(properties[j]);
                endElement("Value");
                endElement("Value");
            }
            endElement("Data");
            endElement("Storage");
            return classDef;
        }

        /// <summary>
        /// Only the storage type is written; name, properties and defaultDataLocation are not used.
        /// </summary>
        internal Object createStorage(Object classDef, String name, String[] properties, String defaultDataLocation)
        {
            startElement("Storage");
            addAttribute("name", "Default");
            startElement("Type");
            writeElement("%Library.CacheStorage");
            endElement("Type");
            endElement("Storage");
            return classDef;
        }

        internal Object setSqlTableName(Object classDef, String name)
        {
            startElement("SqlTableName");
            writeElement(name);
            endElement("SqlTableName");
            return classDef;
        }

        internal void makeAbstract(Object classDef)
        {
            startElement("Abstract");
            writeElement("1");
            endElement("Abstract");
        }

        internal Object setClassType(Object classDef, String type)
        {
            startElement("ClassType");
            writeElement(type);
            endElement("ClassType");
            return classDef;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Writes the value as given inside double quotes, so it must be called right after
        /// startElement while the tag is still open.
        /// </summary>
        void addAttribute(String name, String val)
        {
            writer.Write(" " + name + "=\"" + val + "\"");
        }

        /// <summary>
        /// Closes any pending start tag before opening the next one. Each element begins on a new
        /// line after a CRLF.
        /// </summary>
        void startElement(String name)
        {
            if (!closedElement)
            {
                writer.Write(">");
                closedElement = true;
            }
            writer.Write("\r\n<" + name);
            closedElement = false;
        }

        /// <summary>
        /// If the start tag is still open, it writes "&gt;&lt;/name&gt;", so an element with no
        /// content still gets a separate end tag.
        /// </summary>
        void endElement(String name)
        {
            if (closedElement)
            {
                writer.Write("</" + name + ">");
            }
            else
            {
                writer.Write("></" + name + ">");
                closedElement = true;
            }
        }

        /// <summary>
        /// Closes a pending start tag before writing the text. The text is written without
        /// escaping, which is why bodies and defaults are wrapped in CDATA.
        /// </summary>
        void writeElement(String data)
        {
            if (!closedElement)
            {
                writer.Write(">");
                closedElement = true;
            }
            writer.Write(data);
        }

        void writeElement(char data)
        {
            if (!closedElement)
            {
                writer.Write(">");
                closedElement = true;
            }
            writer.Write(data);
        }

        /// <summary>
        /// Closes a pending start tag first so the CDATA opener lands in element content, not
        /// inside the tag.
        /// </summary>
        void startCDATA()
        {
            if (!closedElement)
            {
                writer.Write(">");
                closedElement = true;
            }
            writer.Write("<![CDATA[");
        }

        void endCDATA()
        {
            writer.Write("]]>");
        }

        /// <summary>
        /// Writes the XML declaration with no trailing newline; the newline comes from the first
        /// startElement.
        /// </summary>
        void startDocument()
        {
            writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        }
        #endregion
    }
}
