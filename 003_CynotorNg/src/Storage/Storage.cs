/*
 * Exposes one shared Storage instance whose surestore field is taken from
 * SureStoreImplementation.Instance when it is constructed.
 */
using Cynotor.Ng.Storage.SureStore;
using Cynotor.Ng.Storage.SureStore.Private;

namespace Cynotor.Ng.Storage
{
	public class Storage  
	{
		public SureStore.SureStore surestore = SureStoreImplementation.Instance;

		internal static readonly Storage Instance = new Storage();

		public Storage()
		{
			
		}
	}
}
