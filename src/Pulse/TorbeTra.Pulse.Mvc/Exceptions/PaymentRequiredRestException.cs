using Pulse.Services.Rest;
using System.ServiceModel.Channels;
using System.Net;

namespace TorbeTra.Pulse.Mvc.Exceptions
{
    /// <summary>
    /// A REST error that answers with HTTP 402 Payment Required.
    /// </summary>
    [System.Serializable]
    public class PaymentRequiredRestException : RestException
    {
        private string _message;

        public PaymentRequiredRestException(string message = null)
        {
            _message = message;
        }

        public override Message GetMessage()
        {
            // The same text becomes both the body and the status description. Null gives
            // "Activation Required".
            string errorMessage = _message ?? "Activation Required";

            var message = base.CreateTextMessage(errorMessage);
            message.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty()
            {
                StatusCode = HttpStatusCode.PaymentRequired,
                StatusDescription = errorMessage
            });

            return message;
        }
    }
}
