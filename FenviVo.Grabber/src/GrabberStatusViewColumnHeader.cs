/*
 * A list-view column header that keeps its own ascending or descending flag, which callers can
 * read and flip when sorting by it.
 */
using System.Windows.Forms;

namespace FenviVo.Grabber
{
	public class GrabberStatusViewColumnHeader : System.Windows.Forms.ColumnHeader
	{
		/// <summary>
		/// Starts ascending, so the first read of IsAscending returns true.
		/// </summary>
		private SortOrder			_sortOrder = System.Windows.Forms.SortOrder.Ascending;

		public GrabberStatusViewColumnHeader(string text,int width,HorizontalAlignment textAlign)
		{
			base.Text = text;
			base.TextAlign = textAlign;
			base.Width = width;
		}
		public bool IsAscending
		{
			get { return SortOrder.Ascending == _sortOrder; }	
			set { _sortOrder = (value ? SortOrder.Ascending : SortOrder.Descending); }	
		}
	}
}
