using System;
using Pulse;
using Pulse.Services;
using TorbeTra.Pulse.Mvc.Exceptions;

namespace TorbeTra.Pulse.Mvc.Services
{
    public class AccessService : global::Pulse.Services.AccessService
    {
        /*================================================================================
        Fields
        ================================================================================*/
        private Configuration _config = new Configuration("/services/public/");

        /*================================================================================
        REST operations
        ================================================================================*/
        [AuthenticationRequirement(AuthenticationRequirement.Anonymous)]
        [RestOperation("POST", "/registrations")]
        public RegisterResponse Register(RegisterRequest request)
        {
            // Trial is checked before subscription, so when both have expired the trial message is
            // the one returned.
            if (_config.IsTrialExpired)
            {
                throw new PaymentRequiredRestException("Trial has expired");
            }

            if (_config.IsSubscriptionExpired)
            {
                throw new PaymentRequiredRestException("Subscription has expired");
            }

            return base.Register(request);
        }

        [RestOperation("POST", "/groups/{id}")]
        public UpdateGroupResponse UpdateGroup(UpdateGroupRequest request)
        {
            if (_config.IsTrialExpired)
            {
                throw new PaymentRequiredRestException("Trial has expired");
            }

            if (_config.IsSubscriptionExpired)
            {
                throw new PaymentRequiredRestException("Subscription has expired");
            }

            Guid id;
            // Only checked when users are given and the id parses. The counts already include the
            // change, hence ">" rather than the ">=" used for invites.
            if (request.Users.Length > 0 && Guid.TryParse(this.RestContext.Parameters["id"], out id))
            {
                var count = Database.GetUserCountWithGroupChanges(id, request.Users, request.CanViewPublicContent);
                if (count.InternalUserCount > _config.AllowedInternalUsers || 
                    count.ExternalUserCount > _config.AllowedExternalUsers)
                {
                    throw new PaymentRequiredRestException("Exceeded maximum allowed user count");
                }
            }

            return base.UpdateGroup(request);
        }

    }
}
