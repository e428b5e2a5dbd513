/*
 * Holds one X64ConectionBE record and passes insert, update, delete, select-by-id and select-all
 * calls straight to static methods on Db, returning their results unchanged.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
	public class X64ConectionBO {
		static X64ConectionBO _instance;
		X64ConectionBE _x64Conection;
		
		public X64ConectionBO() {
		}
		
		public X64ConectionBO(X64ConectionBE x64Conection) {
			_x64Conection = x64Conection;
		}
		
		/// <summary>
		/// The first call creates an instance with no wrapped record, and every later call returns
		/// that same object.
		/// </summary>
		public static X64ConectionBO GetInstance() {
			if(_instance == null) {
				_instance = new X64ConectionBO(); 
			}
			return _instance;
		}
		
		public X64ConectionBE X64Conection {
			get {return _x64Conection; }
			set {_x64Conection = value; }
		}
		
		/// <summary>
		/// The Db methods here ignore the wrapped X64Conection and act only on the argument passed
		/// in.
		/// </summary>
		public int DbInsert(X64ConectionBE x64Conection) {
			return Db.X64ConectionInsert(x64Conection);
		}
		
		public int DbUpdate(X64ConectionBE x64Conection) {
			return Db.X64ConectionUpdate(x64Conection);
		}
		
		public int DbDelete(X64ConectionBE x64Conection) {
			return Db.X64ConectionDelete(x64Conection);
		}
		
		public X64ConectionBE DbSelect(Int32 x64ConectionIDX64) {				
			return Db.X64ConectionSelect(x64ConectionIDX64);
		}
		
		public System.Collections.Generic.List<X64ConectionBE> X64ConectionSelectAll() {
			return Db.X64ConectionSelectAll();			
		}

		
	}
}
