/*
 * Internal stop notices by which a named MQ configuration or a load-balance group reports that it
 * has stopped.
 */
namespace Cynotor.Ng.Connections.MsMQ.Private
{
    internal interface IMQNamedConfiguration
    {
        void Stopped(MQNamedConfiguration mqNamedConfiguration);
    }


    internal interface IMQLoadbalancegroup
    {
        void Stopped(MQLoadbalancegroup mqLoadbalancegroup);
    }
}
