/*
 * Controls when the launcher window shows and hides. It owns a tray icon that reopens the window,
 * hides the window on deactivation unless pinned, and reports messages as balloon tips. Clicking
 * the tray icon while the window is open first deactivates and hides the window, then delivers
 * MouseDown and Click. The time of the last hide lets those handlers tell that case apart, so the
 * click does not reopen the window.
 */
using System;
using System.Windows;
using Forms = System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace Zalsabex.RocketLaunch
{
	/// <summary>
	/// Helper class that manages the way the main window behaves when the user switches focus to other windows/applications
	/// </summary>
	public class WindowStateManager : IDisposable
	{
		private Forms.NotifyIcon _notifyIcon;
		private bool _notifyIconWasClicked = false;
		private DateTime _lastDeactivationTime = DateTime.Now;
		private readonly MainWindow _parent;

		public WindowStateManager(MainWindow parent, string title)
		{
			this._parent = parent;
			this._parent.Deactivated += new EventHandler(_parent_Deactivated);

			_notifyIcon = new Forms.NotifyIcon();
			_notifyIcon.Text = title;
			// The tray icon uses the icon associated with the running executable.
			_notifyIcon.Icon = Icon.ExtractAssociatedIcon(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
			_notifyIcon.Click += new EventHandler(_notifyIcon_Click);
			_notifyIcon.MouseDown += new Forms.MouseEventHandler(_notifyIcon_MouseDown);
			_notifyIcon.ContextMenu = new Forms.ContextMenu(new Forms.MenuItem[] 
			{ 
				new Forms.MenuItem("Close", delegate(object s, EventArgs e)
					{
						parent.Visibility = Visibility.Hidden;
						parent.Close();
					}), 
			});

			// The tray icon starts hidden; IsNotifyIconVisible must be set to true for it to
			// appear.
			IsNotifyIconVisible = false;
		}

		#region Properties

		public bool IsNotifyIconVisible
		{
			get
			{
				return this._notifyIcon.Visible;
			}
			set
			{
				this._notifyIcon.Visible = value;
			}
		}

		#endregion

		#region Public methods

		public void Minimize()
		{
			this._parent.IsPinned = false;
			this._parent.Visibility = Visibility.Hidden;
		}

		public void Inform(string title, string message)
		{
			this._notifyIcon.BalloonTipText = message;
			this._notifyIcon.BalloonTipTitle = title;
			this._notifyIcon.ShowBalloonTip(2000);
		}

		#endregion

		#region Event Handlers

		void _notifyIcon_Click(object sender, EventArgs e)
		{
			if (!this._notifyIconWasClicked)
			{
				this._parent.Visibility = Visibility.Visible;
				this._parent.Activate();
			}
		}

		void _notifyIcon_MouseDown(object sender, Forms.MouseEventArgs e)
		{
			// A press within 50 ms of an automatic hide is taken as the press that caused the
			// hide, and Click then leaves the window hidden.
			if ((DateTime.Now - _lastDeactivationTime).TotalMilliseconds < 50)
				_notifyIconWasClicked = true;
			else
				_notifyIconWasClicked = false;
		}

		void _parent_Deactivated(object sender, EventArgs e)
		{
			if (!this._parent.IsPinned)
			{
				this._lastDeactivationTime = DateTime.Now;
				this._parent.Visibility = Visibility.Hidden;
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// The field is set to null, so no member may be used after Dispose.
			this._notifyIcon.Dispose();
			this._notifyIcon = null;
		}

		#endregion
	}
}
