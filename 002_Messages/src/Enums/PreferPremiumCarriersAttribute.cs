/*
 * Attribute holding one bool, false unless given to the constructor, and readable only through
 * Value as its IAttribute<bool> value.
 */
using System;

namespace Messages.Enums
{
	public class PreferPremiumCarriersAttribute : Attribute, MyExtensions.IAttribute<bool>
	{
		readonly bool _PreferPremiumCarriers;

		// This is a positional argument
		public PreferPremiumCarriersAttribute(bool preferPremium = false)
		{
			this._PreferPremiumCarriers = preferPremium;
		}

		public bool Value
		{
			get { return _PreferPremiumCarriers; }
		}
	}
}
