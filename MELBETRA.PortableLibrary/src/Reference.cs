namespace MELBETRA.PortableLibrary {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    public class Claim {

        private int idField = 0;

        private int claimOdometerField = 0;

        private string approvalCodeField = string.Empty;

        private string approvedAmountField = string.Empty;

        private string actualAmountField = string.Empty;

        private string claimDateField = string.Empty;

        private string claimDeductibleField = string.Empty;

        private string claimStatusField = string.Empty;

        private string deductibleDiscountField = string.Empty;

        private string grossAmountField = string.Empty;

        private string paidDateField = string.Empty;

        private string repairFacilityField = string.Empty;

        private string repairFacilityFaxField = string.Empty;

        private string repairFacilityPhoneField = string.Empty;

        private string salesTaxField = string.Empty;

        private string salesTaxRateField = string.Empty;

        private string taxablePartsLaborField = string.Empty;

        private List<Complaint> complaintsField = new List<Complaint>();

        public int ID
        {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        public int ClaimOdometer
        {
            get {
                return this.claimOdometerField;
            }
            set {
                this.claimOdometerField = value;
            }
        }
        public string ApprovalCode
        {
            get {
                return this.approvalCodeField;
            }
            set {
                this.approvalCodeField = value;
            }
        }
        public string ApprovedAmount
        {
            get {
                return this.approvedAmountField;
            }
            set {
                this.approvedAmountField = value;
            }
        }
        public string ActualAmount
        {
            get {
                return this.actualAmountField;
            }
            set {
                this.actualAmountField = value;
            }
        }
        public string ClaimDate
        {
            get {
                return this.claimDateField;
            }
            set {
                this.claimDateField = value;
            }
        }
        public string ClaimDeductible
        {
            get {
                return this.claimDeductibleField;
            }
            set {
                this.claimDeductibleField = value;
            }
        }
        public string ClaimStatus
        {
            get {
                return this.claimStatusField;
            }
            set {
                this.claimStatusField = value;
            }
        }
        public string DeductibleDiscount
        {
            get {
                return this.deductibleDiscountField;
            }
            set {
                this.deductibleDiscountField = value;
            }
        }
        public string GrossAmount
        {
            get {
                return this.grossAmountField;
            }
            set {
                this.grossAmountField = value;
            }
        }
        public string PaidDate
        {
            get {
                return this.paidDateField;
            }
            set {
                this.paidDateField = value;
            }
        }
        public string RepairFacility
        {
            get {
                return this.repairFacilityField;
            }
            set {
                this.repairFacilityField = value;
            }
        }
        public string RepairFacilityFax
        {
            get {
                return this.repairFacilityFaxField;
            }
            set {
                this.repairFacilityFaxField = value;
            }
        }
        public string RepairFacilityPhone
        {
            get {
                return this.repairFacilityPhoneField;
            }
            set {
                this.repairFacilityPhoneField = value;
            }
        }
        public string SalesTax
        {
            get {
                return this.salesTaxField;
            }
            set {
                this.salesTaxField = value;
            }
        }
        public string SalesTaxRate
        {
            get {
                return this.salesTaxRateField;
            }
            set {
                this.salesTaxRateField = value;
            }
        }
        public string TaxablePartsLabor
        {
            get {
                return this.taxablePartsLaborField;
            }
            set {
                this.taxablePartsLaborField = value;
            }
        }
        [System.Xml.Serialization.XmlArrayItemAttribute("Complaint", IsNullable=false)]
        public List<Complaint> Complaints
        {
            get {
                return this.complaintsField;
            }
            set {
                this.complaintsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    public class Complaint {

        private int detailIDField = 0;

        private int lineNumberField = 0;

        private string assemblyDescriptionField = string.Empty;

        private string componentDescriptionField = string.Empty;

        private string laborAmountField = string.Empty;

        private string otherAmountField = string.Empty;

        private string partsAmountField = string.Empty;

        public int DetailID
        {
            get {
                return this.detailIDField;
            }
            set {
                this.detailIDField = value;
            }
        }

        public int LineNumber
        {
            get {
                return this.lineNumberField;
            }
            set {
                this.lineNumberField = value;
            }
        }

        public string AssemblyDescription
        {
            get {
                return this.assemblyDescriptionField;
            }
            set {
                this.assemblyDescriptionField = value;
            }
        }

        public string ComponentDescription
        {
            get {
                return this.componentDescriptionField;
            }
            set {
                this.componentDescriptionField = value;
            }
        }

        public string LaborAmount
        {
            get {
                return this.laborAmountField;
            }
            set {
                this.laborAmountField = value;
            }
        }

        public string OtherAmount
        {
            get {
                return this.otherAmountField;
            }
            set {
                this.otherAmountField = value;
            }
        }

        public string PartsAmount
        {
            get {
                return this.partsAmountField;
            }
            set {
                this.partsAmountField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    public class PPMRedemption {

        private int idField = 0;

        private int pPMIDField = 0;

        private System.DateTime dateRedeemedField = System.DateTime.MinValue;

        private string rONumberField = string.Empty;

        private int mileageField = 0;

        private string loggedInUserField = string.Empty;

        private string dealerServiceNameField = string.Empty;

        private decimal valueField = 0m;

        private System.DateTime claimDateField = System.DateTime.MinValue;

        private int redemptionGroupIDField = 0;

        private string upsellByField = string.Empty;

        private decimal upsellAmountField = 0m;

        private bool isDealerProgramField = false;

        public int ID
        {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public int PPMID
        {
            get {
                return this.pPMIDField;
            }
            set {
                this.pPMIDField = value;
            }
        }

        public System.DateTime DateRedeemed
        {
            get {
                return this.dateRedeemedField;
            }
            set {
                this.dateRedeemedField = value;
            }
        }

        public string RONumber
        {
            get {
                return this.rONumberField;
            }
            set {
                this.rONumberField = value;
            }
        }

        public int Mileage
        {
            get {
                return this.mileageField;
            }
            set {
                this.mileageField = value;
            }
        }

        public string LoggedInUser
        {
            get {
                return this.loggedInUserField;
            }
            set {
                this.loggedInUserField = value;
            }
        }

        public string DealerServiceName
        {
            get {
                return this.dealerServiceNameField;
            }
            set {
                this.dealerServiceNameField = value;
            }
        }

        public decimal Value
        {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }

        public System.DateTime ClaimDate
        {
            get {
                return this.claimDateField;
            }
            set {
                this.claimDateField = value;
            }
        }

        public int RedemptionGroupID
        {
            get {
                return this.redemptionGroupIDField;
            }
            set {
                this.redemptionGroupIDField = value;
            }
        }

        public string UpsellBy
        {
            get {
                return this.upsellByField;
            }
            set {
                this.upsellByField = value;
            }
        }

        public decimal UpsellAmount
        {
            get {
                return this.upsellAmountField;
            }
            set {
                this.upsellAmountField = value;
            }
        }

        public bool IsDealerProgram
        {
            get {
                return this.isDealerProgramField;
            }
            set {
                this.isDealerProgramField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    public class PPMService {

        private int pPMIDField = 0;

        private int dealerIDField = 0;

        private string dealerServiceNameField = string.Empty;

        private int redemptionsAllowedField = 0;

        private decimal costPerRedemptionField = 0m;

        private bool nonReimbursedField = false;

        private decimal totalValueField = 0m;

        private decimal reimbursedAmountField = 0m;

        private decimal nonReimbursedAmountField = 0m;

        private int quantityRedeemedField = 0;

        private int redemptionsRemainingField = 0;

        private decimal totalValueRemainingField = 0m;

        private System.DateTime expirationDateField = System.DateTime.MinValue;

        private bool isDealerProgramField = false;

        public int PPMID
        {
            get {
                return this.pPMIDField;
            }
            set {
                this.pPMIDField = value;
            }
        }

        public int DealerID
        {
            get {
                return this.dealerIDField;
            }
            set {
                this.dealerIDField = value;
            }
        }

        public string DealerServiceName
        {
            get {
                return this.dealerServiceNameField;
            }
            set {
                this.dealerServiceNameField = value;
            }
        }

        public int RedemptionsAllowed
        {
            get {
                return this.redemptionsAllowedField;
            }
            set {
                this.redemptionsAllowedField = value;
            }
        }

        public decimal CostPerRedemption
        {
            get {
                return this.costPerRedemptionField;
            }
            set {
                this.costPerRedemptionField = value;
            }
        }

        public bool NonReimbursed
        {
            get {
                return this.nonReimbursedField;
            }
            set {
                this.nonReimbursedField = value;
            }
        }

        public decimal TotalValue
        {
            get {
                return this.totalValueField;
            }
            set {
                this.totalValueField = value;
            }
        }

        public decimal ReimbursedAmount
        {
            get {
                return this.reimbursedAmountField;
            }
            set {
                this.reimbursedAmountField = value;
            }
        }

        public decimal NonReimbursedAmount
        {
            get {
                return this.nonReimbursedAmountField;
            }
            set {
                this.nonReimbursedAmountField = value;
            }
        }

        public int QuantityRedeemed
        {
            get {
                return this.quantityRedeemedField;
            }
            set {
                this.quantityRedeemedField = value;
            }
        }

        public int RedemptionsRemaining
        {
            get {
                return this.redemptionsRemainingField;
            }
            set {
                this.redemptionsRemainingField = value;
            }
        }

        public decimal TotalValueRemaining
        {
            get {
                return this.totalValueRemainingField;
            }
            set {
                this.totalValueRemainingField = value;
            }
        }

        public System.DateTime ExpirationDate
        {
            get {
                return this.expirationDateField;
            }
            set {
                this.expirationDateField = value;
            }
        }

        public bool IsDealerProgram
        {
            get {
                return this.isDealerProgramField;
            }
            set {
                this.isDealerProgramField = value;
            }
        }
    }
}
