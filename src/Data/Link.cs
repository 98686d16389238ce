/*
 * Models one shortcut: a file path, an optional display name, its position Index inside its group,
 * and an icon image read from the system for that path. Ordering works like group ordering: a
 * shortcut swaps Index with a neighbour inside LinkContainer.Links, then calls
 * InformLinkIndexChanged on the group so views bound to Links refresh. The group is read through
 * the MasterRef created in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.BusinessCore;
using Zalsabex.Stasy;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.RocketLaunch.Data
{
	/// <summary>
	/// Specify the subset of Link's properties that you want to include in the generated Sync-Bundles. In order to improve performance, you should
	/// always select the minimum set required by your software.
	/// 
	/// Example: [IncludeInSerialization]     int    _quantity;      // Only the value of primitive typed fields, marked with the [IncludeInSerialization] attribute will be included in the Sync-File.
	/// </summary>
	public class Link : BusinessObjectBase<LinkContainer>
	{
		[IncludeInSerialization]
		internal Guid _id = Guid.NewGuid();

		/// <summary>
		/// Gets the business context. Not meant for client code
		/// </summary>
		[BusinessContext]
		private ApplicationContext Context { get; set; }

		/// <summary>
		/// Gets Link's primary key
		/// </summary>
		[PrimaryKey]
		public Guid ID
		{
			get { return _id; }
		}

		[IncludeInSerialization]
		internal Guid _linkContainerID = default(Guid);

		[ForeignKey(typeof(LinkContainer))]
		private Guid LinkContainerID
		{
			get { return _linkContainerID; }
			set { _linkContainerID = value; }
		}

		private MasterRef<LinkContainer> _linkContainerRef;

		/// <summary>
		/// Gets LinkContainer
		/// </summary>
		/// <value>LinkContainer</value>
		public LinkContainer LinkContainer
		{
			get { return _linkContainerRef.Value; }
		}

		[IncludeInSerialization]
		internal string _path = string.Empty;

		/// <summary>
		/// Accesses a Link object's Path property
		/// </summary>
		public string Path
		{
			get { return _path; }
			set
			{
				_path = value;
				Validate();

				SendPropertyChanged("Path");
				// ImageSource depends on Path, so its change is announced as well.
				SendPropertyChanged("ImageSource");
			}
		}

		private System.Windows.Media.Imaging.BitmapSource _imageSource;
		private string _imageSourcePath;

		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// On the first read with a non-empty Path, asks the system image list for the extra-large
		/// icon of that path and converts it to a WPF bitmap, then releases the icon and the GDI
		/// bitmap. The result is kept in _imageSource, with the Path it was read for in
		/// _imageSourcePath, and returned on later reads until Path changes.
		/// An empty Path yields null, which AmbilightConverter turns into its default white brush.
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource ImageSource
		{
			get
			{
				if (!string.IsNullOrEmpty(this.Path))
				{
					if (this._imageSource == null || this._imageSourcePath != this.Path)
					{
						var iconProvider = new vbAccelerator.Components.ImageList.SysImageList(vbAccelerator.Components.ImageList.SysImageListSize.extraLargeIcons);
						var iconIndex = iconProvider.IconIndex(this.Path);
						using (var icon = iconProvider.Icon(iconIndex))
						using (var bitmap = icon.ToBitmap())
						{
							var hBitmap = bitmap.GetHbitmap();
							try
							{
								this._imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
							}
							finally
							{
								DeleteObject(hBitmap);
							}
						}
						this._imageSourcePath = this.Path;
					}
					return this._imageSource;
				}
				return null;
			}
		}

		[IncludeInSerialization]
		internal int _index = 0;

		/// <summary>
		/// Accesses a Link object's Index property
		/// </summary>
		public int Index
		{
			get { return _index; }
			set
			{
				_index = value;
				Validate();

				SendPropertyChanged("Index");
			}
		}

		[IncludeInSerialization]
		internal string _displayName = string.Empty;

		/// <summary>
		/// Accesses a Link object's DisplayName property
		/// </summary>
		public string DisplayName
		{
			get {

				// An empty stored name falls back to the file name without extension, so Path
				// C:\Tools\editor.exe shows as editor; setting an empty name brings that fallback
				// back.
				if (string.IsNullOrEmpty(this._displayName))
					return System.IO.Path.GetFileNameWithoutExtension(Path);
				return this._displayName; 
			
			}
			set 
			{
				_displayName = value;
				Validate();

				SendPropertyChanged("DisplayName");
			}
		}


		public Link()
		{
			_linkContainerRef = new MasterRef<LinkContainer>();
		}

		public void SendLeft()
		{
			this.TrySwitchPositions(this.Index - 1);
		}

		public void SendRight()
		{
			this.TrySwitchPositions(this.Index);
		}

		/// <summary>
		/// Same pair swap as for groups: leftIndex and leftIndex + 1 exchange values when 1 &lt;=
		/// leftIndex &lt; the number of shortcuts in the group; otherwise nothing happens.
		/// </summary>
		private void TrySwitchPositions(int leftIndex)
		{
			if (leftIndex >= this.LinkContainer.Links.Count())
			{
				return;
			}
			if (leftIndex <= 0)
			{
				return;
			}

			var left = this.LinkContainer.Links.Single(it => it.Index == leftIndex);
			var right = this.LinkContainer.Links.Single(it => it.Index == leftIndex + 1);
			left.Index += 1;
			right.Index -= 1;

			// Setting Index on the shortcuts raises nothing on the group, so the group raises its
			// Links change here to refresh views of the order.
			this.LinkContainer.InformLinkIndexChanged();
		}

		/// <summary>
		/// Short descriptive name of Link
		/// </summary>
		public override string Descriptor
		{
			get { return this.DisplayName; }
		}

		/// <summary>
		/// Returns a meaningful string for debugging
		/// </summary>
		public override string ToString()
		{
			return Descriptor;
		}
	}
}
