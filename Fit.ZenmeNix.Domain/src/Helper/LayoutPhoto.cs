/*
 * Width and height of a photo; layouts use only their ratios and orientation.
 */
using System;

namespace Fit.ZenmeNix.Domain.Helper
{
	public class LayoutPhoto
	{
		public Double Height;
		public Double Width;
	}
}
