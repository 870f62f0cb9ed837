/*
 * Converts between strings and FileInfo for command-line parsing. ConvertFrom wraps a path string
 * in a FileInfo, and ConvertTo turns a FileInfo back into its full path. CanConvertFrom and
 * CanConvertTo each admit only string, the single type the conversion methods handle.
 */
namespace Microsoft.Test.CommandLineParsing
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Converts to and from <see cref="FileInfo" /> objects.
    /// </summary>
    /// <remarks>
    /// <p>The converter uses the <see cref="FileInfo"/> constructor to create a <see cref="FileInfo" /> instance from
    /// a string.</p>
    /// </remarks>
    public class FileInfoConverter : TypeConverter
    {
        /// <summary>
        /// Creates a FileInfo Instance from the string value.
        /// </summary>
        /// <param name="context">The type descriptor context. This parameter is ignored.</param>
        /// <param name="culture">The culture to use when parsing the string. This parameter is ignored.</param>
        /// <param name="value">The value to convert to a <see cref="FileInfo" />.</param>
        /// <returns>
        /// A <see cref="FileInfo" /> instance contructed from the string passed in.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Input that isn't a string, null included, gives null rather than an exception, and
            // the FileInfo constructor accepts the path whether or not the file exists.
            return (value != null && value is string) ? new FileInfo((string)value) : null;
        }

        /// <summary>
        /// Can convert from a string to a <see cref="FileInfo"/>.
        /// </summary>
        /// <param name="context">The type descriptor context. This parameter is ignored.</param>
        /// <param name="sourceType">The type attempting to convert into our type.</param>
        /// <returns>
        /// True if <paramref name="sourceType"/> is a string.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        /// <summary>
        /// Converts the <see cref="FileInfo"/> to a string.
        /// </summary>
        /// <param name="context">The type descriptor context. This parameter is ignored.</param>
        /// <param name="culture">The culture to use when parsing the string. This parameter is ignored.</param>
        /// <param name="value">The value to convert to a <see cref="string" />.</param>
        /// <param name="destinationType">The destination type. Only a string is valid.</param>
        /// <returns>
        /// A <see cref="string"/> instance contructed from the value passed in.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:ValidateArgumentsOfPublicMethods", 
            MessageId = "1", 
            Justification = "Destination type is checked in the if statement, but this overload doesn't declare it as nullable.")]
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Both conditions must hold; a null destinationType simply fails the comparison, so no
            // separate argument check is needed.
            if (value is FileInfo && destinationType == typeof(string))
            {
                // FullName is absolute, so a round trip can change the text: with C:\work as the
                // current directory, "a.txt" comes back as "C:\work\a.txt".
                return ((FileInfo)value).FullName;
            }

            // Every other value or target type yields null, in place of the base class's
            // conversion or exception.
            return null;
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to.</param>
        /// <returns>
        /// True if <paramref name="destinationType"/> is a string.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Reports only string, which keeps it in step with what ConvertTo actually handles.
            return destinationType == typeof(string);
        }
    }
}
