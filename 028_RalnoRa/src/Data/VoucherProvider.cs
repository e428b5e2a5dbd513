using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
  public partial class VoucherProvider : IEntityProvider<Voucher>
  {
    /// <summary>
    /// Every query and command in this class runs against this connection; the parameterless
    /// constructor binds it to Db.CurrentDatabase at construction time, so a later switch of the
    /// current database does not affect an existing provider.
    /// </summary>



    /// <summary>
    /// Gets a Voucher based on its Guid
    /// </summary>
    /// <param name="voucherGuid">The voucher's Guid</param>
    /// <returns>A Voucher</returns>

    /// <summary>
    /// Gets a voucher for the guid of the document the voucher was created with
    /// </summary>
    /// <param name="docGuid">The document's Guid</param>
    /// <returns>A new Voucher</returns>

    /// <summary>
    /// Gets a voucher based on the Doc Type, Serie and Document Number
    /// </summary>
    /// <param name="type">The voucher's document type</param>
    /// <param name="series">The voucher's document series</param>
    /// <param name="number">The voucher's document number</param>
    /// <returns>A Voucher,if found</returns>



    /// <summary>
    /// Inserts a new Voucher in the database
    /// </summary>
    /// <param name="voucher">A Voucher entity to insert</param>

    /// <summary>
    /// Updates a voucher in the database
    /// </summary>
    /// <param name="voucher">A Voucher entity to update</param>

    /// <summary>
    /// Updates a Voucher from a document guid
    /// </summary>
    /// <param name="voucher">A Voucher entity to update</param>

    /// <summary>
    /// Saves the Voucher entity
    /// </summary>
    /// <param name="Entity">The entity to save</param>
    /// <param name="isNew">A flag that determines if this is a new Voucher, or if it will be updated</param>
    /// <returns>True if save is successful, false if it failed</returns>

    /// <summary>
    /// Set a voucher to deleted, instead of physically deleting it, if possible
    /// </summary>
    /// <param name="doGuid">The voucher's Guid</param>

    /// <summary>
    /// Set a voucher as deleted from the document guid
    /// </summary>
    /// <param name="docGuid"></param>

    #region IEntityProvider implementation

    /// <summary>
    /// Returns all Voucher must use only in vouchers program
    /// </summary>
    /// <param name="nonUsed">FIlter the non used vouchers</param>

    /// <summary>
    /// Returns all Vouchers
    /// </summary>
    /// <returns>A list with all the Vouchers found</returns>

    /// <summary>
    /// Gets available vouchers by docTypeId and docSerieId
    /// </summary>
    /// <param name="docTypeId">The document type id</param>
    /// <param name="serieId">The series id</param>
    /// <param name="includeDeleted">Includes deleted vouchers</param>
    /// <returns>A list of vouchers</returns>


    #endregion

    /// <summary>
    /// Returns all Vouchers
    /// </summary>
    /// <returns>A list with all the Vouchers found</returns>

    /// <summary>
    /// Gets a Voucher entity given a DataRow
    /// </summary>
    /// <param name="dr">A DataRow with voucher information</param>
    /// <returns>A filled voucher with the information</returns>

    /// <summary>
    /// Gets the SELECT SQL statement for the Vouchers
    /// </summary>
    /// <returns>A SQL SELECT statement to select the Vouchers</returns>

    /// <summary>
    /// Returns a list of Document Types from available voucher types
    /// </summary>
    /// <returns></returns>


    /// <summary>
    /// Checks whether a voucher is used
    /// </summary>
    /// <returns>True if the voucher has been used</returns>

  }
}
