using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The data operations whose dispatch was missing: each goes to the access object of the
    /// current engine, like the others of this class.
    /// </summary>
    public partial class DbUniversal
    {
        public int BarPricesDelete(BarPricesBE barPrice)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BarPricesDelete(barPrice);
                case DbTypes.SQLITE:
                    return _sqlite.BarPricesDelete(barPrice);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int BarPricesInsert(BarPricesBE barPrice)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BarPricesInsert(barPrice);
                case DbTypes.SQLITE:
                    return _sqlite.BarPricesInsert(barPrice);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public BarPricesBE BarPricesSelect(int barPriceId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BarPricesSelect(barPriceId);
                case DbTypes.SQLITE:
                    return _sqlite.BarPricesSelect(barPriceId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int BarPricesUpdate(BarPricesBE barPrice)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BarPricesUpdate(barPrice);
                case DbTypes.SQLITE:
                    return _sqlite.BarPricesUpdate(barPrice);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int BoardZoneDelete(BoardZoneBE boardZone)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BoardZoneDelete(boardZone);
                case DbTypes.SQLITE:
                    return _sqlite.BoardZoneDelete(boardZone);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int BoardZoneInsert(BoardZoneBE boardZone)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BoardZoneInsert(boardZone);
                case DbTypes.SQLITE:
                    return _sqlite.BoardZoneInsert(boardZone);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public BoardZoneBE BoardZoneSelect(int boardZoneId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BoardZoneSelect(boardZoneId);
                case DbTypes.SQLITE:
                    return _sqlite.BoardZoneSelect(boardZoneId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<BoardZoneBE> BoardZoneSelectAll()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BoardZoneSelectAll();
                case DbTypes.SQLITE:
                    return _sqlite.BoardZoneSelectAll();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int BoardZoneUpdate(BoardZoneBE boardZone)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.BoardZoneUpdate(boardZone);
                case DbTypes.SQLITE:
                    return _sqlite.BoardZoneUpdate(boardZone);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 CRM_HistoryDelete(CRM_HistoryBE cRM_Histor)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_HistoryDelete(cRM_Histor);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_HistoryDelete(cRM_Histor);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 CRM_HistoryInsert(CRM_HistoryBE cRM_Histor)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_HistoryInsert(cRM_Histor);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_HistoryInsert(cRM_Histor);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public CRM_HistoryBE CRM_HistorySelect(Int32 cRM_HistorId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_HistorySelect(cRM_HistorId);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_HistorySelect(cRM_HistorId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 CRM_HistoryUpdate(CRM_HistoryBE cRM_Histor)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_HistoryUpdate(cRM_Histor);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_HistoryUpdate(cRM_Histor);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 CRM_TaskDelete(CRM_TaskBE crm_Task)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_TaskDelete(crm_Task);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_TaskDelete(crm_Task);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 CRM_TaskInsert(CRM_TaskBE crm_Task)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_TaskInsert(crm_Task);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_TaskInsert(crm_Task);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public CRM_TaskBE CRM_TaskSelect(Int32 crm_TaskId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_TaskSelect(crm_TaskId);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_TaskSelect(crm_TaskId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 CRM_TaskUpdate(CRM_TaskBE crm_Task)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CRM_TaskUpdate(crm_Task);
                case DbTypes.SQLITE:
                    return _sqlite.CRM_TaskUpdate(crm_Task);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CXLogDelete(CXLogBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CXLogDelete(item);
                case DbTypes.SQLITE:
                    return _sqlite.CXLogDelete(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CXLogInsert(CXLogBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CXLogInsert(item);
                case DbTypes.SQLITE:
                    return _sqlite.CXLogInsert(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public CXLogBE CXLogSelect(int ndoc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CXLogSelect(ndoc);
                case DbTypes.SQLITE:
                    return _sqlite.CXLogSelect(ndoc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CXLogUpdate(CXLogBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CXLogUpdate(item);
                case DbTypes.SQLITE:
                    return _sqlite.CXLogUpdate(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CacExtractInsert(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CacExtractInsert(checkingAccountCustomer);
                case DbTypes.SQLITE:
                    return _sqlite.CacExtractInsert(checkingAccountCustomer);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public void CancelPayment(CancelObjectBE cancelObject, int destinationTable, string headerTable, string bodyTable, bool sendToTempTable)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    _mySql.CancelPayment(cancelObject, destinationTable, headerTable, bodyTable, sendToTempTable);
                    break;
                case DbTypes.SQLITE:
                    _sqlite.CancelPayment(cancelObject, destinationTable, sendToTempTable);
                    break;
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public void CancelPayment(CancelObjectBE cancelObject, int destinationTable, bool sendToTempTable)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    _mySql.CancelPayment(cancelObject, destinationTable, sendToTempTable);
                    break;
                case DbTypes.SQLITE:
                    _sqlite.CancelPayment(cancelObject, destinationTable, sendToTempTable);
                    break;
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CashRegAddDelete(CashRegAddBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CashRegAddDelete(item);
                case DbTypes.SQLITE:
                    return _sqlite.CashRegAddDelete(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CashRegAddInsert(CashRegAddBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CashRegAddInsert(item);
                case DbTypes.SQLITE:
                    return _sqlite.CashRegAddInsert(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public CashRegAddBE CashRegAddSelect(int ndoc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CashRegAddSelect(ndoc);
                case DbTypes.SQLITE:
                    return _sqlite.CashRegAddSelect(ndoc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CashRegAddUpdate(CashRegAddBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CashRegAddUpdate(item);
                case DbTypes.SQLITE:
                    return _sqlite.CashRegAddUpdate(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<RalnoRa.Entities.CheckingAccountCustomersBE> CheckingAccountCustomerSelectAll()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CheckingAccountCustomerSelectAll();
                case DbTypes.SQLITE:
                    return _sqlite.CheckingAccountCustomerSelectAll();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CheckingAccountCustomersDelete(RalnoRa.Entities.CheckingAccountCustomersBE checkingAccountCustomer)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CheckingAccountCustomersDelete(checkingAccountCustomer);
                case DbTypes.SQLITE:
                    return _sqlite.CheckingAccountCustomersDelete(checkingAccountCustomer);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CheckingAccountCustomersDelete(int number, int serieId, int documentTypeId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CheckingAccountCustomersDelete(number, serieId, documentTypeId);
                case DbTypes.SQLITE:
                    return _sqlite.CheckingAccountCustomersDelete(number, serieId, documentTypeId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CheckingAccountCustomersInsert(RalnoRa.Entities.CheckingAccountCustomersBE checkingAccountCustomer)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CheckingAccountCustomersInsert(checkingAccountCustomer);
                case DbTypes.SQLITE:
                    return _sqlite.CheckingAccountCustomersInsert(checkingAccountCustomer);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public RalnoRa.Entities.CheckingAccountCustomersBE CheckingAccountCustomersSelect(int checkingAccountCustomerId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CheckingAccountCustomersSelect(checkingAccountCustomerId);
                case DbTypes.SQLITE:
                    return _sqlite.CheckingAccountCustomersSelect(checkingAccountCustomerId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public RalnoRa.Entities.CheckingAccountCustomersBE CheckingAccountCustomersSelect(string CustomerKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CheckingAccountCustomersSelect(CustomerKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.CheckingAccountCustomersSelect(CustomerKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int CheckingAccountCustomersUpdate(RalnoRa.Entities.CheckingAccountCustomersBE checkingAccountCustomer)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.CheckingAccountCustomersUpdate(checkingAccountCustomer);
                case DbTypes.SQLITE:
                    return _sqlite.CheckingAccountCustomersUpdate(checkingAccountCustomer);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryBlackListDelete(DeliveryBlackListBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryBlackListDelete(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryBlackListDelete(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryBlackListInsert(DeliveryBlackListBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryBlackListInsert(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryBlackListInsert(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryBlackListUpdate(DeliveryBlackListBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryBlackListUpdate(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryBlackListUpdate(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryDelete(DeliveryBE delivery)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryDelete(delivery);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryDelete(delivery);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryInsert(DeliveryBE delivery)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryInsert(delivery);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryInsert(delivery);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryItemDelete(DeliveryItemBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryItemDelete(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryItemDelete(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryItemInsert(DeliveryItemBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryItemInsert(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryItemInsert(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DeliveryItemBE DeliveryItemSelect(string entityId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryItemSelect(entityId);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryItemSelect(entityId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<DeliveryItemBE> DeliveryItemSelectAll(string strSelect,string strWhere)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryItemSelectAll(strSelect, strWhere);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryItemSelectAll(strSelect, strWhere);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryItemUpdate(DeliveryItemBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryItemUpdate(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryItemUpdate(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryRegionDelete(DeliveryRegionBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryRegionDelete(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryRegionDelete(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryRegionInsert(DeliveryRegionBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryRegionInsert(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryRegionInsert(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DeliveryRegionBE DeliveryRegionSelect(int Id)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryRegionSelect(Id);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryRegionSelect(Id);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<DeliveryRegionBE> DeliveryRegionSelectAll()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryRegionSelectAll();
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryRegionSelectAll();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryRegionUpdate(DeliveryRegionBE entity)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryRegionUpdate(entity);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryRegionUpdate(entity);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DeliveryBE DeliverySelect(int deliveryId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliverySelect(deliveryId);
                case DbTypes.SQLITE:
                    return _sqlite.DeliverySelect(deliveryId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<DeliveryStatusBE> DeliveryStatusSelectAll(string strWhere, string strOrder)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryStatusSelectAll(strWhere, strOrder);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryStatusSelectAll(strWhere, strOrder);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DeliveryUpdate(DeliveryBE delivery)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DeliveryUpdate(delivery);
                case DbTypes.SQLITE:
                    return _sqlite.DeliveryUpdate(delivery);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DocumentReferenceDelete(DocumentReferenceBE doc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentReferenceDelete(doc);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentReferenceDelete(doc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DocumentReferenceInsert(DocumentReferenceBE doc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentReferenceInsert(doc);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentReferenceInsert(doc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<DocumentReferenceBE> DocumentReferenceSelect(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentReferenceSelect(originDocumentGuid, relationType);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentReferenceSelect(originDocumentGuid, relationType);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DocumentReferenceUpdate(DocumentReferenceBE doc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentReferenceUpdate(doc);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentReferenceUpdate(doc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DocumentsRelationsDelete(DocumentsRelationsBE documentsRelation)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentsRelationsDelete(documentsRelation);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentsRelationsDelete(documentsRelation);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DocumentsRelationsInsert(DocumentsRelationsBE documentsRelation)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentsRelationsInsert(documentsRelation);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentsRelationsInsert(documentsRelation);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DocumentsRelationsBE DocumentsRelationsSelect(int documentsRelationId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentsRelationsSelect(documentsRelationId);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentsRelationsSelect(documentsRelationId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int DocumentsRelationsUpdate(DocumentsRelationsBE documentsRelation)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.DocumentsRelationsUpdate(documentsRelation);
                case DbTypes.SQLITE:
                    return _sqlite.DocumentsRelationsUpdate(documentsRelation);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int EmployeeCheckingDelete(EmployeeCheckingBE employeeCheckin)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EmployeeCheckingDelete(employeeCheckin);
                case DbTypes.SQLITE:
                    return _sqlite.EmployeeCheckingDelete(employeeCheckin);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int EmployeeCheckingInsert(EmployeeCheckingBE employeeCheckin)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EmployeeCheckingInsert(employeeCheckin);
                case DbTypes.SQLITE:
                    return _sqlite.EmployeeCheckingInsert(employeeCheckin);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public EmployeeCheckingBE EmployeeCheckingSelect(int employeeCheckinId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EmployeeCheckingSelect(employeeCheckinId);
                case DbTypes.SQLITE:
                    return _sqlite.EmployeeCheckingSelect(employeeCheckinId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int EmployeeCheckingUpdate(EmployeeCheckingBE employeeCheckin)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EmployeeCheckingUpdate(employeeCheckin);
                case DbTypes.SQLITE:
                    return _sqlite.EmployeeCheckingUpdate(employeeCheckin);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 EntityContactsDelete(EntityContactsBE entityContact)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EntityContactsDelete(entityContact);
                case DbTypes.SQLITE:
                    return _sqlite.EntityContactsDelete(entityContact);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int EntityContactsInsert(RalnoRa.Entities.EntityContactsBE entityContact)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EntityContactsInsert(entityContact);
                case DbTypes.SQLITE:
                    return _sqlite.EntityContactsInsert(entityContact);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public EntityContactsBE EntityContactsSelect(int entityContactId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EntityContactsSelect(entityContactId);
                case DbTypes.SQLITE:
                    return _sqlite.EntityContactsSelect(entityContactId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public Int32 EntityContactsUpdate(EntityContactsBE entityContact)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.EntityContactsUpdate(entityContact);
                case DbTypes.SQLITE:
                    return _sqlite.EntityContactsUpdate(entityContact);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int FunctionPasswordsDelete(FunctionPasswordsBE functionPassword)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.FunctionPasswordsDelete(functionPassword);
                case DbTypes.SQLITE:
                    return _sqlite.FunctionPasswordsDelete(functionPassword);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int FunctionPasswordsInsert(FunctionPasswordsBE functionPassword)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.FunctionPasswordsInsert(functionPassword);
                case DbTypes.SQLITE:
                    return _sqlite.FunctionPasswordsInsert(functionPassword);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public FunctionPasswordsBE FunctionPasswordsSelect(string function)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.FunctionPasswordsSelect(function);
                case DbTypes.SQLITE:
                    return _sqlite.FunctionPasswordsSelect(function);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int FunctionPasswordsUpdate(FunctionPasswordsBE functionPassword)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.FunctionPasswordsUpdate(functionPassword);
                case DbTypes.SQLITE:
                    return _sqlite.FunctionPasswordsUpdate(functionPassword);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public System.Data.DataTable GetAllAccountingDocuments(DateTime StartDate, DateTime EndDate)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllAccountingDocuments(StartDate, EndDate);
                case DbTypes.SQLITE:
                    return _sqlite.GetAllAccountingDocuments(StartDate, EndDate);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<BarPricesBE> GetAllBarPrices()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllBarPrices();
                case DbTypes.SQLITE:
                    return _sqlite.GetAllBarPrices();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<Entity> GetAllCustomerWithCA()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllCustomerWithCA();
                case DbTypes.SQLITE:
                    return _sqlite.GetAllCustomerWithCA();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<CheckingAccountCustomersBE> GetAllDetailedFromCustomer(String customerKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllDetailedFromCustomer(customerKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.GetAllDetailedFromCustomer(customerKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllFromCusmore(customerKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.GetAllFromCustomer(customerKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DataTable GetAllItemsExtraFields()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllItemsExtraFields();
                case DbTypes.SQLITE:
                    return _sqlite.GetAllItemsExtraFields();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DataTable GetAllItemsExtraFields(string[] itemsKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllItemsExtraFields(itemsKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.GetAllItemsExtraFields(itemsKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<DocumentsRelationsBE> GetAllRelationsOf(int documentTypeId, int serieId, int number)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllRelationsOf(documentTypeId, serieId, number);
                case DbTypes.SQLITE:
                    return _sqlite.GetAllRelationsOf(documentTypeId, serieId, number);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<SeriesDiscountBE> GetAllSeriesDiscount()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetAllSeriesDiscount();
                case DbTypes.SQLITE:
                    return _sqlite.GetAllSeriesDiscount();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public double GetCXMovements(int terminal, int ndoc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetCXMovements(terminal, ndoc);
                case DbTypes.SQLITE:
                    return _sqlite.GetCXMovements(terminal, ndoc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<CancelObjectBE> GetCancelObjectsList(bool terminalOnly, bool userOnly, int table)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetCancelObjectsList(terminalOnly, userOnly, table);
                case DbTypes.SQLITE:
                    return _sqlite.GetCancelObjectsList(terminalOnly, userOnly, table);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public System.Data.DataSet GetDataSetReportInfo(RalnoRa.Utils.ReportType reptype, DateTime InicialDate, DateTime FinalDate, System.Data.IDbDataParameter[] parameters)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetDataSetReportInfo(reptype, InicialDate, FinalDate, parameters);
                case DbTypes.SQLITE:
                    return _sqlite.GetDataSetReportInfo(reptype, InicialDate, FinalDate, parameters);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DateTime GetDateOfOpening(int terminal, int ndoc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetDateOfOpening(terminal, ndoc);
                case DbTypes.SQLITE:
                    return _sqlite.GetDateOfOpening(terminal, ndoc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<DocumentsRelationsBE> GetDocumentsRelationBetween(DateTime initialDate, DateTime finalDate)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetDocumentsRelationBetween(initialDate, finalDate);
                case DbTypes.SQLITE:
                    return _sqlite.GetDocumentsRelationBetween(initialDate, finalDate);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<DocumentsRelationsBE> GetHeaderDocumentRelationList(int number, int serieId, int documentTypeId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetHeaderDocumentRelationList(number, serieId, documentTypeId);
                case DbTypes.SQLITE:
                    return _sqlite.GetHeaderDocumentRelationList(number, serieId, documentTypeId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public double GetOpening(int terminal, int ndoc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetOpening(terminal, ndoc);
                case DbTypes.SQLITE:
                    return _sqlite.GetOpening(terminal, ndoc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public DataTable GetReportInfo(Utils.ReportType reptype,DateTime InicialDate,DateTime FinalDate,out string reportQuery,params string[] filterParameters)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetReportInfo(reptype, InicialDate, FinalDate, out reportQuery, filterParameters);
                case DbTypes.SQLITE:
                    return _sqlite.GetReportInfo(reptype, InicialDate, FinalDate, out reportQuery, filterParameters);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<CashierPaymentRow> GetSalesByPaymentType(int terminal, int ndoc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetSalesByPaymentType(terminal, ndoc);
                case DbTypes.SQLITE:
                    return _sqlite.GetSalesByPaymentType(terminal, ndoc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public double GetSalesSum(int terminal, int ndoc)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.GetSalesSum(terminal, ndoc);
                case DbTypes.SQLITE:
                    return _sqlite.GetSalesSum(terminal, ndoc);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public InboxBE InboxSelect(int inboxId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.InboxSelect(inboxId);
                case DbTypes.SQLITE:
                    return _sqlite.InboxSelect(inboxId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<InboxBE> InboxSelectMessages(String receiver, InboxBE.InboxMessageType messageType)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.InboxSelectMessages(receiver, messageType);
                case DbTypes.SQLITE:
                    return _sqlite.InboxSelectMessages(receiver, messageType);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int InvoicePaymentDetailsDelete(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.InvoicePaymentDetailsDelete(invoicePaymentDetail);
                case DbTypes.SQLITE:
                    return _sqlite.InvoicePaymentDetailsDelete(invoicePaymentDetail);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int InvoicePaymentDetailsInsert(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.InvoicePaymentDetailsInsert(invoicePaymentDetail);
                case DbTypes.SQLITE:
                    return _sqlite.InvoicePaymentDetailsInsert(invoicePaymentDetail);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public InvoicePaymentDetailsBE InvoicePaymentDetailsSelect(int invoicePaymentDetailId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.InvoicePaymentDetailsSelect(invoicePaymentDetailId);
                case DbTypes.SQLITE:
                    return _sqlite.InvoicePaymentDetailsSelect(invoicePaymentDetailId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int InvoicePaymentDetailsUpdate(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.InvoicePaymentDetailsUpdate(invoicePaymentDetail);
                case DbTypes.SQLITE:
                    return _sqlite.InvoicePaymentDetailsUpdate(invoicePaymentDetail);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemBarcodeDelete(ItemBarcodeBE itemBarcode)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemBarcodeDelete(itemBarcode);
                case DbTypes.SQLITE:
                    return _sqlite.ItemBarcodeDelete(itemBarcode);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemBarcodeInsert(ItemBarcodeBE itemBarcode)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemBarcodeInsert(itemBarcode);
                case DbTypes.SQLITE:
                    return _sqlite.ItemBarcodeInsert(itemBarcode);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public ItemBarcodeBE ItemBarcodeSelect(int itemBarcodeId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemBarcodeSelect(itemBarcodeId);
                case DbTypes.SQLITE:
                    return _sqlite.ItemBarcodeSelect(itemBarcodeId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public ItemBarcodeBE ItemBarcodeSelect(string itemKeyId, string barcode)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemBarcodeSelect(itemKeyId, barcode);
                case DbTypes.SQLITE:
                    return _sqlite.ItemBarcodeSelect(itemKeyId, barcode);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<ItemBarcodeBE> ItemBarcodeSelectAll(string itemKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemBarcodeSelectAll(itemKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.ItemBarcodeSelectAll(itemKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemBarcodeUpdate(ItemBarcodeBE itemBarcode)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemBarcodeUpdate(itemBarcode);
                case DbTypes.SQLITE:
                    return _sqlite.ItemBarcodeUpdate(itemBarcode);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemComplementDelete(ItemComplementBE itemComplement, RalnoRa.Utils.ComplementType complementType)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemComplementDelete(itemComplement, complementType);
                case DbTypes.SQLITE:
                    return _sqlite.ItemComplementDelete(itemComplement, complementType);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemComplementDeleteAllItemKeyId(string itemKeyId, RalnoRa.Utils.ComplementType complementType)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemComplementDeleteAllItemKeyId(itemKeyId, complementType);
                case DbTypes.SQLITE:
                    return _sqlite.ItemComplementDeleteAllItemKeyId(itemKeyId, complementType);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemComplementInsert(ItemComplementBE itemComplement)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemComplementInsert(itemComplement);
                case DbTypes.SQLITE:
                    return _sqlite.ItemComplementInsert(itemComplement);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemsExtraFieldsDelete(ItemsExtraFieldsBE itemsExtraField)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemsExtraFieldsDelete(itemsExtraField);
                case DbTypes.SQLITE:
                    return _sqlite.ItemsExtraFieldsDelete(itemsExtraField);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemsExtraFieldsInsert(ItemsExtraFieldsBE itemsExtraField)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemsExtraFieldsInsert(itemsExtraField);
                case DbTypes.SQLITE:
                    return _sqlite.ItemsExtraFieldsInsert(itemsExtraField);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public ItemsExtraFieldsBE ItemsExtraFieldsSelect(string itemKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemsExtraFieldsSelect(itemKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.ItemsExtraFieldsSelect(itemKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ItemsExtraFieldsUpdate(ItemsExtraFieldsBE itemsExtraField)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ItemsExtraFieldsUpdate(itemsExtraField);
                case DbTypes.SQLITE:
                    return _sqlite.ItemsExtraFieldsUpdate(itemsExtraField);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LoadUnloadPlaceDelete(LoadUnloadPlaceBE loadUnloadPlace)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LoadUnloadPlaceDelete(loadUnloadPlace);
                case DbTypes.SQLITE:
                    return _sqlite.LoadUnloadPlaceDelete(loadUnloadPlace);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LoadUnloadPlaceInsert(LoadUnloadPlaceBE loadUnloadPlace)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LoadUnloadPlaceInsert(loadUnloadPlace);
                case DbTypes.SQLITE:
                    return _sqlite.LoadUnloadPlaceInsert(loadUnloadPlace);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public LoadUnloadPlaceBE LoadUnloadPlaceSelect(int loadUnloadPlaceId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LoadUnloadPlaceSelect(loadUnloadPlaceId);
                case DbTypes.SQLITE:
                    return _sqlite.LoadUnloadPlaceSelect(loadUnloadPlaceId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<LoadUnloadPlaceBE> LoadUnloadPlaceSelectAll()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LoadUnloadPlaceSelectAll();
                case DbTypes.SQLITE:
                    return _sqlite.LoadUnloadPlaceSelectAll();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LoadUnloadPlaceUpdate(LoadUnloadPlaceBE loadUnloadPlace)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LoadUnloadPlaceUpdate(loadUnloadPlace);
                case DbTypes.SQLITE:
                    return _sqlite.LoadUnloadPlaceUpdate(loadUnloadPlace);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LockOpenCards()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LockOpenCards();
                case DbTypes.SQLITE:
                    return _sqlite.LockOpenCards();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LockOpenCardsCustomers(string lockDescription)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LockOpenCardsCustomers(lockDescription);
                case DbTypes.SQLITE:
                    return _sqlite.LockOpenCardsCustomers(lockDescription);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LockedCardsDelete(LockedCardsBE lockedCard)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LockedCardsDelete(lockedCard);
                case DbTypes.SQLITE:
                    return _sqlite.LockedCardsDelete(lockedCard);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LockedCardsInsert(LockedCardsBE lockedCard)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LockedCardsInsert(lockedCard);
                case DbTypes.SQLITE:
                    return _sqlite.LockedCardsInsert(lockedCard);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public LockedCardsBE LockedCardsSelect(int lockedCardId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LockedCardsSelect(lockedCardId);
                case DbTypes.SQLITE:
                    return _sqlite.LockedCardsSelect(lockedCardId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public LockedCardsBE LockedCardsSelect(string lockedCardKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LockedCardsSelect(lockedCardKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.LockedCardsSelect(lockedCardKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int LockedCardsUpdate(LockedCardsBE lockedCard)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.LockedCardsUpdate(lockedCard);
                case DbTypes.SQLITE:
                    return _sqlite.LockedCardsUpdate(lockedCard);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public bool MenuCompositionCopy(string fromKeyId, string toKeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.MenuCompositionCopy(fromKeyId, toKeyId);
                case DbTypes.SQLITE:
                    return _sqlite.MenuCompositionCopy(fromKeyId, toKeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int MenuCompositionDelete(MenuCompositionBE menuComposition)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.MenuCompositionDelete(menuComposition);
                case DbTypes.SQLITE:
                    return _sqlite.MenuCompositionDelete(menuComposition);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int MenuCompositionInsert(MenuCompositionBE menuComposition)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.MenuCompositionInsert(menuComposition);
                case DbTypes.SQLITE:
                    return _sqlite.MenuCompositionInsert(menuComposition);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public MenuCompositionBE MenuCompositionSelect(MenuCompositionBE menuComposition)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.MenuCompositionSelect(menuComposition);
                case DbTypes.SQLITE:
                    return _sqlite.MenuCompositionSelect(menuComposition);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int MenuCompositionUpdate(MenuCompositionBE menuComposition)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.MenuCompositionUpdate(menuComposition);
                case DbTypes.SQLITE:
                    return _sqlite.MenuCompositionUpdate(menuComposition);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PaymentBankDetailDelete(int number, int serieId, int DocumentTypeId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PaymentBankDetailDelete(number, serieId, DocumentTypeId);
                case DbTypes.SQLITE:
                    return _sqlite.PaymentBankDetailDelete(number, serieId, DocumentTypeId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PaymentBankDetailDelete(PaymentBankDetail bankDetail)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PaymentBankDetailDelete(bankDetail);
                case DbTypes.SQLITE:
                    return _sqlite.PaymentBankDetailDelete(bankDetail);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PaymentBankDetailInsert(PaymentBankDetail bankDetail)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PaymentBankDetailInsert(bankDetail);
                case DbTypes.SQLITE:
                    return _sqlite.PaymentBankDetailInsert(bankDetail);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public PaymentBankDetail PaymentBankDetailSelect(Guid guid)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PaymentBankDetailSelect(guid);
                case DbTypes.SQLITE:
                    return _sqlite.PaymentBankDetailSelect(guid);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PaymentBankDetailUpdate(PaymentBankDetail bankDetail)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PaymentBankDetailUpdate(bankDetail);
                case DbTypes.SQLITE:
                    return _sqlite.PaymentBankDetailUpdate(bankDetail);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PizzaConfigDelete(PizzaConfigBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigDelete(item);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigDelete(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PizzaConfigInsert(PizzaConfigBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigInsert(item);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigInsert(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PizzaConfigItemDelete(PizzaConfigItemBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigItemDelete(item);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigItemDelete(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PizzaConfigItemInsert(PizzaConfigItemBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigItemInsert(item);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigItemInsert(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public PizzaConfigItemBE PizzaConfigItemSelect(int entityID)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigItemSelect(entityID);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigItemSelect(entityID);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<PizzaConfigItemBE> PizzaConfigItemSelectAll(int pizzaConfigId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigItemSelectAll(pizzaConfigId);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigItemSelectAll(pizzaConfigId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<PizzaConfigItemBE> PizzaConfigItemSelectAll()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigItemSelectAll();
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigItemSelectAll();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PizzaConfigItemUpdate(PizzaConfigItemBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigItemUpdate(item);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigItemUpdate(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public PizzaConfigBE PizzaConfigSelect(String itemkeyId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigSelect(itemkeyId);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigSelect(itemkeyId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int PizzaConfigUpdate(PizzaConfigBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.PizzaConfigUpdate(item);
                case DbTypes.SQLITE:
                    return _sqlite.PizzaConfigUpdate(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ReasonsCancellationDelete(ReasonsCancellationBE reasonsCancellation)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReasonsCancellationDelete(reasonsCancellation);
                case DbTypes.SQLITE:
                    return _sqlite.ReasonsCancellationDelete(reasonsCancellation);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ReasonsCancellationInsert(ReasonsCancellationBE reasonsCancellation)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReasonsCancellationInsert(reasonsCancellation);
                case DbTypes.SQLITE:
                    return _sqlite.ReasonsCancellationInsert(reasonsCancellation);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public ReasonsCancellationBE ReasonsCancellationSelect(int reasonsCancellationId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReasonsCancellationSelect(reasonsCancellationId);
                case DbTypes.SQLITE:
                    return _sqlite.ReasonsCancellationSelect(reasonsCancellationId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<ReasonsCancellationBE> ReasonsCancellationSelectAll()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReasonsCancellationSelectAll();
                case DbTypes.SQLITE:
                    return _sqlite.ReasonsCancellationSelectAll();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ReasonsCancellationUpdate(ReasonsCancellationBE reasonsCancellation)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReasonsCancellationUpdate(reasonsCancellation);
                case DbTypes.SQLITE:
                    return _sqlite.ReasonsCancellationUpdate(reasonsCancellation);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ReportDelete(ReportBE report)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReportDelete(report);
                case DbTypes.SQLITE:
                    return _sqlite.ReportDelete(report);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ReportInsert(ReportBE report)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReportInsert(report);
                case DbTypes.SQLITE:
                    return _sqlite.ReportInsert(report);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public ReportBE ReportSelect(int reportId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReportSelect(reportId);
                case DbTypes.SQLITE:
                    return _sqlite.ReportSelect(reportId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int ReportUpdate(ReportBE report)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.ReportUpdate(report);
                case DbTypes.SQLITE:
                    return _sqlite.ReportUpdate(report);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public void SaveSeriesDiscountHistory(DateTime sessionDate, int saleZoneAreaObjectId, SeriesDiscountBE serie, Guid documentGuid)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    _mySql.SaveSeriesDiscountHistory(sessionDate, saleZoneAreaObjectId, serie, documentGuid);
                    break;
                case DbTypes.SQLITE:
                    _sqlite.SaveSeriesDiscountHistory(sessionDate, saleZoneAreaObjectId, serie, documentGuid);
                    break;
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<InvoicePaymentDetailsBE> SelectInvoicePaymentDetailsHeaderList(int invoiceNumber, int invoiceSerieId, int invoiceDocumentTypeId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.SelectInvoicePaymentDetailsHeaderList(invoiceNumber, invoiceSerieId, invoiceDocumentTypeId);
                case DbTypes.SQLITE:
                    return _sqlite.SelectInvoicePaymentDetailsHeaderList(invoiceNumber, invoiceSerieId, invoiceDocumentTypeId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<TransactionHistoryBE> TransactionHistorySelectAll(DateTime initialDate, DateTime finalDate)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TransactionHistorySelectAll(initialDate, finalDate);
                case DbTypes.SQLITE:
                    return _sqlite.TransactionHistorySelectAll(initialDate, finalDate);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int TerminalSyncDelete(TerminalSyncBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TerminalSyncDelete(item);
                case DbTypes.SQLITE:
                    return _sqlite.TerminalSyncDelete(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int TerminalSyncInsert(TerminalSyncBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TerminalSyncInsert(item);
                case DbTypes.SQLITE:
                    return _sqlite.TerminalSyncInsert(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public TerminalSyncBE TerminalSyncSelect(int terminal, string flag)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TerminalSyncSelect(terminal, flag);
                case DbTypes.SQLITE:
                    return _sqlite.TerminalSyncSelect(terminal, flag);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int TerminalSyncUpdate(TerminalSyncBE item)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TerminalSyncUpdate(item);
                case DbTypes.SQLITE:
                    return _sqlite.TerminalSyncUpdate(item);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int TransactionHistoryDelete(TransactionHistoryBE transactionHistor)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TransactionHistoryDelete(transactionHistor);
                case DbTypes.SQLITE:
                    return _sqlite.TransactionHistoryDelete(transactionHistor);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int TransactionHistoryInsert(TransactionHistoryBE transactionHistor)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TransactionHistoryInsert(transactionHistor);
                case DbTypes.SQLITE:
                    return _sqlite.TransactionHistoryInsert(transactionHistor);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public TransactionHistoryBE TransactionHistorySelect(int transactionHistorId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TransactionHistorySelect(transactionHistorId);
                case DbTypes.SQLITE:
                    return _sqlite.TransactionHistorySelect(transactionHistorId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int TransactionHistoryUpdate(TransactionHistoryBE transactionHistor)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.TransactionHistoryUpdate(transactionHistor);
                case DbTypes.SQLITE:
                    return _sqlite.TransactionHistoryUpdate(transactionHistor);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int X64ConectionDelete(X64ConectionBE x64Conection)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.X64ConectionDelete(x64Conection);
                case DbTypes.SQLITE:
                    return _sqlite.X64ConectionDelete(x64Conection);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int X64ConectionInsert(X64ConectionBE x64Conection)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.X64ConectionInsert(x64Conection);
                case DbTypes.SQLITE:
                    return _sqlite.X64ConectionInsert(x64Conection);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public X64ConectionBE X64ConectionSelect(int x64ConectionIDX64)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.X64ConectionSelect(x64ConectionIDX64);
                case DbTypes.SQLITE:
                    return _sqlite.X64ConectionSelect(x64ConectionIDX64);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public List<X64ConectionBE> X64ConectionSelectAll()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.X64ConectionSelectAll();
                case DbTypes.SQLITE:
                    return _sqlite.X64ConectionSelectAll();
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int X64ConectionUpdate(X64ConectionBE x64Conection)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.X64ConectionUpdate(x64Conection);
                case DbTypes.SQLITE:
                    return _sqlite.X64ConectionUpdate(x64Conection);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int XConfigExtraPrintersDelete(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigExtraPrintersDelete(xConfigExtraPrinter);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigExtraPrintersDelete(xConfigExtraPrinter);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int XConfigExtraPrintersInsert(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigExtraPrintersInsert(xConfigExtraPrinter);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigExtraPrintersInsert(xConfigExtraPrinter);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public XConfigExtraPrintersBE XConfigExtraPrintersSelect(int xConfigExtraPrinterId)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigExtraPrintersSelect(xConfigExtraPrinterId);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigExtraPrintersSelect(xConfigExtraPrinterId);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int XConfigExtraPrintersUpdate(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigExtraPrintersUpdate(xConfigExtraPrinter);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigExtraPrintersUpdate(xConfigExtraPrinter);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int XConfigOfferSystemDelete(XConfigOfferSystemBE xConfigOfferSystem)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigOfferSystemDelete(xConfigOfferSystem);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigOfferSystemDelete(xConfigOfferSystem);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int XConfigOfferSystemInsert(XConfigOfferSystemBE xConfigOfferSystem)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigOfferSystemInsert(xConfigOfferSystem);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigOfferSystemInsert(xConfigOfferSystem);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public XConfigOfferSystemBE XConfigOfferSystemSelect(int Id)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigOfferSystemSelect(Id);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigOfferSystemSelect(Id);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        public int XConfigOfferSystemUpdate(XConfigOfferSystemBE xConfigOfferSystem)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql.XConfigOfferSystemUpdate(xConfigOfferSystem);
                case DbTypes.SQLITE:
                    return _sqlite.XConfigOfferSystemUpdate(xConfigOfferSystem);
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }
    }
}
