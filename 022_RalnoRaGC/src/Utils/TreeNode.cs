/*
 * Describes one node of a generic tree: keys, children, caption, path, order, a typed content
 * value and a Type, where every property only stores and returns its field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Utils
{
    public class TreeNode<T> : INotifyPropertyChanged
    {
        private string _key;
        /// <summary>
        /// ParentKey and ChildNodes are set independently, and nothing here checks that they agree.
        /// </summary>
        private string _parentKey;
        /// <summary>
        /// Stays null until assigned and keeps the caller's enumerable by reference.
        /// </summary>
        private IEnumerable<TreeNode<T>> _childNodes;
        private string _caption;
        private string _path;
        private T _nodeContent;
        /// <summary>
        /// Not derived from or checked against T or NodeContent.
        /// </summary>
        private Type _nodeType;
        private int _order;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }

        public IEnumerable<TreeNode<T>> ChildNodes
        {
            get { return _childNodes; }
            set { _childNodes = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public T NodeContent
        {
            get { return _nodeContent; }
            set { _nodeContent = value; }
        }

        public Type NodeType
        {
            get { return _nodeType; }
            set { _nodeType = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        

    }
}
