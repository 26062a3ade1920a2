/*
 * One side menu entry: its caption and the page type it opens.
 */
using System;
using Xamarin.Forms;

namespace EasyIoTCloud.Pages
{
	public class MasterPageItem
	{
		public string Title { get; set; }

		public Type TargetType { get; set; }
	}
}
