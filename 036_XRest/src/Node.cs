/*
 * One list item: an Id, a ParentId that ComboBoxXD nests it by (zero or below for roots), Content
 * whose first item is shown, and its TreeStore iterators.
 */
using Gtk;

namespace XRest
{
    public class Node
	{
		private TreeIter _iter;
		private TreeIter _parentIter;
		public TreeIter ParentIter
		{
			get
			{
				return _parentIter;
			}
			set
			{
				_parentIter = value;
			}
		}

		public TreeIter Iter
		{
			get
			{
				return _iter;
			}
			set
			{
				_iter = value;
			}
		}
		public int Id { get; set; }
		public int ParentId { get; set; }
		public object[] Content { get; set; }
		
		public Node (int id, int parentId, params object[] content)
		{
			Id = id;
			ParentId = parentId;
			Content = content;
		}
		
		public Node ()
		{
		}
	}
}
