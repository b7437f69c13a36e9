/*
 * Defines the application user as an ABP user with name, contact, tax, document and geolocation
 * fields, plus a sign-in token. The two SetSignInToken overloads regenerate that token. Each call
 * replaces the previous token, so the user only ever holds the latest one.
 */
using System;
using Abp.Authorization.Users;

namespace Peltafen.Compliance.Authorization.Users
{
    public class User : AbpUser<User>
    {
        public const string AdminUserName = "admin";

        public virtual string FirstName { get; set; }

        public virtual string LastName { get; set; }

        /// <summary>
        /// Holds the value last written by a SetSignInToken overload, or null before either has
        /// run.
        /// </summary>
        public virtual string SignInToken { get; set; }

        public virtual Guid? ProfilePictureId { get; set; }

        public virtual bool IsGoogleAuthenticatorEnabled { get; set; }

        public virtual string GoogleAuthenticatorKey { get; set; }

        public virtual string LastLoginLanguage { get; set; }

        public virtual UserType UserType { get; set; }

        /// <summary>
        /// AddLat and AddLong are nullable, so a user with no captured coordinates keeps both null
        /// rather than 0.
        /// </summary>
        public virtual double? AddLat { get; set; }

        public virtual double? AddLong { get; set; }

        public virtual GeoLocationType GeoLocationWay { get; set; }

        public virtual DateTime? GeoLocationCapturedDate { get; set; }

        public virtual DateTime? StatusChangedDate { get; set; }

        public virtual string Address { get; set; }

        public virtual bool IsIndividual { get; set; }

        public virtual string Company { get; set; }

        public virtual string TaxArea { get; set; }

        public virtual string TaxPlate { get; set; }

        public virtual string KvkkNo { get; set; }

        public virtual string KepAddress { get; set; }

        public virtual string VatinDocumentFile { get; set; }

        public virtual DateTime? VatinDocumentFileLastModifiedDate { get; set; }

        public virtual string VatinDocumentFileRejectReason { get; set; }

        public virtual string IgvIkFile { get; set; }

        public virtual string IgvIkFileRejectReason { get; set; }

        public virtual string UtilityBillFile { get; set; }

        public virtual string UtilityBillFileRejectReason { get; set; }

        public virtual string JobTitle { get; set; }

        public virtual long OrganizationUnitId { get; set; }

        public void SetSignInToken()
        {
            // Format "N" gives 32 hex digits with no hyphens or braces, so the token is one plain
            // segment.
            SignInToken = Guid.NewGuid().ToString("N");
        }

        public void SetSignInToken(string impersonatorUserIdentifier)
        {
            // Builds the same 32-digit segment, then "|", then the identifier as given. The hex
            // part never contains "|", so splitting on the first one separates the two parts.
            SignInToken = Guid.NewGuid().ToString("N") + "|" + impersonatorUserIdentifier;
        }
    }
}
