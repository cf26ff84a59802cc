namespace Solvono.DataObject.DTOs.SuperAdmin.Rider
{
    /// <summary>
    /// A wide rider profile that holds identity, contact, bank account, vehicle, company and
    /// service fields together with activity times. Several values appear in more than one form:
    /// CreatedAt and CreatedDate, the formatted created and updated strings beside their DateTime
    /// fields, VehicalType and VehicleType, and Id and RiderId. None is computed from another
    /// inside the class, so the code that fills it must set each form it needs.
    /// </summary>
    public class RiderViewModel
    {
        public int NewRequestCount { get; set; }
        public string FormattedUpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string AccHolderName { get; set; }
        public string AccNumber { get; set; }
        public string Address { get; set; }
        public string Age { get; set; }
        public string BankName { get; set; }
        public string City { get; set; }
        public Guid CompanyId { get; set; }
        public string CompanyUserNumber { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Documents { get; set; }
        public string FirstName { get; set; }
        public Guid Id { get; set; }
        public string ImgUrl { get; set; }
        public string interiorColour { get; set; }
        public bool IsActive { get; set; }
        public bool IsVerified { get; set; }
        /// <summary>
        /// LastLogin and LastLogout are strings, not DateTime, so binding does no date parsing for
        /// them.
        /// </summary>
        public string LastLogin { get; set; }
        public string LastLogout { get; set; }
        public string LastName { get; set; }
        public string LicenseNumbere { get; set; }
        public string Model { get; set; }
        public string NationalIdSerial { get; set; }
        public string PhoneNumber { get; set; }
        public string PlateLetters { get; set; }
        /// <summary>
        /// ProcessTime is the only nullable time in this class.
        /// </summary>
        public DateTime? ProcessTime { get; set; }
        public string ProfileImageKey { get; set; }
        public string Rider { get; set; }
        public Guid RiderId { get; set; }
        public decimal RiderOrderFees { get; set; }
        public string Salary { get; set; }
        public Guid ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string ServiceNameAr { get; set; }
        public string Status { get; set; }
        public int TotalCash { get; set; }
        public string VehicalNumber { get; set; }
        public string VehicalType { get; set; }
        public string VehicleType { get; set; }
    }
}
