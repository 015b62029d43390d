/*
 * Raises ValueChanged with empty arguments, copying the delegate to a local first so an
 * unsubscribe between the check and the call cannot leave it null.
 */
using System;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    public partial class DecimalEntry : Entry
    {
        public event EventHandler ValueChanged;

        protected void OnValueChanged()
        {
            var tempHandler = ValueChanged;
            if (tempHandler != null)
                tempHandler.Invoke(this, new EventArgs());
        }
    }
}
