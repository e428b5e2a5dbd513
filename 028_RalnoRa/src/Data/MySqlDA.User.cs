/*
 * Reads and writes user records, per-group action keys, tax configurations and group action
 * settings in MySQL through parameterized SQL and the inherited GetDataRow, GetDataTable and
 * ExecuteCommand helpers. UserSelect turns one Users row into a UserBE, replacing nulls with
 * defaults, and for non-admin users calls SelectUserActions to fill in the permission keys of the
 * user's group. Each XConfigTaxes write first goes through an ExtendableObjectDataProvider and
 * then runs its own SQL command against the same Id. Every method except SelectUserActions logs
 * any exception with Log.Write and rethrows it, so failures still reach the caller.
 */
namespace RalnoRa.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using MySql.Data.MySqlClient;

    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using RalnoRa.Data.Providers;

    public partial class MySqlDA : CEDataAccess
    {
        /// <summary>
        /// Loads one user by Id and returns null when no row comes back. Null text columns become
        /// empty strings, null numbers become 0 or decimal.Zero, and null dates become 1 January
        /// 1900, except SyncStamp, which becomes the current time. Boolean flags have no else
        /// branch, so a null flag leaves the UserBE default in place. Non-admin users also get
        /// their group's action keys through a second query.
        /// </summary>
        public UserBE UserSelect(int userId)
        {
            // Most flags are wrapped in cast(ifnull(x,0) as signed), so they come back as integers
            // and are never null. StartupPasswordRequest, SchedulerOwnEvents and the three Guid
            // columns are selected as stored. IsPublicRelations is cast without ifnull, so a null
            // there stays null. The query does not select Id.
            const string commandText = @"Select

                                            GroupId, Name, Password, DefaultSerieId, DefaultDocumentTypeId, Address, PostalCode, City, State, Country, Vat, BI, LastSale, Limits, Commission, BirthDate, Phone, MobilePhone, Email, Obs,
                                            
                                            cast(ifnull(RegisterChange,0) as signed) as RegisterChange, cast(ifnull(RegisterCancel,0) as signed) as RegisterCancel, cast(ifnull(Transfers,0)as signed) as Transfers, cast(ifnull(Supervisor,0)as signed) as Supervisor, cast(ifnull(OpenDrawer,0)as signed) as OpenDrawer, cast(ifnull(Discount,0)as signed) as Discount, cast(ifnull(CloseAccount,0)as signed) as CloseAccount, cast(ifnull(PartialPayments,0)as signed) as PartialPayments, 
                                            
                                            ImagePath, LastLogin, Logins, ChangePassword, 
                                            
                                            cast(ifnull(XPrinter1,0)as signed) as XPrinter1, cast(ifnull(XPrinter2,0)as signed) as XPrinter2, cast(ifnull(XPrinter3,0)as signed) as XPrinter3, cast(ifnull(XPrinter4,0)as signed) as XPrinter4, cast(ifnull(XPrinter5,0)as signed) as XPrinter5, cast(ifnull(XPrinter6,0)as signed) as XPrinter6, cast(ifnull(XPrinter7,0)as signed) as XPrinter7, cast(ifnull(XPrinter8,0)as signed) as XPrinter8, cast(ifnull(XPrinter9,0)as signed) as XPrinter9, cast(ifnull(XPrinter10,0) as signed) as XPrinter10, 
                                            
                                            cast(ifnull(XPrinter11,0)as signed) as XPrinter11, cast(ifnull(XPrinter12,0)as signed) as XPrinter12, cast(ifnull(XPrinter13,0)as signed) as XPrinter13, cast(ifnull(XPrinter14,0)as signed) as XPrinter14, cast(ifnull(XPrinter15,0)as signed) as XPrinter15, cast(ifnull(XPrinter16,0)as signed) as XPrinter16, cast(ifnull(XPrinter17,0)as signed) as XPrinter17, cast(ifnull(XPrinter18,0)as signed) as XPrinter18, cast(ifnull(XPrinter19,0)as signed) as XPrinter19, cast(ifnull(XPrinter20,0)as signed) as XPrinter20, 
                                            
                                            cast(ifnull(SContaPrinterId,0)as signed) as SContaPrinterId, cast(ifnull(FContaPrinterId,0)as signed) as FContaPrinterId, cast(ifnull(Navigate,0)as signed) as Navigate, cast(ifnull(Manager, 0)as signed) as Manager, ifnull(MaxDiscount,0) as MaxDiscount, ifnull(SalesKeyId,'') as SalesKeyId, cast(ifnull(DeliveryMan, 0)as signed) as DeliveryMan, SyncStamp, 
                                            
                                            cast(ifnull(InternalConsumption,0) as signed) as InternalConsumption, ifnull(ICCustomerKeyId,'') as ICCustomerKeyId, StartupPasswordRequest, cast(ifnull(IsAdmin,0)as signed) as IsAdmin, PictureId, ThumbId, SchedulerResource, cast(IsPublicRelations as signed) as IsPublicRelations, SchedulerOwnEvents 

                                            From Users 
                                            
                                           Where
                                                Id = @p_id;";

            DataRow row = null;
            UserBE userBE = null;

            try
            {
                // The user Id is bound as a MySqlParameter rather than joined into the SQL text.
                var parameters = new[]
                                     {
                                         new MySqlParameter("@p_id", userId)
                                     };

                // A null row is the only not-found case handled here, and it makes the method
                // return null rather than an empty UserBE.
                row = GetDataRow(commandText, parameters);

                if (row != null)
                {
                    userBE = new UserBE();
                    // Id comes from the argument, because the query does not select the Id column.
                    userBE.Id = userId;

                    // Integer columns are read through ToString and Convert.ToInt32. A value that
                    // is not a valid integer throws FormatException, which the catch block logs
                    // and rethrows.
                    if (!row.IsNull("GroupId")) userBE.GroupId = Convert.ToInt32(row["GroupId"].ToString());
                    else userBE.GroupId = 0;

                    if (!row.IsNull("Name")) userBE.Name = row["Name"].ToString();
                    else userBE.Name = string.Empty;

                    if (!row.IsNull("Password")) userBE.Password = row["Password"].ToString();
                    else userBE.Password = string.Empty;

                    if (!row.IsNull("Address")) userBE.Address = row["Address"].ToString();
                    else userBE.Address = string.Empty;

                    if (!row.IsNull("PostalCode")) userBE.PostalCode = row["PostalCode"].ToString();
                    else userBE.PostalCode = string.Empty;

                    if (!row.IsNull("Vat")) userBE.Vat = row["Vat"].ToString();
                    else userBE.Vat = string.Empty;

                    if (!row.IsNull("BI")) userBE.BI = Convert.ToInt32(row["BI"].ToString());
                    else userBE.BI = 0;

                    // Dates are turned into strings and parsed back with Convert.ToDateTime, so
                    // parsing follows the current culture. The 1900-01-01 value stands for a
                    // missing date.
                    if (!row.IsNull("LastSale")) userBE.LastSale = Convert.ToDateTime(row["LastSale"].ToString());
                    else userBE.LastSale = new DateTime(1900, 01, 01);

                    if (!row.IsNull("Limits")) userBE.Limits = StringUtils.StringToDecimal(row["Limits"].ToString());
                    else userBE.Limits = decimal.Zero;

                    if (!row.IsNull("Commission")) userBE.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
                    else userBE.Commission = decimal.Zero;

                    if (!row.IsNull("BirthDate")) userBE.BirthDate = Convert.ToDateTime(row["BirthDate"].ToString());
                    else userBE.BirthDate = new DateTime(1900, 01, 01);

                    if (!row.IsNull("Phone")) userBE.Phone = row["Phone"].ToString();
                    else userBE.Phone = string.Empty;

                    if (!row.IsNull("MobilePhone")) userBE.MobilePhone = row["MobilePhone"].ToString();
                    else userBE.MobilePhone = string.Empty;

                    if (!row.IsNull("Email")) userBE.Email = row["Email"].ToString();
                    else userBE.Email = string.Empty;

                    if (!row.IsNull("Obs")) userBE.Obs = row["Obs"].ToString();
                    else userBE.Obs = string.Empty;

                    if (!row.IsNull("DefaultSerieId")) userBE.DefaultSerieId = Convert.ToInt32(row["DefaultSerieId"].ToString());
                    else userBE.DefaultSerieId = 0;

                    // These flags come from cast(ifnull(...,0)), so the IsNull check is always
                    // false for them and the database 0 or 1 goes through DbUtil.GetBoolean.
                    if (!row.IsNull("RegisterChange")) userBE.RegisterChange = DbUtil.GetBoolean(row["RegisterChange"]);
                    if (!row.IsNull("RegisterCancel")) userBE.RegisterCancel = DbUtil.GetBoolean(row["RegisterCancel"]);
                    // Country, City and State are read here, away from the other address fields,
                    // but follow the same null-to-empty rule.
                    if (!row.IsNull("Country")) userBE.Country = row["Country"].ToString();
                    else userBE.Country = string.Empty;

                    if (!row.IsNull("City")) userBE.City = row["City"].ToString();
                    else userBE.City = string.Empty;

                    if (!row.IsNull("State")) userBE.State = row["State"].ToString();
                    else userBE.State = string.Empty;

                    if (!row.IsNull("Transfers")) userBE.Transfers = DbUtil.GetBoolean(row["Transfers"]);
                    if (!row.IsNull("Supervisor")) userBE.Supervisor = DbUtil.GetBoolean(row["Supervisor"]);
                    if (!row.IsNull("OpenDrawer")) userBE.OpenDrawer = DbUtil.GetBoolean(row["OpenDrawer"]);
                    if (!row.IsNull("Discount")) userBE.Discount = DbUtil.GetBoolean(row["Discount"]);
                    if (!row.IsNull("CloseAccount")) userBE.CloseAccount = DbUtil.GetBoolean(row["CloseAccount"]);
                    if (!row.IsNull("PartialPayments")) userBE.PartialPayments = DbUtil.GetBoolean(row["PartialPayments"]);

                    if (!row.IsNull("ImagePath")) userBE.ImagePath = row["ImagePath"].ToString();
                    else userBE.ImagePath = string.Empty;

                    if (!row.IsNull("LastLogin")) userBE.LastLogin = Convert.ToDateTime(row["LastLogin"].ToString());
                    else userBE.LastLogin = new DateTime(1900, 01, 01);

                    if (!row.IsNull("Logins")) userBE.Logins = Convert.ToInt32(row["Logins"].ToString());
                    else userBE.Logins = 0;

                    // ChangePassword is kept as an integer, not a boolean, and defaults to 0 when
                    // null.
                    if (!row.IsNull("ChangePassword")) userBE.ChangePassword = Convert.ToInt32(row["ChangePassword"].ToString());
                    else userBE.ChangePassword = 0;

                    // Each of the twenty XPrinter columns maps to the XPrinter property with the
                    // same number. The SQL turns every null into 0, so each property is always set
                    // from the row.
                    if (!row.IsNull("XPrinter1")) userBE.XPrinter1 = DbUtil.GetBoolean(row["XPrinter1"]);
                    if (!row.IsNull("XPrinter2")) userBE.XPrinter2 = DbUtil.GetBoolean(row["XPrinter2"]);
                    if (!row.IsNull("XPrinter3")) userBE.XPrinter3 = DbUtil.GetBoolean(row["XPrinter3"]);
                    if (!row.IsNull("XPrinter4")) userBE.XPrinter4 = DbUtil.GetBoolean(row["XPrinter4"]);
                    if (!row.IsNull("XPrinter5")) userBE.XPrinter5 = DbUtil.GetBoolean(row["XPrinter5"]);
                    if (!row.IsNull("XPrinter6")) userBE.XPrinter6 = DbUtil.GetBoolean(row["XPrinter6"]);
                    if (!row.IsNull("XPrinter7")) userBE.XPrinter7 = DbUtil.GetBoolean(row["XPrinter7"]);
                    if (!row.IsNull("XPrinter8")) userBE.XPrinter8 = DbUtil.GetBoolean(row["XPrinter8"]);
                    if (!row.IsNull("XPrinter9")) userBE.XPrinter9 = DbUtil.GetBoolean(row["XPrinter9"]);
                    if (!row.IsNull("XPrinter10")) userBE.XPrinter10 = DbUtil.GetBoolean(row["XPrinter10"]);
                    if (!row.IsNull("XPrinter11")) userBE.XPrinter11 = DbUtil.GetBoolean(row["XPrinter11"]);
                    if (!row.IsNull("XPrinter12")) userBE.XPrinter12 = DbUtil.GetBoolean(row["XPrinter12"]);
                    if (!row.IsNull("XPrinter13")) userBE.XPrinter13 = DbUtil.GetBoolean(row["XPrinter13"]);
                    if (!row.IsNull("XPrinter14")) userBE.XPrinter14 = DbUtil.GetBoolean(row["XPrinter14"]);
                    if (!row.IsNull("XPrinter15")) userBE.XPrinter15 = DbUtil.GetBoolean(row["XPrinter15"]);
                    if (!row.IsNull("XPrinter16")) userBE.XPrinter16 = DbUtil.GetBoolean(row["XPrinter16"]);
                    if (!row.IsNull("XPrinter17")) userBE.XPrinter17 = DbUtil.GetBoolean(row["XPrinter17"]);
                    if (!row.IsNull("XPrinter18")) userBE.XPrinter18 = DbUtil.GetBoolean(row["XPrinter18"]);
                    if (!row.IsNull("XPrinter19")) userBE.XPrinter19 = DbUtil.GetBoolean(row["XPrinter19"]);
                    if (!row.IsNull("XPrinter20")) userBE.XPrinter20 = DbUtil.GetBoolean(row["XPrinter20"]);

                    // SContaPrinterId and FContaPrinterId are cast to signed with ifnull in SQL,
                    // so the else branches here apply only if the query changes.
                    if (!row.IsNull("SContaPrinterId")) userBE.SContaPrinterId = Convert.ToInt32(row["SContaPrinterId"].ToString());
                    else userBE.SContaPrinterId = 0;

                    if (!row.IsNull("FContaPrinterId")) userBE.FContaPrinterId = Convert.ToInt32(row["FContaPrinterId"].ToString());
                    else userBE.FContaPrinterId = 0;

                    if (!row.IsNull("DefaultDocumentTypeId")) userBE.DefaultDocumentTypeId = Convert.ToInt32(row["DefaultDocumentTypeId"].ToString());
                    else userBE.DefaultDocumentTypeId = 0;

                    if (!row.IsNull("Navigate")) userBE.Navigate = DbUtil.GetBoolean(row["Navigate"]);
                    if (!row.IsNull("Manager")) userBE.Manager = DbUtil.GetBoolean(row["Manager"]);

                    if (!row.IsNull("SalesKeyId")) userBE.SalesKeyId = row["SalesKeyId"].ToString();
                    else userBE.SalesKeyId = string.Empty;

                    if (!row.IsNull("DeliveryMan")) userBE.DeliveryMan = DbUtil.GetBoolean(row["DeliveryMan"]);
                    // MaxDiscount is ifnull'ed to 0 in SQL but read as a decimal here.
                    // UserSelectAll casts the same column to a signed integer instead.
                    if (!row.IsNull("MaxDiscount")) userBE.MaxDiscount = StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
                    else userBE.MaxDiscount = decimal.Zero;

                    // Unlike the other dates, a null SyncStamp defaults to DateTime.Now rather
                    // than to the 1900 sentinel.
                    if (!row.IsNull("SyncStamp")) userBE.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
                    else userBE.SyncStamp = DateTime.Now;

                    if (!row.IsNull("InternalConsumption")) userBE.InternalConsumption = DbUtil.GetBoolean(row["InternalConsumption"]);
                    if (!row.IsNull("ICCustomerKeyId")) userBE.ICCustomerKeyId = row["ICCustomerKeyId"].ToString();
                    else userBE.ICCustomerKeyId = string.Empty;

                    // StartupPasswordRequest, IsPublicRelations and SchedulerOwnEvents can still
                    // be null from the query. In that case the property keeps its UserBE default.
                    if (!row.IsNull("StartupPasswordRequest")) userBE.StartupPasswordRequest = DbUtil.GetBoolean(row["StartupPasswordRequest"]);
                    if (!row.IsNull("IsAdmin")) userBE.IsAdmin = DbUtil.GetBoolean(row["IsAdmin"]);
                    if (!row.IsNull("IsPublicRelations")) userBE.IsPublicRelations = DbUtil.GetBoolean(row["IsPublicRelations"]);
                    if (!row.IsNull("SchedulerOwnEvents")) userBE.SchedulerOwnEvents = DbUtil.GetBoolean(row["SchedulerOwnEvents"]);

                    // This step must stay after IsAdmin and GroupId are assigned, because it reads
                    // both. Admin users skip the query and keep whatever Actions value UserBE
                    // starts with.
                    if (!userBE.IsAdmin)
                        userBE.Actions = SelectUserActions(userBE.GroupId);

                    // Empty strings are skipped so the Guid constructor is not called on them. A
                    // non-empty value that is not a valid Guid throws FormatException, which is
                    // logged and rethrown.
                    if (!row.IsNull("PictureId") && !string.IsNullOrEmpty(row["PictureId"].ToString()))
                        userBE.PictureId = new Guid(row["PictureId"].ToString());

                    if (!row.IsNull("ThumbId") && !string.IsNullOrEmpty(row["ThumbId"].ToString()))
                        userBE.ThumbId = new Guid(row["ThumbId"].ToString());

                    if (!row.IsNull("SchedulerResource") && !string.IsNullOrEmpty(row["SchedulerResource"].ToString()))
                        userBE.SchedulerResource = new Guid(row["SchedulerResource"].ToString());
                }

                return userBE;
            }
            catch (Exception ex)
            {
                // The exception is written to the log and then thrown again, so callers still see
                // the failure.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the ActionKey values configured for a group, keyed by group Id and not by user.
        /// The HashSet drops duplicate keys. A null table gives an empty set. There is no try/catch
        /// here, so database errors go straight to the caller, for example up through UserSelect,
        /// which logs them.
        /// </summary>
        public HashSet<string> SelectUserActions(int UserGroupId)
        {
            HashSet<string> actions = new HashSet<string>();

            MySqlParameter[] parameters = new MySqlParameter[1];

            DataTable dataTable;

            string commandText = "Select ActionKey From usersactionsconfig Where GroupId = @p_groupId;";

            parameters[0] = new MySqlParameter("@p_groupId", UserGroupId);

            dataTable = GetDataTable(commandText, parameters);

            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // ToString on a DBNull ActionKey yields an empty string, so a null key is
                    // added as "".
                    actions.Add(row["ActionKey"].ToString());
                }
            }

            return actions;
        }

        /// <summary>
        /// Returns every user row as a raw DataTable ordered by Id, with no null-to-default
        /// mapping, so callers must handle DBNull themselves. Commission and MaxDiscount are cast
        /// to signed integers here, unlike in UserSelect. SalesKeyId is not wrapped in ifnull, and
        /// SyncStamp is not selected.
        /// </summary>
        public DataTable UserSelectAll()
        {
            // This empty table is replaced by the GetDataTable result. It is only returned if that
            // assignment is never reached.
            DataTable dt = new DataTable();

            const string commandText = @"Select

                                            Id, GroupId, Name, Password, DefaultSerieId, DefaultDocumentTypeId, Address, PostalCode, Country, City, State, Vat, BI, LastSale, Limits, cast(ifnull(Commission,0)as signed) as Commission, BirthDate, Phone, MobilePhone, Email, Obs, cast(ifnull(RegisterChange,0)as signed) as RegisterChange, cast(ifnull(RegisterCancel,0)as signed) as RegisterCancel, cast(ifnull(Transfers,0)as signed) as Transfers, cast(ifnull(Supervisor,0)as signed) as Supervisor, cast(ifnull(OpenDrawer,0)as signed) as OpenDrawer, cast(ifnull(Discount,0)as signed) as Discount, cast(ifnull(CloseAccount,0) as signed) as CloseAccount, cast(ifnull(PartialPayments,0) as signed) as PartialPayments, 

                                            ImagePath, LastLogin, Logins, ChangePassword, 

                                            cast(ifnull(XPrinter1,0) as signed) as XPrinter1, cast(ifnull(XPrinter2,0)as signed) as XPrinter2, cast(ifnull(XPrinter3,0)as signed)as XPrinter3, cast(ifnull(XPrinter4,0)as signed) as XPrinter4, cast(ifnull(XPrinter5,0)as signed) as XPrinter5, cast(ifnull(XPrinter6,0)as signed) as XPrinter6, cast(ifnull(XPrinter7,0)as signed) as XPrinter7, cast(ifnull(XPrinter8,0)as signed) as XPrinter8, cast(ifnull(XPrinter9,0)as signed) as XPrinter9, cast(ifnull(XPrinter10,0)as signed) as XPrinter10, 

                                            cast(ifnull(XPrinter11,0) as signed) as XPrinter11, cast(ifnull(XPrinter12,0)as signed) as XPrinter12, cast(ifnull(XPrinter13,0)as signed) as XPrinter13, cast(ifnull(XPrinter14,0)as signed) as XPrinter14, cast(ifnull(XPrinter15,0)as signed) as XPrinter15, cast(ifnull(XPrinter16,0)as signed) as XPrinter16, cast(ifnull(XPrinter17,0)as signed) as XPrinter17, cast(ifnull(XPrinter18,0)as signed) as XPrinter18, cast(ifnull(XPrinter19,0)as signed) as XPrinter19, cast(ifnull(XPrinter20,0)as signed) as XPrinter20, 

                                            cast(ifnull(SContaPrinterId,0) as signed) as SContaPrinterId, cast(ifnull(FContaPrinterId,0)as signed) as FContaPrinterId, cast(ifnull(Navigate, 0)as signed) as Navigate, cast(ifnull(Manager, 0)as signed) as Manager, cast(ifnull(MaxDiscount, 0) as signed) as MaxDiscount, SalesKeyId,cast(ifnull(Deliveryman, 0)as signed) as DeliveryMan, 

                                            cast(ifnull(InternalConsumption,0) as signed) as InternalConsumption, ifnull(ICCustomerKeyId,'') as ICCustomerKeyId, StartupPasswordRequest, cast(ifnull(IsAdmin,0)as signed) as IsAdmin, PictureId, ThumbId, SchedulerResource, 

                                            cast(IsPublicRelations as signed) as IsPublicRelations, SchedulerOwnEvents From Users Order By Id ;";

            try
            {
                dt = GetDataTable(commandText);

                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Computes one more than the highest numeric Id. For example, Ids 1, 2 and 7 give 8, so
        /// gaps are not reused. With no users, Max returns null and ifnull turns the result into 1.
        /// The row is returned as is, and its single column has no alias.
        /// </summary>
        public DataRow GetNextFreeUserId()
        {
            const string commandText = "Select ifnull( Max(cast(Id as signed)) + 1,1) From Users";

            DataRow row = null;

            try
            {
                row = GetDataRow(commandText);

                return row;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Counts the rows with the given Id and reports whether there is at least one.
        /// </summary>
        public bool UserAlreadyExists(int userId)
        {
            const string commandText = "Select Count(Id) as Counter from Users where Id = @p_userId;";

            try
            {
                var parameters = new[] { new MySqlParameter("@p_userId", userId) };

                var row = GetDataRow(commandText, parameters);

                if (row != null)
                {
                    int count;

                    // If Counter does not parse, TryParse leaves count at 0 and the method reports
                    // that the user does not exist.
                    int.TryParse(row["Counter"].ToString(), out count);

                    bool exists = (count > 0 ? true : false);

                    return exists;
                }
                else return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Inserts a tax configuration with the caller's Id. SyncStamp is always set to the current
        /// time, not to any value on the object. The method returns whatever ExecuteCommand
        /// returns.
        /// </summary>
        public int XConfigTaxesInsert(XConfigTaxesBE xconfigTaxes)
        {
            const string commandText = @"Insert into XConfigTaxes(

                                        Id, Description, Tax, DocumentDescription, TaxCode, SyncStamp, TaxType, ExemptionKeyId 
                                        )
                                        values(

                                        @p_id, @p_description, @p_tax, @p_documentDescription, @p_taxCode, @p_syncStamp, @p_taxType, @p_exemptionKeyId 
                                        );";

            int result;

            try
            {
                var parameters = new[]
                                     {
                                         new MySqlParameter("@p_id", xconfigTaxes.Id),
                                         new MySqlParameter("@p_description", xconfigTaxes.Description),
                                         new MySqlParameter("@p_tax", xconfigTaxes.Tax),
                                         new MySqlParameter("@p_documentDescription", xconfigTaxes.DocumentDescription),
                                         new MySqlParameter("@p_taxCode", xconfigTaxes.TaxCode),
                                         new MySqlParameter("@p_syncStamp", DateTime.Now),
                                         new MySqlParameter("@p_taxtype", xconfigTaxes.TaxType),
                                         new MySqlParameter("@p_exemptionKeyId", xconfigTaxes.ExemptionKeyId)
                                     };

                // The provider save runs before the SQL insert, so it has already happened by the
                // time ExecuteCommand runs or throws. The meaning of the false argument is not
                // shown here.
                var provider = new ExtendableObjectDataProvider<XConfigTaxesBE>();
                provider.Save(xconfigTaxes, false);

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Overwrites every column except Id, which is used only in the WHERE clause. SyncStamp is
        /// refreshed to the current time on each update. As with the insert, the provider save runs
        /// first.
        /// </summary>
        public int XConfigTaxesUpdate(XConfigTaxesBE xconfigTaxes)
        {
            const string commandText = @"Update XConfigTaxes
                                    Set 
                                        Description = @p_description, Tax = @p_tax, DocumentDescription = @p_documentDescription, TaxCode = @p_taxCode, SyncStamp = @p_syncStamp, TaxType = @p_taxType, ExemptionKeyId = @p_exemptionKeyId 
                                    Where 
                                        Id = @p_id;";

            int result;

            try
            {
                var parameters = new[]
                                     {
                                         new MySqlParameter("@p_id", xconfigTaxes.Id),
                                         new MySqlParameter("@p_description", xconfigTaxes.Description),
                                         new MySqlParameter("@p_tax", xconfigTaxes.Tax),
                                         new MySqlParameter("@p_documentDescription", xconfigTaxes.DocumentDescription),
                                         new MySqlParameter("@p_taxCode", xconfigTaxes.TaxCode),
                                         new MySqlParameter("@p_syncStamp", DateTime.Now),
                                         new MySqlParameter("@p_taxtype", xconfigTaxes.TaxType),
                                         new MySqlParameter("@p_exemptionKeyId", xconfigTaxes.ExemptionKeyId)
                                     };

                var provider = new ExtendableObjectDataProvider<XConfigTaxesBE>();
                provider.Save(xconfigTaxes, false);

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Deletes the provider's data for the object first, then removes the XConfigTaxes row.
        /// Only the object's Id is used by the SQL delete.
        /// </summary>
        public int XConfigTaxesDelete(XConfigTaxesBE xconfigTaxes)
        {
            const string commandText = @"Delete from XConfigTaxes
                                    Where
                                        Id = @p_id;";

            int result;

            try
            {
                var provider = new ExtendableObjectDataProvider<XConfigTaxesBE>();
                provider.Delete(xconfigTaxes);

                var parameters = new[] { new MySqlParameter("@p_id", xconfigTaxes.Id) };

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Loads one tax configuration by Id, or returns null when no row comes back. There are no
        /// else branches, so null columns leave the XConfigTaxesBE defaults in place instead of
        /// setting empty strings or zero as UserSelect does.
        /// </summary>
        public XConfigTaxesBE XConfigTaxesSelect(int xconfigTaxesId)
        {
            const string commandText = @"Select

                                        Description, Tax, DocumentDescription, TaxCode, TaxType, ExemptionKeyId

                                        From XConfigTaxes
                                    
                                       Where
                                            Id = @p_id;";

            DataRow row = null;
            XConfigTaxesBE xconfigTaxesBE = null;

            try
            {
                var parameters = new[] { new MySqlParameter("@p_id", xconfigTaxesId) };

                row = GetDataRow(commandText, parameters);

                if (row != null)
                {
                    xconfigTaxesBE = new XConfigTaxesBE();
                    xconfigTaxesBE.Id = xconfigTaxesId;

                    if (!row.IsNull("Description")) xconfigTaxesBE.Description = row["Description"].ToString();
                    // Tax goes through its string form into StringUtils.StringToDecimal, as the
                    // user decimal fields do.
                    if (!row.IsNull("Tax")) xconfigTaxesBE.Tax = StringUtils.StringToDecimal(row["Tax"].ToString());
                    if (!row.IsNull("DocumentDescription")) xconfigTaxesBE.DocumentDescription = row["DocumentDescription"].ToString();
                    if (!row.IsNull("TaxCode")) xconfigTaxesBE.TaxCode = row["TaxCode"].ToString();
                    if (!row.IsNull("TaxType")) xconfigTaxesBE.TaxType = row["TaxType"].ToString();
                    if (!row.IsNull("ExemptionKeyId")) xconfigTaxesBE.ExemptionKeyId = row["ExemptionKeyId"].ToString();
                }

                return xconfigTaxesBE;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns all tax configurations ordered by Id as a raw table. Only ExemptionKeyId is
        /// null-guarded, becoming an empty string. Other null columns arrive as DBNull.
        /// </summary>
        public DataTable XConfigTaxesSelectAll()
        {
            DataTable dt = new DataTable();

            const string commandText = @"Select 

                                         Id, Description, Tax, DocumentDescription, TaxCode, TaxType, ifnull(ExemptionKeyId,'') as ExemptionKeyId From XConfigTaxes Order By Id ;";

            try
            {
                dt = GetDataTable(commandText);

                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the taxes that no XConfigTaxesGroups row references. The left join keeps every
        /// tax, and the "TaxId is null" filter keeps only the unmatched ones. For example, with
        /// taxes 1, 2 and 3, where a group references tax 2, the result is 1 and 3.
        /// </summary>
        public DataTable XConfigTaxesSelectAvailable()
        {
            DataTable dt = new DataTable();

            const string commandText = @"
                select
                    XConfigTaxes.Id as Id,
                    XConfigTaxes.Description as Description,
                    XConfigTaxes.Tax as Tax,
                    XConfigTaxes.DocumentDescription as DocumentDescription,
                    TaxCode as TaxCode,
                    TaxType as TaxType,
                    ifnull(ExemptionKeyId,'') as ExemptionKeyId
                    from XConfigTaxes
                    left join XConfigTaxesGroups on
                        XConfigTaxes.Id = XConfigTaxesGroups.TaxId
                    where
                        XConfigTaxesGroups.TaxId is null
                    order by
                        XConfigTaxes.Id;";

            try
            {
                dt = GetDataTable(commandText);

                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Inserts one group action setting with the Id supplied by the caller, since none is
        /// generated here. The ActionKey stored here is what SelectUserActions later returns for
        /// the group. No provider is involved.
        /// </summary>
        public int UserActionConfigInsert(UserActionConfigBE userActionConfig)
        {
            const string commandText = @"Insert into UsersActionsConfig(

                                        Id, GroupId, ActionId, ActionKey
                                        )
                                        values(

                                        @p_id, @p_groupId, @p_actionId, @p_actionKey
                                        );";

            int result;

            try
            {
                var parameters = new[]
                                     {
                                         new MySqlParameter("@p_id", userActionConfig.Id),
                                         new MySqlParameter("@p_groupId", userActionConfig.GroupId),
                                         new MySqlParameter("@p_actionId", userActionConfig.ActionId),
                                         new MySqlParameter("@p_actionKey", userActionConfig.ActionKey)
                                     };

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Rewrites GroupId, ActionId and ActionKey for the given Id. Changing GroupId moves the
        /// action key from one group to another, which changes the sets SelectUserActions returns
        /// for both groups.
        /// </summary>
        public int UserActionConfigUpdate(UserActionConfigBE userActionConfig)
        {
            const string commandText = @"Update UsersActionsConfig
                                    Set 
                                        GroupId = @p_groupId, ActionId = @p_actionId, ActionKey = @p_actionKey 
                                    Where 
                                        Id = @p_id;";

            int result;

            try
            {
                var parameters = new[]
                                     {

                                         new MySqlParameter("@p_id", userActionConfig.Id),
                                         new MySqlParameter("@p_groupId", userActionConfig.GroupId),
                                         new MySqlParameter("@p_actionId", userActionConfig.ActionId),
                                         new MySqlParameter("@p_actionKey", userActionConfig.ActionKey)
                                     };

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }
    }
}
