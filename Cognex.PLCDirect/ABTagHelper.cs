using System;
using System.Collections.Generic;
using System.Linq;
using AutomatedSolutions.Win.Comm.AB.Logix;

namespace Cognex.PLCDirect
{
    public class ABTagHelper : PLCTagHelper
    {
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string PLCAddressFormatHint
        {
            get
            {
                return "Format: [PROGRAM:<name>.]<tag>[x,y,z].<element> (EX: PROGRAM:Test.my_Tag, sampleTag[2], someWord.15)";
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string PLCAddressFromUserAddress(Tag tag)
        {
            return tag.Address;
        }
        
        public override bool ValidateAddress(Tag tag, string newAddress, out string message)
        {
            string noTickySpacey = "(space)!%^&*()-+=~`;<>?|{ }\"'";
            char[] badTickySpacey = new char[] { ' ', '!', '%', '^', '&', '*', '(', ')', '-', '+', '=', '~', '`', ';', '<', '>', '?', '|', '{', '}', '"', '\'' };

            if (newAddress.IndexOfAny(badTickySpacey) >= 0)
            {
                int firstIndex = newAddress.IndexOfAny(badTickySpacey);
                char failChar = newAddress.ElementAt(firstIndex);
                message = $"contains '{failChar}', must not contain any of [{noTickySpacey}]";
                return false;
            }

            if (newAddress.Contains("[]") || newAddress.Contains("[,") || newAddress.Contains(",,") || newAddress.Contains(",]"))
            {
                message = "invalid array index";
                return false;
            }

            message = string.Empty;
            return true;
        }

        private static Dictionary<Model, Type[]> m_supportedTypes;

        public override Dictionary<string, Type> FilterAllowedTagTypes(string model, Dictionary<string, Type> input = null)
        {
            // Force type filtering since PLC server requires model
            if (string.IsNullOrWhiteSpace(model))
            {
                model = Enum.GetName(typeof(Model), Model.Logix5000);
            }

            Dictionary<string, Type> result = new Dictionary<string, Type>();
            if (m_supportedTypes == null)
            {
                m_supportedTypes = new Dictionary<Model, Type[]>()
                {
                    { Model.Logix5000, new[] { typeof(BoolTag), typeof(IntTag), typeof(DIntTag), typeof(RealTag), typeof(StringTag), typeof(CharArrayTag), typeof(IntArrayTag), typeof(RealArrayTag) } },
                    { Model.ControlLogix, new[] { typeof(BoolTag), typeof(IntTag), typeof(DIntTag), typeof(RealTag), typeof(StringTag), typeof(CharArrayTag), typeof(IntArrayTag), typeof(RealArrayTag) } },
                };
            }

            if (Enum.TryParse(model, out Model m) && m_supportedTypes.ContainsKey(m))
            {
                if (input != null)
                {
                    foreach (var tagType in input.Values)
                    {
                        if (m_supportedTypes[m].Contains(tagType))
                        {
                            // Trim off "Tag" now that nobody cares anymore
                            string tn = tagType.Name;
                            if (tn.EndsWith("Tag"))
                            {
                                tn = tn.Substring(0, tn.Length - "Tag".Length);
                            }
                            result.Add(tn, tagType);
                        }
                    } 
                }
                else
                {

                    foreach (var t in m_supportedTypes[m])
                    {
                        // Trim off "Tag" now that nobody cares anymore
                        string tn = t.Name;
                        if (tn.EndsWith("Tag"))
                        {
                            tn = tn.Substring(0, tn.Length - "Tag".Length);
                        }
                        result.Add(tn, t);
                    }
                }
            }

            return result;
        }

        public override string ConvertAddressFormat(string address, int incomingVersion, int outgoingVersion)
        {
            return address;
        }
    }
}
