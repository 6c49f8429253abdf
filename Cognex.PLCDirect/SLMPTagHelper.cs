/*
 * Supplies the SLMP tag rules: which tag types each model allows, and whether an address string is
 * well formed. FilterAllowedTagTypes fills a static table on first use and maps type names without
 * their "Tag" suffix to types. ValidateAddress rejects surrounding whitespace and a leading digit.
 * It then strips a trailing bit index, which is allowed only on BoolTag, and checks each
 * dot-separated segment: it must be an identifier, optionally followed by one bracket holding
 * comma-separated digits. Addresses pass through unchanged for PLC use and version conversion.
 */
using Cognex.VS.GC.FactoryFloorProtocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cognex.PLCDirect
{
    public class SLMPTagHelper : PLCTagHelper
    {
        /// <summary>
        /// Built on first call and shared by all instances; both models list the same seven tag
        /// types.
        /// </summary>
        static Dictionary<SLMPPLCServer.Models, Type[]> m_supportedTypes;

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string PLCAddressFormatHint => "Format: Program.VarName (EX: MAIN.nCounter)";
        
        public override Dictionary<string, Type> FilterAllowedTagTypes(string model, Dictionary<string, Type> input = null)
        {
            // A blank model falls back to MC4E.
            if (string.IsNullOrWhiteSpace(model)) model = Enum.GetName(typeof(SLMPPLCServer.Models), SLMPPLCServer.Models.MC4E);

            Dictionary<string, Type> retVal = new Dictionary<string, Type>();

            if (m_supportedTypes == null)
            {
                m_supportedTypes = new Dictionary<SLMPPLCServer.Models, Type[]>()
                {
                    { SLMPPLCServer.Models.MC4E, new Type[]
                        {
                            typeof(BoolTag),
                            typeof(ByteTag),
                            typeof(WordTag),
                            typeof(DWordTag),
                            typeof(IntTag),
                            typeof(DIntTag),
                            typeof(CharArrayTag)
                        }
                    },
                    { SLMPPLCServer.Models.MC3E, new Type[]
                        {
                            typeof(BoolTag),
                            typeof(ByteTag),
                            typeof(WordTag),
                            typeof(DWordTag),
                            typeof(IntTag),
                            typeof(DIntTag),
                            typeof(CharArrayTag)
                        }
                    }
                };
            }

            // Enum.TryParse here is case-sensitive and also accepts numbers, so "1" selects MC4E;
            // an unknown model yields an empty dictionary.
            if(Enum.TryParse(model, out SLMPPLCServer.Models modelEnum) && m_supportedTypes.ContainsKey(modelEnum))
            {
                if (input != null)
                {
                    // Only the types in input's values that the model supports are kept; input
                    // keys are ignored and new keys come from type names.
                    foreach (var ioType in input.Values)
                    {
                        if (m_supportedTypes[modelEnum].Contains(ioType))
                        {
                            string tagName = ioType.Name;
                            // Keys drop a trailing "Tag", so WordTag becomes "Word"; a type
                            // present twice in input makes Add throw ArgumentException.
                            if (tagName.EndsWith("Tag")) tagName = tagName.Substring(0, tagName.Length - "Tag".Length);

                            retVal.Add(tagName, ioType);
                        }
                    }
                }
                else
                {
                    foreach (var ioType in m_supportedTypes[modelEnum])
                    {
                        string tagName = ioType.Name;
                        if (tagName.EndsWith("Tag")) tagName = tagName.Substring(0, tagName.Length - "Tag".Length);

                        retVal.Add(tagName, ioType);
                    }
                }
            }

            return retVal;
        }
        
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string PLCAddressFromUserAddress(Tag tag) => tag.Address;


        public override bool ValidateAddress(Tag tag, string newAddress, out string message)
        {
            // A null newAddress throws here; leading or trailing whitespace is rejected.
            if(newAddress != newAddress.Trim())
            {
                message = $"Address contains space at end or beginning: \"{newAddress}\"";
                return false;
            }

            Regex numberRegex = new Regex("^(\\d+)");

            if(numberRegex.Match(newAddress).Success)
            {
                message = $"Variables may not start with a number. Invalid: \"{newAddress}\"";
                return false;
            }

            string testAddress = newAddress;

            // A trailing ".digits" is a bit index, and only BoolTag may carry one; greedy matching
            // splits "A.B.7" into "A.B" and 7.
            Regex bitIndexRegex = new Regex("(?'PotentialVariable'.*)\\.(?'BitIndex'\\d+)$");
            var bitIndexMatch = bitIndexRegex.Match(testAddress);

            if(bitIndexMatch.Success)
            {
                testAddress = bitIndexMatch.Groups["PotentialVariable"].Value;

                if(!(tag is BoolTag)) 
                {
                    message = "Specified bit for a non-BOOL tag";
                    return false;
                }
            }

            // Empty segments catch "A..B" and leading or trailing dots.
            string[] potentialVars = testAddress.Split('.');
            if (potentialVars.Any(s => string.IsNullOrWhiteSpace(s)))
            {
                message = "Invalid format, must specify something before and after every '.'";
                return false;
            }

            // Word characters only, not starting with a digit.
            Regex varNameRegex = new Regex("^(?!\\d)\\w*$");

            // The atomic group takes everything before the first '[', and Index runs to the last
            // ']'. "Arr[2,3]" gives Variable "Arr" and Index "2,3"; "Arr[1][2]" gives Index
            // "1][2", which is rejected below.
            Regex varArrayRegex = new Regex("^(?'Variable'(?>[^\\[]+))\\[(?'Index'.*)\\](?'Extra'.*)$");

            foreach (var potentialVar in potentialVars)
            {
                // Gives a specific message for segments such as "2x".
                if(numberRegex.Match(potentialVar).Success)
                {
                    message = $"Variables may not start with a number: \"{potentialVar}\"";
                    return false;
                }

                if (potentialVar.Contains("["))
                {
                    var arrayMatch = varArrayRegex.Match(potentialVar);
                    if (arrayMatch.Success)
                    {
                        // Text after the closing bracket, as in "Arr[2]x", is rejected.
                        if(arrayMatch.Groups["Extra"].Length > 0)
                        {
                            message = $"Extra characters after index: \"{arrayMatch.Groups["Extra"]}\"";
                            return false;
                        }

                        if(arrayMatch.Groups["Index"].Length == 0)
                        {
                            message = $"No index specified: \"{potentialVar}\"";
                            return false;
                        }

                        if(!varNameRegex.IsMatch(arrayMatch.Groups["Variable"].Value))
                        {
                            message = $"Variable names may only contain 0-9, a-z, A-Z, and underscore. Invalid: \"{arrayMatch.Groups["Variable"].Value}\"";
                            return false;
                        }

                        // Each comma-separated index must be digits only, so "1, 2" fails on the
                        // space and "1,,2" on the empty piece.
                        var indices = arrayMatch.Groups["Index"].Value.Split(',');

                        if(indices.Any(s => string.IsNullOrWhiteSpace(s)) ||
                           indices.Any(s => s.Contains("[")) || 
                           indices.Any(s => s.Contains("]")) ||
                           indices.Any(s => s.Any(c => !char.IsDigit(c))))
                        {
                            message = $"Invalid array index: \"{arrayMatch.Groups["Index"].Value}\"";
                            return false;
                        }
                    }
                    else
                    {
                        // No name before the bracket, as in "[3]", or no closing bracket, as in
                        // "Arr[3", lands here.
                        message = $"Invalid index specified: \"{potentialVar}\"";
                        return false;
                    }
                }
                else if(!varNameRegex.IsMatch(potentialVar))
                {
                    message = $"Variable names may only contain 0-9, a-z, A-Z, and underscore. Invalid: \"{potentialVar}\"";
                    return false;
                }
            }

            message = String.Empty;
            return true;
        }

        /// <summary>
        /// Returns the address unchanged for any version pair.
        /// </summary>
        public override string ConvertAddressFormat(string address, int incomingVersion, int outgoingVersion) => address;
    }
}
