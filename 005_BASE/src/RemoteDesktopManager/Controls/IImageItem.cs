/*
 * Exposes an image together with the name displayed for it.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Controls
{
    public interface IImageItem
	{
		Core.Graphics.IImage Image { get; }
		String DisplayName { get; }
	}
}
