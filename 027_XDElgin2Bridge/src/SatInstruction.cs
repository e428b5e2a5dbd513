/*
 * Holds one pipe request and its answer in the shape Json.NET reads and writes. Method names a
 * broker table entry, Content carries that entry's positional arguments as strings, and Response
 * is filled in before the same object is serialized back.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace XDElgin2Bridge
{
    [Serializable]
    public class SatInstruction
    { 
        private string _method;
        public string Method 
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }


        /// <summary>
        /// Starts as an empty list, so a request whose JSON omits Content still deserializes with a
        /// non-null list.
        /// </summary>
        private List<string> _content = new List<string>();
        public List<string> Content 
        { 
            get
            {
                return  _content;
            }
            set
            {
                _content = value;
            }
        }

        private string _response;
        public string Response 
            
        {
            get => _response;
            set => _response = value; 
        }


    }
    
}
