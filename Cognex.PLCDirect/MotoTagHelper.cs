/*
 * Interprets user tag addresses of the form M<number>[.<bit>], turning them into register numbers
 * and checking them against the rules for each tag type. It also limits which tag types a
 * controller model may use, with DX100 the only model in the table. ParseTagAddress is the shared
 * parser behind both ValidateAddress and PLCAddressFromUserAddress. The model-to-types table is
 * built on the first FilterAllowedTagTypes call and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;


namespace Cognex.PLCDirect
{
    public class MotoTagHelper : PLCTagHelper
    {
        /// <summary>
        /// The stated range matches the bound ValidateAddress enforces.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override string PLCAddressFormatHint
        {
            get { return "Format: M<address>[.<bit>] where address is 000..559"; }
        }

        /// <summary>
        /// Model to allowed tag types; null until the first FilterAllowedTagTypes call fills it.
        /// </summary>
        private Dictionary<CogMotoServer.Models, Type[]> m_supportedTypes;

        public override Dictionary<string, Type> FilterAllowedTagTypes(string model, Dictionary<string, Type> input = null)
        {
            // A blank model falls back to the DX100 name. Parsing is case-sensitive, so a name
            // that differs from an enum member, or a model absent from the table, yields an empty
            // result.
            if (string.IsNullOrWhiteSpace(model))
                model = Enum.GetName(typeof(CogMotoServer.Models), CogMotoServer.Models.DX100);

            var outputDictionary = new Dictionary<string, Type>();

            // supportedTypes
            if (m_supportedTypes == null)
            {
                m_supportedTypes = new Dictionary<CogMotoServer.Models, Type[]>
                {
                    { CogMotoServer.Models.DX100, new Type[] { typeof(IntTag), typeof(WordTag), typeof(BoolTag) } },
                };
            }

            if (Enum.TryParse<CogMotoServer.Models>(model, out var parsedModel) && m_supportedTypes.ContainsKey(parsedModel))
            {
                // With input, only its values are used: each supported type is keyed by its name
                // minus the Tag suffix, so BoolTag becomes Bool. The same type appearing under two
                // input keys makes Add throw.
                if (input != null)
                {
                    foreach (var inputType in input.Values)
                    {
                        if (m_supportedTypes[parsedModel].Contains(inputType))
                        {
                            var key = inputType.Name;

                            if (key.EndsWith("Tag"))
                                key = key.Substring(0, key.Length - ("Tag".Length));

                            outputDictionary.Add(key, inputType);
                        }
                    }
                }
                else
                {
                    // Without input, every supported type of the model is returned under the same
                    // shortened keys.
                    foreach (var inputType in m_supportedTypes[parsedModel])
                    {
                        var key = inputType.Name;

                        if (key.EndsWith("Tag"))
                            key = key.Substring(0, key.Length - ("Tag".Length));

                        outputDictionary.Add(key, inputType);
                    }
                }
            }

            return outputDictionary;
        }

        [ExcludeFromCodeCoverage]
        public override string PLCAddressFromUserAddress(Tag tag)
        {
            ushort address = 0;
            int bit = 0;

            // Returns the register number and drops any bit: M12.3 gives 12, while unparseable
            // input gives an empty string.
            if (this.ParseTagAddress(tag.Address, out address, out bit))
            {
                return address.ToString();
            }

            return string.Empty;
        }

        public bool ParseTagAddress(string input, out ushort address, out int bit)
        {
            address = 0;
            // -1 marks that no bit suffix was given.
            bit = -1;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            // One to three address digits and an optional one- or two-digit bit. Ranges are not
            // checked here, so M999 parses.
            var r = new System.Text.RegularExpressions.Regex(@"^(?:M|m)(\d{1,3})(?:\.(\d{1,2}))?$");
            var m = r.Match(input.ToUpper());

            // expecting 2 groups - one group contains the entire string; then we have the 2 'capture' groups
            if (!m.Success || m.Groups.Count < 3)
                return false;

            // The bit is parsed only when present, so M5.07 gives bit 7.
            if (m.Groups[2].Length > 0)
            {
                int.TryParse(m.Groups[2].Value, out bit);
            }

            if (m.Groups[1].Length > 0)
            {
                if (ushort.TryParse(m.Groups[1].Value, out address))
                {
                    return true;
                }
            }

            return false;
        }

        public override bool ValidateAddress(Tag tag, string newAddress, out string message)
        {
            message = string.Empty;

            // Checks run in order: parse, address range, then the bit rule for the tag type; the
            // first failure sets message and returns false. Tag types other than these three are
            // only range checked.
            if (!ParseTagAddress(newAddress, out ushort address, out int bit))
            {
                message = "unable to parse tag";
                return false;
            }

            // check for valid range
            if (address < 0 || address > 559)
            {
                // M560 fails here and M559 passes.
                message = "address outside range [0..559]";
                return false;
            }

            // determine tag type
            if (tag as BoolTag != null)
            {
                // expect bit
                if (bit < 0 || bit > 15)
                {
                    // A BoolTag address without a bit arrives as -1, so M12 fails here, as does
                    // M12.16.
                    message = "bit is outside range [0..15]";
                    return false;

                }
            }

            if (tag as IntTag != null || tag as WordTag != null)
            {
                // for int you can't specify bit
                if (bit != -1)
                {
                    // M12.3 fails for an IntTag or WordTag.
                    message = "bit number is not valid for Int or Word";
                    return false;
                }
            }

            message = string.Empty;
            return true;
        }

        public override string ConvertAddressFormat(string address, int incomingVersion, int outgoingVersion)
        {
            // Addresses are returned unchanged for any pair of versions.
            return address;
        }
    }
}
