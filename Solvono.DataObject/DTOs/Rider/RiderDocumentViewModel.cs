/*
 * Holds one rider's identity and vehicle paperwork: a path for each scanned document, plate
 * numbers in two forms, issuing details and a licence expiry. The paths are plain strings, and the
 * class neither checks nor resolves them.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class RiderDocumentViewModel
    {
        public string CustomVehicleType { get; set; }
        public string GovermentAddress { get; set; }
        public string GovermentName { get; set; }
        public string GovermentPath { get; set; }
        public Guid Id { get; set; }
        public string Image { get; set; }
        public string IPAN { get; set; }
        public string MotorcycleImgPath { get; set; }
        /// <summary>
        /// Not nullable, so an unset expiry reads as DateTime.MinValue.
        /// </summary>
        public DateTime MotorcycleLicenseExpireDate { get; set; }
        public string MotorcycleLicensePath { get; set; }
        public Guid NationalId { get; set; }
        public string NationalIssuingAuthority { get; set; }
        public string PlateNumberAr { get; set; }
        public string PlateNumberEn { get; set; }
        public string RiderPhotoPath { get; set; }
        public string SubsistenceCardPath { get; set; }
        public Guid VehicalId { get; set; }
    }
}
