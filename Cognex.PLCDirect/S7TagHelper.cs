/*
 * Handles S7-style addresses such as "DB1.DBB4", "MW10", "MB0[4]" or "M0.1". Each is built from an
 * area, an optional width letter, a byte address, an optional element count and an optional bit.
 * The private ParseTagAddress is the one parser. NumberOfElementsFromTag reads its count,
 * ValidateAddress matches its width and count against the tag class, and PLCAddressFromUserAddress
 * rebuilds a device address from its parts. FilterAllowedTagTypes keeps a lazily built static
 * table of allowed tag classes per Model, and ConvertAddressFormat passes addresses through
 * unchanged.
 */
using AutomatedSolutions.Win.Comm.SI.S7;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cognex.PLCDirect
{
    public class S7TagHelper: PLCTagHelper
    {
        private static Dictionary<Model, Type[]> m_supportedTypes;

        /// <summary>
        /// Returns the parsed element count, or 1 when the address does not parse. For example,
        /// "MW10[4]" gives 4 and "MW10" gives 1.
        /// </summary>
        public short NumberOfElementsFromTag(Tag tag)
        {
            if (ParseTagAddress(tag.Address, out string area, out char width, out short address, out short bit, out short count) && count >= 0)
                return count;

            return 1;
        }

        /// <summary>
        /// Width defaults to 'X' (bit) when no width letter is given, and an 'X' address must end
        /// in ".bit" or parsing fails, so "M0.1" parses while "M0" does not. A missing "[n]" leaves
        /// count at 1. Address and count are Int16, and an address beyond 32767 fails TryParse and
        /// becomes 0. Trace: "DB1.DBB4" gives area "DB1.DB", width 'B', address 4, count 1 and bit
        /// -1.
        /// </summary>
        bool ParseTagAddress(string input, out string area, out char width, out short address, out short bit, out short count)
        {
            area = String.Empty;
            width = 'X';
            address = 0;
            bit = -1;
            count = -1;

            //parse address value: 
            //  Q124
            //  DB1.DBB4

            Regex regexAddress = new Regex("^(I|E|Q|A|M|F|PI|PE|PQ|PA|DB\\d+\\.DB)(X|B|W|D)?(\\d+)\\[?(\\d+)?\\]?\\.?(\\d+)?$");
            // Upper-casing lets lower-case input such as "db1.dbw2" match the upper-case pattern.
            Match matchAddress = regexAddress.Match(input.ToUpper());
            if (!matchAddress.Success || matchAddress.Groups.Count < 6)
                return false;
            // For data-block addresses, the area keeps the block number and the ".DB" text, for
            // example "DB1.DB". The width letter follows it.
            area = matchAddress.Groups[1].Value;
            if (matchAddress.Groups[2].Length > 0)
                width = matchAddress.Groups[2].Value.ElementAt(0);
            else
                width = 'X';
            Int16.TryParse(matchAddress.Groups[3].Value, out address);
            if (!Int16.TryParse(matchAddress.Groups[4].Value, out count))
                count = 1;
            if (!Int16.TryParse(matchAddress.Groups[5].Value, out bit))
                bit = -1;
            // For B, W and D widths, a ".n" suffix above 0 is read as an element count, not a bit,
            // so "MB0.10" gives count 10 and bit -1. A ".0" stays in bit, because only values
            // above 0 are moved.
            if (width != 'X' && bit > 0)
            {
                count = bit;
                bit = -1;
            }
            if(width == 'X' && bit < 0)  
                return false;

            return true;
        }

        /// <summary>
        /// Each width accepts a scalar tag class when count is exactly 1, and otherwise falls back
        /// to array classes that need a count of at least 1. An array class also passes with count
        /// 1. B takes ByteTag or CharTag, else ByteArrayTag, CharArrayTag or StringTag. W takes
        /// IntTag or WordTag, else WordArrayTag or IntArrayTag. D takes DIntTag, DWordTag or
        /// RealTag, else RealArrayTag. X needs a BoolTag. Trace: "MW10[4]" with an IntArrayTag
        /// fails the scalar test and passes the array test.
        /// </summary>
        public override bool ValidateAddress(Tag tag, string newAddress, out string message)
        {
            // invalid tag address format
            if (!ParseTagAddress(newAddress, out string area, out char width, out short address, out short bit, out short count))
            {
                message = string.Format("Invalid tag address format {0}", newAddress);
                return false;
            }

            switch (width)
            {
                case 'X':
                    if (!(tag is BoolTag) || bit < 0)
                    {
                        message = string.Format("Tag data type does not match address for tag {0}", tag.Name);
                        return false;
                    }
                    break;
                case 'B':
                    if ((!(tag is ByteTag) && !(tag is CharTag)) || count != 1)
                    {
                        if ((!(tag is ByteArrayTag) && !(tag is CharArrayTag) && !(tag is StringTag)) || count < 1)
                        {
                            message = string.Format("Tag data type does not match address for tag {0}", tag.Name);
                            return false;
                        }
                    }
                    break;
                case 'W':
                    if ((!(tag is IntTag) && !(tag is WordTag)) || count != 1)
                    {
                        if ((!(tag is WordArrayTag) && !(tag is IntArrayTag)) || count < 1)
                        {
                            message = string.Format("Tag data type does not match address for tag {0}", tag.Name);
                            return false;
                        }
                    }
                    break;
                case 'D':
                    // Because && binds tighter than ||, this reads as (none of DInt, DWord or
                    // Real) || count != 1, the same shape as the B and W cases.
                    if ((!(tag is DIntTag) && (!(tag is DWordTag) && !(tag is RealTag)) || count != 1))
                    {
                        if (!(tag is RealArrayTag) || count < 1)
                        {
                            message = string.Format("Tag data type does not match address for tag {0}", tag.Name);
                            return false;
                        }
                    }
                    break;
            }

            message = String.Empty;
            return true;
        }

        [ExcludeFromCodeCoverage]
        public override string PLCAddressFormatHint
        {
            get { return "Format: <area><width><address>[x].<bit> (EX: DB1.DBB2, MB0, MW10, Q0.0)"; }
        }

        /// <summary>
        /// Rebuilds the address without the element count, so "MW10[4]" gives "MW10". With a bit,
        /// data-block addresses keep the width, so "DB1.DBX0.1" is unchanged. Other areas drop it,
        /// so "Q0.0" gives "Q0.0" and not "QX0.0". An address that fails to parse gives an empty
        /// string.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override string PLCAddressFromUserAddress(Tag tag)
        {
            if (!ParseTagAddress(tag.Address, out string area, out char width, out short address, out short bit, out short count))
                return string.Empty;
            if (bit >= 0)
            {
                if (area.StartsWith("DB"))
                {
                    return area + width.ToString() + address.ToString() + "." + bit.ToString();
                }
                else
                {
                    return area + address.ToString() + "." + bit.ToString();
                }
            }
            else
            {
                return area + width.ToString() + address.ToString() ;
            }
        }

        /// <summary>
        /// A blank model falls back to Model.S7_200 here. Every model in the table lists the same
        /// thirteen tag classes. With input, only input values found in the model's list survive,
        /// keyed by type name without the "Tag" suffix, so ByteArrayTag becomes "ByteArray".
        /// </summary>
        public override Dictionary<string, Type> FilterAllowedTagTypes(string model, Dictionary<string, Type> input = null)
        {
            if (string.IsNullOrWhiteSpace(model))
                model = System.Enum.GetName(typeof(Model), Model.S7_200); // default model = S7_200; 

            Dictionary<string, Type> collection = new Dictionary<string, Type>();

            // Built once and shared by all instances. A Model with no entry here gives an empty
            // result.
            if (m_supportedTypes == null)
            {
                // Entries exist for S7_200, S7_200_EM241, S7_300, S7_400 and S7_1200.
                m_supportedTypes = new Dictionary<Model, Type[]>
                {
                    { Model.S7_200, new Type[] {
                        typeof(BoolTag),
                        typeof(ByteTag),
                        typeof(CharTag),
                        typeof(IntTag),
                        typeof(DIntTag),
                        typeof(DWordTag),
                        typeof(RealTag),
                        typeof(StringTag),
                        typeof(ByteArrayTag),
                        typeof(CharArrayTag),
                        typeof(WordArrayTag),
                        typeof(IntArrayTag),
                        typeof(RealArrayTag)
                    } },
                    { Model.S7_200_EM241, new Type[] {
                        typeof(BoolTag),
                        typeof(ByteTag),
                        typeof(CharTag),
                        typeof(IntTag),
                        typeof(DIntTag),
                        typeof(DWordTag),
                        typeof(RealTag),
                        typeof(StringTag),
                        typeof(ByteArrayTag),
                        typeof(CharArrayTag),
                        typeof(WordArrayTag),
                        typeof(IntArrayTag),
                        typeof(RealArrayTag)
                    } },
                    { Model.S7_300, new Type[] {
                        typeof(BoolTag),
                        typeof(ByteTag),
                        typeof(CharTag),
                        typeof(IntTag),
                        typeof(DIntTag),
                        typeof(DWordTag),
                        typeof(RealTag),
                        typeof(StringTag),
                        typeof(ByteArrayTag),
                        typeof(CharArrayTag),
                        typeof(WordArrayTag),
                        typeof(IntArrayTag),
                        typeof(RealArrayTag)
                    } },
                    { Model.S7_400, new Type[] {
                        typeof(BoolTag),
                        typeof(ByteTag),
                        typeof(CharTag),
                        typeof(IntTag),
                        typeof(DIntTag),
                        typeof(DWordTag),
                        typeof(RealTag),
                        typeof(StringTag),
                        typeof(ByteArrayTag),
                        typeof(CharArrayTag),
                        typeof(WordArrayTag),
                        typeof(IntArrayTag),
                        typeof(RealArrayTag)
                    } },
                    { Model.S7_1200, new Type[] {
                        typeof(BoolTag),
                        typeof(ByteTag),
                        typeof(CharTag),
                        typeof(IntTag),
                        typeof(DIntTag),
                        typeof(DWordTag),
                        typeof(RealTag),
                        typeof(StringTag),
                        typeof(ByteArrayTag),
                        typeof(CharArrayTag),
                        typeof(WordArrayTag),
                        typeof(IntArrayTag),
                        typeof(RealArrayTag)
                    } },
                };
            }

            Model _model;
            if (Enum.TryParse(model, out _model) && m_supportedTypes.ContainsKey(_model))
            {
                if (input != null)
                {
                    Type[] allowedTypes = input.Values.Where(x => m_supportedTypes[_model].Contains(x)).ToArray();
                    foreach (var t in allowedTypes)
                    {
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

        public override string ConvertAddressFormat(string address, int incomingVersion, int outgoingVersion)
        {
            //latest version has no change
            return address;
        }
    }
}
