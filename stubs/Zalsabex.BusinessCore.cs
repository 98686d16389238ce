/*
 * Stand-in for the maker's Zalsabex.BusinessCore library, which is not available: only the
 * business object base that src/Data uses. It raises property changes for the window's bindings;
 * Validate is the hook every setter calls, and this project defines no rule for it.
 */
using System.ComponentModel;

namespace Zalsabex.BusinessCore
{
	public abstract class BusinessObjectBase<T> : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Short descriptive name of the object
		/// </summary>
		public abstract string Descriptor { get; }

		protected virtual void Validate()
		{
		}

		protected void SendPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
