/*
 * Defines a message for two predictions about a user. Fraud and revenue each have their own
 * element, with a request holding the user name and a response holding the result: a yes/no flag
 * for fraud and an integer for revenue. Both elements exist on every message, so one message can
 * carry either one or both.
 */
namespace Messages
{
    using Cynotor.Ng.Messaging;

    public class CrystalBallMessage : CMessage
    {
        public class FraudPrediction : CIE
        {
            public class Request : CIE
            {
                public CStringField userName = new CStringField();
            }
            public class Response : CIE
            {
                public CBoolField ieFraudPredicted = new CBoolField();
            }
            
            public Request ieRequest = new Request();
            public Response ieResponse = new Response();
        }

        public class RevenuePrediction : CIE
        {
            public class Request : CIE
            {
                public CStringField userName = new CStringField();
            }
            public class Response : CIE
            {
                public CIntField ieRevenuePredicted = new CIntField();
            }

            public Request ieRequest = new Request();
            public Response ieResponse = new Response();
        }

        public FraudPrediction ieFraudPrediction = new FraudPrediction();
        public RevenuePrediction ieRevenuePrediction = new RevenuePrediction();
    }
}
