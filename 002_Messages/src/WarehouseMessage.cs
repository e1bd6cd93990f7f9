/*
 * Defines the layout of a warehouse message: a CMessage subclass whose information elements are
 * nested CIE subclasses built from typed field wrappers such as CInt64Field, CStringField and
 * CEnumField. The elements cover customers, addresses, products, stock, purchases, orders, order
 * deliveries, shipments, invoices and file conversion. A message carries a request code in
 * ieMessageType, can answer through ieResult and ieReturnValue, and fills whichever entity
 * elements or CIEArray collections a request needs. Entities point at each other through 64-bit id
 * fields, and some also embed the related element itself. Ids.Add is the only method; everything
 * else is declaration, so renaming, retyping or renumbering anything here changes the data shape
 * that every user of this class sees.
 */
using System;
using System.Linq;
using Cynotor.Ng.Messaging;


namespace Messages
{
    /// <summary>
    /// Each element type is nested next to the member that holds it. Inside a nested class, C#
    /// resolves a simple name to the innermost match first. Several nested classes reuse outer
    /// names, such as Address.Invoice, Address.Warehouse, Address.Transporter and the
    /// CrystalReportServerMessage wrapper. Keep this in mind when adding code inside them.
    /// </summary>
    public class WarehouseMessage : CMessage
    {
        #region IE's
        /// <summary>
        /// Declared as a public field. The elements that follow mix public fields and
        /// auto-properties, and reflection sees these as two different member kinds.
        /// </summary>
        public MessageType ieMessageType;

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType;

            /// <summary>
            /// Codes are grouped in blocks of a hundred per area: 300s for addresses, 400s for
            /// contacts, 800s for products, 1300s for orders and 1600s for invoices. A related
            /// sub-entity sits at +10 inside its block, as ShippingLines at 710 under
            /// ShippingTables at 700. No member has the value 0, so default(EMessageType), which C#
            /// makes 0, names no request at all.
            /// </summary>
            public enum EMessageType : int
            {
                /// <summary>
                /// The two relay codes, this one and CrystalReportServerRelay, each have a matching
                /// element in this class. That element wraps a complete message of the other kind:
                /// ieAccountManagerMessage for this code and IeCrystalReportServerMessage for the
                /// other.
                /// </summary>
                AccountManagerRelay = 1,

                /// <summary>
                /// Value 10 sits alone between the relay code and the 100 block. The Account
                /// manager heading below it precedes the notification codes, not this one.
                /// </summary>
                SetCustomerName = 10,
                /*
                 * Account manager
                 */


                NotificationCreate = 100,
                /// <summary>
                /// Notification codes run 100 to 103: create, read, then two list variants. Their
                /// rows travel in ieNotifications, whose Notification elements carry three UTC
                /// timestamps.
                /// </summary>
                NotificationRead = 101,
                NotificationsGetActive = 102,
                NotificationsGetAll = 103,

                /*
                 * Customer stuff
                 */
                CustomerFinancialGet = 200,
                /// <summary>
                /// Customer financial data has only a get/set pair. The data travels in
                /// ieCustomerFinancial, which is a single element rather than an array.
                /// </summary>
                CustomerFinancialSet = 201,

                /// <summary>
                /// Verb order inside a block is not uniform. Here Set is 301 and Get is 302, while
                /// contacts use Get 401 and Set 402, and handling costs put Get last at 603. So a
                /// code must be looked up by name, never computed as a block base plus an offset.
                /// </summary>
                AddressesGet = 300,
                AddressSet = 301,
                AddressGet = 302,
                AddressDelete = 303,

                ContactsGet = 400,
                ContactGet = 401,
                ContactSet = 402,
                ContactDelete = 403,

                /// <summary>
                /// Branches have no single-item Get code, only list, set and delete at 500 to 502.
                /// </summary>
                BranchesGet = 500,
                BrancheSet = 501,
                BrancheDelete = 502,

                HandlingCostsGet = 600,
                HandlingCostSet = 601,                
                HandlingCostDelete = 602,
                HandlingCostGet = 603,

                /// <summary>
                /// The sub-block 610 to 613 follows the +10 convention under handling costs. Its
                /// order is list, get, set, delete, which differs from the parent block's list,
                /// set, delete, get.
                /// </summary>
                VariableHandlingCostsGet = 610,
                VariableHandlingCostGet = 611,
                VariableHandlingCostSet = 612,
                VariableHandlingCostDelete = 613,

                /// <summary>
                /// Shipping tables at 700 to 703 sit above shipping lines at 710 to 713. In the
                /// element definitions, a ShippingLine points back to its table through
                /// ShippingTableId.
                /// </summary>
                ShippingTablesGet = 700,
                ShippingTableGet = 701,
                ShippingTableSet = 702,
                ShippingTableDelete = 703,

                ShippingLinesGet = 710,
                ShippingLineGet = 711,
                ShippingLineSet = 712,
                ShippingLineDelete = 713,

                /*
                 * Product
                 */
                ProductsGet = 800,
                /// <summary>
                /// The product area is one consecutive run with no +10 sub-blocks. Suppliers use
                /// 804 to 807 (set, delete, list, get), package products 808 to 811, and groups 812
                /// to 815. Then comes stock at 816, a gap, and 820 to 823 for demand, copy and the
                /// two bulk-modification codes.
                /// </summary>
                ProductGet = 801,
                ProductSet = 802,
                ProductDelete = 803,

                ProductSupplierSet = 804,
		        ProductSupplierDelete = 805,
		        ProductSuppliersGet = 806,
		        ProductSupplierGet = 807,
                
                PackageProductsGet = 808,
                PackageProductSet = 809,
                PackageProductDelete = 810,
                PackageProductGet = 811,

                ProductGroupsGet = 812,
                ProductGroupGet = 813,
                ProductGroupSet = 814,
                ProductGroupDelete = 815,

                ProductsStockGet = 816,

                ProductDemandGet = 820,
                ProductCopy = 821,
                
                ProductsModify = 822,
                ProductsModifyCalculate = 823,

                /*
                 * WarehouseProduct
                 */

                WarehouseProductsGet = 900,
                /// <summary>
                /// Warehouse products use list at 900, then set, delete and get. Codes 910 and 911
                /// are named after the WarehouseDelivery element, which pairs a Purchase with one
                /// of its PurchaseRows.
                /// </summary>
                WarehouseProductSet = 901,
                WarehouseProductDelete = 902,
                WarehouseProductGet = 903,

                WarehouseDeliveriesGet = 910,
                WarehouseDeliveryGet = 911,

                /// <summary>
                /// Codes 1000 to 1003 cover stock mutations. Code 1004 is a list variant scoped by
                /// warehouse product. StockCorrectionSet at 1005 has its own single element,
                /// ieStockCorrection, rather than reusing StockMutation.
                /// </summary>
                StockMutationsGet = 1000,
                StockMutationSet = 1001,
                StockMutationDelete = 1002,
                StockMutationGet = 1003,
                StockMutationsGetWarehouseProduct = 1004,

                StockCorrectionSet = 1005,

                /// <summary>
                /// Purchases and their rows share one block with no +10 split: 1100 to 1103 for
                /// purchases, 1104 to 1107 for rows, then PurchaseCreate at 1108.
                /// </summary>
                PurchasesGet = 1100,
                PurchaseGet = 1101,
                PurchaseSet = 1102,
                PurchaseDelete = 1103,
                PurchaseRowsGet = 1104,
                PurchaseRowGet = 1105,
                PurchaseRowSet = 1106,
                PurchaseRowDelete = 1107,
                PurchaseCreate = 1108,

                DeliveriesGet = 1200,
                DeliveryGet = 1201,
                DeliverySet = 1202,
                DeliveryDelete = 1203, 

                /*
                 * Order
                 */
                OrdersGet = 1300,
                /// <summary>
                /// Orders use the +10 pattern, with rows at 1310 to 1313. The import and creation
                /// codes 1314 to 1316 continue the row sub-block's numbering instead of starting a
                /// new one.
                /// </summary>
                OrderGet = 1301,
                OrderSet = 1302,
                OrderDelete = 1303,

                OrderRowsGet = 1310,
                OrderRowGet = 1311,
                OrderRowSet = 1312,
                OrderRowDelete = 1313,

                /// <summary>
                /// The ImportFile element fits this code. It holds the file name, a FileTypeEnum,
                /// the raw bytes and an array of order ids.
                /// </summary>
                OrderImport = 1314, // Import from EDI or Excel file

                OrdersCreate = 1315,
                OrderReportImport = 1316,

                /*
                 * OrderDelivery
                 */
                OrderDeliveriesGet = 1400,
                /// <summary>
                /// Order deliveries, shipments and invoices repeat the order layout. Entity codes
                /// sit at base to base+3 and row codes at base+10 to base+13. Follow-up actions
                /// start at base+14: 1414 and 1415 here, 1514 and 1515 for shipments.
                /// </summary>
                OrderDeliveryGet = 1401,
                OrderDeliverySet = 1402,
                OrderDeliveryDelete = 1403,

                OrderDeliveryRowsGet = 1410,
                OrderDeliveryRowGet = 1411,
                OrderDeliveryRowSet = 1412,
                OrderDeliveryRowDelete = 1413,

                OrderDeliveriesCreate = 1414,
                OrderDeliveryCalculate = 1415,

                /*
                 * Shipment
                 */
                ShipmentsGet = 1500,
                ShipmentGet = 1501, 
                ShipmentSet = 1502,
                ShipmentDelete = 1503, 
                
                ShipmentRowsGet = 1510,
                ShipmentRowGet = 1511,
                ShipmentRowSet = 1512,
                ShipmentRowDelete = 1513,

                ShipmentCreate = 1514,
                ShipmentCalculate = 1515,

                /*
                 * Invoice 
                 */
                InvoicesGet = 1600,
                InvoiceGet = 1601,
                InvoiceSet = 1602,
                InvoiceDelete = 1603,

                InvoiceRowsGet = 1610,
                InvoiceRowGet = 1611,
                InvoiceRowSet = 1612,
                InvoiceRowDelete = 1613,

                /// <summary>
                /// Invoices get a second sub-block at +20 for details (1620 to 1623). Because of
                /// it, InvoiceCreate and the codes after it start at 1624, not at 1614.
                /// </summary>
                InvoiceDetailsGet = 1620,
                InvoiceDetailGet = 1621,
                InvoiceDetailSet = 1622,
                InvoiceDetailDelete = 1623,

                InvoiceCreate = 1624,
                InvoicesWithAddressGet = 1625,
                InvoiceShipmentsGet = 1626,
                InvoiceTypeSet = 1627,
                InvoiceStatusSet = 1628,

                /*
                 * Crystal Report Server
                 */

                CrystalReportServerRelay = 1700,

                /* Product Messages */
                ProductMessagesGet = 1800,
                /// <summary>
                /// Product message codes 1800 to 1803 follow list, get, set, delete. Their rows
                /// travel in ieProductMessages.
                /// </summary>
                ProductMessageGet = 1801,
                ProductMessageSet = 1802,
                ProductMessageDelete = 1803,

                /* TransportCosts */
                TransportCostsGet = 1900,
                /// <summary>
                /// Transport costs put Get last at 1903, like handling costs, not after the list
                /// code.
                /// </summary>
                TransportCostSet = 1901,
                TransportCostDelete = 1902,
                TransportCostGet = 1903,

                /// <summary>
                /// Settings have only a get/set pair at 2000 and 2001. The final code,
                /// ConvertFileWithConversionTable, jumps to 5000, so no member of this enum uses
                /// 2002 to 4999.
                /// </summary>
                SettingsGet = 2000,
                SettingsSet = 2001,

                /*
                 * Import or export
                 */
                ConvertFileWithConversionTable = 5000,
            }
        };

        /// <summary>
        /// Outcome element holding a Success flag and a free-text Description. It is independent of
        /// ieReturnValue, so a message can carry a status, a typed value, both or neither.
        /// </summary>
        public Result ieResult;

        public class Result : CIE
        {
            public CBoolField Success;
            public CStringField Description;
        };

        public ReturnValue ieReturnValue;
        /// <summary>
        /// Offers one slot per scalar type: bool, int, 64-bit int and string. Nothing here says
        /// which slot a request fills, so sender and receiver must agree on this per message code.
        /// </summary>
        public class ReturnValue : CIE
        {
            public CBoolField boolResult;
            public CIntField intResult;
            public CInt64Field int64Result;
            public CStringField stringResult;
        }

        /// <summary>
        /// Wraps a complete AccountManagerMessage in a CMessageField, so a whole message of that
        /// kind can ride inside a WarehouseMessage.
        /// </summary>
        public class AccountManagerMessageIE : CIE
        {
            public CMessageField<AccountManagerMessage> Message;
        };
        public AccountManagerMessageIE ieAccountManagerMessage;

        /// <summary>
        /// AccountId, NotificationId and AddressId are single-value elements that each wrap one
        /// CInt64Field named value. The meaning of the id lives in the element type, not in the
        /// field name.
        /// </summary>
        public class AccountId : CIE
        {
            public CInt64Field value;
        };        
        public AccountId ieAccountId;
        

        public class NotificationId : CIE
        {
            public CInt64Field value;
        };
        public NotificationId ieNotificationId;

        /// <summary>
        /// Uses the message-level AddressTypeEnum, the same enum Address.Type uses, so a requested
        /// type and a stored address type compare value for value.
        /// </summary>
        public class AddressType : CIE
        {
            public CEnumField<AddressTypeEnum> addressType;
        }
		public AddressType ieAddressType;

        public class AddressId : CIE
        {
            public CInt64Field value;
        }

        public AddressId ieAddressId;

        /// <summary>
        /// Tags the number in a BaseId, so one generic element can refer to any kind of entity.
        /// Unspecified is 0, which is also what an unset enum value reads as in C#. These values
        /// are numbered independently of EMessageType: Product is 8 here, while product request
        /// codes start at 800.
        /// </summary>
        public enum IdType : int
        {
            Unspecified = 0,
            Account = 1,
            Customer = 2,
            Address = 3,
            Contact = 4,
            Branche = 5,
            HandlingCost = 6,
            ShippingTable = 7,
            Product = 8,
            ShippingLine = 9,
            Purchase = 10,
            PurchaseRow = 11,
            ProductGroup = 12,
            Fulfilment = 13,
            Supplier = 14,
            Delivery = 15,
            Warehouse = 16,
            Order = 17,
            OrderRow = 18,
            OrderDelivery = 19,
            OrderDeliveryRow = 20,
            Shipment = 21,
            ShipmentRow = 22,
            ConversionTable = 23,
            ConvertedData = 24,
            ConvertedDataList = 25,
            Invoice = 26,
            InvoiceRow = 27,
            InvoiceDetail = 28,
            DemandPeriod = 29,
            ProductMessage = 30,
            TransportCost = 31,
            Transporter = 32,
            VariableHandlingCost = 33,
        };

        /// <summary>
        /// Common core of Id and ExtendedId: a 64-bit id and its IdType. Id adds a Description,
        /// while ExtendedId adds nothing.
        /// </summary>
        public class BaseId : CIE
        {
            public CInt64Field id;
            public CEnumField<IdType> idType;
        };

        public class Id : BaseId
        {
            public CStringField Description;
        };

        public Id ieId;

        /// <summary>
        /// Being an empty subclass, ExtendedId gives Ids an element type that holds only BaseId's
        /// id and type pair, with no Description.
        /// </summary>
        public class ExtendedId : BaseId { };

        /// <summary>
        /// Typed array of ExtendedId with one convenience overload, which builds each element from
        /// an id and a type instead of from a ready element.
        /// </summary>
        public class Ids : CIEArray<ExtendedId>
        {
            /// <summary>
            /// Creates a new ExtendedId, fills it from the arguments and appends it to this array.
            /// The one-argument call at the end goes to the base CIEArray Add. This two-parameter
            /// overload cannot take a single argument, so C# overload resolution falls through to
            /// the base method and there is no recursion.
            /// </summary>
            public void Add(CInt64Field id, IdType idType)
            {
                ExtendedId extendedId = new ExtendedId();

                // Marks the freshly built element as present before it is filled and appended. The
                // field-less elements elsewhere in this class can convey nothing but this kind of
                // presence.
                extendedId.Present = true;
                extendedId.id = id;
                // Assigns a plain IdType value to a CEnumField<IdType>. This compiles only because
                // CEnumField supplies a conversion from the enum value.
                extendedId.idType = idType;

                this.Add(extendedId);
            }
        };
        public Ids ieIds { get; set; }

        public ContactRelation ieContactRelation;
        /// <summary>
        /// Ties a contact id to a role from ContactRelationEnum. An integer 0 maps to Unspecified,
        /// so a relation with no role set reads as Unspecified.
        /// </summary>
        public class ContactRelation : CIE
        {
            public CEnumField<ContactRelationEnum> relationType;
            public CInt64Field contactId;
        }
        public enum ContactRelationEnum : int
        {
            Unspecified = 0,
            Customer = 1,
            Invoice = 2,
            Delivery = 3,
            Supplier = 4,
        }

        public ProductSelection ieProductSelection;
        /// <summary>
        /// Selects products by type and status, with SelectionType choosing All, AllExcept or Only.
        /// The type and status enums are the ones Product itself uses, so their values compare
        /// directly with a Product's Type and Status fields.
        /// </summary>
        public class ProductSelection : CIE
        {
            // Selection
            public CEnumField<SelectionType> Selection;
            // ProductType
            public CEnumField<WarehouseMessage.Product.ProductType> ProductType;
            // ProductStatus
            public CEnumField<WarehouseMessage.Product.ProductStatus> ProductStatus;

            public enum SelectionType : int
            {
                Unspecified = 0,
                All = 1,
                AllExcept = 2,
                Only = 3
            }
        };

        public Filtering ieFiltering;
        /// <summary>
        /// Groups optional filters. Each filter is its own sub-element held by a same-named member,
        /// so a request can combine several of them. Ranges come as Lower and Upper pairs for dates
        /// and 64-bit numbers. The field-less MinimalStockFilter and CheckStockFilter can signal
        /// only by being present.
        /// </summary>
        public class Filtering : CIE
        {
            #region YearFilter
            public YearFilter ieYearFilter;
            public class YearFilter : CIE
            {                
                public CIntField Year;
            }
            #endregion
            #region StatusFilter
            public StatusFilter ieStatusFilter;
            public class StatusFilter : CIE
            {
                public CIntField Status;
            }
            #endregion
            #region MinimalStockFilter
            public MinimalStockFilter ieMinimalStockFilter;
            public class MinimalStockFilter : CIE
            { }
            #endregion
            #region CheckStockFilter
            public CheckStockFilter ieCheckStockFilter;
            public class CheckStockFilter : CIE
            { }
            #endregion
            #region DateFilter
            public DateFilter ieDateFilter;
            /// <summary>
            /// Lower and Upper are independent CDateField values. Nothing here orders them or says
            /// whether the bounds are inclusive, so both ends of an exchange must agree on that.
            /// </summary>
            public class DateFilter : CIE
            {
                public CDateField Lower;
                public CDateField Upper;
            }
            #endregion
            #region Int64Filter
            public Int64Filter ieInt64Filter;
            public class Int64Filter : CIE
            {
                public CInt64Field Lower;
                public CInt64Field Upper;
            }
            #endregion
            #region NameFilter
            public NameFilter ieNameFilter;
            public class NameFilter : CIE
            {
                public CStringField Name;
            }
            #endregion
            #region SearchCodeFilter
            public SearchCodeFilter ieSearchCodeFilter;
            public class SearchCodeFilter : CIE
            {
                public CStringField SearchCode;
            }
            #endregion
            #region EANCodeFilter
            public EANCodeFilter ieEanCodeFilter;
            /// <summary>
            /// The member ieEanCodeFilter differs in letter case from its type EANCodeFilter and
            /// its field EANCode. Lookups by name must use the exact member spelling.
            /// </summary>
            public class EANCodeFilter : CIE
            {
                public CStringField EANCode;
            }
            #endregion
            #region TypeFilter
            /// <summary>
            /// Type here and StatusFilter.Status are plain ints, not enum fields. Neither filter
            /// says which of this class's type or status enums its number belongs to.
            /// </summary>
            public TypeFilter ieTypeFilter;
            public class TypeFilter : CIE 
            {
                public CIntField Type;
            }
            #endregion
        }

        public Paging iePaging;
        /// <summary>
        /// Declares no fields, so as shown it can convey only whether it is present.
        /// </summary>
        public class Paging : CIE
        { }

        public Options ieOptions;
        /// <summary>
        /// Every option is a field-less sub-element, so each acts as a flag carried by its presence
        /// alone.
        /// </summary>
        public class Options : CIE
        {
            #region VirtualStock
            public VirtualStock ieVirtualStock;
            public class VirtualStock : CIE
            { }
            #endregion
            #region NumberingCheck
            public NumberingCheck ieNumberingCheck;
            public class NumberingCheck : CIE
            { }
            #endregion
            #region BackOrderOnly
            public BackOrderOnly ieBackOrderOnly;
            public class BackOrderOnly : CIE
            { }
            #endregion
            #region Redistribute
            public Redistribute ieRedistribute;
            public class Redistribute : CIE
            { }
            #endregion
        }

        public Employee ieEmployee;
        /// <summary>
        /// Pairs an employee id with a name. Many entities below keep only an EmployeeId, so this
        /// element is where a name can travel with the id.
        /// </summary>
        public class Employee : CIE
        {
            public CInt64Field EmployeeId;
            public CStringField Name;
        }

        public CIEArray<Notification> ieNotifications { get; set; }

        /// <summary>
        /// Three UTC timestamps record creation, the notification moment and when the notification
        /// was read. SourceAccount and TargetAccount are plain 64-bit ids, like AccountId's value.
        /// </summary>
        public class Notification : CIE
        {
            public CInt64Field NotificationId { get; set; }
            public CInt64Field SourceAccount { get; set; }
            public CInt64Field TargetAccount { get; set; }
            public CDateTimeField UtcCreation { get; set; }
            public CDateTimeField UtcNotification { get; set; }
            public CDateTimeField UtcNotificationRead { get; set; }
            public CStringField Message { get; set; }
        };

        public CustomerFinancial ieCustomerFinancial { get; set; }

        /// <summary>
        /// Customer-level billing settings. Invoice.InvoiceType also uses the InvoiceTypeEnum
        /// nested here, so a value added here is also a valid invoice type.
        /// </summary>
        public class CustomerFinancial : CIE
        {
            #region Fields
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // DebitNumber
            public CStringField DebitNumber { get; set; }  
            // TurnoverGroup
            public CStringField TurnoverGroup { get; set; }
            // EmployeeId
            public CInt64Field EmployeeId { get; set; }
            // InvoiceCycle
            public CEnumField<InvoiceCycleEnum> InvoiceCycle { get; set; }
            // InvoiceType
            public CEnumField<InvoiceTypeEnum> InvoiceType { get; set; }
            // ImportCost
            public CDecimalField ImportCost { get; set; }
            // EmailCost
            public CDecimalField EmailCost { get; set; }
            // PhoneCost
            public CDecimalField PhoneCost { get; set; }
            #endregion

            #region Enumerations
            public enum InvoiceCycleEnum : int
            {
                Unspecified = 0,
                Daily = 1,
                Weekly = 2,
                Monthly = 3,
            }

            /// <summary>
            /// Values 1 to 6 cover invoicing per delivery, per shipment, and combined per delivery
            /// address, per branch or overall. Value 6 is a per-delivery variant named as leaving
            /// out order and handling costs. Append new values at the end: renumbering would change
            /// the meaning of every existing integer here and in Invoice.InvoiceType.
            /// </summary>
            public enum InvoiceTypeEnum : int
            {
                Unspecified = 0,
                InvoicePerDelivery = 1,
                InvoicePerShipment = 2,
                CombinedInvoicePerDeliveryAddress = 3,
                CombinedInvoicePerBranche = 4,
                CombinedInvoice = 5,
                InvoicePerDeliveryWithoutOrderAndHandling = 6,
            }

            #endregion
        };

        /// <summary>
        /// Declared at message level and used by both the AddressType element and Address.Type.
        /// Incomplete is the highest value, at 9.
        /// </summary>
        public enum AddressTypeEnum : int
        {
            Unspecified = 0,
            CustomerAddress = 1,
            CustomerPoBox = 2,
            Delivery = 3,
            Invoice = 4,
            Supplier = 5,
            Transporter = 6,
            Warehouse = 7,
            Fulfilment = 8,
            Incomplete = 9
        }

        public CIEArray<Address> ieAddresses { get; set; }

        /// <summary>
        /// One record type serves every address role. The role-specific parts hang off it as
        /// optional sub-elements whose names match the Invoice, Delivery, Warehouse and Transporter
        /// values of AddressTypeEnum. Inside Address, the simple names Invoice, Warehouse and
        /// Transporter resolve to these nested classes, not to the message-level elements of the
        /// same name.
        /// </summary>
        public class Address : CIE
        {
            #region Fields
            // AddressId
            public CInt64Field AddressId { get; set; }
            // Type
            public CEnumField<AddressTypeEnum> Type { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // Name
            public CStringField Name { get; set; }
            // Reference
            public CStringField Reference { get; set; }
            // Street
            public CStringField Street { get; set; }
            // ZipCode
            public CStringField ZipCode { get; set; }
            // City
            public CStringField City { get; set; }
            // Country
            public CStringField Country { get; set; }
            // SearchCode
            public CStringField SearchCode { get; set; }
            // EANCode
            public CStringField EANCode { get; set; }
            // Phone
            public CStringField Phone { get; set; }
            // Fax
            public CStringField Fax { get; set; }
            // E-mail
            public CStringField Email { get; set; }
            // Active
            public CBoolField Active { get; set; }
            // Deleted
            public CBoolField Deleted { get; set; }
            #endregion

            #region Invoice
            public Invoice ieInvoice { get; set; }
            /// <summary>
            /// Extra data for an invoice address. TermOfPayment is a plain int, and the code states
            /// no unit for it.
            /// </summary>
            public class Invoice : CIE
            {
                #region Fields
                // VAT number
                public CStringField VATNumber { get; set; }
                // Debit number
                public CStringField DebitNumber { get; set; }
                // Turnover group
                public CStringField TurnoverGroup { get; set; }
                // Term of payment
                public CIntField TermOfPayment { get; set; }
                #endregion
            }
            #endregion
            #region Delivery
            public DeliveryAddress ieDelivery { get; set; }
            /// <summary>
            /// Extra data for a delivery address, pointing by id to an invoice address, a shipping
            /// table and a branch. Its DeliveryAddressType enum is also used by Order,
            /// OrderDelivery and Shipment, so changing it changes all four.
            /// </summary>
            public class DeliveryAddress : CIE
            {
                #region Fields
                // Type
                public CEnumField<DeliveryAddressType> Type { get; set; }
                // InvoiceAddress
                public CInt64Field InvoiceAddress { get; set; }
                // ShippingTable
                public CInt64Field ShippingTable { get; set; }
                // ShippingCosts
                public CBoolField ShippingCosts { get; set; }
                // BrancheId
                public CInt64Field BrancheId { get; set; }
                #endregion

                #region Enumerations
                public enum DeliveryAddressType : int
                {
                    Unspecified = 0,
                    Site = 1,
                    Franchise = 2,
                    Supplier = 3,
                    Custom = 4
                }
                #endregion
            }
            #endregion
            #region Warehouse
            public Warehouse ieWarehouse { get; set; }
            /// <summary>
            /// Gives a warehouse address its fulfilment id and a MailDelivery flag.
            /// </summary>
            public class Warehouse : CIE
            {
                #region Fields
                // FulfilmentId
                public CInt64Field FulfilmentId { get; set; }

                // MailDelivery
                public CBoolField MailDelivery { get; set; }
                #endregion
            }
            #endregion
            #region Transporter
            public Transporter ieTransporter { get; set; }
            /// <summary>
            /// Extra data for a transporter address. MaxColliWeight is an int, while the
            /// ColliNumberMin and ColliNumberMax bounds are 64-bit values.
            /// </summary>
            public class Transporter : CIE
            {
                #region Fields
                // TransporterId
                public CInt64Field TransporterId { get; set; }
                // ColliCostCalculation
                public CBoolField ColliCostCalculation { get; set; }
                // MaxColliWeight
                public CIntField MaxColliWeight { get; set; }
                // ColliNumberMin
                public CInt64Field ColliNumberMin { get; set; }
                // ColliNumberMax
                public CInt64Field ColliNumberMax { get; set; }
                // Sender
                public CStringField Sender { get; set; }
                #endregion
            }
            #endregion
        };

        public CIEArray<Contact> ieContacts { get; set; }

        /// <summary>
        /// Gender uses AccountManagerMessage.GenderEnum, so this element depends on that other
        /// message class compiling alongside this one.
        /// </summary>
        public class Contact : CIE
        {
            #region Fields
            // ContactId
            public CInt64Field ContactId { get; set; }
            // Firstname
            public CStringField Firstname { get; set; }
            // Lastname
            public CStringField Lastname { get; set; }
            // Gender
            public CEnumField<AccountManagerMessage.GenderEnum> Gender { get; set; }
            // Phone
            public CStringField Phone { get; set; }
            // Fax
            public CStringField Fax { get; set; }
            // Mobile
            public CStringField Mobile { get; set; }
            // Email
            public CStringField Email { get; set; }
            #endregion
        };

        public CIEArray<Branche> ieBranches { get; set; }

        /// <summary>
        /// A branch belongs to a customer through CustomerId. HandlingCost, Product, Order and the
        /// delivery-address extras point at a branch through their BrancheId fields.
        /// </summary>
        public class Branche : CIE
        {
            #region Fields
            // BrancheId
            public CInt64Field BrancheId { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // Description
            public CStringField Description { get; set; }
            #endregion
        };

        public CIEArray<HandlingCost> ieHandlingCosts { get; set; }

        /// <summary>
        /// A cost rule scoped by customer and, through ids, by branch and fulfilment. It holds a
        /// fixed amount and a per-unit amount, plus a HandlingCostType naming the activity it
        /// belongs to. VariableHandlingCost rows refer back to it through HandlingCostId.
        /// </summary>
        public class HandlingCost : CIE
        {
            #region Fields
            // HandlingCostId
            public CInt64Field HandlingCostId { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // Description
            public CStringField Description { get; set; }
            // BrancheId
            public CInt64Field BrancheId { get; set; }
            // Type
            public CEnumField<HandlingCostType> Type { get; set; }
            // AmountFixed
            public CDecimalField AmountFixed { get; set; }
            // AmountPerUnit
            public CDecimalField AmountPerUnit { get; set; }
            // IssueDependent
            public CBoolField IssueDependent { get; set; }
            // ArticleIssueDependent
            public CBoolField ArticleIssueDependent { get; set; }
            // FulfilmentId
            public CInt64Field FulfilmentId { get; set; }
            #endregion
            #region Enumerations
            public enum HandlingCostType : int
            {
                Unspecified = 0,
                OrderDelivery = 1,
                Shipment = 2,
                Return = 3,
                StockTransfer = 4
            }
            #endregion
        };

        public CIEArray<VariableHandlingCost> ieVariableHandlingCosts { get; set; }

        /// <summary>
        /// One band of a variable handling cost. AmountFrom and AmountTo are int bounds, DivideBy
        /// is an int divisor, and Costs and CostsMin are decimals. The class only holds these
        /// values and defines no formula that combines them.
        /// </summary>
        public class VariableHandlingCost : CIE
        {
            #region Fields
            // Id
            public CInt64Field Id { get; set; }
            // HandlingCostId
            public CInt64Field HandlingCostId { get; set; }
            // AmountFrom
            public CIntField AmountFrom { get; set; }
            // AmountTo
            public CIntField AmountTo { get; set; }
            // DivideBy 
            public CIntField DivideBy { get; set; }
            // Costs
            public CDecimalField Costs { get; set; }
            // CostsMin
            public CDecimalField CostsMin { get; set; }
            #endregion
        };

        public CIEArray<ShippingTable> ieShippingTables { get; set; }

        /// <summary>
        /// ShippingTableType chooses between weight-based and distribution tables. Shipment carries
        /// a field of the same enum, plus fuel-tariff fields named after the three here.
        /// </summary>
        public class ShippingTable : CIE
        {
            #region Fields
            // ShippingTableId
            public CInt64Field ShippingTableId { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // CreationUtc
            public CDateTimeField CreationUtc { get; set; }
            // Name
            public CStringField Name { get; set; }
            // Active
            public CBoolField Active { get; set; }
            // Type
            public CEnumField<ShippingTableType> Type { get; set; }
            // Description
            public CStringField Description { get; set; }
            // FuelTariff
            public CBoolField FuelTariff { get; set; }
            // FuelTariffIndex
            public CDecimalField FuelTariffIndex { get; set; }
            // FuelTariffAmount
            public CDecimalField FuelTariffAmount { get; set; }
            #endregion
            #region Enumerations
            public enum ShippingTableType : int
            {
                Unspecified = 0,
                Weight = 1,
                Distribution = 2
            }
            #endregion
        };

        public CIEArray<ShippingLine> ieShippingLines { get; set; }

        /// <summary>
        /// One line of a shipping table, bound to it by ShippingTableId. Type says what MaxValue
        /// measures, from total weight to pallet units, and Cost is the decimal amount for the
        /// line.
        /// </summary>
        public class ShippingLine : CIE
        {
            #region Fields
            // ShippingLineId
            public CInt64Field ShippingLineId { get; set; }
            // ShippingTableId
            public CInt64Field ShippingTableId { get; set; }
            // Type
            public CEnumField<ShippingLineType> Type { get; set; }
            // MaxValue
            public CIntField MaxValue { get; set; }
            // Cost
            public CDecimalField Cost { get; set; }
            #endregion
            #region Enumerations
            /// <summary>
            /// Values 1 to 6 mix box and pallet measures. PalletUnit shares only its name with the
            /// PalletUnit field on Shipment.ShipmentDistribution.
            /// </summary>
            public enum ShippingLineType : int
            {
                Unspecified = 0,
                TotalWeight = 1,
                BoxWeight = 2,
                PalletWeight = 3,
                MaxWeightBoxes = 4,
                PalletUnit = 5,
                MaxWeightPallets = 6 
            }
            #endregion
        };

        public CIEArray<Product> ieProducts { get; set; }

        /// <summary>
        /// Base product fields, plus optional sub-elements for finances, colour, stock policy,
        /// current stock, calculated stock and message counts. Two properties are named unlike
        /// their types: ieStock holds a StockValue and ieCalculated holds a ProductCalculatedStock.
        /// Weight, Volume and UnitSize are ints, and the code states no unit for them.
        /// </summary>
        public class Product : CIE
        {
            #region Fields
            // ProductId
            public CInt64Field ProductId { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // Name
            public CStringField Name { get; set; }
            // Description
            public CStringField Description { get; set; }
            // EANCode
            public CStringField EANCode { get; set; }
            // SearchCode
            public CStringField SearchCode { get; set; }
            // Status
            public CEnumField<ProductStatus> Status { get; set; }
            // UtcStatus
            public CDateTimeField UtcStatus { get; set; }
            // UtcCreation
            public CDateTimeField UtcCreation { get; set; }
            // Type
            public CEnumField<ProductType> Type { get; set; }
            // Unit
            public CEnumField<UnitType> Unit { get; set; }
            // OrderMethod
            public CEnumField<OrderMethodEnum> OrderMethod { get; set; }
            // UnitSize
            public CIntField UnitSize { get; set; }
            // Weight
            public CIntField Weight { get; set; }
            // Volume
            public CIntField Volume { get; set; }
            // BrancheId
            public CInt64Field BrancheId { get; set; }
            // ProductGroupId
            public CInt64Field ProductGroupId { get; set; }
            #endregion
            #region ProductFinancial
            // ProductFinancial
            public ProductFinancial ieProductFinancial { get; set; }
            /// <summary>
            /// Prices and margins for both the warehouse side and the customer side, with enums
            /// declared further down inside Product. Its VatTariff uses the VATTariff enum that
            /// OrderDeliveryRow and InvoiceDetailRow also use.
            /// </summary>
            public class ProductFinancial : CIE
            {
                #region Fields
                // SalesPrice
                public CDecimalField SalesPrice { get; set; }
                // PurchasePrice
                public CDecimalField PurchasePrice { get; set; }
                // Margin
                public CDecimalField Margin { get; set; }
                // CustomerPurchasePrice
                public CDecimalField CustomerPurchasePrice { get; set; }
                // CustomerMargin
                public CDecimalField CustomerMargin { get; set; }
                // CalculationType
                public CEnumField<CalculationTypeEnum> CalculationType { get; set; }
                // CreditAllowed
                public CBoolField CreditAllowed { get; set; }
                // DirectInvoice
                public CBoolField DirectInvoice { get; set; }
                // TariffPerOrder
                public CDecimalField TariffPerOrder { get; set; }
                // TariffPerUnit
                public CDecimalField TariffPerUnit { get; set; }
                // HandlingType
                public CEnumField<HandlingTypeEnum> HandlingType { get; set; }
                // VatTariff
                public CEnumField<VATTariff> VatTariff { get; set; }
                // DeliveryPeriod
                public CIntField DeliveryPeriod { get; set; }
                // SalesProduct
                public CBoolField SalesProduct { get; set; }
                #endregion
            }
            #endregion
            #region ProductColor
            // ProductColor
            public ProductColor ieProductColor { get; set; }
            public class ProductColor : CIE
            {
                #region Fields
                // Description
                public CStringField Description { get; set; }
                // Code
                public CStringField Code { get; set; }
                // Brand 
                public CStringField Brand { get; set; }
                // Category
                public CStringField Category { get; set; }
                // Type
                public CStringField Type { get; set; }
                #endregion
            }
            #endregion
            #region ProductStock
            // ProductStock
            public ProductStock ieProductStock { get; set; }
            /// <summary>
            /// Stock policy for a product: a numbering range, minimum and maximum stock, and demand
            /// over a demand period. It repeats ProductId, so it identifies its product by itself.
            /// </summary>
            public class ProductStock : CIE
            {
                #region Fields
                // ProductId
                public CInt64Field ProductId { get; set; }
                // CustomerApprovalRequired
                public CBoolField CustomerApprovalRequired { get; set; }
                // Numbered
                public CBoolField Numbered { get; set; }
                // NumberingMin
                public CInt64Field NumberingMin { get; set; }
                // NumberingMax
                public CInt64Field NumberingMax { get; set; }
                // TemporaryUnavailable
                public CBoolField TemporaryUnavailable { get; set; }
                // CheckStock
                public CBoolField CheckStock { get; set; }
                // DemandPeriod
                public CIntField DemandPeriod { get; set; }
                // Demand
                public CIntField Demand { get; set; }
                // StockMin
                public CIntField StockMin { get; set; }
                // StockMax
                public CIntField StockMax { get; set; }
                #endregion
            }
            #endregion
            #region StockValue
            // StockValue
            public StockValue ieStock { get; set; }
            /// <summary>
            /// Holds only the current stock count. ProductCalculatedStock below splits stock into
            /// several separate figures.
            /// </summary>
            public class StockValue : CIE
            {
                #region Fields
                // CurrentStock
                public CIntField CurrentStock { get; set; }
                #endregion
            }
            #endregion
            #region ProductCalculatedStock
            // ProductCalculatedStock
            public ProductCalculatedStock ieCalculated { get; set; }
            /// <summary>
            /// Holds five int figures: stock, production, reserved, returned and virtual. No field
            /// records how Virtual relates to the other four.
            /// </summary>
            public class ProductCalculatedStock : CIE
            {
                #region Fields
                // Stock
                public CIntField Stock { get; set; }
                // Production
                public CIntField Production { get; set; }
                // Reserved
                public CIntField Reserved { get; set; }
                // Returned
                public CIntField Returned { get; set; }
                // Virtual
                public CIntField Virtual { get; set; }
                #endregion
            }
            #endregion
            #region ProductMessages
            public ProductMessages ieProductMessages { get; set; }
            /// <summary>
            /// Per-product counts split into the same three contexts as the boolean flags on
            /// ProductMessage: order delivery, order and purchase.
            /// </summary>
            public class ProductMessages : CIE
            {
                #region Fields
                // CountOrderDelivery
                public CIntField CountOrderDelivery { get; set; }
                // CountOrder
                public CIntField CountOrder { get; set; }
                // CountPurchase
                public CIntField CountPurchase { get; set; }
                #endregion
            }

            #endregion

            #region Enumerations
            public enum CalculationTypeEnum : int
            {
                Unspecified = 0,
                SalesOriented = 1,
                PurchaseOriented = 2
            }

            public enum HandlingTypeEnum : int
            {
                Unspecified = 0,
                All = 1,
                Products = 2,
                Fixed = 3,
                None = 4
            }

            /// <summary>
            /// OrderRow.OrderMethod also uses this enum, so an order row can state an order method
            /// of its own.
            /// </summary>
            public enum OrderMethodEnum : int
            {
                Unspecified = 0,
                Unit = 1,
                Count = 2
            }
            /// <summary>
            /// Numbers Prepare as 1 and Active as 2, while WarehouseProduct.StatusEnum uses Active
            /// 1 and Prepare 2. Never convert between the two by casting the integer.
            /// </summary>
            public enum ProductStatus : int
            {
                Unspecified = 0,
                Prepare = 1,
                Active = 2,
                Expiring = 3,
                Expired = 4,
                Incomplete = 5,
            }
            /// <summary>
            /// Package is 4 here and also 4 in UnitType, but these are separate enums.
            /// PackageProduct rows list what a package product contains.
            /// </summary>
            public enum ProductType : int
            {
                Unspecified = 0,
                Finished = 1,
                SemiFinished = 2,
                Partial = 3,
                Package = 4,
            }
            public enum UnitType : int
            {
                Unspecified = 0,
                Box = 1,
                Folder = 2,
                Meter = 3,
                Package = 4,
                Roll = 5,
                Pieces = 6,
                Sheet = 7,
                Variable = 8,
            }
            /// <summary>
            /// Numbers None, Low and Full as 1 to 3. Used by ProductFinancial, OrderDeliveryRow and
            /// InvoiceDetailRow.
            /// </summary>
            public enum VATTariff : int
            {
                Unspecified = 0,
                None = 1,
                Low = 2,
                Full = 3,
            }
            #endregion
        };

        public CIEArray<ProductModification> ieProductModifications { get; set; }
        /// <summary>
        /// Describes a bulk price change: which price (ModificationType), how it changes
        /// (ChangeType), by how much, and with what rounding factor. Both enums start with a real
        /// choice at 0 and have no Unspecified. So an enum left at its C# default reads as a
        /// Percentage change to PurchasePrice.
        /// </summary>
        public class ProductModification : CIE
        {
            // ChangeType
            public CEnumField<ChangeTypeEnum> ChangeType { get; set; }
            // ModificationType
            public CEnumField<ModificationTypeEnum> ModificationType { get; set; }
            // Modification
            public CDecimalField Modification { get; set; }
            // RoundingFactor
            public CDecimalField RoundingFactor { get; set; }
            public enum ChangeTypeEnum : int
            {
                Percentage = 0,
                Relative = 1,
                Absolute = 2,
            }
            public enum ModificationTypeEnum : int
            {
                PurchasePrice = 0,
                SalesPrice = 1,
                CostPerOrder = 2,
                CostPerUnit = 3,
            }
        }

        public CIEArray<PackageProduct> iePackageProducts { get; set; }

        /// <summary>
        /// One component of a package. ParentProductId is the package, ProductId the component and
        /// Amount how many, and ieProduct can embed the component's full Product. For example, a
        /// package holding two of product 7 is one row with ProductId 7 and Amount 2.
        /// </summary>
        public class PackageProduct : CIE
        {
            // ParentProductId
            public CInt64Field ParentProductId { get; set; }
            // ProductId
            public CInt64Field ProductId { get; set; }
            // Amount
            public CIntField Amount { get; set; }
            // Product
            public Product ieProduct { get; set; }
        };

        public CIEArray<WarehouseProduct> ieWarehouseProducts { get; set; }

        /// <summary>
        /// Places a product in one warehouse, with a location, stock and minimum and maximum levels
        /// for that warehouse. These levels are separate from the product-wide StockMin and
        /// StockMax in ProductStock. ieWarehouse embeds the warehouse as an Address.
        /// </summary>
        public class WarehouseProduct : CIE
        {
            #region Fields
            // WarehouseId
            public CInt64Field WarehouseId { get; set; }
            // ProductId
            public CInt64Field ProductId { get; set; }
            // Location
            public CStringField Location { get; set; }
            // Stock
            public CIntField Stock { get; set; }
            // StockMax
            public CIntField StockMax { get; set; }
            // StockMin
            public CIntField StockMin { get; set; }
            // Type
            public CEnumField<WarehouseProductType> Type { get; set; }
            // Status
            public CEnumField<StatusEnum> Status { get; set; }
            #endregion
            #region StatusEnum
            public enum StatusEnum : int
            {
                Unspecified = 0,
                Active = 1,
                Prepare = 2,
                Expired = 3
            }
            #endregion
            #region WarehouseProductType
            public enum WarehouseProductType : int
            {
                Unspecified = 0,
                OrderPicking = 1,
                OrderPickingAndStorage = 2,
                Storage = 3
            }
            #endregion
            // Warehouse
            public Address ieWarehouse { get; set; }
        }

        public CIEArray<StockMutation> ieStockMutations { get; set; }
        /// <summary>
        /// One stock movement for a product in a warehouse at a UTC time. It has separate int
        /// columns for stock, production, received, delivered, correction and ordered.
        /// StockTypeEnum spells Fulfillment with two l's, while the rest of the class writes
        /// Fulfilment, so text searches need both spellings.
        /// </summary>
        public class StockMutation : CIE
        {
            #region Fields
            // ProductId
            public CInt64Field ProductId { get; set; }
            // WarehouseId
            public CInt64Field WarehouseId { get; set; }
            // UtcMutationTime
            public CDateTimeField UtcMutationTime { get; set; }
            // Stock
            public CIntField Stock { get; set; }
            // Production
            public CIntField Production { get; set; }
            // Received
            public CIntField Received { get; set; }
            // Delivered
            public CIntField Delivered { get; set; }
            // Correction
            public CIntField Correction { get; set; }
            // Remark
            public CStringField Remark { get; set; }
            // Ordered
            public CIntField Ordered { get; set; }
            // Type
            public CEnumField<StockTypeEnum> Type { get; set; }
            #endregion
            #region Enumerations
            public enum StockTypeEnum : int
            {
                Unspecified = 0, 
                Global=1, 
                Fulfillment=2, 
                Warehouse=3
            }
            #endregion
        };

        public StockCorrection ieStockCorrection { get; set; }

        /// <summary>
        /// A single correction: product, warehouse, an int Amount, which may be negative, and a
        /// remark. It is a single element, not an array, so one message carries one correction.
        /// </summary>
        public class StockCorrection : CIE
        {
            // ProductId
            public CInt64Field ProductId { get; set; }
            // WarehouseId
            public CInt64Field WarehouseId { get; set; }
            // Amount
            public CIntField Amount { get; set; }
            // Remark
            public CStringField Remark { get; set; }
        };

        /// <summary>
        /// Purchases and their rows travel in separate message-level arrays. A row finds its
        /// purchase through PurchaseId rather than by nesting.
        /// </summary>
        public CIEArray<Purchase> iePurchases { get; set; }
        public CIEArray<Purchase.PurchaseRow> iePurchaseRows { get; set; }

        /// <summary>
        /// Supplier, contact, warehouse and fulfilment are given as ids, and ieSupplier can also
        /// embed the supplier's Address. PurchaseStatus is shared with PurchaseRow.Status.
        /// </summary>
        public class Purchase : CIE
        {
            #region Fields
            // PurchaseId
            public CInt64Field PurchaseId { get; set; }
            // PurchaseNumber
            public CStringField PurchaseNumber { get; set; }
            // UtcPurchaseTime
            public CDateTimeField UtcPurchaseTime { get; set; }
            // UtcDeliveryTime
            public CDateTimeField UtcDeliveryTime { get; set; }
            // Description
            public CStringField Description { get; set; }
            // Memo
            public CStringField Memo { get; set; }
            // EmployeeId
            public CInt64Field EmployeeId { get; set; }
            // Status
            public CEnumField<PurchaseStatus> Status { get; set; }
            // SupplierId
            public CInt64Field SupplierId { get; set; }
            // ContactId
            public CInt64Field ContactId { get; set; }
            // WarehouseId
            public CInt64Field WarehouseId { get; set; }
            // FulfilmentId
            public CInt64Field FulfilmentId { get; set; }
            #endregion
            #region PurchaseRow
            /// <summary>
            /// Can embed its Product, its Purchase and the matching ProductSupplier entry, plus
            /// DeliveredDetails with delivered and back-order counts. Inside this class the name
            /// Purchase refers to the enclosing class, because C# resolves outward from the nested
            /// type.
            /// </summary>
            public class PurchaseRow : CIE
            {
                #region Fields
                // PurchaseRowId
                public CInt64Field PurchaseRowId { get; set; }
                // PurchaseId
                public CInt64Field PurchaseId { get; set; }
                // ProductId
                public CInt64Field ProductId { get; set; }
                // Reference
                public CStringField Reference { get; set; }
                // Amount
                public CIntField Amount { get; set; }
                // PurchasePrice
                public CDecimalField PurchasePrice { get; set; }
                // UnitPrice
                public CDecimalField UnitPrice { get; set; }
                // Memo
                public CStringField Memo { get; set; }
                // Status
                public CEnumField<PurchaseStatus> Status { get; set; }
                // Product
                public Product ieProduct { get; set; }
                // DeliveredDetails
                public DeliveredDetails ieDeliveredDetails { get; set; }
                // Purchase
                public Purchase iePurchase { get; set; }
                // ProductSupplier
                public ProductSupplier ieProductSupplier { get; set; }
                #endregion

                #region DeliveredDetails
                public class DeliveredDetails : CIE
                {
                    #region Fields
                    // Delivered
                    public CIntField Delivered { get; set; }
                    // BackOrder
                    public CIntField BackOrder { get; set; }
                    #endregion
                }
                #endregion
            }
            #endregion
            
            #region Enumerations
            /// <summary>
            /// Finished 1, Backorder 2 and Input 3 match Order.OrderStatus. Value 4 is Warehouse
            /// here but Incomplete there, so the two enums are not interchangeable.
            /// </summary>
            public enum PurchaseStatus : int
            {
                Unspecified = 0,
                Finished = 1,
                Backorder = 2,
                Input = 3,
                Warehouse = 4
            }
            #endregion

            // Supplier
            public Address ieSupplier { get; set; }
        };

        public CIEArray<ProductGroup> ieProductGroups { get; set; }

        /// <summary>
        /// Margin is a decimal held per group. A Product joins a group through ProductGroupId.
        /// </summary>
        public class ProductGroup : CIE
        {
            #region Fields
            // ProductGroupId
            public CInt64Field ProductGroupId { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // Description
            public CStringField Description { get; set; }
            // Margin
            public CDecimalField Margin { get; set; }
            #endregion
        };

        public CIEArray<WarehouseDelivery> ieWarehouseDeliveries { get; set; }

        /// <summary>
        /// Has no fields of its own. It pairs a purchase with one of its rows, both as embedded
        /// elements.
        /// </summary>
        public class WarehouseDelivery : CIE
        {
            // Purchase
            public Purchase iePurchase { get; set; }
            // PurchaseRow
            public Purchase.PurchaseRow iePurchaseRow { get; set; }
        };

        public CIEArray<Delivery> ieDeliveries { get; set; }

        /// <summary>
        /// Records a receipt against a purchase row, given by PurchaseRowId, with amount, total
        /// price, employee and warehouse. It can also embed the purchase and the row.
        /// DeliveryStatus separates Financial from Finished.
        /// </summary>
        public class Delivery : CIE
        {
            #region Fields

            // DeliveryId
            public CInt64Field DeliveryId { get; set; }

            // PurchaseRowId
            public CInt64Field PurchaseRowId { get; set; }

            // DeliveryTimeUtc
            public CDateTimeField DeliveryTimeUtc { get; set; }

            // Amount
            public CIntField Amount { get; set; }

            // TotalPrice
            public CDecimalField TotalPrice { get; set; }

            // EmployeeId
            public CInt64Field EmployeeId { get; set; }

            // Status 
            public CEnumField<DeliveryStatus> Status { get; set; }

            // WarehouseId
            public CInt64Field WarehouseId { get; set; }

            #endregion

            #region Enumerations
            public enum DeliveryStatus : int
            {
                Unspecified = 0,
                Financial = 1,
                Finished = 2,
            }
            #endregion

            // Purchase
            public Purchase iePurchase { get; set; }
            // PurchaseRow
            public Purchase.PurchaseRow iePurchaseRow { get; set; }
        };

        public CIEArray<ProductSupplier> ieProductSuppliers { get; set; }

        /// <summary>
        /// Links a product to a supplier id, with search and EAN codes kept apart from the
        /// product's own SearchCode and EANCode fields.
        /// </summary>
        public class ProductSupplier : CIE
        {
            // ProductId
            public CInt64Field ProductId { get; set; }
            // SupplierId
            public CInt64Field SupplierId { get; set; }
            // SearchCode
            public CStringField SearchCode { get; set; }
            // EANCode
            public CStringField EANCode { get; set; }
            // Product
            public Product ieProduct { get; set; }
        };

        #region Order
        /// <summary>
        /// As with purchases, order rows travel in their own array and find their order through
        /// OrderRow.OrderId.
        /// </summary>
        public CIEArray<Order> ieOrders { get; set; }
        public CIEArray<Order.OrderRow> ieOrderRows { get; set; }

        /// <summary>
        /// Addresses are given as ids, with optional embedded Address elements for a custom
        /// delivery address and the regular one. BackorderAllowed and DeliveryCostsApplied also
        /// appear under the same names on ImportFile, and BackorderAllowed also appears on
        /// OrderDelivery.
        /// </summary>
        public class Order : CIE
        {
            #region Fields
            // OrderId
            public CInt64Field OrderId { get; set; }
            // OrderNumber
            public CStringField OrderNumber { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // BrancheId
            public CInt64Field BrancheId { get; set; }
            // EmployeeId
            public CInt64Field EmployeeId { get; set; }
            // UtcOrderTime
            public CDateTimeField UtcOrderTime { get; set; }
            // Status
            public CEnumField<OrderStatus> Status { get; set; }
            // Type
            public CEnumField<OrderType> Type { get; set; }
            // Description
            public CStringField Description { get; set; }
            // Reference
            public CStringField Reference { get; set; }
            // DeliveryAddressId
            public CInt64Field DeliveryAddressId { get; set; }
            // InvoiceAddressId
            public CInt64Field InvoiceAddressId { get; set; }
            // DeliveryCostsApplied
            public CBoolField DeliveryCostsApplied { get; set; }
            // BackorderAllowed
            public CBoolField BackorderAllowed { get; set; }
            // Source
            public CEnumField<SourceType> Source { get; set; }
            // DeliveryContactId
            public CInt64Field DeliveryContactId { get; set; }
            // FulfilmentId
            public CInt64Field FulfilmentId { get; set; }
            // SalesProduct
            public CBoolField SalesProduct { get; set; }
            // DeliveryAddressType
            public CEnumField<Address.DeliveryAddress.DeliveryAddressType> DeliveryAddressType { get; set; }
            #endregion
            #region Enumerations
            public enum SourceType : int
            {
                Unspecified = 0,
                Import = 1,
                Email = 2,
                Phone = 3,
                Internet = 4,
				Fax = 5,
            }
            public enum OrderStatus : int
            {
                Unspecified = 0,
                Finished = 1,
                Backorder = 2,
                Input = 3,
                Incomplete = 4,
                Open = 5,
            }
            /// <summary>
            /// Has only Unspecified, so 0 is the one Order.Type value that names a member.
            /// </summary>
            public enum OrderType : int
            {
                Unspecified = 0,
            }
            #endregion

            #region OrderRow
            /// <summary>
            /// Product and warehouse product are given as ids and can also be embedded. Details
            /// adds delivered and back-ordered counts for the row.
            /// </summary>
            public class OrderRow : CIE
            {
                public CInt64Field OrderRowId { get; set; }
                public CInt64Field OrderId { get; set; }
                public CInt64Field ProductId { get; set; }
                public CEnumField<OrderRowStatus> Status { get; set; }
                public CIntField Amount { get; set; }
                public CInt64Field WarehouseId { get; set; }
                // OrderMethod
                public CEnumField<WarehouseMessage.Product.OrderMethodEnum> OrderMethod { get; set; }
                #region Product
                public Product ieProduct { get; set; }
                #endregion
                #region WarehouseProduct
                public WarehouseProduct ieWarehouseProduct { get; set; }
                #endregion
                #region Details
                public Details ieDetails { get; set; }
                public class Details : CIE
                {
                    public CIntField Delivered { get; set; }
                    public CIntField InBackOrder { get; set; }
                }
                #endregion

                #region Enumerations
                /// <summary>
                /// Numbers Input 1, Active 2 and Finished 3, unlike Order.OrderStatus, where
                /// Finished is 1.
                /// </summary>
                public enum OrderRowStatus : int
                {
                    Unspecified = 0,
                    Input = 1,
                    Active = 2,
                    Finished = 3,
                }
                #endregion

                // Package/Parent
                public CBoolField IsPackage { get; set; }
            }
            #endregion

            // DeliveryAddressCustom
            public Address ieDeliveryAddressCustom { get; set; }
            
            // DeliveryAddress
            public Address ieDeliveryAddress { get; set; }

        };
        #endregion

        #region OrderDelivery
        /// <summary>
        /// Order deliveries and their rows are separate arrays. A row points to its delivery
        /// through OrderDeliveryId.
        /// </summary>
        public CIEArray<OrderDelivery> ieOrderDeliveries { get; set; }
        public CIEArray<OrderDelivery.OrderDeliveryRow> ieOrderDeliveryRows { get; set; }

        /// <summary>
        /// One delivery against an order, linked by OrderId. It holds its own number, weights, box
        /// count, cost split and a VAT amount per rate. It keeps InvoiceId next to the
        /// ShipmentNumber and InvoiceNumber strings.
        /// </summary>
        public class OrderDelivery : CIE
        {
            #region Fields
            // OrderDeliveryId
            public CInt64Field OrderDeliveryId { get; set; }
            // OrderId
            public CInt64Field OrderId { get; set; }
            // OrderDeliveryNumber
            public CStringField OrderDeliveryNumber { get; set; }
            // Status
            public CEnumField<OrderDeliveryStatus> Status { get; set; }
            // UtcDeliveryDate
            public CDateTimeField UtcDeliveryDate { get; set; }
            // EmployeeId
            public CInt64Field EmployeeId { get; set; }
            // Description
            public CStringField Description { get; set; }
            // Reference
            public CStringField Reference { get; set; }
            // DeliveryMemo
            public CStringField DeliveryMemo { get; set; }
            // InvoiceId
            public CInt64Field InvoiceId { get; set; }
            // NumberOfBoxes
            public CIntField NumberOfBoxes { get; set; }
            // BoxWeight
            public CIntField BoxWeight { get; set; }
            // TotalWeight
            public CIntField TotalWeight { get; set; }
            // TotalVolume
            public CIntField TotalVolume { get; set; }
            // ApplyShippingCosts
            public CBoolField ApplyShippingCosts { get; set; }
            // OrderCost
            public CDecimalField OrderCost { get; set; }
            // HandlingCost
            public CDecimalField HandlingCost { get; set; }
            // ProductCost
            public CDecimalField ProductCost { get; set; }
            // TotalCost
            public CDecimalField TotalCost { get; set; }
            // PicksOrder
            public CIntField PicksOrder { get; set; }
            // PicksOrderDelivery
            public CIntField PicksOrderDelivery { get; set; }
            // VatAmountZero
            public CDecimalField VatAmountZero { get; set; }
            // VatAmountLow
            public CDecimalField VatAmountLow { get; set; }
            // VatAmountHigh
            public CDecimalField VatAmountHigh { get; set; }
            // BackorderAllowed
            public CBoolField BackorderAllowed { get; set; }
            // SourceType
            public CEnumField<Order.SourceType> SourceType { get; set; }
            // DeliveryAddressType
            public CEnumField<Address.DeliveryAddress.DeliveryAddressType> DeliveryAddressType { get; set; }
            // ShipmentNumber
            public CStringField ShipmentNumber { get; set; }
            // InvoiceNumber
            public CStringField InvoiceNumber { get; set; }
            #endregion
            #region Enumerations
            /// <summary>
            /// Value 2 is Unknown, placed between Input and Shipping. The numbers differ from
            /// OrderDeliveryRowStatus, where Shipping is 2.
            /// </summary>
            public enum OrderDeliveryStatus : int
            {
                Unspecified = 0,
                Input = 1,
                Unknown = 2,
                Shipping = 3,
                Invoice = 4
            }
            #endregion

            #region OrderDeliveryRow
            /// <summary>
            /// Points back to its delivery, to the order, and to the order row through OrderRowId.
            /// OrderedAmount sits beside Amount, so a row carries both the ordered count and its
            /// own count.
            /// </summary>
            public class OrderDeliveryRow : CIE
            {
                #region Fields
                // OrderDeliveryRowId
                public CInt64Field OrderDeliveryRowId { get; set; }
                // OrderDeliveryId
                public CInt64Field OrderDeliveryId { get; set; }
                // OrderId
                public CInt64Field OrderId { get; set; }
                // ProductId
                public CInt64Field ProductId { get; set; }
                // DeliveryRowMemo
                public CStringField DeliveryRowMemo { get; set; }
                // Status
                public CEnumField<OrderDeliveryRowStatus> Status { get; set; }
                // Amount
                public CIntField Amount { get; set; }
                // SalesPrice
                public CDecimalField SalesPrice { get; set; }
                // FixedCost
                public CDecimalField FixedCost { get; set; }
                // UnitCost
                public CDecimalField UnitCost { get; set; }
                // TotalCost
                public CDecimalField TotalCost { get; set; }
                // VatTariff
                public CEnumField<Product.VATTariff> VatTariff { get; set; }
                // OrderRowId
                public CInt64Field OrderRowId { get; set; }
                // OrderedAmount
                public CIntField OrderedAmount { get; set; }
                #endregion

                #region Product
                public Product ieProduct { get; set; }
                #endregion

                #region OrderDelivery
                public OrderDelivery ieOrderDelivery { get; set; }
                #endregion

                #region Enumerations
                public enum OrderDeliveryRowStatus : int
                {
                    Unspecified = 0,
                    Input = 1,
                    Shipping = 2
                }
                #endregion
            }
            #endregion

            // DeliveryAddressCustom
            public Address ieDeliveryAddressCustom { get; set; }

            // Order
            public Order ieOrder { get; set; }

        };
        #endregion

        #region Shipment
        /// <summary>
        /// Shipments and their rows travel in separate arrays. A ShipmentRow points to its shipment
        /// through ShipmentId.
        /// </summary>
        public CIEArray<Shipment> ieShipments { get; set; }
        public CIEArray<Shipment.ShipmentRow> ieShipmentRows { get; set; }

        /// <summary>
        /// Groups order deliveries for one customer and delivery address, with each OrderDelivery
        /// linked by id through ShipmentRow. Its shipping-table and fuel-tariff fields share names
        /// and types with ShippingTable. Its cost and VAT fields match those on OrderDelivery by
        /// name.
        /// </summary>
        public class Shipment : CIE
        {
            #region Fields
            // ShipmentId
            public CInt64Field ShipmentId { get; set; }
            // ShipmentNumber
            public CStringField ShipmentNumber { get; set; }
            // UtcShipmentDate
            public CDateTimeField UtcShipmentDate { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // EmployeeId
            public CInt64Field EmployeeId { get; set; }
            // ShippingTableId
            public CInt64Field ShippingTableId { get; set; }
            // ShippingTableType
            public CEnumField<ShippingTable.ShippingTableType> ShippingTableType { get; set; }
            // ShippingCost
            public CDecimalField ShippingCost { get; set; }
            // InvoiceId
            public CInt64Field InvoiceId { get; set; }
            // DeliveryAddressId
            public CInt64Field DeliveryAddressId { get; set; }
            // Status
            public CEnumField<ShipmentStatus> Status { get; set; }
            // Description
            public CStringField Description { get; set; }
            // ShipmentMemo
            public CStringField ShipmentMemo { get; set; }
            // ProductCost
            public CDecimalField ProductCost { get; set; }
            // OrderCost
            public CDecimalField OrderCost { get; set; }
            // HandlingCost
            public CDecimalField HandlingCost { get; set; }
            // TotalCost
            public CDecimalField TotalCost { get; set; }
            // VatAmountZero
            public CDecimalField VatAmountZero { get; set; }
            // VatAmountLow
            public CDecimalField VatAmountLow { get; set; }
            // VatAmountHigh
            public CDecimalField VatAmountHigh { get; set; }
            // NumberOfBoxes
            public CIntField NumberOfBoxes { get; set; }
            // NumberOfPallets
            public CIntField NumberOfPallets { get; set; }
            // TotalWeight
            public CIntField TotalWeight { get; set; }
            // ShippingCostWeight
            public CIntField ShippingCostWeight { get; set; }
            // ShippingFuelTariff
            public CBoolField ShippingFuelTariff { get; set; }
            // ShippingFuelTariffIndex
            public CDecimalField ShippingFuelTariffIndex { get; set; }
            // ShippingFuelTariffAmount
            public CDecimalField ShippingFuelTariffAmount { get; set; }
            // InvoiceNumber
            public CStringField InvoiceNumber { get; set; }
            // DeliveryAddressType
            public CEnumField<Address.DeliveryAddress.DeliveryAddressType> DeliveryAddressType { get; set; }
            // DeliveryContactId
            public CInt64Field DeliveryContactId { get; set; }
            #endregion
            #region Enumerations
            public enum ShipmentStatus : int
            {
                Unspecified = 0,
                Input = 1,
                Invoice = 2,
            }
            #endregion

            #region ShipmentRow
            /// <summary>
            /// One row per order delivery in a shipment, which can also embed the OrderDelivery
            /// itself.
            /// </summary>
            public class ShipmentRow : CIE
            {
                #region Fields
                // ShipmentRowId
                public CInt64Field ShipmentRowId { get; set; }
                // ShipmentId
                public CInt64Field ShipmentId { get; set; }
                // OrderDeliveryId
                public CInt64Field OrderDeliveryId { get; set; }
                #endregion

                #region OrderDelivery
                public OrderDelivery ieOrderDelivery { get; set; }
                #endregion
            }
            #endregion

            /// <summary>
            /// Uses fixed slots rather than an array: four box sizes and four pallet sizes, each
            /// with a maximum weight, a count and a cost. It adds PalletUnit and a
            /// ManualDistribution flag. A fifth size would need new fields, not a new row.
            /// </summary>
            public class ShipmentDistribution : CIE
            {
              public CInt64Field         ShipmentId                           { get; set; }
              public CIntField           Box1MaxWeight                        { get; set; }
              public CIntField           Box1Count                            { get; set; }
              public CDecimalField       Box1Cost                             { get; set; }
              public CIntField           Box2MaxWeight                        { get; set; }
              public CIntField           Box2Count                            { get; set; }
              public CDecimalField       Box2Cost                             { get; set; }
              public CIntField           Box3MaxWeight                        { get; set; }
              public CIntField           Box3Count                            { get; set; }
              public CDecimalField       Box3Cost                             { get; set; }
              public CIntField           Box4MaxWeight                        { get; set; }
              public CIntField           Box4Count                            { get; set; }
              public CDecimalField       Box4Cost                             { get; set; }
              public CIntField           Pallet1MaxWeight                     { get; set; }
              public CIntField           Pallet1Count                         { get; set; }
              public CDecimalField       Pallet1Cost                          { get; set; }
              public CIntField           Pallet2MaxWeight                     { get; set; }
              public CIntField           Pallet2Count                         { get; set; }
              public CDecimalField       Pallet2Cost                          { get; set; }
              public CIntField           Pallet3MaxWeight                     { get; set; }
              public CIntField           Pallet3Count                         { get; set; }
              public CDecimalField       Pallet3Cost                          { get; set; }
              public CIntField           Pallet4MaxWeight                     { get; set; }
              public CIntField           Pallet4Weight                        { get; set; }
              public CIntField           Pallet4Count                         { get; set; }
              public CDecimalField       Pallet4Cost                          { get; set; }
              public CIntField           PalletUnit                           { get; set; }
              public CBoolField          ManualDistribution                   { get; set; }
            }
            public ShipmentDistribution ieDistribution { get; set; }

            // DeliveryAddressCustom
            public Address ieDeliveryAddressCustom { get; set; }
            // InvoiceAddress
            public Address ieInvoiceAddress { get; set; }
            // BrancheDescription
            public CStringField BrancheDescription { get; set; }
            // DeliveryAddress
            public Address ieDeliveryAddress { get; set; }
        };
        #endregion

        #region Invoice
        /// <summary>
        /// An invoice's rows and its detail lines travel in two separate arrays. Both point back
        /// through InvoiceId.
        /// </summary>
        public CIEArray<Invoice> ieInvoices { get; set; }
        public CIEArray<Invoice.InvoiceRow> ieInvoiceRows { get; set; }
        public CIEArray<Invoice.InvoiceDetailRow> ieInvoiceDetails { get; set; }

        /// <summary>
        /// Splits the amounts into product, order, handling and shipping costs, exclusive and
        /// inclusive totals, and a VAT amount per rate. The low and high VAT rates themselves are
        /// in VatTariffLow and VatTariffHigh. InvoiceType uses CustomerFinancial.InvoiceTypeEnum.
        /// </summary>
        public class Invoice : CIE
        {
            #region Fields
            // InvoiceId
            public CInt64Field InvoiceId { get; set; }
            // InvoiceNumber
            public CStringField InvoiceNumber { get; set; }
            // InvoiceAddressId
            public CInt64Field InvoiceAddressId { get; set; }
            // UtcInvoiceDate
            public CDateTimeField UtcInvoiceDate { get; set; }
            // Status
            public CEnumField<InvoiceStatus> Status { get; set; }
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // EmployeeId
            public CInt64Field EmployeeId { get; set; }
            // Description
            public CStringField Description { get; set; }
            // Memo
            public CStringField Memo { get; set; }
            // ProductCost
            public CDecimalField ProductCost { get; set; }
            // OrderCost
            public CDecimalField OrderCost { get; set; }
            // HandlingCost
            public CDecimalField HandlingCost { get; set; }
            // TotalCostExclusive
            public CDecimalField TotalCostExclusive { get; set; }
            // VatAmountZero
            public CDecimalField VatAmountZero { get; set; }
            // VatAmountLow
            public CDecimalField VatAmountLow { get; set; }
            // VatAmountHigh
            public CDecimalField VatAmountHigh { get; set; }
            // VatTariffLow
            public CDecimalField VatTariffLow { get; set; }
            // VatTariffHigh
            public CDecimalField VatTariffHigh { get; set; }
            // TotalCostInclusive
            public CDecimalField TotalCostInclusive { get; set; }
            // ShippingCost
            public CDecimalField ShippingCost { get; set; }
            // InvoiceType
            public CEnumField<CustomerFinancial.InvoiceTypeEnum> InvoiceType { get; set; }
            #endregion
            #region Enumerations
            /// <summary>
            /// Numbers Input 1 and Finished 2, the reverse of Order.OrderStatus, where Finished is
            /// 1.
            /// </summary>
            public enum InvoiceStatus : int
            {
                Unspecified = 0,
                Input = 1,
                Finished = 2,
            }
            #endregion

            #region InvoiceRow
            /// <summary>
            /// Links an invoice to a shipment and an order delivery by id, and can embed the
            /// Shipment. Together with ShipmentRow and OrderDelivery.OrderId, this completes the id
            /// chain from invoice back to order.
            /// </summary>
            public class InvoiceRow : CIE
            {
                #region Fields
                // InvoiceRowId
                public CInt64Field InvoiceRowId { get; set; }
                // InvoiceId
                public CInt64Field InvoiceId { get; set; }
                // ShipmentId
                public CInt64Field ShipmentId { get; set; }
                // OrderDeliveryId
                public CInt64Field OrderDeliveryId { get; set; }
                #endregion

                #region Shipment
                public Shipment ieShipment { get; set; }
                #endregion
            }
            #endregion

            #region InvoiceDetailRow
            /// <summary>
            /// A free-form invoice line with its own amounts, cost split and VAT per rate. Unit is
            /// a plain int, not Product.UnitType.
            /// </summary>
            public class InvoiceDetailRow : CIE
            {
                #region Fields
                // InvoiceDetailRowId
                public CInt64Field InvoiceDetailRowId { get; set; }
                // InvoiceId
                public CInt64Field InvoiceId { get; set; }
                // Description
                public CStringField Description { get; set; }
                // Memo
                public CStringField Memo { get; set; }
                // Amount
                public CIntField Amount { get; set; }
                // Unit
                public CIntField Unit { get; set; }
                // UnitCost
                public CDecimalField UnitCost { get; set; }
                // FixedCost
                public CDecimalField FixedCost { get; set; }
                // HandlingCost
                public CDecimalField HandlingCost { get; set; }
                // ProductCost
                public CDecimalField ProductCost { get; set; }
                // ShippingCost
                public CDecimalField ShippingCost { get; set; }
                // TotalCost
                public CDecimalField TotalCost { get; set; }
                // VatAmountZero
                public CDecimalField VatAmountZero { get; set; }
                // VatAmountLow
                public CDecimalField VatAmountLow { get; set; }
                // VatAmountHigh
                public CDecimalField VatAmountHigh { get; set; }
                // VatTariff
                public CEnumField<WarehouseMessage.Product.VATTariff> VatTariff { get; set; }
                #endregion
            }
            #endregion

            // InvoiceAddress
            public Address ieInvoiceAddress { get; set; }
        };
        #endregion

        #region Expedition
        /// <summary>
        /// Groups shipments under a transporter, with box, pallet and weight totals and a transport
        /// cost. ExpeditionRow links shipments by id, and TicketRow carries a barcode and a weight.
        /// </summary>
        public class Expedition : CIE
        {
            #region Fields
            // ExpeditionId
            public CInt64Field ExpeditionId { get; set; }
            // ExpeditionNumber
            public CStringField ExpeditionNumber { get; set; }
            // UtcExpeditionDate
            public CDateTimeField UtcExpeditionDate { get; set; }
            // Status
            public CEnumField<ExpeditionStatus> Status { get; set; }
            // Description
            public CStringField Description { get; set; }
            // ExpeditionMemo
            public CStringField ExpeditionMemo { get; set; }
            // TransporterId
            public CInt64Field TransporterId { get; set; }
            // NumberOfBoxes
            public CIntField NumberOfBoxes { get; set; }
            // NumberOfPallets
            public CIntField NumberOfPallets { get; set; }
            // TotalWeight
            public CIntField TotalWeight { get; set; }
            // TransportCost
            public CDecimalField TransportCost { get; set; }
            #endregion
            #region Enumerations
            public enum ExpeditionStatus : int
            {
                Unspecified = 0,
                Input = 1,
                Finished = 2,
            }
            #endregion

            #region ExpeditionRow
            public class ExpeditionRow : CIE
            {
                #region Fields
                // ExpeditionRowId
                public CInt64Field ExpeditionRowId { get; set; }
                // ExpeditionId
                public CInt64Field ExpeditionId { get; set; }
                // ShipmentId
                public CInt64Field ShipmentId { get; set; }
                #endregion
                #region Shipment
                public Shipment ieShipment { get; set; }
                #endregion
            }
            #endregion
            #region TicketRow
            public class TicketRow : CIE
            {
                #region Fields
                // TicketRowId
                public CInt64Field TicketRowId { get; set; }
                // TicketId
                public CInt64Field TicketId { get; set; }
                // Barcode
                public CStringField Barcode { get; set; }
                // Weight
                public CIntField Weight { get; set; }
                #endregion
            }
            #endregion

            // DeliveryAddress
            public Address ieDeliveryAddress { get; set; }
        };
        #endregion

        #region ProductMessage
        public CIEArray<ProductMessage> ieProductMessages { get; set; }

        /// <summary>
        /// A note about a product with status Active or Completed, plus three booleans marking the
        /// contexts it applies to. Inside this class, Order, Purchase and OrderDelivery resolve to
        /// these bool properties. Code here that needs the message-level types must write them as
        /// WarehouseMessage.Order and so on.
        /// </summary>
        public class ProductMessage : CIE
        {
            #region Fields
            public CInt64Field ProductMessageId { get; set; }
            public CInt64Field ProductId { get; set; }
            public CDateTimeField CreationTimeUtc { get; set; }
            public CInt64Field EmployeeId { get; set; }
            public CInt64Field ContactId { get; set; }
            public CEnumField<ProductMessageStatus> Status { get; set; }
            public CStringField Memo { get; set; }
            public CStringField Description { get; set; }
            public CInt64Field CustomerId { get; set; }
            public CBoolField OrderDelivery { get; set; }
            public CBoolField Order { get; set; }
            public CBoolField Purchase { get; set; }
            #endregion
            #region Enumerations
            public enum ProductMessageType : int
            {
                Unspecified = 0,
                OrderDelivery = 1,
                Order = 2,
                Purchase = 3
            }
            public enum ProductMessageStatus : int
            {
                Unspecified = 0,
                Active = 1,
                Completed = 2
            }
            #endregion
        }
        #endregion

        #region TransportCost
        public CIEArray<TransportCost> ieTransportCosts { get; set; }

        /// <summary>
        /// A cost band for a transporter: an int MaxValue, like ShippingLine's, a fixed amount and
        /// an amount per collo. The class holds no formula that combines them.
        /// </summary>
        public class TransportCost : CIE
        {
            #region fields
            public CInt64Field TransportCostId { get; set; }
            public CInt64Field TransporterId { get; set; }
            public CIntField MaxValue { get; set; }
            public CDecimalField AmountFixed { get; set;}
            public CDecimalField AmountPerColli { get; set; }
            #endregion
        }
        #endregion
        #region ImportFile

        public ImportFile ieImportFile { get; set; }

        /// <summary>
        /// Carries an order file for import: the raw bytes in binFile, the file name, its
        /// FileTypeEnum, and customer, employee, delivery contact and order-time values. OrderIds
        /// is a CFieldArray of 64-bit fields, not a CIEArray of elements.
        /// </summary>
        public class ImportFile : CIE
        {
            #region Fields
            // CustomerId
            public CInt64Field CustomerId { get; set; }
            // EmployeeId
            public CInt64Field EmployeeId { get; set; }
            // DeliveryContactId
            public CInt64Field DeliveryContactId { get; set; }

            // UtcOrderTime
            public CDateTimeField UtcOrderTime { get; set; }
            
            // sFileName
            public CStringField sFileName { get; set; }

            // eFileType
            public CEnumField<FileTypeEnum> eFileType { get; set; }
            
            // binFile
            public CBinaryField binFile { get; set; }

            // OrderIds
            public CFieldArray<CInt64Field> OrderIds { get; set; }

            // DeliveryCostsApplied
            public CBoolField DeliveryCostsApplied { get; set; }

            // BackorderAllowed
            public CBoolField BackorderAllowed { get; set; }
            #endregion
        }
        #endregion

        #region Settings
        public Settings ieSettings { get; set; }

        /// <summary>
        /// Holds VAT codes, rates and billing strings for three rates named High, Low and Zero.
        /// VATTariff names its values Full, Low and None, and this class defines no mapping between
        /// the two naming schemes.
        /// </summary>
        public class Settings : CIE
        {
            #region Fields

            // JournalCode
            public CBoolField JournalCode { get; set; }
            // JournalDescription
            public CStringField JournalDescription { get; set; }
            // Period
            public CIntField Period { get; set; }
            // LogCode
            public CIntField LogCode { get; set; }

            // VatCodeHigh
            public CIntField VatCodeHigh { get; set; }
            // VatCodeLow
            public CIntField VatCodeLow { get; set; }
            // VatTariffHigh
            public CDecimalField VatTariffHigh { get; set; }
            // VatTariffLow 
            public CDecimalField VatTariffLow { get; set; }

            // VatCodeZero
            public CIntField VatCodeZero { get; set; }
            // VatTariffZero 
            public CDecimalField VatTariffZero { get; set; }

            // VatBillingHigh
            public CStringField VatBillingHigh { get; set; }
            // VatBillingLow
            public CStringField VatBillingLow { get; set; }
            // VatBillingZero
            public CStringField VatBillingZero { get; set; }
            
            #endregion
        }
        #endregion

        #region Import or export
        #region ConversionTableRow
        /// <summary>
        /// Base of a conversion rule. ToField names the target field and Mandatory marks a required
        /// one. IsHeader matches ConvertedData's split into one Header item and a list of Body
        /// items.
        /// </summary>
        public class ConversionTableRow : CIE
        {
            #region fields
            public CBoolField IsHeader { get; set; }
            public CStringField ToField { get; set; }
            public CBoolField Mandatory { get; set; }
            #endregion
        }

        public class ConversionTableRowExcel : ConversionTableRow
        {
            #region fields
            public CInt64Field FromColumn { get; set; }
            #endregion
        }

        /// <summary>
        /// Locates source data by a segment tag, then a start position and a block length, both
        /// 64-bit fields.
        /// </summary>
        public class ConversionTableRowEDI : ConversionTableRow
        {
            #region fields
            public CBoolField NewBody { get; set; }
            public CStringField FromSegmentTag { get; set; }
            public CInt64Field FromStartPosition { get; set; }
            public CInt64Field FromBlockLength { get; set; }
            #endregion
        }
        #endregion
        #region ConversionTable
        /// <summary>
        /// Holds separate arrays for Excel rules and EDI rules. FileTypeEnum at the end of the
        /// class names EDI, Excel and EDI_STS.
        /// </summary>
        public class ConversionTable : CIE
        {
            #region fields
            public CIEArray<ConversionTableRowExcel> DataExcel { get; set; }
            public CIEArray<ConversionTableRowEDI> DataEDI { get; set; }
            #endregion
        }

        public ConversionTable ieConversionTable { get; set; }

        #endregion

        #region ConvertedData
        /// <summary>
        /// Every converted value is a string, whatever the type of the target field.
        /// </summary>
        public class ConvertedKeyValue : CIE
        {
            public CStringField Key { get; set; }
            public CStringField Value { get; set; }
        }

        public class ConvertedDataItem : CIE
        {
            public CIEArray<ConvertedKeyValue> Data { get; set; }
        }

        /// <summary>
        /// For example, a file that yields two body items with three keys each becomes a Header
        /// item plus a Body of two ConvertedDataItem entries. Each of those entries holds three
        /// ConvertedKeyValue pairs.
        /// </summary>
        public class ConvertedData : CIE
        {
            public ConvertedDataItem Header { get; set; }
            public CIEArray<ConvertedDataItem> Body { get; set; }
        }

        public ConvertedData ieConvertedData { get; set; }
        #endregion ConvertedData 
        #region ConvertedDataList
        /// <summary>
        /// Collects several ConvertedData results in one element.
        /// </summary>
        public class ConvertedDataList : CIE
        {
            public CIEArray<ConvertedData> DataItems { get; set; }

        }
        public ConvertedDataList ieConvertedDataList { get; set; }



        #endregion

        #region ConvertedReportRows

        /// <summary>
        /// One report line per converted order file: the file name, the invoice address EAN code,
        /// and the customer's id and name.
        /// </summary>
        public class ConvertedReportRow : CIE
        {
            public CStringField OrderFileName { get; set; }
            public CStringField InvoiceAddressEANCode {get;set;}
            public CInt64Field CustomerId { get; set; }
            public CStringField CustomerName { get; set; }
        }

        public class ConvertedReportRows : CIE
        {
            public CIEArray<ConvertedReportRow> Items { get; set; }
        }

        public ConvertedReportRows ieConvertedReportRows { get; set; }

        #endregion
        #endregion
        #region Crystal Report Server
        /// <summary>
        /// Its simple name matches Messages.CrystalReportServerMessage, so the field inside must
        /// use the namespace-qualified type. Inside WarehouseMessage, the short name means this
        /// wrapper.
        /// </summary>
        public class CrystalReportServerMessage : CIE
        {
            public CMessageField<Messages.CrystalReportServerMessage> ieCrystalReportMessage;
        };

        /// <summary>
        /// This member starts with an upper-case Ie, unlike the other ie members. Name-based
        /// lookups must match it exactly.
        /// </summary>
        public CrystalReportServerMessage IeCrystalReportServerMessage { get; set; }
        #endregion
        
        #region Overview

        public CIEArray<OverView.OverViewOrderDeliveryRow> ieOverviewOrderDeliveryRows { get; set; }
        /// <summary>
        /// Serves only as a container for OverViewOrderDeliveryRow. Each flat row combines
        /// order-delivery ids and number with the delivery address name and city, the amount, a
        /// memo and the UTC delivery date.
        /// </summary>
        public class OverView : CIE
        {
            #region OverViewOrderDeliveryRow
            public class OverViewOrderDeliveryRow : CIE
            {
                public CInt64Field OrderDeliveryRowId { get; set; }
                public CInt64Field OrderDeliveryId { get; set; }
                public CStringField OrderDeliveryNumber { get; set; }
                public CStringField DeliveryAddressName { get; set; }
                public CStringField DeliveryAddressCity { get; set; }
                public CIntField Amount { get; set; }
                public CStringField Memo { get; set; }
                public CDateTimeField UtcDeliveryDate { get; set; }
            }
            #endregion
        }
        #endregion Overview

        #endregion // IE's
        #region Enumerations
        /// <summary>
        /// Used by ImportFile.eFileType. EDI_STS is a separate value from EDI, so code that
        /// branches on EDI must handle it explicitly.
        /// </summary>
        public enum FileTypeEnum : int
        {
            Unspecified = 0,
            EDI = 1,
            Excel = 2,
            EDI_STS = 3
        }
        #endregion
    }
}
