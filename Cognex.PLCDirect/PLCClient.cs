using Cognex.PLCDirect;
using System;
using System.ComponentModel;

namespace Cognex.PLC
{
    /// <summary>
    /// A user of one PLC server: holds its input and output tags and binds them to the server.
    /// </summary>
    public class PLCClient : IPLCClient
    {
        public PLCServer Server { get; set; }

        public BindingList<Tag> Inputs { get; set; } = new BindingList<Tag>();

        public BindingList<Tag> Outputs { get; set; } = new BindingList<Tag>();

        /// <summary>
        /// Raised when the value of one of the client's input tags changes; the sender is the tag.
        /// </summary>
        public event EventHandler InputChanged;

        public bool Connected => Server != null && Server.Connected;

        public PLCTagHelper TagHelper => Server?.TagHelper;

        public PLCType PLCType => Server.PLCType;

        public string ServerName => Server?.Name;

        public void SetConnected(bool value, PLCDisconnectReason reason = PLCDisconnectReason.Unknown)
        {
            Server?.SetConnected(value, reason);
        }

        public void OnInputChanged(object sender, EventArgs e)
        {
            InputChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Binds the tag to the server; an input tag is read from the PLC at once.
        /// </summary>
        public bool CreateOrUpdateItem(Tag tag)
        {
            return Server != null && Server.CreateOrUpdateItem(this, tag, Inputs.Contains(tag));
        }

        public bool DeleteItem(Tag tag)
        {
            return Server != null && Server.DeleteItem(this, tag);
        }
    }
}
