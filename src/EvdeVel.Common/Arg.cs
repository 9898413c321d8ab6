/*
 * Parses one switch token such as /name:value, -name=value or /name into a lower-cased name and an
 * optional value, accepting it only when the name appears in the matching name-only or
 * name-and-value list in Constants. A second constructor wraps a name and value taken from a
 * launch link and skips those lists.
 */
using System;
using System.Xml.Serialization;

namespace EvdeVel.Common
{
    public class Arg
    {
        /// <summary>
        /// Set to true once the token starts with '/' or '-', even when the name is then rejected
        /// and Valid stays false.
        /// </summary>
        public bool IsCommandLineArg { get;set;}
        public bool IsLinkArg {get;set;}

        public Arg(string arg)
        {
            IsCommandLineArg = false;
            IsLinkArg = false;

            // Valid and NameOnly start false, so every early exit below leaves the token rejected:
            // a token shorter than two characters, no leading switch character, an unlisted name,
            // or an empty value.
            Valid = false;
            NameOnly = false;
            char[] argArray = arg.Trim().ToCharArray();
            // A lone "/" or "-" has length 1 and is not parsed at all.
            if (argArray.Length > 1)
            {
                //if the parameter contains /name:value, name = value should be set; otherwise /name=true should be written to registry
                if ((argArray[0] == '/') || (argArray[0] == '-'))
                {
                    //checking whether the format is /name:value, name and value cannot be empty
                    int index = 1;
                    for (; index < argArray.Length; index++)
                    {
                        if ((argArray[index] == ':') || (argArray[index] == '='))
                        {
                            break;
                        }
                    }
                    // With no separator, everything after the switch character is the name, so
                    // "-LargeUI" becomes "largeui".
                    if (index == argArray.Length)
                    {
                        //name only found
                        char[] argNameArray = new char[argArray.Length - 1];
                        Array.Copy(argArray, 1, argNameArray, 0, argArray.Length - 1);
                        this.Name = new string(argNameArray).ToLower();
                        if (IsNameOnlyArg(Name))
                        {
                            NameOnly = true;
                            Valid = true;
                        }
                    }
                    else
                    {
                        //found name and value format
                        int nameLength = index - 1;
                        char[] argNameArray = new char[nameLength];
                        Array.Copy(argArray, 1, argNameArray, 0, nameLength);
                        this.Name = new string(argNameArray).ToLower();

                        if (IsNameAndValueArg(Name))
                        {
                            NameOnly = false;
                            int valueStart = index + 1;
                            int length = argArray.Length - valueStart;
                            // An empty value such as "/url:" leaves length at 0 and the token
                            // invalid.
                            if (length > 0)
                            {
                                char[] argValueArray = new char[length];
                                Array.Copy(argArray, valueStart, argValueArray, 0, length);

                                Value = new string(argValueArray);
                                Valid = true;
                            }
                        }
                    }
                    IsCommandLineArg = true;
                }
            }
        }

        /// <summary>
        /// In LaunchLink case, we don't use the restriction in Constants.NameAndValueArgs
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public Arg(string name, string value)
        {
            // Link arguments keep the name's original case, are not checked against the Constants
            // lists, and never set Valid.
            IsLinkArg = true;
            Name = name;
            Value = value;

            if (string.IsNullOrEmpty(value))
            {
                NameOnly = true;
            }
        }

        private bool IsNameOnlyArg(string argName)
        {
            if (Constants.NameOnlyArgs.Contains(argName))
            {
                return true;
            }
            return false;
        }

        private bool IsNameAndValueArg(string argName)
        {
            if (Constants.NameAndValueArgs.Contains(argName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The getter strips every leading and trailing double quote on read, so a stored
        /// "\"C:\\dir\"" reads as C:\dir, and a null or empty stored value reads as an empty
        /// string.
        /// </summary>
        public string Value
        {
            get
            {
                if (!string.IsNullOrEmpty(this.valueString))
                {
                    return this.valueString.Trim(new char[] { '\"' });
                }
                return string.Empty;
            }
            set
            {
                this.valueString = value;
            }
        }

        /// <summary>
        /// Holds the value exactly as set; quotes are removed only when Value is read.
        /// </summary>
        private string valueString;
        public bool Valid;
        public bool NameOnly;
        public string Name;

    }
}
