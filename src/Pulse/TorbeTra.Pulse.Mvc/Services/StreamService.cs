using System;
using Pulse.Services;
using TorbeTra.Pulse.Mvc.Exceptions;
using Pulse;
using System.Reflection;

namespace TorbeTra.Pulse.Mvc.Services
{
    public class StreamService : global::Pulse.Services.StreamService
    {
        /*================================================================================
        Fields
        ================================================================================*/

        private Configuration _config = new Configuration("/services/public/");
        /// <summary>
        /// The base helpers are private, so they are reached by reflection. The lookup is cached on
        /// first use and the signatures must match exactly, or GetMethod returns null.
        /// </summary>
        private Type _baseType = typeof(global::Pulse.Services.StreamService);
        private MethodInfo _resolveEntityId;
        private MethodInfo _getEntity;

        /*================================================================================
        REST operations
        ================================================================================*/
        [RestOperation("POST", "/invites")]
        public CreateInviteResponse CreateInvite(CreateInviteRequest request)
        {
            if (_config.IsTrialExpired)
            {
                throw new PaymentRequiredRestException("Trial has expired");
            }

            if (_config.IsSubscriptionExpired)
            {
                throw new PaymentRequiredRestException("Subscription has expired");
            }

            // These counts exclude the invitee, so reaching the limit (">=") already refuses. With
            // no configuration the limits are 0 and every invite is refused.
            var count = Database.GetUserCount();
            bool isCurrentUserInternal = false;
            // The invitee counts as internal if any listed group can view public content, matching
            // MAX in the counting query. Names that match no group are ignored.
            var groups = request.Profile.Groups.Split(';');
            foreach (var group in groups)
            {
                var pGroup = Backend.Accounts.GetGroupByName(group);
                if (pGroup != null && pGroup.CanViewPublicContent)
                {
                    isCurrentUserInternal = true;
                    break;
                }
            }

            if ((isCurrentUserInternal && count.InternalUserCount >= _config.AllowedInternalUsers) ||
                (!isCurrentUserInternal && count.ExternalUserCount >= _config.AllowedExternalUsers))
            {
                throw new PaymentRequiredRestException("Exceeded maximum allowed user count");
            }
            
            return base.CreateInvite(request);
        }

        [RestOperation("DELETE", "/{stream-id}")]
        public DeleteStreamResponse DeleteStream()
        {

            Guid streamGuid;
            if (this.resolveEntityId(this.RestContext.Parameters["stream-id"], out streamGuid))
            {
                IFeed feedByStreamGuid = this.getEntity(streamGuid, AccessLevel.Contribute);
                IHasFeed stream = this.Backend.Feeds.GetStreamByFeed(feedByStreamGuid);

                // Maps backend permission failures to REST aborts. Exceptions from getEntity occur
                // before this try and are not mapped.
                try
                {
                    // Accounts, pages and lists each have their own delete; any other stream is
                    // deleted through its feed.
                    if (stream is Account)
                    {
                        if (((Account)stream).Id == PulseContext.Current.SecurityContext.Account.Id)
                        {
                            this.Abort.Forbidden(); // Cannot delete yourself!
                        }
                        this.Backend.Accounts.Delete((Account)stream, this.Backend.Feeds);
                    }
                    else if (stream is PageSummary)
                    {
                        this.Backend.Feeds.DeletePage((PageSummary)stream);
                    }
                    else if (stream is ListSummary)
                    {
                        this.Backend.Feeds.DeleteList((ListSummary)stream);
                    }
                    else
                    {
                        this.Backend.Feeds.DeleteEntity(feedByStreamGuid);
                    }
                }
                catch (ForbiddenPulseException)
                {
                    this.Abort.Forbidden();
                    return null;
                }
                catch (AccessDeniedPulseException)
                {
                    this.Abort.AccessDenied();
                    return null;
                }

                return new DeleteStreamResponse();
            }
            else
            {
                this.Abort.NotFound();
                return null;
            }
        }

        [RestOperation("POST", "/{stream-id}/status")]
        public DisableStreamResponse DisableStream(DisableStreamRequest request)
        {
            Guid streamGuid;
            if (this.resolveEntityId(this.RestContext.Parameters["stream-id"], out streamGuid))
            {
                // Uses the default Contribute access level. Only account streams can be enabled or
                // disabled; everything else falls through to NotFound.
                IFeed feed = this.getEntity(streamGuid);
                IHasFeed stream = this.Backend.Feeds.GetStreamByFeed(feed);

                if (stream is Account)
                {
                    if (((Account)stream).Id == PulseContext.Current.SecurityContext.Account.Id)
                    {
                        this.Abort.Forbidden(); // Cannot disable yourself!
                    }

                    if (request.Enabled)
                    {
                        this.Backend.Accounts.EnableAccount((Account)stream);
                    }
                    else
                    {
                        this.Backend.Accounts.DisableAccount((Account)stream);
                    }

                    return new DisableStreamResponse();
                }
            }

            this.Abort.NotFound();
            return null;
        }

        private bool resolveEntityId(string entityId, out Guid streamGuid)
        {
            if (_resolveEntityId == null)
            {
                _resolveEntityId = _baseType.GetMethod("resolveEntityId", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(Guid).MakeByRefType() }, null);
            }
            object[] objParams = new object[] { entityId, Guid.Empty };
            // Invoke writes the out value back into objParams[1], which is then copied to
            // streamGuid.
            var result = (bool)_resolveEntityId.Invoke(this, objParams);

            streamGuid = (Guid)objParams[1];

            return result;
        }

        private IFeed getEntity(Guid entityId, AccessLevel minimumAccessLevel = AccessLevel.Contribute)
        {
            if (_getEntity == null)
            {
                _getEntity = _baseType.GetMethod("getEntity", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Guid), typeof(AccessLevel) }, null);
            }
            // Exceptions thrown by the base method arrive wrapped in TargetInvocationException.
            return (IFeed)_getEntity.Invoke(this, new object[] { entityId, minimumAccessLevel });
        }

    }
}
