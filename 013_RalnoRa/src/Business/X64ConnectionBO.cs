/*
 * Passes connection records of type X64ConnectionBE to Db for insert, update, delete, select by Id
 * and select all, and offers a lazily created shared instance through GetInstance.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class X64ConnectionBO
    {
        static X64ConnectionBO _instance;
        /// <summary>
        /// Holds the record given to the constructor or set through X64Connection; none of the
        /// database methods read it, since they act only on their arguments.
        /// </summary>
        private X64ConnectionBE _x64Connection;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object afterwards.
        /// </summary>
        public static X64ConnectionBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new X64ConnectionBO();
            }
            return _instance; 
        }

        public X64ConnectionBO()
        {
        }

        public X64ConnectionBO(X64ConnectionBE x64Conection)
        {
            _x64Connection = x64Conection;
        }

        public X64ConnectionBE X64Connection
        {
            get { return _x64Connection; }
            set { _x64Connection = value; }
        }

        public int DbInsert(X64ConnectionBE x64Connection)
        {
            return Db.X64ConnectionInsert(x64Connection);
        }

        public int DbUpdate(X64ConnectionBE x64Connection)
        {
            return Db.X64ConnectionUpdate(x64Connection);
        }

        public int DbDelete(X64ConnectionBE x64Connection)
        {
            return Db.X64ConnectionDelete(x64Connection);
        }

        public X64ConnectionBE DbSelect(int x64ConnectionIDX64)
        {
            return Db.X64ConnectionSelect(x64ConnectionIDX64);
        }

        public List<X64ConnectionBE> X64ConnectionSelectAll()
        {
            return Db.X64ConnectionSelectAll();
        }
    }
}
