/*
 * Adds display data to a Node: a sort order, an icon location and three flags, which are plain
 * stored values, plus an Icon property that turns the stored location into a WPF image on demand.
 */
using System;
using System.Windows.Media;
using RalnoRa.GC.Core.Utils;
using System.Windows.Media.Imaging;
using System.Windows;

namespace RalnoRa.GC.Utils
{
    public class ExtendedNode : Node
    {
        private int _order;
        private Uri _iconPath;
        private bool _isParent;
        private bool _isFavorites;
        private bool _includeSelf;

        /// <summary>
        /// Both constructors only forward their arguments to the base Node, so the extra properties
        /// start at their defaults (0, null, false).
        /// </summary>
        public ExtendedNode(string key, string caption, string commandId = null) : base(key, caption, commandId) { }
        public ExtendedNode(int idFamily, string caption) : base(idFamily, caption) { }

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
            }
        }

        public Uri IconPath
        {
            get
            {
                return _iconPath;
            }
            set
            {
                _iconPath = value;
            }
        }

        public bool IsParent
        {
            get
            {
                return _isParent;
            }
            set
            {
                _isParent = value;
            }
        }

        public ImageSource Icon
        {
            get
            {
                // Each read builds a new BitmapImage from IconPath, so two reads give two distinct
                // objects; with no path set it returns null rather than an empty image.
                if (_iconPath != null)
                {

                    return new BitmapImage(_iconPath);
                }
                else return null;
            }
        }

        public bool IsFavorites
        {
            get
            {
                return _isFavorites;
            }
            set
            {
                _isFavorites = value;
            }
        }
        public bool IncludeSelf
        {
            get
            {
                return _includeSelf;
            }
            set
            {
                _includeSelf = value;
            }
        }
    }

    
}
