namespace Messages.Enums
{
	/// <summary>
	/// NotSet is -1, which keeps 0 free for Requested.
	/// </summary>
	public enum ECustomerIdentityStatus
	{
		/// <summary>
		/// NotSet
		/// </summary>
		NotSet = -1,

		/// <summary>
		/// Requested
		/// </summary>
		Requested = 0,

		/// <summary>
		/// Valid
		/// </summary>
		Valid = 1,

		/// <summary>
		/// NotValid
		/// </summary>
		NotValid = 2
	}
}
