/*
 * A counter that raises change notifications. It holds a count, an order given both as an int and
 * as a CounterOrder, and a percentage string refreshed by UpdatePercentage from a given total. Its
 * change callbacks are set-only.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using APTAT.Core.Valkyrie;

namespace CALVIVAN.Application.Models
{
	public interface IScanCounter : INotifyPropertyChanged
	{
		int Count { get; set; }
		bool IsEnabled { get; }
		bool IsSelected { get; set; }
		int Order { get; }
		string Percentage { get; }
        CounterOrder OrderAsEnum { get; }
		void UpdatePercentage(int total);
		bool Valid { get; }
		System.Action<IScanCounter> CountChanged { set; }
        System.Action<IScanCounter> SelectionChanged { set; }
    }
}
