using System;
using Xamarin.Forms;
using SignaturePad.Forms;



namespace PelnoTra.Controls
{
	public class SignaturePadViewX : SignaturePadView
    {

        #region NotifyOfPropertyChange
        public event Action OnClear;
        #endregion

        #region ICommand Commands
        System.Windows.Input.ICommand _customClearCommand;
        public System.Windows.Input.ICommand CustomClearCommand {
            get => _customClearCommand;
            set {
                _customClearCommand = value;
                // Setting this property replaces DeleteCommand each time, so the pad's delete
                // action clears the drawing, raises OnClear and runs the custom command.
                DeleteCommand = new Command(() => {
                    Clear();
                    // Raised after Clear, so listeners see an already-empty pad.
                    OnClear?.Invoke();
                    _customClearCommand?.Execute(null);
                });
            }
        }
        #endregion

        public SignaturePadViewX() {}
    }
}
