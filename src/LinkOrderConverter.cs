/*
 * Turns a group's Links into a new array sorted by Index, so that each time the group raises
 * "Links" its view gets a fresh copy in the current order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zalsabex.RocketLaunch.Data;

namespace Zalsabex.RocketLaunch
{
	[ValueConversion(typeof(IEnumerable<Link>), typeof(IEnumerable<Link>))]
	public class LinkOrderConverter : IValueConverter
	{
		#region IValueConverter members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var links = value as IEnumerable<Link>;
			if (links == null)
				return null;
			return links.OrderBy(it => it.Index).ToArray();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
