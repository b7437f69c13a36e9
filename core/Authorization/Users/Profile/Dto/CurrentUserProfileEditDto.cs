/*
 * Profile fields the current user reads and edits, including geolocation, tax and document fields.
 */
using System;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    /// <summary>
    /// AutoMap registers mappings in both directions with User, matching properties by name, so a
    /// field is copied only while User has one of the same name.
    /// </summary>
    [AutoMap(typeof(User))]
    public class CurrentUserProfileEditDto
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }

        public string QrCodeSetupImageUrl { get; set; }

        /// <summary>
        /// The coordinates, GeoLocationWay and GeoLocationCapturedDate are the fields the geocoding
        /// job also writes, so a profile save can carry them back onto the user.
        /// </summary>
        public double? AddLat { get; set; }

        public double? AddLong { get; set; }

        public GeoLocationType GeoLocationWay { get; set; }

        public DateTime? GeoLocationCapturedDate { get; set; }

        public DateTime? StatusChangedDate { get; set; }

        public string Address { get; set; }

        public bool IsIndividual { get; set; }

        public string Company { get; set; }

        public string TaxArea { get; set; }

        public string TaxPlate { get; set; }

        public string KvkkNo { get; set; }

        public string KepAddress { get; set; }

        public string VatinDocumentFile { get; set; }

        public DateTime? VatinDocumentFileLastModifiedDate { get; set; }

        public string IgvIkFile { get; set; }

        public string UtilityBillFile { get; set; }
    }
}
