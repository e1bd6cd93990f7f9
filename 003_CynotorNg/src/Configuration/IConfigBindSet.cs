/*
 * Construct returns a ConfigBinding for a location and key; the other methods report that
 * binding's initial data, a change with old and new values, or its deletion.
 */
namespace Cynotor.Ng.Configuration
{
    public interface IConfigBindSet
    {
        ConfigBinding Construct(EConfigLocation eConfigLocation, string sKey);
        void InitialData(EConfigLocation eConfigLocation, string sKey, ConfigBinding newData);
        void Changed(EConfigLocation eConfigLocation, string sKey, ConfigBinding oldData, ConfigBinding newData);
        void Deleted(EConfigLocation eConfigLocation, string sKey, ConfigBinding deletedData);
    }
}
