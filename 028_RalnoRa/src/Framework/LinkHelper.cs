/*
 * Holds one link description: a source view model with source and target property paths. A target
 * view model and an interface type are set later through their properties.
 */
using System;

namespace RalnoRa.Framework
{
    public class LinkHelper
    {
        private Type _interfaceType;
        private ViewModelBase _source;
        private ViewModelBase _target;
        private string _sourcePropertyPath;
        private string _targetPropertyPath;

        /// <summary>
        /// Target and InterfaceType are not set here and stay null until assigned. Code that reads
        /// them must allow for a link that is only partly filled in.
        /// </summary>
        public LinkHelper(ViewModelBase source, string sourcePropertyPath, string targetPropertyPath)
        {
            _source = source;
            _sourcePropertyPath = sourcePropertyPath;
            _targetPropertyPath = targetPropertyPath;
        }

        public Type InterfaceType
        {
            get { return _interfaceType; }
            set { _interfaceType = value; }
        }

        public ViewModelBase Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public ViewModelBase Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public string SourcePropertyPath
        {
            get { return _sourcePropertyPath; }
            set { _sourcePropertyPath = value; }
        }

        public string TargetPropertyPath
        {
            get { return _targetPropertyPath; }
            set { _targetPropertyPath = value; }
        }
    }
}
