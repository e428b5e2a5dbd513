/*
 * Pairs an integer ID with a template byte array; Serializable lets the runtime serializers
 * persist both fields.
 */
using System;

namespace FingerPrintEngine
{
    [Serializable]
    public class MyPerson 
    {

        Int32 _id;
        byte[] _template;

        public Int32 ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public Byte[] Template
        {
            get { return _template; }
            // Keeps the caller's array reference, not a copy.
            set { _template = value; }
        }
    }
} 
