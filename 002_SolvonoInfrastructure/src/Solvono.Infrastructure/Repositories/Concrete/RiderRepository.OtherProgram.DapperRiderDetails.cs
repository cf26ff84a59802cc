/*
 * Loads one rider's details from a stored procedure that returns more than one result set, and
 * maps them into a RiderWithDetailsViewModel. The first row of the first set fills the profile,
 * address, bank, vehicle and location fields, and the same row is reused to build the rider's
 * document entry. The next set is read as the rider's ratings. The sets must be read in the order
 * the procedure returns them.
 */
using Dapper;
using Solvono.DataObject.DTOs.Rider;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Solvono.Infrastructure.Repositories.Concrete.Generic;
using Solvono.Shared.Classes;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static Solvono.Shared.Enums.GlobalEnums;

namespace Solvono.Infrastructure.Repositories.Concrete
{
    public partial class RiderRepository : GenericRepository<Rider>, IRiderRepository
    {
        public async Task<RiderWithDetailsViewModel> GetRiderWithDetailsById(Guid RiderId, CancellationToken cancellationToken)
        {
            var procName = $"[dbo].[GetRiderWithDetailsById]";

            // The procedure receives the rider id as its Id parameter. The reader is disposed when
            // the method ends, so both result sets are read before either return.
            using var multi = await DapperGridReadAsDynamic(procName, new
            {
                Id = RiderId
            });

            // This consumes the first result set and gives a dynamic row, or null if the set is
            // empty. Member access on the row is bound at runtime, so column names must match the
            // property names used below.
            var result = await multi.Item1.ReadFirstOrDefaultAsync();

            // When no row comes back, the ratings set is never read and the caller gets null
            // rather than an empty view model.
            if (result == null)
                return null;

            // Values from the dynamic row are converted to the view model's property types at
            // runtime. ReviewsRatings is read after the row, from the following result set, and
            // materialised into a list before the reader is disposed.
            var ridersView = new RiderWithDetailsViewModel
            {
                Id = result.Id,
                UserName = result.UserName,
                NormalizedUserName = result.NormalizedUserName,
                FirstName = result.FirstName,
                LastName = result.LastName,
                Email = result.Email,
                NormalizedEmail = result.NormalizedEmail,
                Gender = result.Gender,
                PhoneNumber = result.PhoneNumber,
                PhoneNumberConfirmed = result.PhoneNumberConfirmed,
                ProfileImage = result.ProfileImage,
                IsApproved = result.IsApproved,
                IsActivated = result.IsActivated,
                AcceptedTrms = result.AcceptedTrms,
                IsRider = result.IsRider,
                CustomerId = result.CustomerId,
                CreatedDate = result.CreatedDate,
                RefreshToken = result.RefreshToken,
                NationalId = result.NationalId,
                NationalIssuingAuthority = result.NationalIssuingAuthority,
                StreetName = result.StreetName,
                BuildingNumber = result.BuildingNumber,
                City = result.City,
                District = result.District,
                Info = result.Info,
                HasPenalty = result.HasPenalty,
                Level = result.Level,
                Payment = result.Payment,
                StripeCustomerId = result.StripeCustomerId,
                BankName = result.BankName,
                AccountName = result.AccountName,
                AccountNumber = result.AccountNumber,
                IBan = result.IBan,
                Swift = result.Swift,
                VehicleId = result.VehicleId,
                PlateNumberAr = result.PlateNumberAr,
                PlateNumberEn = result.PlateNumberEn,
                VehicalType = result.VehicalType,
                Lat = result.Lat,
                Lng = result.Lng,
                Wallet = result.Wallet,
                FreeWaitingMins = result.FreeWaitingMins,
                PenaltyAmount = result.PenaltyAmount,
                RiderDocuments = new List<RiderDocumentViewModel>
                {
                    new RiderDocumentViewModel
                    {
                        // The document list always holds exactly one entry, built from the same
                        // row. VehicleId is copied into VehicalId and VehicalType into
                        // CustomVehicleType.
                        NationalId = result.NationalId,
                        NationalIssuingAuthority = result.NationalIssuingAuthority,
                        SubsistenceCardPath = result.SubsistenceCardPath,
                        PlateNumberAr = result.PlateNumberAr,
                        PlateNumberEn = result.PlateNumberEn,
                        MotorcycleLicensePath = result.MotorcycleLicensePath,
                        VehicalId = result.VehicleId,
                        CustomVehicleType = result.VehicalType,
                        RiderPhotoPath = result.RiderPhotoPath,
                        GovermentAddress = result.GovermentAddress,
                        GovermentName = result.GovermentName,
                        GovermentPath = result.GovermentPath,
                        IPAN = result.IPAN,
                        MotorcycleImgPath = result.MotorcycleImgPath,
                        MotorcycleLicenseExpireDate = result.MotorcycleLicenseExpireDate
                    }
                },
                ReviewsRatings = multi.Item1.Read<Rating>().ToList()
            };
            return ridersView;
        }
    }
}
