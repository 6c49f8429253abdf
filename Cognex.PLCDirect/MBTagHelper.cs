using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using AutomatedSolutions.Win.Comm.MB.Master;

namespace Cognex.PLCDirect
{
    public class MBTagHelper: PLCTagHelper
    {
        /// <summary>
        /// Filled on the first FilterAllowedTagTypes call and shared by every instance. It holds an
        /// entry for Model.ModbusTCPMaster only.
        /// </summary>
        private static Dictionary<Model, Type[]> m_supportedTypes;

        /// <summary>
        /// Returns false only when the pattern does not match, and the out values then keep their
        /// defaults: type '9', numbers -1 and bases 0. Trace: "40010.3" gives type '4', file -1,
        /// register 10, bit 3, registerBase 1 and bitBase 1, while "65:12" gives type '6', file 5
        /// and register 12.
        /// </summary>
        public bool ParseTagAddress(string input, out char type, out int file, out int register, out int bit, out int registerBase, out int bitBase)
        {
            type = '9';
            file = -1;
            register = -1;
            bit = -1;
            registerBase = 0;
            bitBase = 0;

            //parse address value:
            //<type><file>:<register>.<bit> where type in (0,1,3,4,C,D,I,H,6), register 0-65535, bit 0-15, file 0-65535           

            Regex regexAddress = new Regex("^(C|c|D|d|I|i|H|h|0|1|3|4|6)(?:(\\d+)\\:)?(\\d+)(?:\\.(\\d+))?$");
            Match matchAddress = regexAddress.Match(input.ToUpper());
            if (!matchAddress.Success || matchAddress.Groups.Count < 5)
                return false;
            if (matchAddress.Groups[1].Length > 0)
                type = matchAddress.Groups[1].Value.ToUpper()[0];

            // A file number is kept only for type '6'. A "<n>:" prefix on any other type still
            // matches the pattern but leaves file at -1.
            if (type == '6' && matchAddress.Groups[2].Length > 0)
                Int32.TryParse(matchAddress.Groups[2].Value, out file);
            Int32.TryParse(matchAddress.Groups[3].Value, out register);
            // Without a ".bit" suffix, bit stays -1, which ValidateAddress and
            // ConvertAddressFormat treat as no bit.
            if (matchAddress.Groups[4].Length > 0)
                Int32.TryParse(matchAddress.Groups[4].Value, out bit);           

            // Only the bases vary by type. C, D, I, H and 6 count from 0. Types 0 and 1 count
            // registers from 1, and types 3 and 4 count both registers and bits from 1.
            switch (type)
            {
                case 'C':
                    registerBase = 0;
                    break;
                case 'D':
                    registerBase = 0;
                    break;
                case 'I':
                    registerBase = 0;
                    bitBase = 0;
                    break;
                case 'H':
                    registerBase = 0;
                    bitBase = 0;
                    break;
                case '0':
                    registerBase = 1;
                    break;
                case '1':
                    registerBase = 1;
                    break;
                case '3':
                    registerBase = 1;
                    bitBase = 1;
                    break;
                case '4':
                    registerBase = 1;
                    bitBase = 1;
                    break;
                case '6':
                    registerBase = 0;
                    break;
                default:
                    registerBase = 0;
                    break;
            }

            
            return true;
        }

        /// <summary>
        /// Maps each type digit and its letter alias to the same TagType, so '4' and 'H' both give
        /// HOLDING_REGISTER. An address that does not parse throws InvalidOperationException
        /// instead of returning a value.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TagType PLCTagTypeFromTag(Tag tag)
        {
            if (!ParseTagAddress(tag.Address, out char type, out int file, out int register, out int bit, out int registerBase, out int bitBase))
                throw new InvalidOperationException("Invalid tag address");

            switch (type)
            {
                case '6':
                    // extended file area
                    return TagType.READ_WRITE_7X;
                case '0':
                case 'C':
                    // function code 1, 5, 15 - modicon standard coil
                    return TagType.COIL;
                case '1':
                case 'D':
                    // function code 2 - modicon input status
                    return TagType.DISCRETE_INPUT;
                case '3':
                case 'I':
                    //function code 4 - modicon input register
                    return TagType.INPUT_REGISTER;
                case '4':
                case 'H':
                    // function codes 3, 6, 16 - modicon holding register
                    return TagType.HOLDING_REGISTER;
                default:
                    throw new InvalidOperationException("Invalid tag address");
            }
        }

        [ExcludeFromCodeCoverage]
        public override string PLCAddressFormatHint
        {
            get { return "Format: <type><register>[.<bit>] where type is (0,1,3,4,C,D,I,H) or 6<file>:<record> (EX: 40001, 60001.12, C0003)"; }
        }

        /// <summary>
        /// Same contract as in S7TagHelper: a blank model means ModbusTCPMaster, an unknown name
        /// gives an empty result, and so does a model that parses but has no table entry.
        /// </summary>
        public override Dictionary<string, Type> FilterAllowedTagTypes(string model, Dictionary<string, Type> input = null)
        {
            if (string.IsNullOrWhiteSpace(model))
                model = System.Enum.GetName(typeof(Model), Model.ModbusTCPMaster); // default model = ModbusTCPMaster; 

            Dictionary<string, Type> collection = new Dictionary<string, Type> { };

            if (m_supportedTypes == null)
            {
                m_supportedTypes = new Dictionary<Model, Type[]> {{
                    Model.ModbusTCPMaster, new Type[] {
                        typeof(BoolTag),
                        typeof(IntTag),
                        typeof(CharArrayTag),
                        typeof(IntArrayTag),
                    } } };
            }

            Model _model;
            if (Enum.TryParse(model, out _model) && m_supportedTypes.ContainsKey(_model))
            {
                if (input != null)
                {
                    // With input, keeps only those input values that the model's table lists, in
                    // the input's order. Input keys are ignored, and each result is keyed again
                    // from its type name.
                    Type[] allowedTypes = input.Values.Where(x => m_supportedTypes[_model].Contains(x)).ToArray();
                    foreach (var t in allowedTypes)
                    {
                        // Keys drop a trailing "Tag", so typeof(IntArrayTag) is stored under
                        // "IntArray".
                        string tKey = t.Name;
                        if (tKey.EndsWith("Tag"))
                            tKey = tKey.Substring(0, tKey.Length - "Tag".Length);
                        collection.Add(tKey, t);
                    }
                }
                else
                {
                    foreach (var t in m_supportedTypes[_model])
                    {
                        string tKey = t.Name;
                        if (tKey.EndsWith("Tag"))
                            tKey = tKey.Substring(0, tKey.Length - "Tag".Length);
                        collection.Add(tKey, t);
                    }
                }
            }

            return collection;
        }

        [ExcludeFromCodeCoverage]
        public override string PLCAddressFromUserAddress(Tag tag)
        {
            if (!ParseTagAddress(tag.Address, out char type, out int file, out int reg, out int bit, out int regBase, out int bitBase))
                return string.Empty;
            if (type == '6')
                return string.Format("{0},{1}", file, reg);
            else
                return string.Format("{0:0000}", reg + regBase);
        }

        /// <summary>
        /// Checks run in order, and the first failure sets message and returns false. Type '6'
        /// needs a file number. The register must lie in registerBase..registerBase+65535, so
        /// "40000" fails (register 0 is below base 1) while "H0" passes. A bit must lie in
        /// bitBase..bitBase+15, which is 1-16 for types 3 and 4 and 0-15 otherwise. Bits and
        /// BoolTag go together: a bit on any other tag class fails, and so does a BoolTag without
        /// one.
        /// </summary>
        public override bool ValidateAddress(Tag tag, string newAddress, out string message)
        {
            message = string.Empty;

            //convert user tag to PLC tag: 
            if (!ParseTagAddress(newAddress, out char type, out int file, out int reg, out int bit, out int regBase, out int bitBase))
            {
                message = "unable to parse address";
                return false;
            }
            if ((type == '6' && file < 0) || (file > 65535))
            {
                message = "invalid file number (0-65535)";
                return false;
            }
            if (reg < regBase || reg > regBase+65535)
            {
                message = "invalid register/record number (0-65535)";
                return false;
            }
            if (bitBase == -1 && bit != -1)
            {
                message = string.Format("type {0} doesn't support bit numbers", type);
                return false;
            }
            if (bit != -1 && (bit < bitBase || bit > bitBase+15))
            {
                message = string.Format("invalid bit number ({0}-{1})", bitBase, bitBase+15);
                return false;
            }
            if (bit != -1 && !(tag is BoolTag))
            {
                message = string.Format("must use Bool tag type for bit indexes");
                return false;
            }
            if (tag is BoolTag && bit == -1)
            {
                message = string.Format("must use bit index for Bool tag type");
                return false;
            }
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Rewrites an address as canonical text: the type, the register (or, for type '6', the
        /// file) zero-padded to four digits, then ":record" for type '6', then ".bit" if present.
        /// For incomingVersion 1, a bit above 0 on types 0, 1, 3 and 4 is raised by one, so "410.3"
        /// becomes "40010.4". Input that fails to parse returns an empty string.
        /// </summary>
        public override string ConvertAddressFormat(string address, int incomingVersion, int outgoingVersion)
        {
            string newAddress;

            if (ParseTagAddress(address, out char type, out int file, out int reg, out int bit, out int regBase, out int bitBase))
            {
                if (incomingVersion == 1 && bit > 0)
                {
                    if (type == '0' || type == '1' || type == '3' || type == '4')
                        bit++;
                }

                if (type == '6')
                    newAddress = string.Format("{0}{1:0000}:{2}", type, file, reg);
                else
                    newAddress = string.Format("{0}{1:0000}", type, reg);
                if (bit != -1)
                    newAddress += string.Format(".{0}", bit);
                return newAddress;
            }
            return string.Empty;
        }
    }
}
