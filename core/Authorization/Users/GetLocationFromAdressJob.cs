/*
 * Background job that geocodes the address carried in its arguments. When a location is found, it
 * writes the latitude, the longitude, the Address capture method and the current time onto the
 * user named by UserId.
 */
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Timing;

namespace Peltafen.Compliance.Authorization.Users
{
    public class GetLocationFromAdressJobArgs
    {
        public string EmailAddress { get; set; }

        public string Language { get; set; }

        public long UserId { get; set; }

        public bool IsIndividual { get; set; }

        public string TaxOffice { get; set; }

        public string KvkkNo { get; set; }

        public string _Address { get; set; }
    }

    /// <summary>
    /// Geocodes the address a user entered in the profile and stores its coordinates on the user.
    /// </summary>
    public class GetLocationFromAdressJob : AsyncBackgroundJob<GetLocationFromAdressJobArgs>, ITransientDependency
    {
        private readonly IAddressGeocoder _addressGeocoder;
        private readonly IRepository<User, long> _userRepository;

        public GetLocationFromAdressJob(IAddressGeocoder addressGeocoder, IRepository<User, long> userRepository)
        {
            _addressGeocoder = addressGeocoder;
            _userRepository = userRepository;
        }

        [UnitOfWork]
        public override async Task ExecuteAsync(GetLocationFromAdressJobArgs args)
        {
            // A null result ends the job with the user untouched; Value below is read only after
            // this check.
            var location = await _addressGeocoder.GeocodeAsync(args._Address);
            if (location == null)
            {
                return;
            }

            // Turning off the MayHaveTenant filter lets the user be found by id whatever tenant it
            // belongs to, since the job runs outside that user's session; GetAsync throws if no
            // user has that id.
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                var user = await _userRepository.GetAsync(args.UserId);
                // The entity is only modified here; the unit of work opened by the attribute saves
                // the change when the method completes.
                user.AddLat = location.Value.Latitude;
                user.AddLong = location.Value.Longitude;
                user.GeoLocationWay = GeoLocationType.Address;
                user.GeoLocationCapturedDate = Clock.Now;
            }
        }
    }
}
