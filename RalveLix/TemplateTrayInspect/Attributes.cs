using System;

namespace TemplateTrayInspect
{
    /// <summary>
    /// Base class for named items that bind the underlying property to visual objects.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property)]
    public class DisplayElement : Attribute
    {
        /// <summary>
        /// This is also the dictionary key in GetDisplayElementProperties, so it must be unique
        /// among one type's properties of the same attribute kind.
        /// </summary>
        public string DisplayName;
        public DisplayElement(string displayName) => DisplayName = displayName;
    }

    [AttributeUsage(System.AttributeTargets.Property)]
    public class SizeProperty : DisplayElement
    {
        public SizeProperty(string displayName) : base(displayName)
        {
        }
    }
    /// <summary>
    /// Certain properties are how the count of shapes in each dimension 
    /// of the given type. These will be dynamically bound to UI elements.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property)]
    public class CountProperty : DisplayElement
    {
        public CountProperty(string displayName) : base(displayName)
        {
        }
    }
    /// <summary>
    /// A general attribute that the class authors can define that will 
    /// create a checkbox and enable the feature.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property)]
    public class OptionalProperty : DisplayElement
    {
        public OptionalProperty(string displayName) : base(displayName)
        {
        }
    }


    /// <summary>
    /// Used for any listable class attribute to create a UI button and
    /// create instances of the given class
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Class)]
    public class SelectableListItemInfo : Attribute
    {
        /// <summary>
        /// The name shown when offering the type. ItemType is the class to create for it.
        /// </summary>
        public string DisplayName { get; set; }
        public Type ItemType { get; set; }
        public SelectableListItemInfo(string displayName, Type type)
        {
            DisplayName = displayName;
            ItemType = type;
        }
    }


}
