/*
 * Pairs a stored value with its display text, which ToString returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace TempoStation
{
	public class ValueItem
	{
		public string Value { get; set; }
		public string Display { get; set; }

		public override string ToString()
		{
			return Display;
		}
	}
}
