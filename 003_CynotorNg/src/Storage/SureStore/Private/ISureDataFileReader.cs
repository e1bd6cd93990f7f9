/*
 * A single notification that data has been queued for the file reader.
 */
using log4net;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Timers;
using Cynotor.Ng.Storage.SureStore.Reader;


namespace Cynotor.Ng.Storage.SureStore.Private
{
    internal interface ISureDataFileReader
    {
        void ISureDataFileReader_DataQueued();
    }
}
