namespace Messages.Enums
{
    /// <summary>
    /// Result of VIES request
    /// </summary>
    public enum EVIESResult 
    {
        /// <summary>
        /// Error before execution
        /// </summary>
        NoMSIsoCountry = -5,		
        
        /// <summary>
        /// Country isentifier parameter doesn't belong to European Union
        /// </summary>
        NoEUCountry = -4,			

        /// <summary>
        /// An unregistered customer was specified in the request
        /// </summary>
        NoAccountProfile = -3,	

        /// <summary>
        /// No VAT number entered
        /// </summary>
        EmptyVATNumber = -2,		

        /// <summary>
        /// Possibly a fault in website or structure of received XML document
        /// </summary>
        SystemError = -1,			

        /// <summary>
        /// Call was not executed
        /// </summary>
        Unchecked = 0,

        /// <summary>
        /// Call was executed successfully
        /// </summary>
        SuccessFullyChecked = 1,

        /// <summary>
        /// TIN Format Invalid
        /// </summary>        
        CheckFailed_InvalidInput = 2,

        /// <summary>
        /// When the subsystem doesn’t know if the TIN is valid
        /// </summary>
        CheckFailed_ServiceUnavailable = 3,

        /// <summary>
        /// Member State’s VAT subsystem is down
        /// </summary>
        CheckFailed_MsUnavailable = 4,

        /// <summary>
        /// No reply was received from a responding member state within the timeout limit
        /// </summary>
        CheckFailed_Timeout = 5,

        /// <summary>
        /// You may reapply for an answer later
        /// </summary>
        CheckFailed_ServerBusy = 6,

        /// <summary>
        /// Failure for a non pertinent reason.
        /// </summary>
        CheckFailed_UnknownError = 7,

        /// <summary>
        /// Possibly some fault in the website
        /// </summary>
        CheckFailed_SystemError = 8,

        /// <summary>
        /// 24hour limit is exceeded
        /// </summary>
        CheckFailed_MaxConcurrentReq = 9

    }
}
