/*
 * Base for single-value tags of type T, whose Value setter calls SafeWrite and records the result
 * in m_valueWritten. SetValue converts an incoming object, or the first element of an array, into
 * T. Given a bool plus a bit index, it instead sets or clears one bit of the current integer Value
 * and assigns the result back through the setter. GenericNumericTag narrows clearing to defaultInt
 * only.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace Cognex.PLCDirect
{
    public abstract class GenericTag<T> : Tag
    {
        private T m_value = default(T);

        public override Type DataType { get { return typeof(T); } }

        [XmlIgnore]
        public T Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // The test m_value == null can only hold for reference types such as string; for
                // value types the Equals test decides. An equal value is reassigned, calling
                // SafeWrite again, only while m_valueWritten is false.
                if (m_value == null || !m_value.Equals(value) || m_valueWritten == false)
                {
                    m_value = value;
                    m_valueWritten = SafeWrite();
                }
            }
        }

        [XmlIgnore]
        public override string DataTypeName {
            get
            {
                // Strips a trailing "Tag", so IntTag reports Int and WStringTag reports WString;
                // the setter discards its input.
                string sName = this.GetType().Name;
                if (sName.EndsWith("Tag") && sName.Length > "Tag".Length)
                {
                    sName = sName.Substring(0, sName.Length - 3);
                }
                return sName;
            }
            set { }
        }

        /// <summary>
        /// Scalar tags always report one element and ignore assignments.
        /// </summary>
        [XmlAttribute]
        public override int Elements { get { return 1; } [ExcludeFromCodeCoverage]set { } }

        public override string GetValueString()
        {
            try
            {
                // Convert.ToString uses the current culture, so 1.5 can appear as "1,5" in some
                // locales.
                return Convert.ToString(Value);
            }
            catch
            {
            }
            return null;
        }

        public override object GetValue()
        {
            return Value;
        }

        public override object DisplayValue { get { return Value; } }
        
        public override bool SetValue(object value, int bit = -1)
        {
            bool error = false;
            try
            {
                // Bit mode tests the type of the current Value, not of the argument, and converts
                // it to a matching integer before masking.
                if (bit >= 0 && value is bool)
                {
                    // Set bit within integer type tag
                    bool bValue = (bool)value;
                    if (bValue)
                    {
                        // Turn bit on
                        if (this.Value is byte)
                        {
                            byte nValue = (byte)Convert.ChangeType(this.Value, typeof(byte));
                            nValue = (byte)(nValue | (byte)(1 << bit));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(byte));
                        }
                        else if (this.Value is short)
                        {
                            // For example, an IntTag holding 5 with bit 3 turned on becomes 5 | 8
                            // = 13.
                            short nValue = (short)Convert.ChangeType(this.Value, typeof(short));
                            nValue = (short)(nValue | ((short)(1 << bit)));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else if (this.Value is ushort)
                        {
                            ushort nValue = (ushort)Convert.ChangeType(this.Value, typeof(ushort));
                            nValue = (ushort)(nValue | ((ushort)(1 << bit)));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else if (this.Value is int)
                        {
                            int nValue = (int)Convert.ChangeType(this.Value, typeof(int));
                            nValue = nValue | (1 << bit);
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else if (this.Value is uint)
                        {
                            uint nValue = (uint)Convert.ChangeType(this.Value, typeof(uint));
                            nValue = (uint)(nValue | ((uint)(1 << bit)));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else
                        {
                            // Current values with no branch, such as bool, long, float or string,
                            // end here, and the method returns false.
                            error = true;
                            throw new NotImplementedException();
                        }
                    }
                    else
                    {
                        // Turn bit off
                        if (this.Value is byte)
                        {
                            byte nValue = (byte)Convert.ChangeType(this.Value, typeof(byte));
                            nValue = (byte)(nValue & ~(byte)(1 << bit));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else if (this.Value is short)
                        {
                            // For example, turning off bit 0 of 5 gives 5 & ~1 = 4.
                            short nValue = (short)Convert.ChangeType(this.Value, typeof(short));
                            nValue = (short)(nValue & ~(short)(1 << bit));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else if (this.Value is ushort)
                        {
                            ushort nValue = (ushort)Convert.ChangeType(this.Value, typeof(ushort));
                            nValue = (ushort)(nValue & ~(ushort)(1 << bit));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else if (this.Value is int)
                        {
                            int nValue = (int)Convert.ChangeType(this.Value, typeof(int));
                            nValue = nValue & ~(1 << bit);
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else if (this.Value is uint)
                        {
                            uint nValue = (uint)Convert.ChangeType(this.Value, typeof(uint));
                            nValue = (uint)(nValue & ~(uint)(1 << bit));
                            this.Value = (T)Convert.ChangeType(nValue, typeof(T));
                        }
                        else
                        {
                            error = true;
                            throw new NotImplementedException();
                        }
                    }
                }
                else
                {
                    // A bit index with a non-bool argument returns false. Otherwise an array
                    // contributes only its first element, so object[]{7} gives an IntTag the value
                    // 7. An empty array or a null argument throws, and the method returns false.
                    if (bit >= 0)
                    {
                        error = true;
                        throw new NotImplementedException();
                    }
                    else if (value.GetType().IsArray)
                        this.Value = (T)Convert.ChangeType(((Array)value).GetValue(0), typeof(T));
                    else
                        this.Value = (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch (SocketException)
            {
                // A SocketException from any step in the try reaches the caller instead of
                // becoming false.
                throw;
            }
            catch (Exception)
            {
                error = true;
            }
            return !error;
        }

        public override bool MatchesList(params object[] values)
        {
            try
            {
                foreach (object value in values)
                {
                    // Only bool, byte and char are compared against the same type, while short and
                    // int are compared against either. So an IntTag holding 5 matches the int 5,
                    // but values such as uint, long, float or string never match here.
                    if (Value is bool && value is bool)
                    {
                        bool bValue = (bool)value;
                        if ((bool)Convert.ChangeType(Value, typeof(bool)) != bValue)
                            continue;
                        return true;
                    }
                    else if (Value is byte && value is byte)
                    {
                        byte nValue = (byte)value;
                        if ((byte)Convert.ChangeType(Value, typeof(byte)) != nValue)
                            continue;
                        return true;
                    }
                    else if (Value is char && value is char)
                    {
                        char cValue = (char)value;
                        if ((char)Convert.ChangeType(Value, typeof(char)) != cValue)
                            continue;
                        return true;
                    }
                    else if ((Value is short || Value is int) && (value is short || value is int))
                    {
                        if ((int)Convert.ChangeType(Value, typeof(int)) == Convert.ToInt32(value))
                            return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries defaultString first, so a bool tag cleared with "true" becomes true. When that
        /// conversion throws, it tries defaultInt instead, and if both fail Value is unchanged.
        /// </summary>
        public override void ClearValue(string defaultString, int defaultInt)
        {
            bool bConvert = true;
            try
            {
                this.Value = (T)Convert.ChangeType(defaultString, typeof(T));
            }
            catch (Exception)
            {
                bConvert = false;
            }

            if (bConvert)
                return;

            bConvert = true;
            try
            {
                this.Value = (T)Convert.ChangeType(defaultInt, typeof(T));
            }
            catch (Exception)
            {
                bConvert = false;
            }
        }
    }

    /// <summary>
    /// Numeric tags clear from defaultInt only and ignore defaultString.
    /// </summary>
    public abstract class GenericNumericTag<T> : GenericTag<T>
    {
        public override void ClearValue(string defaultString, int defaultInt)
        {
            try
            {
                // An out-of-range value, such as 300 for a ByteTag, throws and falls back to
                // default(T), which is 0. A RealTag cleared with 5 becomes 5.
                this.Value = (T)Convert.ChangeType(defaultInt, typeof(T));
            }
            catch
            {
                try
                {
                    this.Value = default(T);
                }
                catch
                {
                }
            }
        }
    }
}
