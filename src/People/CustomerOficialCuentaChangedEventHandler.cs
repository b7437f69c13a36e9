using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Uow;
using Abp.Events.Bus.Handlers;
using Abp.Localization;
using Abp.ObjectMapping;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.People
{
    public class CustomerOficialCuentaChangedEventHandler : IEventHandler<CustomerOficialCuentaChangedEventData>, ITransientDependency
    {
        public ILocalizationManager LocalizationManager { get; set; }

        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        [UnitOfWork]
        public void HandleEvent(CustomerOficialCuentaChangedEventData eventData)
        {
            // Acts only when the officer is new or actually changed and its novedad time is earlier
            // than the last known modification; the change joins the caller's unit of work.
            if (eventData.OfficialNewOrActuallyModified && (eventData.NovedadTime < eventData.LastKnownModification))
            {
                using (var uow = UnitOfWorkManager.Begin())
                {
                    var dbcontext = UnitOfWorkManager.Current.GetDbContext<ComplianceDbContext>();
                    var customer = dbcontext.Customers.Find(eventData.Input.Customer.Id.Value);
                    customer.AssignedUserId = eventData.Input.OficialCuentaUserId;
                    uow.Complete();
                }
            }
        }
    }
}
