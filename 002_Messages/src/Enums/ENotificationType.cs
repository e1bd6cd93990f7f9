namespace Messages.Enums
{
	/// <summary>
	/// NotSet is -1, so default(ENotificationType) is Update and not NotSet. A field left
	/// unassigned reads as Update.
	/// </summary>
	public enum ENotificationType
	{
		/// <summary>
		/// NotSet
		/// </summary>
		NotSet = -1,

		/// <summary>
		/// Update
		/// </summary>
		Update = 0,

		/// <summary>
		/// BankTransferInstruction
		/// </summary>
		BankTransferInstruction = 1,

		/// <summary>
		/// Verify
		/// </summary>
		Verify = 2,

		/// <summary>
		/// DisableRecurring
		/// </summary>
		DisableRecurring = 3,

		/// <summary>
		/// MoneyTransfer
		/// </summary>
		MoneyTransfer = 4,

		/// <summary>
		/// Voucher
		/// </summary>
		Voucher = 5
	}
}
