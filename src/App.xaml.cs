using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using Zalsabex.BusinessCore;
using Zalsabex.RocketLaunch.Data;

namespace Zalsabex.RocketLaunch
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
