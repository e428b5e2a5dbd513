/*
 * Four EventArgs payloads used around order submission and stock checks, each exposing readonly
 * fields assigned only in its constructor. No constructor validates its arguments, so nulls reach
 * handlers unchanged.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class OrderSubmissionRequesEventArgs : EventArgs
    {
        public readonly int TableNumber;
        public readonly int UserId;
        public readonly DeliveryStatusBE DeliveryStatus;
        public readonly bool AutoAccept;

        /// <summary>
        /// autoAccept defaults to false when callers omit it.
        /// </summary>
        public OrderSubmissionRequesEventArgs(int tableNumber, int userId, DeliveryStatusBE deliveryStatus, bool autoAccept = false)
        {
            this.TableNumber = tableNumber;
            this.UserId = userId;
            this.DeliveryStatus = deliveryStatus;
            this.AutoAccept = autoAccept;
        }
    }

    public class LocalOrderSubmissionRequestEventArgs : EventArgs
    {
        /// <summary>
        /// The context is passed on as is, so handlers use the same context object the raiser
        /// holds.
        /// </summary>
        public readonly DbUniversal DbContext;
        public readonly int TableNumber;
        public readonly int UserId;
        /// <summary>
        /// The list is stored by reference, not copied. readonly only blocks reassigning the field,
        /// so handlers can still add or remove bodies, and the raiser sees those changes.
        /// </summary>
        public readonly List<DocumentBodyBE> DocumentBodies;

        public LocalOrderSubmissionRequestEventArgs(DbUniversal dbcontext,int tableNumber, int userId, List<DocumentBodyBE> documentBodies)
        {
            this.DbContext = dbcontext;
            this.TableNumber = tableNumber;
            this.UserId = userId;
            this.DocumentBodies = documentBodies;
        }
    }

    public class OrderConfirmedEventArgs : EventArgs
    {
        public readonly bool AutoAccept;

        /// <summary>
        /// Carries only the auto-accept flag, unlike the submission request args.
        /// </summary>
        public OrderConfirmedEventArgs(bool autoAccept)
        {
            this.AutoAccept = autoAccept;
        }
    }

    public class VerifyStockEventArgs : EventArgs
    {
        public readonly ItemBE Item;
        public readonly DocumentBodyBE Body;

        public VerifyStockEventArgs(ItemBE item,DocumentBodyBE body)
        {
            this.Item = item;
            this.Body = body;
        }
    }
}
