/*
 * Base for tags whose value is an array of T. Every assignment through Value calls SafeWrite and
 * keeps its result in m_valueWritten. SetValue, ClearValue and MatchesList convert incoming
 * elements to T with Convert.ChangeType, and they report a failed conversion as false or as no
 * change.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Cognex.PLCDirect
{
    public abstract class GenericArrayTag<T> : Tag
    {
        private T[] m_value = null;
        protected int? m_elements = null;

        public override Type DataType { get { return typeof(T[]); } }

        [XmlIgnore]
        public T[] Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // Arrays compare by reference, so a new array instance is stored even when its
                // contents are equal. Reassigning the same instance is skipped unless the last
                // SafeWrite returned false.
                if (m_value == null || m_value.Equals(value) == false || m_valueWritten == false)
                {
                    m_value = value;
                    m_valueWritten = SafeWrite();
                }
            }
        }

        [XmlIgnore]
        public override string DataTypeName
        {
            get
            {
                // Strips a trailing "Tag", so IntArrayTag reports IntArray; the setter discards
                // its input.
                string sName = this.GetType().Name;
                if (sName.EndsWith("Tag") && sName.Length > "Tag".Length)
                {
                    sName = sName.Substring(0, sName.Length - 3);
                }
                return sName;
            }
            set { }
        }

        [XmlAttribute]
        public override int Elements 
        { 
            get { return m_elements ?? 1; } 
            set
            {
                // Values below 1 are ignored, keeping the previous count or the default of 1.
                if (value >= 1)
                    m_elements = value;
            } 
        }

        public override object DisplayValue
        {
            get
            {
                if (Value == null)
                    return "[]";
                return string.Format("[{0}]", string.Join(",", Value));
            }
        }

        public override void ClearValue(string defaultString, int defaultInt)
        {
            T newValue = default(T);
            bool bConvert = false;
            
            // Only a string element type tries defaultString; other types convert defaultInt. For
            // example, a RealArrayTag with defaultInt 5 and Elements 3 becomes [5,5,5].
            if (typeof(T) == typeof(string))
            {
                try
                {
                    newValue = (T)Convert.ChangeType(defaultString, typeof(T));
                    bConvert = true;
                }
                catch { }
            }

            if (!bConvert)
            {
                try
                {
                    newValue = (T)Convert.ChangeType(defaultInt, typeof(T));
                    bConvert = true;
                }
                catch { }
            }

            // If neither conversion works, such as 300 into byte, Value stays unchanged.
            if (!bConvert)
                return;

            // Create new array with default values
            T[] newArray = (T[])Array.CreateInstance(typeof(T), this.Elements);
            for (int i = 0; i < newArray.Length; i++)
            {
                try
                {
                    newArray[i] = newValue;
                }
                catch { }
            }

            // Write new array to this tag
            this.Value = newArray;
        }

        /// <summary>
        /// True if any candidate is an array holding the same elements as the current value;
        /// elements are converted to T before comparing.
        /// </summary>
        public override bool MatchesList(params object[] values)
        {
            try
            {
                // The first element that fails to convert ends the search with false, even if a
                // later candidate would match.
                foreach (object value in values)
                {
                    if (Value != null && value is Array candidate &&
                        candidate.Cast<object>().Select(x => (T)Convert.ChangeType(x, typeof(T))).SequenceEqual(Value))
                        return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string GetValueString()
        {
            return (string)this.DisplayValue;
        }

        public override object GetValue()
        {
            return this.Value;
        }

        public override bool SetValue(object value, int bit = -1)
        {
            try
            {
                // An exact T[] is stored as the same instance, and its length is not checked
                // against Elements.
                if (value?.GetType() == this.DataType)
                {
                    this.Value = (T[])value;
                }
                else
                {
                    // Any other input must cast to object[]. For example, object[]{1, 2.5} gives a
                    // RealArrayTag [1, 2.5], while an int[] or null returns false.
                    Value = Array.ConvertAll<object, T>((object[])value, (x) =>
                    {
                        return (T)Convert.ChangeType(x, typeof(T));
                    });
                }
                    
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
