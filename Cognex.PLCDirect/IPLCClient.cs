/*
 * Contract for a client tied to one PLCServer. It reports and sets connection state with a
 * disconnect reason, exposes its input and output tag lists, and creates, updates or deletes tag
 * items. SLMPPLCServer wires tag value changes to OnInputChanged.
 */
using System.ComponentModel;


namespace Cognex.PLCDirect
{
    public interface IPLCClient
    {
        bool Connected { get; }
        void SetConnected(bool value, PLCDisconnectReason reason = PLCDisconnectReason.Unknown);
        PLCTagHelper TagHelper { get; }

        /// <summary>
        /// Get PLC Type
        /// </summary>
        PLCType PLCType { get; }

        void OnInputChanged(object sender, System.EventArgs e);

        string ServerName { get; }

        PLCServer Server { get; set; }

        BindingList<Tag> Inputs { get; }

        BindingList<Tag> Outputs { get; }

        bool CreateOrUpdateItem(Tag tag);
        bool DeleteItem(Tag tag);
    }
}
