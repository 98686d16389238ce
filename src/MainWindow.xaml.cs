using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using Microsoft.Win32;
using Zalsabex.RocketLaunch.Data;
using Zalsabex.BusinessCore;
using System.Windows.Interop;

namespace Zalsabex.RocketLaunch
{
	partial class MainWindow
	{
	}
}
