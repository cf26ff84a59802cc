/*
 * Column toggles for customer listings; each bool names one customer column and is false when
 * omitted.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class GetCustomerColumnDto
    {
        public bool Name { get; set; }
        public bool Email { get; set; }
        public bool PhoneNumber { get; set; }
        public bool FormattedJoiningDate { get; set; }
        public bool OtpVerified { get; set; }
        public bool solvonoNum { get; set; }
    }
}
