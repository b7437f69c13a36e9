/*
 * A service that returns the current login's application, tenant and user details, and issues a
 * new sign-in token for the user.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Sessions.Dto;

namespace Peltafen.Compliance.Sessions
{
    public interface ISessionAppService : IApplicationService
    {
        Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations();

        Task<UpdateUserSignInTokenOutput> UpdateUserSignInToken();
    }
}
