using System;
using System.ComponentModel;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Linq;
using log4net;

namespace RalveLix
{
    /// <summary>
    /// A validation helper that ensures the specified setting can be converted to a valid Windows file name
    /// </summary>
    public class FileNameValidationHelper : IValidationHelper
    {
        /// <summary>
        /// Validates that a sting can be technically represented as a valid Windows file name
        /// </summary>
        /// <param name="value">The value to validate</param>
        /// <param name="node">The setting node to validate</param>
        /// <returns></returns>
        public string Validate(object value, SettingNode node)
        {
            // An empty return means the value is valid; any other return is the message shown to
            // the user. Null and non-string values fail with "Value is not a string".
            if (value is string s)
            {
                // Only printable ASCII characters (codes 32 to 126) are listed in the message.
                // Control characters are still rejected by the check below, but they are not
                // named.
                var invalidChars = new string(Path.GetInvalidFileNameChars().Where(x => x >= 32 && x <= 126).ToArray());
                // An empty string contains no invalid character, so it passes.
                if (s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return "Cannot contain any of '" + invalidChars + "'";
                }
                else
                {
                    return string.Empty;
                }
            }
            return "Value is not a string";
        }
    }

    /// <summary>
    /// A validation helper that ensures the specified setting can be converted to a valid Windows path
    /// </summary>
    public class PathValidationHelper : IValidationHelper
    {
        /// <summary>
        /// Validates that the specified path is valid
        /// </summary>
        /// <param name="value">The path to validate</param>
        /// <param name="node">The SettingNode referencing the given path</param>
        /// <returns></returns>
        public string Validate(object value, SettingNode node)
        {
            if (value is string path)
            {
                // An existing directory passes without any further file system access.
                if (Directory.Exists(path))
                {
                    return String.Empty;
                }

                // Validation creates a missing directory as a side effect, so a path that passes
                // here exists on disk afterwards. Every failure gives the same message, whether
                // from bad characters, a missing drive or denied access.
                try
                {
                    Directory.CreateDirectory(path);
                    return String.Empty;
                }
                catch (Exception)
                {
                    return String.Format("Path is not valid");
                }
            }
            return "Path is not a string";
        }
    }

    /// <summary>
    /// Specifies how a UserSetting attribute should be edited
    /// </summary>
    public enum SettingEditor
    {
        /// <summary>
        /// Bool editing. UI should contain a checkbox
        /// </summary>
        Bool,
        CheckBox = Bool,
        /// <summary>
        /// Number editing. UI should contain an up-down box limited to MinRange..MaxRange
        /// </summary>
        UpDown,
        /// <summary>
        /// Simple text editing. UI should contain a string edit box
        /// </summary>
        Text,

        /// <summary>
        /// Multiline text editing. UI should contain a multiline text box
        /// </summary>
        MultiLineText,
        /// <summary>
        /// Combobox editing. UI should contain a combobox
        /// </summary>
        ComboBox,
        /// <summary>
        /// File path UI editing.  Contains a button that will launch a file dialog to select the file
        /// </summary>
        FilePath,
        /// <summary>
        /// Files path UI editing.  Contains a button that will launch a file dialog to select multiple files
        /// </summary>
        FilesPath,
        /// <summary>
        /// Directory path UI editing.  Contains a button that will launch a folder dialog to select the folder
        /// </summary>
        DirPath,
        /// <summary>
        /// Datagridview UI editing. If the property is a datatable will display the contents in a editable datagridview.
        /// </summary>
        DataGridView,
        /// <summary>
        /// Collection UI editing. If the property is a collection will display the contents in a readonly listview.
        /// </summary>
        Collection
    }

    /// <summary>
    /// This attribute is use to reflect properties from a plugin into the setting UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class UserSettingAttribute : Attribute
    {
        /// <summary>
        /// Name for the setting.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { this._displayName = value; }
        }

        /// <summary>
        /// Is this setting editable by the user.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        /// <summary>
        /// Description/help about this setting, users can see this as a tooltip when editing the setting.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// How the setting should be edited.
        /// </summary>
        public SettingEditor Editor
        {
            get { return m_editor; }
            set { m_editor = value; }
        }

        /// <summary>
        /// Minimum value allowed
        /// </summary>
        public double MinRange { get; set; } = Double.NegativeInfinity;

        /// <summary>
        /// Maximum range allowed
        /// </summary>
        public double MaxRange { get; set; } = Double.PositiveInfinity;

        /// <summary>
        /// The number of decimal places when a number is displayed in the UI
        /// </summary>
        public Int32 DecimalPlaces { get; set; }

        /// <summary>
        /// The amount a number should be scaled when displayed in the UI
        /// </summary>
        public double DisplayScale { get; set; } = 1.0;

        /// <summary>
        /// Name of the PossibleValues listener property. This symbol must return a Dictionary(string, object)
        /// </summary>
        public string PossibleValuesName { get; set; }

        /// <summary>
        /// Type of the property validation helper. This validator must implement IValidationHelper.
        /// </summary>
        public Type Validater { get; set; }

        /// <summary>
        /// Name of the property visibility test method. This method must return a bool.
        /// </summary>
        public string VisibilityTestName { get; set; }

        /// <summary>
        /// True if the results of a change to this settings should be immediately refreshed in the UI.
        /// </summary>
        public bool RefreshOnChange { get; set; }

        private string _displayName;
        /// <summary>
        /// A setting is read-only unless the attribute sets ReadOnly = false. It uses a plain text
        /// editor unless Editor is set.
        /// </summary>
        private bool _readOnly = true;
        private string _description;
        private SettingEditor m_editor = SettingEditor.Text;
    }

    /// <summary>
    /// A collection of settings that can be used from an UI to display the properties of a runtime object.
    /// </summary>
    public class SettingNode
    {
        /// <summary>
        /// Name of the setting node
        /// </summary>
        public string Name { get; set; } = "None";

        /// <summary>
        /// Parent node of this node
        /// </summary>
        public SettingNode Parent { get; set; }

        /// <summary>
        /// Collection of child nodes of this node
        /// </summary>
        public SettingNodeCollection Nodes { get; set; }

        /// <summary>
        /// Reference to the object that is used to read/write properties
        /// </summary>
        public object ObjectReference { get; set; }

        /// <summary>
        /// Property info for this node.
        /// </summary>
        public PropertyInfo Property { get; set; }

        /// <summary>
        /// Desciption of the setting node
        /// </summary>
        public string Description { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates a new instance of the SettingNode class
        /// </summary>
        public SettingNode()
        {
            // Every node gets its child collection at construction, so Nodes is only null if
            // someone assigns null through its setter.
            Nodes = new SettingNodeCollection(this);
        }

        /// <summary>
        /// Sets the value for the property stored in this node
        /// </summary>
        /// <param name="value">The value the property will be set to</param>
        /// <returns>True if the value was successfully set on the property</returns>
        public bool SetValue(object value)
        {
            // The property is read from and written to the parent's ObjectReference, not this
            // node's. Without a parent holding an object, nothing is written and the call returns
            // false.
            if (this.Property != null && this.Parent != null && this.Parent.ObjectReference != null)
            {
                try
                {
                    var t = this.Property.PropertyType;

                    // A type whose direct base type is Enum counts as an enum here. A string is
                    // parsed case-sensitively by member name, and Enum.Parse also accepts numeric
                    // strings. Non-string values fall through to Convert.ChangeType.
                    if (t.BaseType == typeof(Enum)) //Handle enums given by name
                    {
                        if (value is string stringValue)
                        {
                            var properEnumValue = Enum.Parse(t, stringValue);
                            this.Property.SetValue(this.Parent.ObjectReference, properEnumValue);
                            return true;
                        }
                    }

                    //Convert the value to the property type
                    this.Property.SetValue(this.Parent.ObjectReference, Convert.ChangeType(value, t));
                    return true;

                }
                catch (Exception ex)
                {
                    // Conversion and setter failures are logged and reported only through the
                    // false return; they are never rethrown.
                    Log.Error($"Exception setting property value: {ex.Message}", ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the value for the property stored in this node
        /// </summary>
        /// <returns>The value for the property stored in this node</returns>
        public object GetValue()
        {
            // A null result can mean a missing property, parent or object, a failed read, or a
            // property whose value really is null. Callers cannot tell these apart.
            if (Property != null && Parent != null && Parent.ObjectReference != null)
            {
                try
                {
                    return Property.GetValue(Parent.ObjectReference, null);
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception getting property value: {ex.Message}", ex);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A collection of setting nodes.
    /// </summary>
    public sealed class SettingNodeCollection : ICollection<SettingNode>
    {
        private readonly SettingNode _parent;
        private List<SettingNode> _nodes = new List<SettingNode>();

        /// <summary>
        /// Creates a new instance of the SettingNodeCollection.
        /// </summary>
        /// <param name="parent">Parent of this node</param>
        public SettingNodeCollection(SettingNode parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// The total number of nodes in this collecion.
        /// </summary>
        public int Count
        {
            get { return _nodes.Count; }
        }

        /// <summary>
        /// Is this collection read only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Add a new node to this collection.
        /// </summary>
        /// <param name="item">node to add to this collection</param>
        public void Add(SettingNode item)
        {
            // Adding a node sets its Parent to this collection's owner. Duplicates are not
            // checked, so the same node can appear twice.
            _nodes.Add(item);
            item.Parent = _parent;
        }

        /// <summary>
        /// Clears all the nodes in this collection.
        /// </summary>
        public void Clear()
        {
            // Cleared nodes keep their Parent reference.
            _nodes.Clear();
        }

        /// <summary>
        /// Check if a node is containied in this collection.
        /// </summary>
        /// <param name="item">node to look for int his collection</param>
        /// <returns>true if in</returns>
        public bool Contains(SettingNode item)
        {
            return _nodes.Contains(item);
        }

        /// <summary>
        /// Copy the contents of the collection into an array.
        /// </summary>
        /// <param name="array">Array to copy the collection into</param>
        /// <param name="arrayIndex">Where to start in the array</param>
        public void CopyTo(SettingNode[] array, int arrayIndex)
        {
            _nodes.CopyTo(array, arrayIndex);
        }

        IEnumerator<SettingNode> IEnumerable<SettingNode>.GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        /// <summary>
        /// Remove a node from this collection.
        /// </summary>
        /// <param name="item">node to remove</param>
        /// <returns></returns>
        public bool Remove(SettingNode item)
        {
            // Only the first matching entry is removed, and the removed node keeps its Parent
            // reference. Matching uses reference equality, since SettingNode does not override
            // Equals.
            return _nodes.Remove(item);
        }
    }
}
