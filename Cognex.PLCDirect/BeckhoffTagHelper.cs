using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Cognex.PLCDirect
{
    /// <summary>
    /// A helper class for Beckhoff tags in the tag browser
    /// </summary>
    public class BeckhoffTagHelper : PLCTagHelper
    {
        /// <summary>
        /// Built lazily on the first call to FilterAllowedTagTypes and shared by every instance;
        /// the initialization has no lock.
        /// </summary>
        private static Dictionary<BeckhoffPLCServer.Models, Type[]> m_supportedTypes;      

        /// <summary>
        /// Returns a hint for the correct format to enter a tag address in the tag browser
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override string PLCAddressFormatHint
        {
            get { return "Format: Program.VarName (EX: MAIN.nCounter)"; }
        }

        /// <summary>
        /// Populates a list of allowed tag types for the passed in model
        /// </summary>
        /// <param name="model">The Beckhoff PLC model</param>
        /// <param name="input">Optional tag types to filter by the model's supported types</param>
        /// <returns><see cref="Dictionary"/> of allowed tag types</returns>
        public override Dictionary<string, Type> FilterAllowedTagTypes(string model, Dictionary<string, Type> input = null)
        {
            // A null, empty or blank model falls back to TwinCAT3, so callers get the full
            // TwinCAT3 list without naming a model.
            if (string.IsNullOrWhiteSpace(model))
            {
                model = Enum.GetName(typeof(BeckhoffPLCServer.Models), BeckhoffPLCServer.Models.TwinCAT3);
            }
            Dictionary<string, Type> allowedTags = new Dictionary<string, Type>();
            if (m_supportedTypes == null)
            {
                m_supportedTypes = new Dictionary<BeckhoffPLCServer.Models, Type[]>()
                {
                    { BeckhoffPLCServer.Models.TwinCAT3, new Type[]
                        {
                            typeof(BoolTag),
                            typeof(ByteTag),
                            typeof(WordTag),
                            typeof(DWordTag),
                            typeof(LWordTag),
                            typeof(SIntTag),
                            typeof(USIntTag),
                            typeof(IntTag),
                            typeof(UIntTag),
                            typeof(DIntTag),
                            typeof(UDIntTag),
                            typeof(LIntTag),
                            typeof(ULIntTag),
                            typeof(RealTag),
                            typeof(LRealTag),
                            typeof(ByteArrayTag),
                            typeof(IntArrayTag),
                            typeof(WordArrayTag),
                            typeof(RealArrayTag),
                            typeof(LRealArrayTag),
                            typeof(StringTag),
                            typeof(WStringTag),
                            typeof(DateTag),
                            typeof(TimeTag)
                        }
                    }
                };
            }

            // An unrecognized model name, or one with no entry, gives an empty dictionary rather
            // than an exception.
            if(Enum.TryParse(model, out BeckhoffPLCServer.Models mod) && m_supportedTypes.ContainsKey(mod))
            {
                if (input != null)
                {
                    foreach (Type item in input.Values)
                    {
                        if (m_supportedTypes[mod].Contains(item))
                        {
                            var name = item.Name;
                            if (name.EndsWith("Tag"))
                            {
                                // Display names drop a trailing "Tag", so typeof(LRealArrayTag) is
                                // listed as "LRealArray".
                                name = name.Substring(0, name.Length - "Tag".Length);
                            }
                            // Add throws if two input types reduce to the same display name; the
                            // keys of input are ignored and only its values are checked.
                            allowedTags.Add(name, item);
                        }
                    }
                }
                else
                {
                    foreach (var item in m_supportedTypes[mod])
                    {
                        var name = item.Name;
                        if (name.EndsWith("Tag"))
                        {
                            name = name.Substring(0, name.Length - "Tag".Length);
                        }
                        allowedTags.Add(name, item);
                    }
                }
            }

            return allowedTags;
        }

        /// <summary>
        /// Returns a string that is the PLC tag's address
        /// </summary>
        /// <param name="tag">The tag to get the PLC address from</param>
        /// <returns>PLC tag address in string format</returns>
        [ExcludeFromCodeCoverage]
        public override string PLCAddressFromUserAddress(Tag tag)
        {
            return tag.Address;
        }

        /// <summary>
        /// Validates the user's passed in address for this tag
        /// </summary>
        /// <param name="tag">The tag being validated</param>
        /// <param name="newAddress">The address to be validated</param>
        /// <param name="message">String message to be returned from validation</param>
        /// <returns>Boolean representing if validation was successful</returns>
        public override bool ValidateAddress(Tag tag, string newAddress, out string message)
        {
            // Leading or trailing whitespace is rejected rather than trimmed, so the stored
            // address is exactly what the PLC receives.
            if (newAddress != newAddress.Trim())
            {
                message = $"Address contains space at end or beginning: \"{newAddress}\"";
                return false;
            }

            Regex checkNumber = new Regex(@"^(\d+)");
            // This checks only the first segment; later segments get the same check in the loop
            // below.
            if (checkNumber.Match(newAddress).Success)
            {
                message = $"Variables may not start with a number. Invalid: \"{newAddress}\"";
                return false;
            }

            string address = newAddress;
            //Pattern detection for not allowing a single bit addressing
            Regex bitIndexDetector = new Regex(@"(?'PotentialVariable'.*)\.(?'BitIndex'\d+)$");
            // Any address ending in a dot followed by digits is refused, so "MAIN.nWord.3" fails
            // here before the segment checks run.
            if (bitIndexDetector.Match(address).Success)
            {
                message = $"Cannot specify bits. Invalid: \"{address}\"";
                return false;
            }
            string[] splitAdd = address.Split('.');

            for (int i = 0; i < splitAdd.Length; i++)
            {
                // An empty segment anywhere, the first included, is refused; so is an empty address.
                if (String.IsNullOrWhiteSpace(splitAdd[i]))
                {
                    // With "MAIN.", Split yields "MAIN" and "", so the empty last segment gets the
                    // more specific message.
                    if (i == splitAdd.Length - 1 && i != 0)
                    {
                        message = $"Invalid format, variables must not end with a '.'";
                        return false;
                    }
                    message = $"Invalid format, must specify something between every '.'";
                    return false;
                }
            }

            // The star lets an empty segment match, but the loop above has already rejected empty
            // segments.
            Regex basicValidationRegex = new Regex("^(?!\\d)\\w*$");
            // The atomic group takes every character up to the first '[' and never backtracks;
            // Index is greedy up to the last ']', so "a[1][2]" gives Index "1][2" and is then
            // rejected as an invalid index.
            Regex arrayValidationRegex = new Regex(@"^(?'Variable'(?>[^\[]+))\[(?'Index'.*)\](?'Extra'.*)$");

            //Check going through elements
            foreach (var item in splitAdd)
            {
                if (checkNumber.Match(item).Success)
                {
                    message = $"Variables may not start with a number: \"{item}\"";
                    return false;
                }
                if (item.Contains("["))
                {
                    Match arrayMatch = arrayValidationRegex.Match(item);
                    if (arrayMatch.Success)
                    {
                        // Text after the closing bracket, as in "arr[1]x", is refused so that
                        // indexing can only end a segment.
                        if (arrayMatch.Groups["Extra"].Length > 0)
                        {
                            message = $"Extra characters after index: \"{arrayMatch.Groups["Extra"]}\"";
                            return false;
                        }
                        if (arrayMatch.Groups["Index"].Length <= 0)
                        {
                            message = $"No index specified: \"{item}\"";
                            return false;
                        }
                        else if (!basicValidationRegex.IsMatch(arrayMatch.Groups["Variable"].Value))
                        {
                            message = $"Variable names may only contain 0-9, a-z, A-Z, and underscore. Invalid: \"{arrayMatch.Groups["Variable"].Value}\"";
                            return false;
                        }
                        else if (!arrayMatch.Groups["Index"].Value.Split(',').Any(s => string.IsNullOrWhiteSpace(s)) && 
                                 !arrayMatch.Groups["Index"].Value.Split(',').Any(s => s.Contains("[")) &&
                                 !arrayMatch.Groups["Index"].Value.Split(',').Any(s => s.Contains("]")) &&
                                 !arrayMatch.Groups["Index"].Value.Split(',').Any(s => s.Where(c => (!Char.IsDigit(c))).Any()))
                        {
                            //Valid
                        }
                        else
                        {
                            message = $"Invalid array index: \"{arrayMatch.Groups["Index"].Value}\"";
                            return false;
                        }
                    }
                    else
                    {
                        message = $"Invalid index specified: \"{item}\"";
                        return false;
                    }
                }
                else if (!basicValidationRegex.IsMatch(item))
                {
                    message = $"Variable names may only contain 0-9, a-z, A-Z, and underscore. Invalid: \"{item}\"";
                    return false;
                }
            }

            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Converts the address from incoming version to a new outgoing version
        /// </summary>
        /// <param name="address">The tag address to convert</param>
        /// <param name="incomingVersion">The version representing the version that is being converted from</param>
        /// <param name="outgoingVersion">The version representing the version that is being converted to</param>
        /// <returns>PLC tag address in string format</returns>
        public override string ConvertAddressFormat(string address, int incomingVersion, int outgoingVersion)
        {
            // Beckhoff addresses have one format, so every version pair returns the address
            // unchanged.
            return address;
        }
    }
}
