/*
 * Company ids with explicit values; NotSet is -1, so the default 0 matches no member.
 */
namespace Messages.Enums
{
    public enum ECompany
    {
        NotSet = -1,
        NineTelecom = 4,
        KeyCollect = 850,
        Tellalia = 900,
        OFSGateway = 950
    }
}
