/*
 * Splits the quantity of one document detail across a growing list of ItemIssueViewModel rows.
 * Each row gets two callbacks: AlreadyExists, used to detect a repeated issue id, and
 * CheckQuantity, which appends a row for any quantity still unassigned. Only the last row is
 * flagged IsLast. Validate checks each row and requires the row quantities to add up to the
 * detail's quantity, and Save rebuilds the detail's issue list by letting every row save itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.ViewModel
{
    public class ItemIssueInfoViewModel
    {

        private DocumentDetail _detail;
        private RequestItemIssueInfoEventArgs _args;

        /// <summary>
        /// Holds a single entry, built in the constructor, whose value is the same collection
        /// instance as AllItemIssues.
        /// </summary>
        public Dictionary<ItemIssueInfoKey, System.Collections.ObjectModel.ObservableCollection<ItemIssueViewModel>> DicItemIssues { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<ItemIssueViewModel> AllItemIssues { get; set; }


        public ItemIssueInfoViewModel(RequestItemIssueInfoEventArgs args)
        {
            _args = args;
            _detail = _args.OriginalDetail;

            ItemIssueInfoKey key = new ItemIssueInfoKey() { ItemKeyId = _detail.ItemKeyId, ItemDescription = _detail.Description };

            AllItemIssues = new System.Collections.ObjectModel.ObservableCollection<ItemIssueViewModel>(); 
            // The first row is wired to this object's duplicate check and quantity top-up, and it
            // starts as the last row.
            AllItemIssues.Add(new ItemIssueViewModel(args) { IsLast = true, FindItemIssue= AlreadyExists, CheckQuantity = CheckQuantity});

            DicItemIssues = new Dictionary<ItemIssueInfoKey, System.Collections.ObjectModel.ObservableCollection<ItemIssueViewModel>>();
            DicItemIssues.Add(key, AllItemIssues);
        }

        


        public void Save()
        {
            // The detail's previous issues are replaced with an empty list before any row saves,
            // so they do not carry over into the result.
            _detail.ItemIssues = new List<ItemIssue>();
            foreach (var itemIssue in AllItemIssues)
            {
                itemIssue.Save();
            }
        }

        /// <summary>
        /// When the rows add up to less than the detail quantity, it clears IsLast on every row and
        /// appends a new last row for the remainder. For example, a detail of 10 with rows of 4 and
        /// 2 gets a new row of 4. It returns true in every case.
        /// </summary>
        public bool CheckQuantity()
        {
            decimal totalIssued = AllItemIssues.Sum(x => x.ItemIssue.Quantity);
            if (totalIssued < _detail.Quantity)
            {
                foreach (ItemIssueViewModel viewModel in AllItemIssues)
                {
                    viewModel.IsLast = false;
                }
                
                AllItemIssues.Add(new ItemIssueViewModel(_args, true, (_detail.Quantity - totalIssued)) { IsLast = true, FindItemIssue = AlreadyExists, CheckQuantity = CheckQuantity });
            }

            return true;
        }

        




        /// <summary>
        /// Gathers every error rather than stopping at the first. A row is checked for duplicates
        /// only when its own validation passes. The rows' Quantity values must add up exactly to
        /// the detail quantity: a detail of 5 with rows of 2 and 2 fails and reports 5.
        /// </summary>
        public FunctionResponse Validate()
        {
            FunctionResponse response = new FunctionResponse();
            response.Success = true;
            decimal totalQuantity = 0.0m;

            foreach (var itemIssue in AllItemIssues)
            {
                var result = itemIssue.Validate();
                if (!result.Success)
                {
                    response.Success = false;
                    response.ErrorList.AddRange(result.ErrorList);
                }
                else if (itemIssue.HasDuplicate)
                {
                    response.Success = false;
                    response.ErrorList.Add(Utils.Localization.Language.Translate(46660));
                }

                totalQuantity += itemIssue.Quantity;
            }

            if (_detail.Quantity != totalQuantity)
            {
                response.Success = false;
                response.ErrorList.Add(String.Format(Utils.Localization.Language.Translate(46661), _detail.Quantity));
            }

            return response;
        }

        /// <summary>
        /// Refuses to remove the only row left. After a removal the new last row is flagged IsLast
        /// and receives the remaining total through UpdateMaxQuantity. ItemIssueId change is raised
        /// on every row so anything bound to it is read again.
        /// </summary>
        public bool RemoveIssue(ItemIssueViewModel vm)
        {
            if (AllItemIssues.Count > 1)
            {
                this.AllItemIssues.Remove(vm);
                if (this.AllItemIssues.Count > 0)
                {
                    this.AllItemIssues[this.AllItemIssues.Count - 1].IsLast = true;
                    decimal totalIssued = AllItemIssues.Sum(x => x.ItemIssue.Quantity);
                    this.AllItemIssues[this.AllItemIssues.Count - 1].UpdateMaxQuantity(totalIssued);

                    foreach (ItemIssueViewModel viewModel in AllItemIssues)
                    {
                        viewModel.RaisePropertyChanged("ItemIssueId");
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The row asking is itself in the list, so a count above 1 means another row shares the
        /// id: with ids A, B and A, "A" gives true and "B" gives false.
        /// </summary>
        public bool AlreadyExists(string itemIssueId)
        {
            int count = 0;
            foreach (var viewModel in AllItemIssues)
            {
                if (viewModel.ItemIssueId == itemIssueId)
                {
                    count++;
                }
            }

            return count > 1;
        }

    }



    /// <summary>
    /// Equals and GetHashCode are not overridden, so as a dictionary key it matches by reference:
    /// two keys with the same values count as different keys.
    /// </summary>
    public class ItemIssueInfoKey
    {
        public string ItemKeyId { get; set; }
        public string ItemDescription { get; set; }
    }

}
