using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;

namespace Sybase.VSIntegration4.ASE
{
  internal class AseDataObjectIdentifierConverter : DataObjectIdentifierConverter, IObjectWithSite
    {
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
            string[] array = null;
            int identifierLength = AseDataObjectIdentifierResolver.GetIdentifierLength(typeName);
            if (identifierLength == -1)
            {
                throw new NotSupportedException();
            }
            array = new string[identifierLength];

            if (identifier != null)
            {
                int num = 0;
                int num2 = 0;
                int i = 0;
                char c = '\0';
                while (i < identifier.Length)
                {
                    if (identifier[i] == '[' && c == '\0')
                    {
                        c = ']';
                    }
                    else if (identifier[i] == ']' && c == ']')
                    {
                        if (i < identifier.Length - 1 && identifier[i + 1] == ']')
                        {
                            i++;
                        }
                        else
                        {
                            c = '\0';
                        }
                    }
                    else if (identifier[i] == '"' && c == '\0')
                    {
                        c = '"';
                    }
                    else if (identifier[i] == '"' && c == '"')
                    {
                        if (i < identifier.Length - 1 && identifier[i + 1] == '"')
                        {
                            i++;
                        }
                        else
                        {
                            c = '\0';
                        }
                    }
                    else if (identifier[i] == '.' && c == '\0')
                    {
                        if (num == array.Length)
                        {
                            throw new FormatException();
                        }
                        array[num] = identifier.Substring(num2, i - num2);
                        num++;
                        num2 = i + 1;
                    }
                    i++;
                }
                if (identifier.Length > 0)
                {
                    if (num == array.Length)
                    {
                        throw new FormatException();
                    }
                    array[num] = identifier.Substring(num2);
                }
            }
            int num3 = 0;
            for (int j = array.Length - 1; j >= 0; j--)
            {
                if (array[j] != null)
                {
                    break;
                }
                num3++;
            }
            string[] array2 = array;
            array = new string[array2.Length];
            Array.Copy(array2, 0, array, num3, array.Length - num3);
            return array;
        }

        #endregion

        protected override object UnformatPart(string typeName, string identifierPart)
        {
            if (identifierPart == null)
            {
                return null;
            }
            string text = identifierPart.Trim();
            if (text.StartsWith("["))
            {
                if (!text.EndsWith("]"))
                {
                    throw new FormatException();
                }
                return text.Substring(1, text.Length - 2).Replace("]]", "]");
            }
            if (text.StartsWith("\""))
            {
                if (!text.EndsWith("\""))
                {
                    throw new FormatException();
                }
                return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            }
            return text;
        }

        protected override string FormatPart(string typeName, object identifierPart, bool withQuotes)
        {
            if (identifierPart == null)
            {
                return string.Empty;
            }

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
            _connection = (DataConnection)pUnkSite;
        }

        #endregion


    }
}
