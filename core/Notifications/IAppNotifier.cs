/*
 * Contract implemented by AppNotifier for notices aimed at one user. The user is passed as a
 * UserIdentifier everywhere except the welcome message, which takes the User entity.
 */
using System;
using System.Threading.Tasks;
using Abp;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Notifications
{
    public interface IAppNotifier
    {
        Task GdprDataPrepared(UserIdentifier user, Guid binaryObjectId);

        Task SomeUsersCouldntBeImported(UserIdentifier user, FileDto file);

        Task WelcomeToTheApplicationAsync(User user);

        Task NotifyOf(UserIdentifier[] from, string notificationName, UserIdentifier user, string message, FileDto[] files);
    }
}
