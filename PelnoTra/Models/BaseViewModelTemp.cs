/*
 * Standalone INotifyPropertyChanged base: SetProperty writes a backing field and raises
 * PropertyChanged only when the new value differs, returning whether it did.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace PelnoTra.Models
{
    public class BaseViewModelTemp : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals handles nulls on either side and compares values, so setting 5 over 5
            // returns false and raises no event.
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
