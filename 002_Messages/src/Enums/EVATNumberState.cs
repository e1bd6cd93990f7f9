/*
 * VAT states with display texts; NotValidated is -1, so the default 0 reads as VIESNotValid.
 */
using System.ComponentModel;


namespace Messages.Enums
{
    public enum EVATNumberState
    {
        [Description("Not Validated")] NotValidated=-1,
        [Description("Invalid")] VIESNotValid=0,
        [Description("Valid")] VIESValidated=1
    }
}
