/*
 * Registers a new tenant together with its admin user, edition and subscription dates, and lists
 * the editions a tenant may choose, with their visible feature values. RegisterTenant runs in one
 * unit of work: it checks the default tenant and captcha, saves the tenant to get its id, sets
 * subscription dates, then switches the tenant filter to create the admin user, static roles and
 * welcome notification. GetEditionsForSelect maps every edition and its visible features, then for
 * a signed-in tenant keeps only upgrades. DefaultEditionHasAllFeaturesOfTargetEdition decides
 * whether a paid registration inherits the default tenant's subscription end date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Editions;
using Abp.Application.Features;
using Abp.Application.Services.Dto;
using Abp.Configuration.Startup;
using Abp.Localization;
using Abp.Runtime.Session;
using Abp.UI;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.Editions.Dto;
using Peltafen.Compliance.Features;
using Peltafen.Compliance.MultiTenancy.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Security.Recaptcha;
using Peltafen.Compliance.Url;

namespace Peltafen.Compliance.MultiTenancy
{
    public partial class TenantRegistrationAppService : ComplianceAppServiceBase, ITenantRegistrationAppService
    {
        /// <summary>
        /// Settable property rather than a constructor dependency; the constructor starts it at a
        /// null-object instance so it holds a value even when nothing is injected.
        /// </summary>
        public IAppUrlService AppUrlService { get; set; }

        private readonly IMultiTenancyConfig _multiTenancyConfig;
        private readonly IRecaptchaValidator _recaptchaValidator;
        private readonly EditionManager _editionManager;
        private readonly IAppNotifier _appNotifier;
        private readonly ILocalizationContext _localizationContext;
        private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;

        public TenantRegistrationAppService(
            IMultiTenancyConfig multiTenancyConfig,
            IRecaptchaValidator recaptchaValidator,
            EditionManager editionManager,
            IAppNotifier appNotifier,
            ILocalizationContext localizationContext,
            TenantManager tenantManager,
            ISubscriptionPaymentRepository subscriptionPaymentRepository
        )
        {
            _multiTenancyConfig = multiTenancyConfig;
            _recaptchaValidator = recaptchaValidator;
            _editionManager = editionManager;
            _appNotifier = appNotifier;
            _localizationContext = localizationContext;
            _subscriptionPaymentRepository = subscriptionPaymentRepository;

            AppUrlService = NullAppUrlService.Instance;
        }

        public async Task<RegisterTenantOutput> RegisterTenant(RegisterTenantInput input)
        {
            var defaultTenant = await GetDefaultTenantAsync();

            // The trial check applies only when multi-tenancy is on; a default tenant still in
            // trial blocks every registration.
            if (_multiTenancyConfig.IsEnabled)
            {
                if (defaultTenant.IsInTrialPeriod)
                {
                    throw new UserFriendlyException(L("YouCantRegisterWithATrialTenant"));
                }
            }

            // The captcha is checked only when the host setting asks for it, and a failed check is
            // left to the validator to report.
            if (await SettingManager.GetSettingValueAsync<bool>(AppSettings.Security.UseCaptchaOnRegistration))
            {
                await _recaptchaValidator.ValidateAsync(input.CaptchaResponse);
            }

            //Getting host-specific settings
            var isNewRegisteredTenantActiveByDefault = await SettingManager.GetSettingValueAsync<bool>(AppSettings.TenantManagement.IsNewRegisteredTenantActiveByDefault);

            // The edition is loaded only when an id is given; a null edition counts as fully
            // covered by the default tenant's edition in the check below.
            var editionId = input.EditionId;
            var subscriptionStartType = input.SubscriptionStartType;
            Edition edition = null;
            if (editionId.HasValue)
            {
                edition = await _editionManager.GetByIdAsync(editionId.Value);
            }

            //Create tenant
            var tenant = new Tenant(input.TenancyName, input.Name)
            {
                IsActive = isNewRegisteredTenantActiveByDefault
            };

            // The default tenant's end date is copied only when it has one, its edition covers the
            // target's feature values, and the start type is Paid; otherwise the date is set after
            // the tenant is saved.
            if (defaultTenant.SubscriptionEndDateUtc.HasValue && DefaultEditionHasAllFeaturesOfTargetEdition(defaultTenant, edition) &&
                subscriptionStartType == SubscriptionStartType.Paid)
            {
                tenant.SubscriptionEndDateUtc = defaultTenant.SubscriptionEndDateUtc.Value;
            }

            //Create tenant admin user
            var user = new User
            {
                TenantId = tenant.Id,
                Name = AppConsts.DefaultAdminName,
                Surname = AppConsts.DefaultAdminSurname,
                EmailAddress = input.AdminEmailAddress,
                IsActive = true,
                UserName = AppConsts.DefaultAdminUserName,
                Password = new PasswordHasher<User>(new OptionsWrapper<PasswordHasherOptions>(new PasswordHasherOptions())).HashPassword(null, input.AdminPassword)
            };

            // Fills the normalized name fields from UserName and EmailAddress before the user
            // manager stores the user.
            user.SetNormalizedNames();

            //Assign input editionId if set
            if (editionId.HasValue)
            {
                // Set before CreateAsync so the edition is saved with the tenant row.
                tenant.EditionId = editionId;
            }

            //Create tenant
            await TenantManager.CreateAsync(tenant);
            // Saving here gives the tenant its id, which the admin user, the roles and the tenant
            // filter below all need.
            await CurrentUnitOfWork.SaveChangesAsync();
            // The user was built before the tenant had an id, so the value is copied again now
            // that the save has produced it.
            user.TenantId = tenant.Id;

            if (editionId.HasValue)
            {
                // A free edition ends DefaultTrialDayCount days after midnight UTC of today, so
                // the time of registration never shifts the end; any other edition has its dates
                // set by TenantManager, told whether this is a trial, and CheckErrors throws if
                // that result failed.
                if (edition != null && edition.IsFree)
                {
                    tenant.SubscriptionEndDateUtc = DateTime.UtcNow.Date.AddDays(AppConsts.DefaultTrialDayCount);
                }
                else
                {
                    CheckErrors(await TenantManager.UpdateSubscriptionDateForPaidEditionAsync(tenant, subscriptionStartType == SubscriptionStartType.Trial));
                }
            }

            //We are working entities of new tenant, so changing tenant filter
            using (CurrentUnitOfWork.SetTenantId(tenant.Id))
            {
                // Runs under the new tenant's filter so the admin user is created inside that
                // tenant and not the caller's.
                CheckErrors(await UserManager.CreateAsync(user));

                // The admin user's id only exists after this save, and CreateStaticRolesAsync
                // needs it to give the user the admin role.
                await CurrentUnitOfWork.SaveChangesAsync(); //To get admin user's id

                //Static roles; the admin role holds every tenant permission and is given to the admin user
                await TenantManager.CreateStaticRolesAsync(tenant.Id, user.Id);

                //Notifications
                await _appNotifier.WelcomeToTheApplicationAsync(user);

                await CurrentUnitOfWork.SaveChangesAsync();

                // The email confirmation flag is read from the setting at return time, not stored
                // on the user.
                return new RegisterTenantOutput
                {
                    TenantId = tenant.Id,
                    TenancyName = input.TenancyName,
                    NameAndSurname = user.Name + " " + user.Surname,
                    UserName = user.UserName,
                    EmailAddress = user.EmailAddress,
                    IsTenantActive = tenant.IsActive,
                    IsActive = user.IsActive,
                    IsEmailConfirmationRequired = await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.IsEmailVerificationRequiredForLogin)
                };
            }
        }

        /// <summary>
        /// Builds the full edition list first, then narrows it only when the caller belongs to a
        /// tenant.
        /// </summary>
        public async Task<EditionsSelectOutput> GetEditionsForSelect()
        {
            // The pattern match treats a missing or non-bool IsVisible property as hidden; the
            // query is lazy and runs again at each use below.
            var features = FeatureManager.GetAll()
                .Where(feature => feature[AppFeatureProvider.IsVisibleFeatureName] is bool isVisible && isVisible);

            var flatFeatures = ObjectMapper
                .Map<List<FlatFeatureSelectDto>>(features)
                .OrderBy(f => f.Name)
                .ToList();

            // Every edition must be a SubscribableEdition, since Cast throws on any other type;
            // sorting by MonthlyPrice puts editions with no price first.
            var editions = (await _editionManager.Editions.ToListAsync())
                .Cast<SubscribableEdition>()
                .OrderBy(e => e.MonthlyPrice)
                .ToList();

            // Feature names must be unique, since ToDictionary throws on a duplicate key.
            var featureDictionary = features.ToDictionary(feature => feature.Name, f => f);

            var editionWithFeatures = new List<EditionWithFeaturesDto>();
            foreach (var edition in editions)
            {
                editionWithFeatures.Add(await MapToEditionWithFeaturesDto(edition, featureDictionary));
            }

            if (AbpSession.TenantId.HasValue)
            {
                var tenant = await TenantManager.GetByIdAsync(AbpSession.GetTenantId());

                SubscribableEdition currentEdition = null;
                if (tenant.EditionId.HasValue)
                {
                    currentEdition = (await _editionManager.GetByIdAsync(tenant.EditionId.Value)) as SubscribableEdition;
                }

                // The tenant's last completed payment, for any edition, lets the edition it paid
                // for stay in the list.
                var lastPayment = await _subscriptionPaymentRepository.GetLastCompletedPaymentOrDefaultAsync(AbpSession.GetTenantId(), null, null);

                if (currentEdition != null)
                {
                    // Keeps the last paid edition, unpriced editions when the current one has a
                    // price, and higher-priced editions; a null price on either side makes the >
                    // comparison false. For a current price of 20, editions priced 10, 20, 50 and
                    // null leave 50 and null.
                    editionWithFeatures = editionWithFeatures
                        .Where(e =>
                            (lastPayment != null && lastPayment.EditionId == e.Edition.Id) ||
                            (e.Edition.MonthlyPrice == null && currentEdition.MonthlyPrice != null) ||
                            e.Edition.MonthlyPrice > currentEdition.MonthlyPrice)
                        .ToList();
                }

                var currentEditionId = currentEdition?.Id;
                if (currentEditionId.HasValue)
                {
                    // The current edition is dropped even when it was kept as the last paid one.
                    editionWithFeatures = editionWithFeatures
                        .Where(e => e.Edition.Id != currentEditionId)
                        .ToList();
                }
            }

            return new EditionsSelectOutput
            {
                AllFeatures = flatFeatures,
                EditionsWithFeatures = editionWithFeatures
            };
        }

        /// <summary>
        /// Only feature values whose name is in the visible-feature dictionary are returned, so
        /// hidden features never reach the caller.
        /// </summary>
        private async Task<EditionWithFeaturesDto> MapToEditionWithFeaturesDto(SubscribableEdition edition, Dictionary<string, Feature> featureDictionary)
        {
            var editionFeatureValues = await _editionManager.GetFeatureValuesAsync(edition.Id);

            return new EditionWithFeaturesDto
            {
                Edition = ObjectMapper.Map<EditionSelectDto>(edition),
                FeatureValues = editionFeatureValues
                    .Where(featureValue => featureDictionary.ContainsKey(featureValue.Name))
                    .Select(fv => new NameValueDto(fv.Name, fv.Value))
                    .ToList()
            };
        }

        /// <summary>
        /// FindByIdAsync is used, so an unknown id reaches the mapper rather than failing in the
        /// lookup.
        /// </summary>
        public async Task<EditionSelectDto> GetEdition(int editionId)
        {
            var edition = await _editionManager.FindByIdAsync(editionId);

            return ObjectMapper.Map<EditionSelectDto>(edition);
        }

        /// <summary>
        /// Returns false when the default tenant has no edition and true when there is no target
        /// edition; otherwise each of the default edition's feature values must exist on the target
        /// and be no larger there.
        /// </summary>
        private bool DefaultEditionHasAllFeaturesOfTargetEdition(Tenant defaultTenant, Edition edition)
        {
            if (defaultTenant.EditionId == null)
            {
                return false;
            }

            if (edition == null)
            {
                return true;
            }

            // The method is synchronous, so each query is waited on and its Result read directly.
            var queryTask = _editionManager.GetFeatureValuesAsync(defaultTenant.EditionId.Value);
            Task.WaitAll(queryTask);
            var currentEditionFeatureValues = queryTask.Result;

            foreach (var currentEditionFeatureValue in currentEditionFeatureValues)
            {
                var queryTask1 = _editionManager.GetFeatureValueOrNullAsync(edition.Id, currentEditionFeatureValue.Name);
                Task.WaitAll(queryTask1);
                var editionFeatureValue = queryTask1.Result;

                // A feature the target edition lacks, or has empty, means it does not cover the
                // default edition.
                if (string.IsNullOrEmpty(editionFeatureValue))
                {
                    return false;
                }

                // Values must parse as decimals in the current culture; a default value of 100
                // against a target value of 50 gives false, while 100 against 100 passes.
                if (Convert.ToDecimal(editionFeatureValue) < Convert.ToDecimal(currentEditionFeatureValue.Value))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
