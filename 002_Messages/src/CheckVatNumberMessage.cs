/*
 * Defines a VAT number check: the request carries a country code and the number as separate
 * strings, and the response returns a validity flag along with the reply text.
 */
namespace Messages
{
    using Cynotor.Ng.Messaging;

    public class CheckVatNumberMessage : CMessage
    {
        public class Request : CIE
        {
            public CStringField sCountryCode = new CStringField();

            public CStringField sVatNumber = new CStringField();
        }

        public class Response : CIE
        {
            /// <summary>
            /// Vat number is valid?
            /// </summary>
            public CBoolField bValid = new CBoolField();
            /// <summary>
            /// The VIES response.
            /// </summary>
            public CStringField sVIESResponse = new CStringField();
        }

        public Request ieRequest = new Request();
        public Response ieResponse = new Response();
    }
}
