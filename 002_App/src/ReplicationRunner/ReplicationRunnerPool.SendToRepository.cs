using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DorvetecReplicationRunnerContracts;

namespace ReplicationRunner
{
    internal partial class ReplicationRunnerPool
    {
        private partial class RunnerNodeClient
        {
            /// <summary>
            /// Opens a file the node asked for and hands it, with its name and the ID the request
            /// gave it, to <paramref name="send"/> on a channel to the node's model repository. A
            /// request that is no longer active is ignored; a failure to send fails the
            /// replication, since the node cannot run without the file.
            /// </summary>
            private void SendToRepository(string requestId, string repositoryAddress, string fileName, Action<IModelRepository, string, string, FileStream> send)
            {
                var requestState = this.replicationRunner.FindRequest(requestId);
                if (requestState == null)
                {
                    return;
                }

                RunReplicationRequest request = requestState.request;
                string nameId = null;
                // The main file is matched by name ignoring case, then the table data files. If
                // neither matches, nameId stays null and null is passed to send.
                if (string.Equals(fileName, request.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    nameId = request.FileNameID;
                }
                else
                {
                    nameId = request.TableData?.FirstOrDefault(tableData => string.Equals(tableData.DataFileName, fileName, StringComparison.OrdinalIgnoreCase))?.DateFileNameID;
                }

                IModelRepository repository = null;
                try
                {
                    var address = new EndpointAddress(repositoryAddress);
                    // Only net.tcp addresses are accepted, since the binding below is a
                    // NetTcpBinding. Any other scheme throws here and so fails the replication
                    // through the catch.
                    if (address.Uri.Scheme != Uri.UriSchemeNetTcp)
                    {
                        throw new NotSupportedException("Unsupported repository address " + repositoryAddress);
                    }

                    // Streamed transfer with no message size limit lets a file of any size go out
                    // without being buffered whole. The one-hour send timeout leaves room for long
                    // transfers.
                    Binding binding = new NetTcpBinding
                    {
                        TransferMode = TransferMode.Streamed,
                        MaxReceivedMessageSize = long.MaxValue,
                        SendTimeout = TimeSpan.FromHours(1),
                        Security =
                        {
                            Mode = SecurityMode.None
                        }
                    };
                    repository = new ChannelFactory<IModelRepository>(binding, address).CreateChannel();
                    // The share flags let other processes keep reading, writing or deleting the
                    // file while it is streamed.
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                    {
                        // Only the file name without its directory reaches the repository.
                        send(repository, Path.GetFileName(fileName), nameId, stream);
                    }
                    (repository as ICommunicationObject)?.Close();
                }
                catch (Exception ex)
                {
                    (repository as ICommunicationObject)?.Abort();
                    Trace.TraceError($"Sending '{fileName}' to repository {repositoryAddress} failed. Message: {ex.Message}");
                    this.ReplicationFailed(requestId, ex.Message);
                }
            }
        }
    }
}
