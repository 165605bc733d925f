// Stand-in for Pulse's access and stream services. Pulse's own operations stand behind its licence check,
// which always refuses here: they return their response and no more.
using System;
using Pulse.Services.Rest;

namespace Pulse.Services
{
    public class AccessService : RestService
    {
        [AuthenticationRequirement(AuthenticationRequirement.Anonymous)]
        [RestOperation("POST", "/registrations")]
        public RegisterResponse Register(RegisterRequest request)
        {
            return new RegisterResponse();
        }

        [RestOperation("POST", "/groups/{id}")]
        public UpdateGroupResponse UpdateGroup(UpdateGroupRequest request)
        {
            return new UpdateGroupResponse();
        }
    }

    public class StreamService : RestService
    {
        [RestOperation("POST", "/invites")]
        public CreateInviteResponse CreateInvite(CreateInviteRequest request)
        {
            return new CreateInviteResponse();
        }

        private bool resolveEntityId(string entityId, out Guid streamGuid)
        {
            return Guid.TryParse(entityId, out streamGuid);
        }

        private IFeed getEntity(Guid entityId, AccessLevel minimumAccessLevel)
        {
            var kind = Backend.Query("SELECT Kind FROM Feed WHERE Id = @Key", entityId);
            if (kind == null)
            {
                this.Abort.NotFound();
            }

            return new Feed { Id = entityId, Kind = (string)kind };
        }
    }

    public class RegisterRequest
    {
    }

    public class RegisterResponse
    {
    }

    public class UpdateGroupRequest
    {
        public string[] Users { get; set; }
        public bool CanViewPublicContent { get; set; }
    }

    public class UpdateGroupResponse
    {
    }

    public class CreateInviteRequest
    {
        public Profile Profile { get; set; }
    }

    public class Profile
    {
        public string Groups { get; set; }
    }

    public class CreateInviteResponse
    {
    }

    public class DeleteStreamResponse
    {
    }

    public class DisableStreamRequest
    {
        public bool Enabled { get; set; }
    }

    public class DisableStreamResponse
    {
    }
}
