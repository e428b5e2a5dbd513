/*
 * Keeps the list of temporary orders in memory and persists it as one XML file under
 * Constant.PathXml. LoadAll fills the list from the file, or starts an empty one. Add, Load and
 * Remove work on that list and call LoadAll first when nothing has been loaded, and SaveAll writes
 * the list back. CountExisting reads the file directly and ignores the in-memory list, so it sees
 * only what was last saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class TmpBodyBO
    {
        /// <summary>
        /// Null until LoadAll runs or the property is assigned; LoadAll leaves it non-null unless
        /// it throws.
        /// </summary>
        List<TmpBodyBE> _temporaryOrdersList;

        readonly string temporaryOrdersFileName = Constant.PathXml + @"TemporaryOrders.xml";

        public TmpBodyBO()
        {
        }

        public void LoadAll()
        {
            try
            {
                if (File.Exists(temporaryOrdersFileName))
                {
                    _temporaryOrdersList = Serialize.DeserializeFromXML<List<TmpBodyBE>>(temporaryOrdersFileName);
                    if (_temporaryOrdersList == null)
                    {
                        _temporaryOrdersList = new List<TmpBodyBE>();
                    }
                }
                else
                {
                    _temporaryOrdersList = new List<TmpBodyBE>();
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                // Rethrows as a plain Exception carrying a user-facing message plus the original
                // message text; the original exception is logged but not attached as the inner
                // exception.
                throw (new Exception("Não foi possível a leitura do ficheiro de movimentos temporários:\n" + e.Message));
            }
        }

        public void SaveAll()
        {
            try
            {
                // The old file is removed before writing. A null or empty list therefore leaves no
                // file at all, which LoadAll later reads as an empty list, and if the write below
                // fails the file stays deleted.
                if (File.Exists(temporaryOrdersFileName))
                {
                    File.Delete(temporaryOrdersFileName);
                }

            }
            catch (Exception e)
            {
                Log.Write(e);
                throw (new Exception("Não foi possível alterar o ficheiro de movimentos temporários:\n" + e.Message));
            }
            try
            {
                if (_temporaryOrdersList != null && _temporaryOrdersList.Count > 0)
                {
                    Serialize.SerializeToXML<List<TmpBodyBE>>(temporaryOrdersFileName, _temporaryOrdersList);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw (new Exception("Não foi possível registar no ficheiro de movimentos temporários:\n" + e.Message));
            }
        }

        public List<TmpBodyBE> TemporaryOrdersList
        {
            get { return _temporaryOrdersList; }
            set { _temporaryOrdersList = value; }
        }

        public void Add(TmpBodyBE tmp)
        {
            if (_temporaryOrdersList == null)
            {
                LoadAll();
            }
            // Numbers continue from the highest existing number, not from the count: existing
            // numbers 1 and 4 give 5, and an empty list gives 1.
            int num = 1;
            if (_temporaryOrdersList.Count > 0)
            {
                num = (from o in _temporaryOrdersList select o.Number).Max() + 1;
            }
            tmp.Number = num;
            _temporaryOrdersList.Add(tmp);
        }

        public TmpBodyBE Load(Guid uid)
        {
            // Returned when nothing matches: a blank order with an empty BodiesList and Guid.Empty
            // as its Uid.
            TmpBodyBE doc = new TmpBodyBE();
            doc.BodiesList = new List<DocumentBodyBE>();

            if (_temporaryOrdersList == null)
            {
                LoadAll();
            }

            if (_temporaryOrdersList == null)
            {
                return doc;
            }

            for (int i = 0; i < _temporaryOrdersList.Count; i++)
            {
                // Returns the stored object itself, so edits made through it change the list that
                // SaveAll writes.
                if (_temporaryOrdersList[i].Uid == uid)
                {
                    return _temporaryOrdersList[i];
                }
            }

            return doc;
        }

        public void Remove(Guid uid)
        {
            if (_temporaryOrdersList == null)
            {
                LoadAll();
            }
            foreach (TmpBodyBE o in _temporaryOrdersList)
            {
                if (o.Uid == uid)
                {
                    _temporaryOrdersList.Remove(o);
                    // Only the first match is removed, and returning at once is required, because
                    // continuing a foreach over a list that was just modified would throw
                    // InvalidOperationException.
                    return;
                }
            }
        }

        public string TotalHolder
        {
            get
            {
                if (_temporaryOrdersList != null)
                {
                    // Adds up every order's Total and formats the sum with N2 in the current
                    // culture; with no list loaded, the result is zero in the same format.
                    return (from o in _temporaryOrdersList select o.Total).Sum().ToString("N2");
                }
                else
                {
                    return 0.ToString("N2");
                }
            }
        }

        public int CountExisting(int userId)
        {
            int count = 0;

            if (File.Exists(temporaryOrdersFileName))
            {
                try
                {
                    List<TmpBodyBE> temporaryOrdersList = Serialize.DeserializeFromXML<List<TmpBodyBE>>(temporaryOrdersFileName);

                    // A file that deserializes to null makes this loop throw. That exception and
                    // any read error are logged, and the method then returns 0.
                    foreach (TmpBodyBE order in temporaryOrdersList)
                    {
                        if (order.UserId == userId)
                        {
                            count++;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }

            return count;
        }
    }
}
