/*
 * Backs the launcher window. It exposes the groups sorted by Index, the text fields for a new
 * group name and a run command, and the pin state, and it carries out the user's edits and
 * launches against the shared ApplicationContext. Each edit changes the data objects, whose
 * collection handlers keep Index values in order, then raises LinkContainers so bindings fetch a
 * fresh sorted copy. Launches go through WindowStateManager, which hides the window and shows
 * errors in a tray balloon. CommitContext is the call that hands pending changes to the context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using Zalsabex.RocketLaunch.Data;

namespace Zalsabex.RocketLaunch
{
	public class MainViewModel : INotifyPropertyChanged
	{
		private readonly ApplicationContext _context;
		private readonly WindowStateManager _windowStateManager;

		public MainViewModel(ApplicationContext context, WindowStateManager windowStateManager)
		{
			_windowStateManager = windowStateManager;
			_context = context;
		}

		public IEnumerable<LinkContainer> LinkContainers
		{
			get
			{
				// Returns a new sorted array on every read, so the view only sees changes when
				// LinkContainers is raised again.
				return _context.LinkContainers.OrderBy(it => it.Index).ToArray();
			}
		}

		private string _newLinkContainerName = null;
		public string NewLinkContainerName
		{
			get
			{
				return _newLinkContainerName;
			}
			set
			{
				_newLinkContainerName = value;
				OnPropertyChanged("NewLinkContainerName");
			}
		}

		private string _runCommand = null;
		public string RunCommand
		{
			get
			{
				return _runCommand;
			}
			set
			{
				_runCommand = value;
				OnPropertyChanged("RunCommand");
			}
		}

		private bool _isPinned = false;
		public bool IsPinned
		{
			get
			{
				return _isPinned;
			}
			set
			{
				_isPinned = value;
				OnPropertyChanged("IsPinned");
				OnPropertyChanged("IsPinnedVisibility");
			}
		}

		/// <summary>
		/// Hidden rather than Collapsed keeps the pin marker's layout space while unpinned.
		/// </summary>
		public Visibility IsPinnedVisibility
		{
			get
			{
				return IsPinned ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public void AddLink(LinkContainer linkContainer, string path)
		{
			var link = _context.CreateInstance<Link>(() => new Link { Path = path });
			// Adding through Links runs the group's BeforeAdd handler, which gives the new
			// shortcut the next Index.
			linkContainer.Links.Add(link);
			OnPropertyChanged("LinkContainers");
		}

		public void RemoveLink(Link link)
		{
			MessageBoxResult dr = System.Windows.MessageBox.Show("Really remove this link?", "Attention", MessageBoxButton.YesNo);
			if (dr == MessageBoxResult.Yes)
			{
				link.LinkContainer.Links.Remove(link);
				OnPropertyChanged("LinkContainers");
			}
		}

		public void RemoveLinkContainer(LinkContainer linkContainer)
		{
			MessageBoxResult dr = System.Windows.MessageBox.Show("Really remove this container and all its links?", "Attention", MessageBoxButton.YesNo);
			if (dr == MessageBoxResult.Yes)
			{
				_context.LinkContainers.Remove(linkContainer);
				OnPropertyChanged("LinkContainers");
			}
		}

		public void AddLinkContainer()
		{
			if (NewLinkContainerName != null && NewLinkContainerName.Trim() != string.Empty)
			{
				var newContainer = _context.CreateInstance<LinkContainer>(() => new LinkContainer { Name = NewLinkContainerName });
				_context.LinkContainers.Add(newContainer);
				OnPropertyChanged("LinkContainers");
				// Blank or whitespace names are ignored by the check above. Clearing the name here
				// raises its change, which empties the bound input.
				NewLinkContainerName = string.Empty;
			}
		}

		public void RunLink(Link link)
		{
			Run(link.Path, string.Empty);
		}

		public void Run()
		{
			Run(RunCommand, string.Empty);
		}

		private void Run(string command, string args)
		{
			// The process starts on its own thread with shell execution, using the command's
			// folder as working directory. Any failure, including a bad path, is caught on that
			// thread and shown as a balloon, while the window is hidden at once without waiting.
			new Thread(delegate()
				{
					try
					{
						Process.Start(new ProcessStartInfo 
						{ 
							WorkingDirectory = Path.GetDirectoryName(command),
							FileName = command, 
							Arguments = args,
							UseShellExecute = true
						});	
					}
					catch (Exception ex)
					{
						_windowStateManager.Inform("The application could not be started", ex.Message);
					}
				}).Start();

			_windowStateManager.Minimize();
		}

		public void CommitContext()
		{
			_context.Commit();
		}

		public void MoveLinkContainerUp(LinkContainer linkContainer)
		{
			linkContainer.SendLeft();
			OnPropertyChanged("LinkContainers");
		}

		public void MoveLinkContainerDown(LinkContainer linkContainer)
		{
			linkContainer.SendRight();
			OnPropertyChanged("LinkContainers");
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
