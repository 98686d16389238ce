/*
 * Stand-in for vbAccelerator's wrapper of the Windows shell's system image list, which is not
 * available: only what Link.ImageSource calls. Each index names a path handed to IconIndex, and
 * Icon asks System.Drawing for the icon associated with that path, whatever size is requested.
 */
using System.Collections.Generic;
using System.Drawing;

namespace vbAccelerator.Components.ImageList
{
	public enum SysImageListSize
	{
		extraLargeIcons
	}

	public class SysImageList
	{
		private readonly List<string> _paths = new List<string>();

		public SysImageList(SysImageListSize size)
		{
		}

		public int IconIndex(string path)
		{
			_paths.Add(path);
			return _paths.Count - 1;
		}

		public Icon Icon(int index)
		{
			return System.Drawing.Icon.ExtractAssociatedIcon(_paths[index]);
		}
	}
}
