/*
 * Shows a shape-specific VisionPro edit control inside a closeable display for editing one
 * region's shape precisely. SetTypeAndShape must run first: it creates the editor, hands it the
 * shape and sizes the display around it. Until then, Shape reads null and writes are ignored.
 */
using System;
using System.Windows.Forms;
using Cognex.VisionPro;

namespace RalveLix.DisplayControls
{
    public class RegionEditDisplay : CloseableDisplay
    {
        private CogShapeEditControlBaseV2 _editor = null;

        public ICogShape Shape
        {
            get
            {
                // The shape is read through reflection on a property named "Subject". If there is
                // no editor, the null-conditional skips the whole chain and the getter returns
                // null.
                return (ICogShape)_editor?.GetType().GetProperty("Subject").GetValue(_editor);
            }
            set
            {
                _editor?.SetSubjectAndInitialize(value);
            }
        }

        public bool SetTypeAndShape(Type editorType, ICogShape shape)
        {
            // This also covers a null editorType, because IsAssignableFrom(null) is false. The log
            // then prints "null" for the name.
            if (!typeof(CogShapeEditControlBaseV2).IsAssignableFrom(editorType))
            {
                EiDisplay.Log.ErrorFormat("Region shape cannot be precision edited: {0}", editorType?.Name ?? "null");
                return false;
            }
            
            if (shape == null)
            {
                EiDisplay.Log.ErrorFormat("No shape to edit");
                return false;
            }

            _editor = (CogShapeEditControlBaseV2)Activator.CreateInstance(editorType);
            Controls.Add(_editor);
            Shape = shape;
            _editor.HideSelectedSpaceName = true;

            // The editor sits 3 pixels below the title and the display grows to fit it with a 3
            // pixel margin. For example, an editor whose bottom is at 123 gives a display height
            // of 126.
            _editor.Top = lblTitle.Bottom + 3;
            _editor.Left = 3;
            Height = _editor.Bottom + 3;
            Width = _editor.Right + 3;
            return true;
        }
    }
}
