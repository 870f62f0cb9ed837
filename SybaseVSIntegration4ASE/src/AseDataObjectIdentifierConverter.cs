/*
 * Turns dotted identifier text into a fixed-length array of parts and back, sized by
 * AseDataObjectIdentifierResolver.GetIdentifierLength, so type names it does not know throw
 * NotSupportedException. SplitIntoParts cuts the text at dots outside [brackets] or "double
 * quotes" and right-aligns the pieces, and UnformatPart then strips a piece's quotes. FormatPart
 * goes the other way, bracketing a part only when MustQuote finds it is not a plain name or
 * matches a reserved word. The reserved words come from the connection that SetSite stores, so
 * SetSite must run before any quoted formatting.
 */
using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;

namespace Sybase.VSIntegration4.ASE
{
  internal class AseDataObjectIdentifierConverter : DataObjectIdentifierConverter, IObjectWithSite
    {
        /// <summary>
        /// Comma-split ReservedWords from the connection's source information, loaded on first use
        /// by MustQuote and kept for the converter's life.
        /// </summary>
        private string[] _reservedWords;
        private DataConnection _connection;

        public AseDataObjectIdentifierConverter()
        {
        }

        #region Method Overrides
        protected override string[] SplitIntoParts(string typeName, string identifier)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }
            string[] parts = null;
            int identifierLength = AseDataObjectIdentifierResolver.GetIdentifierLength(typeName);
            if (identifierLength == -1)
            {
                throw new NotSupportedException();
            }
            parts = new string[identifierLength];

            if (identifier != null)
            {
                int partIndex = 0;
                int partStart = 0;
                int i = 0;
                // Holds the character that would close the current quoted run, or '\0' when
                // outside quotes; dots only split while it is '\0'.
                char closingQuote = '\0';
                while (i < identifier.Length)
                {
                    if (identifier[i] == '[' && closingQuote == '\0')
                    {
                        closingQuote = ']';
                    }
                    else if (identifier[i] == ']' && closingQuote == ']')
                    {
                        // A doubled ]] inside brackets is an escaped bracket, so the second one is
                        // skipped and does not close the run.
                        if (i < identifier.Length - 1 && identifier[i + 1] == ']')
                        {
                            i++;
                        }
                        else
                        {
                            closingQuote = '\0';
                        }
                    }
                    else if (identifier[i] == '"' && closingQuote == '\0')
                    {
                        closingQuote = '"';
                    }
                    else if (identifier[i] == '"' && closingQuote == '"')
                    {
                        if (i < identifier.Length - 1 && identifier[i + 1] == '"')
                        {
                            i++;
                        }
                        else
                        {
                            closingQuote = '\0';
                        }
                    }
                    else if (identifier[i] == '.' && closingQuote == '\0')
                    {
                        // More dots than the type has parts is a format error; a cut piece keeps
                        // its quotes for UnformatPart to remove.
                        if (partIndex == parts.Length)
                        {
                            throw new FormatException();
                        }
                        parts[partIndex] = identifier.Substring(partStart, i - partStart);
                        partIndex++;
                        partStart = i + 1;
                    }
                    i++;
                }
                if (identifier.Length > 0)
                {
                    if (partIndex == parts.Length)
                    {
                        throw new FormatException();
                    }
                    parts[partIndex] = identifier.Substring(partStart);
                }
            }
            // Counts unused slots at the end and shifts the pieces right so the last piece is the
            // object name. Example: type Table (3 parts) and dbo.[my.tab] give {"dbo", "[my.tab]",
            // null}, one empty slot, then {null, "dbo", "[my.tab]"}. A null or empty identifier
            // leaves every slot null.
            int emptyParts = 0;
            for (int j = parts.Length - 1; j >= 0; j--)
            {
                if (parts[j] != null)
                {
                    break;
                }
                emptyParts++;
            }
            string[] unshiftedParts = parts;
            parts = new string[unshiftedParts.Length];
            Array.Copy(unshiftedParts, 0, parts, emptyParts, parts.Length - emptyParts);
            return parts;
        }

        #endregion

        /// <summary>
        /// Trims the part and removes one pair of enclosing brackets or double quotes, undoing
        /// doubled closers, so "[a]]b]" becomes a]b. An opening quote without its matching closer
        /// throws FormatException; null stays null.
        /// </summary>
        protected override object UnformatPart(string typeName, string identifierPart)
        {
            if (identifierPart == null)
            {
                return null;
            }
            string part = identifierPart.Trim();
            if (part.StartsWith("["))
            {
                if (!part.EndsWith("]"))
                {
                    throw new FormatException();
                }
                return part.Substring(1, part.Length - 2).Replace("]]", "]");
            }
            if (part.StartsWith("\""))
            {
                if (!part.EndsWith("\""))
                {
                    throw new FormatException();
                }
                return part.Substring(1, part.Length - 2).Replace("\"\"", "\"");
            }
            return part;
        }

        protected override string FormatPart(string typeName, object identifierPart, bool withQuotes)
        {
            if (identifierPart == null)
            {
                return string.Empty;
            }

            // Example: if order is in the reserved list it becomes [order], and a]b becomes
            // [a]]b]; a null part formats as an empty string.
            if (withQuotes && MustQuote(identifierPart.ToString()))
            {
                return "[" + identifierPart.ToString().Replace("]", "]]") + "]";
            }
            return identifierPart.ToString();
        }

	   	private bool MustQuote(string s)
	   	{
		   if(s.Length == 0)
		   {
			   return false;
		   }

		   // the first character cannot be a number
		   if(!Char.IsLetter(s[0]) && s[0] != '_' && s[0] != '@' && s[0] != '#')
		   {
			   return true;
		   }
		   
		   // After the first character, letters, digits, @, $, # and _ are allowed; anything else,
		   // such as a space or a dot, forces quoting.
		   for(int i = 1; i < s.Length; i++)
		   {
			  if(!Char.IsLetterOrDigit(s[i]) && s[i] != '@' && s[i] != '$' && s[i] != '#' && s[i] != '_')
			  {
				  return true;
			  }
		   }

		   if(_reservedWords == null)
		   {
			   _reservedWords = _connection.SourceInformation["ReservedWords"].ToString().Split(',');
		   }

		   foreach(string word in _reservedWords)
		   {
			   if(s.Equals(word, StringComparison.InvariantCultureIgnoreCase))
			   {
				   return true;
			   }
		   }

		   return false;
	   }

        #region IObjectWithSite Members

        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            ppvSite = IntPtr.Zero;
            throw new NotImplementedException();
        }

        void IObjectWithSite.SetSite(object pUnkSite)
        {
            // Stores the site as the DataConnection that MustQuote reads; a site of another type
            // throws InvalidCastException.
            _connection = (DataConnection)pUnkSite;
        }

        #endregion


    }
}
