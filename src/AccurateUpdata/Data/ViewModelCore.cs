/*
 * Base view model: derived setters pass the property's name to RaisePropertyChanged, which
 * notifies any attached handlers.
 */
using System.ComponentModel;

namespace AccurateUpdata.Data
{
	/// <summary>
	/// 视图模型基类：属性变更通知
	/// </summary>
	public class ViewModelCore : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
