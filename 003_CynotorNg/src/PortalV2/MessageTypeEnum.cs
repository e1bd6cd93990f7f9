/*
 * Payload format of a message: NgMessage or JSON, with Unknown as zero.
 */
namespace Cynotor.Ng.PortalV2
{
    public enum MessageTypeEnum
    {
        Unknown = 0,
        NgMessage = 1,
        JSON = 2,
    }
}
