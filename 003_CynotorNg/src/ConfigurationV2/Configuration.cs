/*
 * Entry point to the V2 configuration API, with separate set, get, remove and subscribe services
 * as properties.
 */
namespace Cynotor.Ng.ConfigurationV2
{
    public interface Configuration
    {
        Cynotor.Ng.ConfigurationV2.Set.Set set { get; }
        Cynotor.Ng.ConfigurationV2.Get.Get get { get; }
        Cynotor.Ng.ConfigurationV2.Remove.Remove remove { get; }
        Cynotor.Ng.ConfigurationV2.SubScribe.SubScribe subscribe { get; }
    }
}
