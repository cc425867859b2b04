using System.IO;
using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// A support or data file sent to a model repository; the stream is the message body.
    /// </summary>
    [MessageContract]
    public class SendFileMessage
    {
        [MessageHeader(MustUnderstand = true)]
        public string FileName;

        [MessageHeader(MustUnderstand = true)]
        public string FileNameID;

        [MessageHeader(MustUnderstand = true)]
        public string ProjectPath;

        [MessageHeader(MustUnderstand = true)]
        public string DirectoryID;

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream;
    }
}
