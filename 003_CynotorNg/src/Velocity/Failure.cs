using System;
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    /// <summary>
    /// Failure Container
    /// </summary>
    public class Failure
    {
        /// <summary>
        /// Failure Reason.
        /// </summary>
        public VelocityMessage.Result.ECode Code { get; private set; }
        
        /// <summary>
        /// Failure Description.
        /// </summary>
        public String Description { get; private set; }

        /// <summary>
        /// Container Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="description"></param>
        public Failure(VelocityMessage.Result.ECode code, String description)
        {
            // Code comes from the velocity service reply; Description is free text and may be
            // null.
            Code = code;
            Description = description;
        }
        
        /// <summary>
        /// Same as Object
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Doubled braces print literal braces around each value, as in "Code={X},
            // Description={text}".
            return String.Format("Code={{{0}}}, Description={{{1}}}", Code, Description);
        }
    }
}
