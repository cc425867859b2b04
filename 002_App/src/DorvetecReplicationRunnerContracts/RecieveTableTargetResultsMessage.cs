using System.IO;
using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// The table target results of a replication, streamed as the message body. A StreamLength of 0 means the repository holds nothing under the requested ID.
    /// </summary>
    [MessageContract]
    public class RecieveTableTargetResultsMessage
    {
        [MessageHeader(MustUnderstand = true)]
        public long StreamLength;

        [MessageBodyMember(Order = 1)]
        public Stream TableTargetResultsStream;
    }
}
