/*
 * Base INotifyPropertyChanged implementation whose SetProperty stores a value and raises the event
 * only when the value differs from the current one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelnoTra.Models
{
	public class PropertyChangedModel : INotifyPropertyChanged
	{

        public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Copying the handler first means a subscriber removed between the null check and the
			// call cannot cause a null invocation.
			var changed = PropertyChanged;
			if (changed != null)
			{
				changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			// object.Equals decides equality, so reference types without an Equals override
			// compare by reference; an equal value returns false and raises nothing.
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
