/*
 * Business layer for printer queue entries. It forwards insert, update, delete and single-row
 * lookup to static Db helpers and returns their results unchanged; an entity passed to the
 * constructor is kept and exposed through PrinterQueue.
 */
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class PrinterQueueBO
    {
        /// <summary>
        /// This field is public, unlike the fields behind the other GetInstance methods, so outside
        /// code can read or replace the instance that GetInstance creates lazily.
        /// </summary>
        public static PrinterQueueBO _instance;

        private PrinterQueueBE _printerQueue;
        public static PrinterQueueBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PrinterQueueBO();
            }
            return _instance;
        } 
		
        /* Constructors */
        public PrinterQueueBO()
        {
        }
        public PrinterQueueBO(PrinterQueueBE printerQueue)
        {
            _printerQueue = printerQueue; 
        }

        /* Business logic methods */
        public PrinterQueueBE PrinterQueue
        {
            get { return _printerQueue; }
            set { _printerQueue = value; }
        }

        /* Database functions */
        public int DbInsert(PrinterQueueBE printerQueue)
        {
            return Db.PrinterQueueInsert(printerQueue);
        }

        public int DbUpdate(PrinterQueueBE printerQueue)
        {
            return Db.PrinterQueueUpdate(printerQueue);
        }

        public int DbDelete(PrinterQueueBE printerQueue)
        {
            return Db.PrinterQueueDelete(printerQueue);
        }

        public PrinterQueueBE DbSelect(int printerQueueId)
        {
            return Db.PrinterQueueSelect(printerQueueId);
        }
    }
}
